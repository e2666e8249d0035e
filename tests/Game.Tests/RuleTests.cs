/*
 * Each test checks one game rule, mostly by setting up a small level with PlayLevel and then
 * calling GemPool, Gem, Progress, Messenger, Store and FinanceManager directly. Gem tests put gems
 * in one row with Place and ask GemPool about reachability and clusters within a 0.65 radius.
 * Score and stage tests broadcast the same Messenger events that exploding gems raise. Private
 * members of DialogsSupervisor, FBService, DialogDailySendingLives and CommunicationManager are
 * reached through reflection to read queues or to feed them callbacks and server replies directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The rules the jobs rest on.
public class RuleTests : GameTest
{
	/// <summary>
	/// The origin is passed as the position of every broadcast event.
	/// </summary>
	static readonly Vector2 At = Vector2.zero;

	/// <summary>
	/// The Gem components of all pooled gems, in the pool's order.
	/// </summary>
	static Gem[] Gems() => GemPool.GetGems().Select(g => g.GetComponent<Gem>()).ToArray();

	static void Place(Gem g, float x, string color)
	{
		// Every placed gem shares y = 1, so the distance between two gems is just the difference
		// in x.
		g.transform.position = new Vector3(x, 1f, 0f);
		g.ChangeColor(color);
	}

	/// <summary>
	/// With a radius of 0.65, gems 0.5 apart are in reach, and gems 1 or more apart are not.
	/// </summary>
	static bool Reach(Gem from, Gem to) => GemPool.isGemReachable(from.gameObject, 0.65f, to.gameObject);

	[Fact]
	public void Chains_LinkNearGemsOfOneColourOrAny()
	{
		PlayLevel("{'maxGems':4,'moves':9," + TwoColours + "}");
		Gem[] g = Gems();
		Place(g[0], 1f, "red");
		Place(g[1], 1.5f, "red");
		Place(g[2], 2f, "green");
		Place(g[3], 3f, "red");
		Assert.True(Reach(g[0], g[1]));
		Assert.False(Reach(g[1], g[2]));
		Assert.False(Reach(g[0], g[3]));
		g[2].stage = "gybrid";
		// A gybrid gem links to a gem of another colour in both directions.
		Assert.True(Reach(g[1], g[2]) && Reach(g[2], g[1]));
		g[1].stage = "hooded";
		// Hooded and fungus gems cannot be linked, even when they are the same colour and in
		// reach.
		Assert.False(Reach(g[0], g[1]));
		g[1].stage = "fungus";
		Assert.False(Reach(g[0], g[1]));
	}

	[Fact]
	public void Clusters_CountThreeOrMoreOrASuperPair()
	{
		PlayLevel("{'maxGems':4,'moves':9," + TwoColours + "}");
		Gem[] g = Gems();
		Place(g[0], 1f, "red");
		Place(g[1], 1.5f, "red");
		Place(g[2], 2f, "red");
		Place(g[3], 2.5f, "green");
		List<List<GameObject>> clusters = GemPool.getAllPossibleClasters(0.65f);
		// The reds at x = 1, 1.5 and 2 are each 0.5 apart and form one cluster of three. The green
		// at 2.5 joins nothing.
		Assert.Equal(3, Assert.Single(clusters).Count);
		Place(g[2], 3.5f, "red");
		// With the third red moved to 3.5, the other two reds form only a pair, which is not a
		// cluster.
		Assert.Empty(GemPool.getAllPossibleClasters(0.65f));
		Place(g[3], 3f, "green");
		g[3].stage = "super";
		// A super gem at x = 3 makes a cluster with the red at 3.5, even though their colours
		// differ. The super gem is listed first.
		Assert.Equal(new[] { g[3].gameObject, g[2].gameObject }, Assert.Single(GemPool.getAllPossibleClasters(0.65f)));
	}

	[Fact]
	public void Score_CountsWorthTargetsAndStars()
	{
		PlayLevel("{'maxGems':4,'moves':9,'star1Score':1000,'star2Score':5500,'star3Score':6000," + TwoColours
			+ ",'targets':[{'type':'gem','kind':'red','num':2},{'type':'stage','kind':'tied','num':1}]}");
		Messenger<ExplodeData>.Broadcast("ExplodeObject", ExplodeData.InitWith("gem", "red", At));
		Messenger<ExplodeData>.Broadcast("ExplodeObject", ExplodeData.InitWith("gem", "green", At));
		// Exploding one red and one green gives 1000 points and one star, and only the red target
		// drops, from 2 to 1.
		Assert.Equal(1000, Progress.currentScore);
		Assert.Equal(1, Progress.stars);
		Assert.Equal(new[] { 1, 1 }, Progress.targets.Select(t => t.num));
		Messenger<ExplodeData>.Broadcast("ExplodeObject", ExplodeData.InitWith("drop", "banana", At));
		Messenger<string, string, Vector2>.Broadcast("GemStageChanged", "tied", "normal", At);
		// The banana drop and the tied-to-normal stage change bring the total to 6000, which meets
		// star3Score and gives three stars. The stage change also clears the tied target.
		Assert.Equal(6000, Progress.currentScore);
		Assert.Equal(3, Progress.stars);
		Assert.Equal(new[] { 1, 0 }, Progress.targets.Select(t => t.num));
	}

	[Fact]
	public void Win_WithoutTargetsNeedsStarOneScore()
	{
		PlayLevel("{'maxGems':30,'moves':5,'star1Score':2000,'star2Score':90000,'star3Score':99000," + Red + "}");
		Drag(Chain(3));
		Do("wait 3");
		// Without targets, the first chain of 1500 stays below star1Score 2000, so play goes on
		// with four moves left.
		Assert.Equal(4, Progress.moveLeft);
		Assert.Null(Dialog);
		Drag(Chain(3));
		// The second chain brings the total to 3000, which passes 2000 and wins with one star, far
		// below star2Score.
		WaitDialog("levelCompleted");
		Assert.Equal(1, Store.GetLevelResult(2).stars);
	}

	[Fact]
	public void Lose_BombAtZeroAlertsThenExplodes()
	{
		// The bomb starts with one move on its counter, so a single chain brings it to zero.
		PlayLevel("{'maxGems':30,'moves':9," + TwoColours + ",'gems':[{'color':'red','stage':'bomb','moves':1}]}");
		Gem bomb = Gems().Single(g => g.stage == "bomb");
		Drag(Chain(3));
		WaitDialog("bombAlert");
		Assert.Equal(0, bomb.GetBombCounter());
		Do("click giveUp");
		WaitDialog("levelFailed");
		Assert.Equal(0, GemPool.CountGems(true, "bomb"));
		// Giving up lets the bomb explode, removes it from the bowl and costs a life.
		Assert.True(Shown("bombExplosurePrefab"));
		Assert.Equal(4, FinanceManager.GetLivesNum());
	}

	[Fact]
	public void LongChains_MakeRosePoweredAndSuperGems()
	{
		// star1Score is out of reach, so a level without targets cannot end in a win during the
		// chains.
		PlayLevel("{'maxGems':40,'moves':9,'star1Score':900000," + Red + "}");
		Drag(Chain(5));
		// A chain of 5 makes a rose, a chain of 8 a powered gem and a chain of 10 a super gem.
		Until(() => GemPool.CountGems(true, "rose") == 1);
		Do("wait 1");
		Drag(Chain(8));
		Until(() => GemPool.CountGems(true, "powered") == 1);
		Do("wait 1");
		Drag(Chain(10));
		Until(() => GemPool.CountGems(true, "super") == 1);
	}

	[Fact]
	public void Refill_KeepsTheBowlPlayableUntilTheMovesRunOut()
	{
		PlayLevel("{'maxGems':40,'moves':45,'gemDistribution':[{'name':'red','quota':1},{'name':'green','quota':1},{'name':'blue','quota':1},{'name':'orange','quota':1}],"
			+ "'targets':[{'type':'gem','kind':'red','num':999}]}");
		PopulationManager bowl = UnityEngine.Object.FindObjectOfType<PopulationManager>();
		// Each pass waits until the bowl is idle, every gem has settled below y = 5.1 and a chain
		// of three exists. It then drags one chain and waits for the move count to drop, so all 45
		// moves get played.
		while (Progress.moveLeft > 0) {
			int moves = Progress.moveLeft;
			Until(() => bowl.isIdleTime() && GemPool.GetGems().All(g => g.transform.position.y < 5.1f && g.GetComponent<Rigidbody2D>().velocity.magnitude < 0.05f) && Chain(3) != null, 20);
			Drag(Chain(3));
			Until(() => Progress.moveLeft < moves);
		}
		WaitDialog("outOfMoves");
	}

	[Fact]
	public void Limits_KeepExtraStageGemsOutUntilOneIsGone()
	{
		// Three tied gems are asked for, but the limit allows one on the board at a time.
		PlayLevel("{'maxGems':20,'moves':9," + TwoColours + ",'gems':[{'color':'red','stage':'tied','num':3,'position':{'x':2,'y':9}}],"
			+ "'limits':[{'entity':'gem','type':'stage','kind':'tied','num':1}]}");
		Assert.Equal(1, GemPool.CountGems(true, "tied"));
		Gems().Single(g => g.stage == "tied").ProcessExplode();
		// Once the tied gem is exploded, another one enters to take its place.
		Until(() => GemPool.CountGems(true, "tied") == 1);
	}

	[Fact]
	public void GemStages_ChangeWhenHit()
	{
		PlayLevel("{'maxGems':4,'moves':9," + TwoColours + ",'targets':[{'type':'stage','kind':'hooded','num':1},{'type':'stage','kind':'tied','num':1}]}");
		Gem g = Gems()[0];
		g.stage = "hooded";
		g.ProcessExplode();
		// Each hit peels one stage: hooded becomes tied, and tied becomes normal. This meets both
		// stage targets.
		Assert.Equal("tied", g.stage);
		g.ProcessExplode();
		Assert.Equal("normal", g.stage);
		Assert.Equal(new[] { 0, 0 }, Progress.targets.Select(t => t.num));
		g.stage = "tied";
		g.Cover();
		// Covering and uncovering leave the stage as it was.
		g.Uncover();
		Assert.Equal("tied", g.stage);
		string changed = null;
		Messenger<string, string, Vector2>.AddListener("GemStageChanged", (from, to, at) => changed = from + ">" + to);
		g.stage = "bomb";
		g.ChangeState();
		// ChangeState turns a bomb into a rose, announces the change, and hides the bomb child.
		Assert.Equal("bomb>rose", changed);
		Assert.False(gameUtils.GetChildWithTag(g.gameObject, "bomb").activeSelf);
		g.stage = "tied";
		g.stage = "fungus";
		g.ProcessExplode();
		// A fungus placed over a tied gem leaves the tied stage when hit.
		Assert.Equal("tied", g.stage);
		g.stage = "bomb";
		g.stage = "fungus";
		g.ProcessExplode();
		// A fungus placed over a bomb leaves a normal gem, so the bomb does not come back.
		Assert.Equal("normal", g.stage);
		g.ProcessExplode();
		// All of these explosions together score 500, and the final hit hides the gem.
		Assert.Equal(500, Progress.currentScore);
		Until(() => g.stage == "hidden");
	}

	[Fact]
	public void DialogQueue_ShowsByPriorityOnceEach()
	{
		Start();
		DialogsSupervisor ds = Player.Active().Select(g => g.GetComponent<DialogsSupervisor>()).First(d => d != null);
		// The supervisor's private queue is read through reflection, so its contents can be
		// checked directly.
		var queue = (List<DialogConfData>)typeof(DialogsSupervisor).GetField("queue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ds);
		Messenger.Broadcast("ShowLottery");
		// The second ShowLottery is refused, so lottery is queued only once.
		Messenger.Broadcast("ShowLottery");
		// QuitLevel adds nothing to the queue on the map.
		Messenger.Broadcast("QuitLevel");
		// Setting nextEpisodePass to priority 0 makes it show before the lottery, although it was
		// queued second.
		ds.dialogs.First(d => d is DialogNextEpisodePass).GetDialogConfig().priority = 0;
		Messenger.Broadcast("NextEpisodePass");
		Assert.Equal(new[] { "lottery", "nextEpisodePass" }, queue.Select(c => c.name));
		WaitDialog("nextEpisodePass");
		Messenger.Broadcast("NextEpisodePass");
		// A dialog stays in the queue while it is shown, and a duplicate broadcast for it is
		// refused.
		Assert.Equal(2, queue.Count);
		Do("click close");
		WaitDialog("lottery");
		// Closing the dialog removes it from the queue and shows the lottery.
		Assert.Single(queue);
	}

	[Fact]
	public void ExternalNotes_EachShowsItsOwnButtons()
	{
		Start();
		// Builds a note whose buttons each take the note's title and close the note with "escape".
		Dictionary<string, object> Note(string title, params string[] keys) => new Dictionary<string, object> {
			{ "title", title },
			{ "buttons", keys.ToDictionary(k => k, k => (object)new Dictionary<string, object> { { "title", title }, { "kind", 0 }, { "param", "escape" } }) }
		};
		Messenger<object>.Broadcast("ExternalNote", Note("First", "button1", "button2"));
		WaitDialog("externalNote");
		Assert.False(Shown("picture"));
		Do("click button2", "wait 2");
		Dictionary<string, object> second = Note("Second", "button1");
		// The second note adds a picture and asks to escape to the map.
		second["pic"] = FBUtil.GetPictureURL("1", 8, 8);
		second["escapeToMap"] = true;
		Messenger<object>.Broadcast("ExternalNote", second);
		WaitDialog("externalNote");
		Assert.Equal("Second", Text("button1Text1"));
		Assert.False(Shown("button2") || Shown("button1Text2"));
		Assert.True(Shown("picture"));
		// a plain note arriving while it is shown takes the dialog: no picture, and its button only closes it
		GameObject map = GameObject.Find("MapUI");
		// The third note arrives while the second is shown and replaces its content.
		Messenger<object>.Broadcast("ExternalNote", Note("Third", "button1"));
		Assert.Equal("Third", Text("button1Text1"));
		Assert.False(Shown("picture"));
		Do("click button1", "wait 2");
		Assert.Null(Dialog);
		// The map still exists after the button is clicked, because the third note's button only
		// closes the dialog.
		Assert.True(map != null);
	}

	[Fact]
	public void Messenger_RefusesOtherSignaturesAndIgnoresMissingListeners()
	{
		int got = 0;
		Callback<int> add = n => got += n;
		Messenger<int>.AddListener("Test", add);
		// A name keeps the signature it was first registered with, so adding or broadcasting with
		// another signature throws.
		Assert.ThrowsAny<Exception>(() => Messenger.AddListener("Test", () => { }));
		Assert.ThrowsAny<Exception>(() => Messenger<string>.Broadcast("Test", "x"));
		Messenger<int>.Broadcast("Test", 3);
		Messenger<int>.RemoveListener("Test", add);
		Messenger<int>.Broadcast("Test", 3);
		Messenger.Broadcast("Nobody");
		Messenger.AddListener("Test", () => got += 10);
		Messenger.Broadcast("Test");
		// Only the first broadcast of 3 counts, because the listener was removed before the
		// second, and the plain listener adds 10, giving 13. "Nobody" has no listener and is
		// ignored.
		Assert.Equal(13, got);
		// Requiring a listener turns a missing listener into an exception.
		Assert.ThrowsAny<Exception>(() => Messenger.Broadcast("Nobody", MessengerMode.REQUIRE_LISTENER));
	}

	[Fact]
	public void Storage_KeepsBestResultAndRoundTripsPlayerData()
	{
		Store.UpdateLevelResult(4, new LevelResult { score = 900, stars = 1 });
		// The best value is kept for each field, so level 4 ends with score 900 and two stars.
		Store.UpdateLevelResult(4, new LevelResult { score = 700, stars = 2 });
		Store.SetUnlockedLevel(5);
		Store.SetPowerupNum("ax", 2);
		Store.SetLivesNum(3);
		string packed = Store.packPlayerData();
		// Clearing storage between packing and unpacking proves that the data comes back only from
		// the packed string.
		Store.removeAllPlayerStorage();
		Assert.Equal(0, Store.GetLevelResult(4).score);
		Store.uppackPlayerData((Dictionary<string, object>)MiniJSON.Json.Deserialize(packed));
		PlayerPrefs.filePath = PlayerPrefs.filePath;
		Assert.Equal(900, Store.GetLevelResult(4).score);
		Assert.Equal(2, Store.GetLevelResult(4).stars);
		Assert.Equal(5, Store.GetUnlockedLevel());
		Assert.Equal(2, Store.GetPowerupNum("ax"));
		Assert.Equal(3, Store.GetLivesNum());
	}

	[Fact]
	public void UnsentResults_QueueUntilTheServerTakesThem()
	{
		Store.SetStoredUid("100000000000101");
		Start();
		Store.UpdateLevelResult(3, new LevelResult { score = 4200, stars = 2 });
		Messenger<int, LevelResult>.Broadcast("LevelCompleted", 3, new LevelResult { score = 4200, stars = 2 });
		Messenger<int, LevelResult>.Broadcast("LevelCompleted", 3, new LevelResult { score = 4200, stars = 2 });
		// Two completions of the same level queue it only once.
		Assert.Equal(new[] { 3 }, Store.GetQueue());
		Until(() => Store.GetQueue().Count == 0);
		// The queue empties once levelResultPack carries the result to the server.
		Assert.Contains("{\"level\":3,\"score\":4200,\"stars\":2}", Sent("levelResultPack").Last());
		// logged in, a result the server could not take stays queued
		Assert.True(Session.NetworkService.IsUserLoggedIn());
		// Port 9 on the loopback address takes no requests, so the result cannot be sent and stays
		// queued.
		GLOBALS.backboneURL = "http://127.0.0.1:9/";
		Messenger<int, LevelResult>.Broadcast("LevelCompleted", 3, new LevelResult { score = 4200, stars = 2 });
		Do("wait 2");
		Assert.Equal(new[] { 3 }, Store.GetQueue());
	}

	[Fact]
	public void Lives_ComeBackOnePerIntervalUpToMax()
	{
		float interval = GLOBALS.liveRestoreInterval;
		Store.SetLivesNum(1);
		// One life, with its date 2.5 intervals ago, gains two lives to reach three, and half an
		// interval is left (within five seconds).
		Store.SetLivesDate(DateTime.UtcNow.AddSeconds(-2.5 * interval));
		Assert.Equal(3, FinanceManager.GetLivesNum());
		Assert.InRange(FinanceManager.secondsLeftToLive, interval / 2 - 5, interval / 2);
		Store.SetLivesDate(DateTime.UtcNow.AddSeconds(-10 * interval));
		// Ten intervals would add more lives than the cap allows, so lives stop at five and no
		// wait is left.
		Assert.Equal(5, FinanceManager.GetLivesNum());
		Assert.Equal(0, FinanceManager.secondsLeftToLive);
		FinanceManager.DecreaseLivesNum(1);
		Assert.Equal(4, FinanceManager.GetLivesNum());
		Assert.InRange(FinanceManager.secondsLeftToLive, interval - 5, interval);
		// Removing more lives than remain stops at zero.
		FinanceManager.DecreaseLivesNum(9);
		Assert.Equal(0, FinanceManager.GetLivesNum());
	}

	[Fact]
	public void Powerups_ShowFromUnlockLevelAndStopAtMax()
	{
		Store.SetUnlockedLevel(4);
		Assert.True(FinanceManager.IsPowerupVisible("moveextend"));
		Assert.False(FinanceManager.IsPowerupVisible("ax"));
		FinanceManager.AddPowerup("ax", 4);
		// After four ax are added, one more fits but two do not.
		Assert.True(FinanceManager.IsPowerupAvailableToAdd("ax", 1));
		Assert.False(FinanceManager.IsPowerupAvailableToAdd("ax", 2));
		FinanceManager.SubPowerup("ax", 9);
		Assert.Equal(0, FinanceManager.GetPowerup("ax"));
	}

	[Fact]
	public void Powerups_GemOneSelectsTheGemBeforeUse()
	{
		Store.SetUnlockedLevel(5);
		Store.SetPowerupNum("ax", 2);
		PlayLevel("{'maxGems':30,'moves':9," + TwoColours + "}");
		Do("wait 2");
		List<GameObject> gem = GemPool.GetGems().Take(1).ToList();
		Do("click swipe", "click powerup_ax");
		// The first drag selects the gem, but closing the powerup clears that choice, so the gem
		// must be dragged again before use appears.
		Drag(gem);
		Do("click closePowerup", "click powerup_ax");
		Assert.False(Shown("use"));
		Drag(gem);
		Assert.True(Shown("use"));
		// The powerup is counted only when use is clicked, and using it removes the selected gem.
		Assert.Equal(2, FinanceManager.GetPowerup("ax"));
		Do("click use", "wait 2");
		Assert.Equal(1, FinanceManager.GetPowerup("ax"));
		Assert.False(gem[0].activeSelf);
	}

	[Fact]
	public void RequestDialogFailures_StillAnswerTheirCallers()
	{
		Start();
		FBService fb = (FBService)Session.NetworkService;
		int answered = 0;
		fb.readRequests(() => answered++); // not logged in: the Graph answers with an error
		Until(() => answered == 1);
		fb.SendLivesToFriends(new List<RequestItem>(), () => answered++);
		// A failed send still calls back, so both callers are answered.
		typeof(FBService).GetMethod("appRequestCallbackSendLive", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(fb, new object[] { new FBResult("", "failed") });
		Assert.Equal(2, answered);
		DialogsSupervisor ds = Player.Active().Select(g => g.GetComponent<DialogsSupervisor>()).First(d => d != null);
		IDialog daily = ds.dialogs.First(d => d is DialogDailySendingLives);
		typeof(DialogDailySendingLives).GetMethod("SendHeartcallbackProcess", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(daily, new object[] { new FBResult("") });
		Assert.Equal(10, Store.GetSendingHeartToNewLimit()); // taken as cancelled
	}

	[Fact]
	public void Lottery_NoSpinWhenFewPowerupsCanBeAdded()
	{
		Store.SetUnlockedLevel(5);
		foreach (string id in new[] { "shuffle", "moveextend", "ax" })
			Store.SetPowerupNum(id, FinanceManager.maxPowerupNum);
		Start();
		Do("click LotoShild");
		WaitDialog("lottery");
		Assert.False(Shown("spin"));
		Assert.True(Shown("quit"));
		Assert.Equal(App.text("too_many_powerups_for_lottery"), Text("warningMessage"));
	}

	[Fact]
	public void ServerReplies_UpdateStorageAndSession()
	{
		Start();
		Store.AddToQueue(4);
		MethodInfo parse = typeof(CommunicationManager).GetMethod("backboneResponse", BindingFlags.NonPublic | BindingFlags.Instance);
		// Each reply goes straight into the private parser that handles server replies.
		Action<string> reply = s => parse.Invoke(Session.communicationManager, new object[] { s });
		Session.BackboneService.SendBatch(new List<PostPackData> {
			new PostPackData { actionId = "levelResultPack", data = "[{\"level\":4,\"score\":900,\"stars\":2}]" },
			new PostPackData { actionId = "syncPlayedLevels", data = "{\"unlockedLevel\":1}" },
			new PostPackData { actionId = "syncPassedBlocks", data = "{\"block\":2}" },
			new PostPackData { actionId = "syncPassTime", data = "{\"block\":2}" },
			new PostPackData { actionId = "syncLT", data = "1234" },
		}, reply);
		// syncLT comes last in the batch, so waiting for its value means the whole batch has been
		// handled.
		Until(() => Store.GetLotoTime() == 1234);
		Assert.Empty(Store.GetQueue());
		Assert.Equal(4, Store.GetUnlockedLevel());
		Assert.Equal(2, Store.GetLevelResult(4).stars);
		Assert.Equal(2, Store.GetPassedBlocks());
		// syncPassTime sets a wait that lies between 1 second and the server's full pass wait.
		Assert.InRange(Session.secondsToPass, 1, (int)Player.server.passWaitSeconds);
		// A reply that is not JSON must not throw, because Invoke would pass any exception on and
		// fail the test.
		reply("not json");
	}

	[Fact]
	public void Payments_FailWithMessageOrCompleteWithReceipt()
	{
		Start();
		PriceListItem item = PriceList.FindOneItemByBundle("setOfLives");
		PaymentData got = null;
		PaymentManager.GetInstance().Pay(item, pd => got = pd);
		Until(() => got != null);
		// The failed payment reports code 1 with the general failure text.
		Assert.Equal(1, got.code);
		Assert.Equal(App.text("payment_failed_general_message"), got.message);
		// Completing the purchase afterwards reports code 0 through the same callback.
		Unibiller.CompletePurchaseForTest(GLOBALS.winBundlePrefix + item.winId);
		Assert.Equal(0, got.code);
		// The receipt is sent to the server and then removed from storage.
		Until(() => Sent("unibillReceipts").Count > 0 && Store.GetUnibillReceipts().Count == 0);
	}
}
