/*
 * Each test seeds the stored player state through Store, and sometimes a level definition through
 * Level, before calling Start, which can take "--web" for the web map. The test then drives the
 * game with text commands such as click, wait, key and screen passed to Do. It checks what is on
 * screen through Shown, Text, Dialog and Alert, what reached the server through Sent, and what
 * ended up in Store, Session, Progress and FinanceManager. Until and WaitDialog hold a test until
 * a condition or a named dialog appears, so steps that depend on the game's timing are ordered by
 * them. Every purchase is expected to fail, and each is checked against the text held in Unpaid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// One test per job of JOBS.md, driven through the player's commands.
public class JobTests : GameTest
{
	/// <summary>
	/// The localized failure text that each purchase in these tests must end with, whether it
	/// appears as an alert or in a dialog's errorMessage field.
	/// </summary>
	static readonly string Unpaid = App.text("payment_failed_general_message");

	// the blocks of Show(name): one per active object so named, with its subtree
	static string[] Blocks(string name) => Player.Show(name).Split(name + " (").Skip(1).ToArray();

	[Fact]
	public void Job01_MapShowsPointsStarsAndLives()
	{
		Store.SetUnlockedLevel(3);
		Store.UpdateLevelResult(1, new LevelResult { score = 5000, stars = 2 });
		Start();
		// Splitting on the name followed by " (" leaves the text before the first match as element
		// zero, which Blocks drops. Each block then runs up to the next object of that name.
		string[] points = Blocks("point(Clone)");
		// The map shows twenty points per page. Levels 1 to 3 are unlocked, so index 0 is a passed
		// level, index 2 (level 3) is the current one and index 3 is still disabled.
		Assert.Equal(20, points.Length);
		Assert.Contains("passedLabel (", points[0]);
		Assert.Contains("\"1\"", points[0]);
		Assert.Contains("star1 (", points[0]);
		Assert.DoesNotContain("star2 (", points[0]);
		Assert.Contains("currentLabel", points[2]);
		Assert.Contains("disabledLabel", points[3]);
		Assert.Contains("\"20\"", points[19]);
		// No lives were stored, so the counter shows the full five.
		Assert.Equal("5", Text("mliveNum"));
	}

	[Fact]
	public void Job02_PageBlocksAndEpisodePassOnWebMap()
	{
		// With level 21 unlocked, the first page (levels 1 to 20) shows the Ticket that passes its
		// block.
		Store.SetUnlockedLevel(21);
		Start("--web");
		Assert.True(Shown("level20") && Shown("Ticket"));
		Do("click rightButton");
		// The right page reaches level 40, has no further right button and has no ticket.
		Assert.True(Shown("level40") && !Shown("level20"));
		Assert.False(Shown("rightButton(Clone)") || Shown("Ticket"));
		Do("click leftButton", "wait 3");
		Assert.True(Shown("level1") && Shown("Ticket"));
		Do("click Ticket");
		WaitDialog("nextEpisodePass");
		// timeToPass shows "????" until the countdown to the free pass is filled in, and the
		// purchase is attempted only after that.
		Until(() => Text("timeToPass") != "????");
		Do("click buy", "wait 1");
		Assert.Equal(Unpaid, Alert());
		// The failed payment leaves the first block unpassed.
		Assert.Equal(0, Store.GetPassedBlocks());
	}

	[Fact]
	public void Job03_PickLevelShowsStartDialogThenPlays()
	{
		// A stored result for level 1 gives its start dialog a star to show.
		Store.UpdateLevelResult(1, new LevelResult { score = 500, stars = 1 });
		Level(1, "{'maxGems':30,'moves':7,'targets':[{'type':'gem','kind':'red','num':4}]}");
		Start();
		Do("click point 1", "wait 1");
		Assert.Equal("level", Application.loadedLevelName);
		WaitDialog("levelStart");
		string dialog = Player.Show("DialogStartLevel");
		Assert.Contains("levelLabel (", dialog);
		Assert.Contains("\"1\"", dialog);
		Assert.Contains("star1 (", dialog);
		Assert.Contains("targetShild(Clone)", dialog);
		// The shadow stays active while the start dialog is open.
		Assert.True(ShadowManager.IsActive);
		Do("click play", "wait 2");
		Assert.NotEqual("levelStart", Dialog);
		// maxGems fills the bowl to 30 gems, and moves sets the HUD to 7.
		Assert.Equal(30, GemPool.CountGems());
		Assert.Equal("7", Text("movesLabel"));
		// The arrow keys step to the next or previous level's start dialog, including from a level
		// in progress.
		Do("key RightArrow", "wait 1");
		WaitDialog("levelStart");
		Assert.Equal("2", Text("levelLabel"));
		Do("click play", "wait 2", "key LeftArrow", "wait 1");
		WaitDialog("levelStart");
		Assert.Equal("1", Text("levelLabel"));
	}

	[Fact]
	public void Job04_LivesCountDownAndNoLivesOffersMore()
	{
		Store.SetLivesNum(0);
		// The last life change is dated five seconds short of a full restore interval ago, so the
		// clock starts below ten seconds ("00:0…") and one life returns about five seconds later.
		Store.SetLivesDate(DateTime.UtcNow.AddSeconds(5 - GLOBALS.liveRestoreInterval));
		Start();
		Assert.Equal("0", Text("mliveNum"));
		Assert.StartsWith("00:0", Text("mclock"));
		Do("click point 1");
		WaitDialog("getMoreLives");
		Assert.Equal("map", Application.loadedLevelName);
		Do("click buy", "wait 1");
		Assert.Equal(Unpaid, Alert());
		Do("click buy", "wait 1");
		// Each of the two failed purchases writes its own log line, so the count must reach
		// exactly two.
		Until(() => Sent("logger").Count(l => l.Contains("Buying lives was failed")) == 2);
		// This is the life restored by the timer set above, not by a purchase.
		Until(() => Text("mliveNum") == "1");
		Do("click askFriends");
		WaitDialog("askForPass");
		Assert.True(Shown("DialogAskForLives"));
	}

	[Fact]
	public void Job05_LotterySpinGrantsPowerupAndUsesFreeTicket()
	{
		Store.SetUnlockedLevel(8);
		Store.SetPowerupNum("ax", FinanceManager.maxPowerupNum); // its cells leave the wheel
		Start();
		// The level 8 map shows a running wheel.
		Assert.True(Shown("RunningWheeel"));
		Do("click LotoShild");
		WaitDialog("lottery");
		Do("click spin", "wait 15");
		// the wheel stops on the drawn prize, and that prize is granted
		string drawn = (string)typeof(LotoRoller).GetField("winPowid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UnityEngine.Object.FindObjectOfType<LotoRoller>());
		// A jackpot is granted as one shuffle, and any other prize is granted as the powerup of
		// that name.
		Assert.Equal(1, FinanceManager.GetPowerup(drawn == "jackpot" ? "shuffle" : drawn));
		// The spin uses up the lottery time, and the test waits for the value 0 to be synced.
		Assert.Equal(0, Store.GetLotoTime());
		Until(() => Sent("syncLT").Contains("0"));
		Assert.True(Shown("StoppedWheel") && !Shown("spin(Clone)"));
	}

	[Fact]
	public void Job06_FacebookLoginFriendsAndRequests()
	{
		DateTime livesDate = DateTime.UtcNow.AddMinutes(-10);
		Store.SetLivesNum(3);
		Store.SetLivesDate(livesDate);
		Store.UpdateLevelResult(1, new LevelResult { score = 4200, stars = 2 });
		Start();
		Do("wait 4", "click fbLogin", "wait 4");
		// The login uses the test user, whose uid is also stored for later runs.
		Assert.Equal("100000000000101", Session.uid);
		Assert.Equal(Session.uid, Store.GetStoredUid());
		Assert.Equal(3, Session.friendsData.Count);
		Until(() => Sent("getFriendsData").Count > 0);
		// The login keeps the stored lives date instead of replacing it.
		Assert.Equal(livesDate, Store.GetLivesDate());
		Assert.Equal(3, RequestManager.GetAllRequests().Count);
		Do("click RequestCommunicator");
		WaitDialog("askForPass");
		Assert.True(Shown("DialogRequests"));
		Do("wait 2", "click selectAll", "click accept", "wait 2");
		Assert.Empty(RequestManager.GetAllRequests());
		// Accepting all requests raises the lives from 3 to 4.
		Assert.Equal(4, FinanceManager.GetLivesNum());
		// the guest's results now belong to the player on the server
		string played = null;
		// syncPlayedLevels is sent directly, and its reply is read through the callback, which is
		// why the next step waits for played to be set.
		Session.BackboneService.Send(new PostPackData { actionId = "syncPlayedLevels", data = "{\"unlockedLevel\":1}" }, reply => played = reply);
		Until(() => played != null);
		Assert.Contains("{\"level\":1,\"score\":4200,\"stars\":2}", played);
	}

	[Fact]
	public void Job06_WebLeaderboardShowsFriendsWithPicturesAndSendsHearts()
	{
		Start("--web");
		Until(() => FB.IsLoggedIn);
		Do("wait 2", "click level1", "wait 1");
		WaitDialog("levelStart");
		Do("click play", "wait 2", "click gotIt");
		// Each of the three friends gets an unchecked heart button.
		Until(() => Player.Active().Count(g => g.name == "uncheckedSend(Clone)") == 3);
		string board = Player.Show("leaderboardShild");
		foreach (string shown in new[] { "\"Chris\"", "\"9800\"", "\"Bella\"", "\"5200\"", "\"Dana\"", "\"3100\"" })
			Assert.Contains(shown, board);
		Until(() => Session.friendsData.All(f => Session.profilePic.ContainsKey(f.uid)));
		// The friend's picture must load at a width of 120.
		Assert.Equal(120, Session.profilePic[Session.friendsData[0].uid].rect.width);
		Do("click uncheckedSend", "wait 1");
		Assert.True(Shown("checkedSend"));
		// Sending a heart records the date for that friend's uid.
		Assert.NotEqual(DateTime.MinValue, Store.GetHeartSendDateForUid("100000000000103"));
		Until(() => Sent("logger").Any(l => l.Contains("Player Started level 1")));
		// six friends above the player: four of them and the player fill the five rows
		Session.levelResultsData[1] = Enumerable.Range(1, 6).Select(i => new LBEntry { uid = "20000000000000" + i, name = "F" + i, score = 90000 + i }).ToList();
		// The panel is rebuilt directly so that it uses the replaced results for level 1.
		UnityEngine.Object.FindObjectOfType<LeaderboardPanelManager>().ShowLevelLeaderboard(1);
		Do("wait 1");
		Assert.Equal(5, Player.Active().Count(g => g.name == "leaderboardShild(Clone)"));
	}

	[Fact]
	public void Job06_DailySendingLivesSkipInvitableFriendsWhenUnticked()
	{
		Store.SetUnlockedLevel(12);
		Start();
		Do("wait 4", "click fbLogin");
		Until(() => Shown("heart"));
		Do("click RequestCommunicator");
		WaitDialog("dailySendingLives");
		// With invitedToggle unticked, invitable friends are left out, so hearts go to exactly the
		// friends in friendsData.
		Do("click invitedToggle", "click continue");
		Until(() => Sent("logger").Any(l => l.Contains("Player sent heart to " + Session.friendsData.Count + " friends")));
	}

	[Fact]
	public void Job07_ServerSyncConfigPassTimeAndExternalNote()
	{
		// The note file is written only after Start and then handed to the test server, so the
		// note arrives while the map is running.
		string note = Path.GetTempFileName();
		Store.SetUnlockedLevel(21);
		Start();
		// The picture URL asks for a 64 by 32 picture, and the picture's RectTransform later has
		// to take on exactly that size.
		File.WriteAllText(note, "{\"title\":\"Hello\",\"text\":\"News\",\"pic\":\"" + GLOBALS.fbPictureURL + "note/picture?width=64&height=32\",\"buttons\":{\"button0\":{\"title\":\"OK\",\"kind\":0,\"param\":\"escape\"}}}");
		Player.server.externalNoteFile = note;
		// The server's config has arrived once the stored max level matches the server's and a
		// bonus code is set.
		Until(() => Store.GetMaxLevel() == Player.server.maxLevel && Session.bonusCode != "");
		Until(() => Session.secondsToPass > 0);
		// The level JSON kept in Store must match the resource file byte for byte.
		Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "levels", "level14.json")), Store.GetLevelJson(14));
		WaitDialog("externalNote");
		Assert.Equal("Hello", Text("title"));
		RectTransform picture = Player.Active().First(g => g.name == "picture").GetComponent<RectTransform>();
		Until(() => picture.sizeDelta == new Vector2(64, 32));
		Do("click button0", "wait 1");
		// The button click is reported to the server with the button's key.
		Until(() => Sent("enButon").Contains("{\"type\":\"button0\"}"));
		Assert.Null(Dialog);
		File.Delete(note);
	}

	[Fact]
	public void Job08_SoundZoomAndEnergySaver()
	{
		Start();
		bool off = Store.IsSoundOff();
		Do("click sound");
		Assert.NotEqual(off, Store.IsSoundOff());
		Camera cam = Camera.main;
		// In portrait the orthographic size is 12.8/3.6, about 3.556, and the camera y is 2.98 +
		// (1280/720 − 1.5)·2, about 3.536. At 1280 by 720 these drop to 3 and 2.98.
		Assert.Equal(12.8f / 3.6f, cam.orthographicSize, 3);
		Assert.Equal(2.98f + (1280f / 720f - 1.5f) * 2f, cam.transform.position.y, 3);
		Func<Vector3[]> points = () => Player.Active().Where(g => g.name == "point(Clone)").Select(g => g.transform.position).ToArray();
		Vector3[] portrait = points();
		// The twenty points form four rows with five distinct x positions in each row.
		Assert.Equal(new[] { 5, 5, 5, 5 }, portrait.GroupBy(p => p.y).Select(row => row.Select(p => p.x).Distinct().Count()));
		Assert.False(GameObject.Find("Map").GetComponent<UnityEngine.UI.VerticalLayoutGroup>().enabled);
		Do("screen 1280 720", "wait 1");
		// Rotating the screen moves every point, so no position is shared with the portrait
		// layout.
		Assert.Empty(points().Intersect(portrait));
		Assert.Equal(3f, cam.orthographicSize, 3);
		Assert.Equal(2.98f, cam.transform.position.y, 3);
		// After 61 idle seconds the map is hidden behind the sleep screen, and clicking
		// EnergySaver brings it back.
		Do("wait 61");
		Assert.False(Shown("Map"));
		Assert.True(Shown("sleep"));
		Do("click EnergySaver");
		Assert.True(Shown("Map"));
		// Lives drop from five to four, and the HUD shows the change within a second.
		FinanceManager.DecreaseLivesNum(1);
		Do("wait 1");
		Assert.Equal("4", Text("mliveNum"));
	}

	[Fact]
	public void Job09_ChainExplodesAndUpdatesHud()
	{
		PlayLevel("{'maxGems':30,'moves':9,'star1Score':1000,'star2Score':5000,'star3Score':9000," + TwoColours + ",'targets':[{'type':'gem','kind':'red','num':20}]}");
		Drag(Chain(3));
		Do("wait 2");
		Assert.Equal("8", Text("movesLabel"));
		// The chain of three reds scores 1500, which passes star1Score (1000) but not star2Score,
		// so the level has one star. The move count drops from 9 to 8.
		Assert.Equal(1500, Progress.currentScore);
		Assert.Equal(1500.ToString("n0"), Text("ScoreLabel"));
		Assert.Equal(1, Progress.stars);
		Assert.True(Shown("start1"));
		// The bowl is refilled back to 30 gems.
		Assert.Equal(30, GemPool.CountGems());
	}

	[Fact]
	public void Job10_LevelFileContentAndMissingLevel()
	{
		Store.SetUnlockedLevel(22);
		Store.SetPassedBlocks(1);
		Start();
		// After one passed block the map opens on the second page, where point 2 is level 22. That
		// point opens underConstruction instead of a level.
		Do("click point 2", "wait 1");
		WaitDialog("underConstruction");
		Do("click escape", "wait 3");
		Assert.Equal("map", Application.loadedLevelName);
		// The left button returns to the first page, so Play(3) starts level 3 from its resource
		// file.
		Do("click leftButton", "wait 2");
		Play(3);
		var level = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "levels", "level3.json")));
		// For each stage, the pool must hold the sum of that stage's "num" entries from the level
		// file.
		foreach (var stage in ((List<object>)level["gems"]).Cast<Dictionary<string, object>>().GroupBy(g => (string)g["stage"]))
			Assert.Equal(stage.Sum(g => Convert.ToInt32(g["num"])), GemPool.CountGems(true, stage.Key));
		var target = (Dictionary<string, object>)((List<object>)level["targets"])[0];
		Assert.Equal((string)target["kind"], Progress.targets[0].kind);
		Assert.Equal(Convert.ToInt32(target["num"]), Progress.targets[0].num);
		Assert.Equal(Convert.ToInt32(level["moves"]), Progress.moveLeft);
	}

	[Fact]
	public void Job11_WinStoresResultAndShowsCompleted()
	{
		// the move reaches the target but not the first star: the win's bonus moves earn it
		PlayLevel("{'maxGems':30,'moves':5,'star1Score':2000,'star2Score':4000,'star3Score':1000000," + Red + ",'targets':[{'type':'gem','kind':'red','num':3}]}");
		int completions = 0;
		// Counting LevelCompleted broadcasts shows that the win is announced exactly once.
		Messenger<int, LevelResult>.AddListener("LevelCompleted", (level, result) => completions++);
		Drag(Chain(3));
		WaitDialog("levelCompleted");
		Do("wait 3");
		Assert.Equal(1, completions);
		// The chain scores 1500, below star1Score 2000. The remaining moves are spent as a bonus,
		// which lifts the score to at least star2Score (4000) and leaves no moves.
		Assert.Equal(0, Progress.moveLeft);
		Assert.True(Progress.currentScore > 1500);
		Assert.Equal(Progress.currentScore.ToString(), Text("scoreLabel"));
		Assert.Equal(2, Store.GetLevelResult(2).stars);
		// The win unlocks level 3 and queues level 2's result for the server.
		Assert.Equal(3, Store.GetUnlockedLevel());
		Assert.Contains(2, Store.GetQueue());
		Until(() => Sent("levelLog").Any(l => l.Contains("\"level\":2,\"result\":1")));
		Do("click next", "wait 2");
		WaitDialog("levelStart");
		Assert.Equal(3, Progress.levelNum);
	}

	[Fact]
	public void Job11_EnoughStarsPassTheBlockAndLevel21SharesItsWin()
	{
		// Twenty levels at two stars each give 40 stars, which fill all three barrels in the pass
		// dialog.
		for (int level = 1; level <= 20; level++)
			Store.UpdateLevelResult(level, new LevelResult { score = 9000, stars = 2 });
		Store.SetUnlockedLevel(21);
		Level(21, "{'maxGems':30,'moves':5,'star1Score':500," + Red + ",'targets':[{'type':'gem','kind':'red','num':3}]}");
		Start();
		Until(() => Store.GetMaxLevel() == 21); // the server's config came before the login's replacement, so level 21 stays
		Do("wait 4", "click fbLogin", "wait 4");
		// The test waits for the login's uid and its played-levels sync before opening the ticket.
		Until(() => Store.GetStoredUid() == "100000000000101" && Sent("syncPlayedLevels").Count > 0);
		Do("click Ticket");
		WaitDialog("nextEpisodePass");
		Assert.Equal(3, Player.Active().Count(g => g.name.StartsWith("BurrelFull")));
		Do("click continue", "wait 3");
		Assert.Equal(1, Store.GetPassedBlocks());
		// With one block passed, point 1 on the map is level 21.
		Play(1);
		Assert.Equal(21, Progress.levelNum);
		Drag(Chain(3));
		WaitDialog("levelCompleted");
		Until(() => Shown("share"));
		Do("click share", "wait 1", "click share");
		Until(() => Dialog != "levelCompleted");
	}

	[Fact]
	public void Job12_OutOfMovesGiveUpLosesLife()
	{
		// The blue target cannot be met with one move spent on reds, so the level runs out of
		// moves.
		PlayLevel("{'maxGems':30,'moves':1," + TwoColours + ",'targets':[{'type':'gem','kind':'blue','num':5}]}");
		Drag(Chain(3));
		WaitDialog("outOfMoves");
		Do("click giveUp");
		WaitDialog("levelFailed");
		// Giving up costs one of the five lives, and the level is logged with result 0.
		Assert.Equal(4, FinanceManager.GetLivesNum());
		Until(() => Sent("levelLog").Any(l => l.Contains("\"level\":2,\"result\":0")));
		Do("click playAgain", "wait 2");
		WaitDialog("levelStart");
	}

	[Fact]
	public void Job13_QuitGivesUpAndReturnsToMap()
	{
		PlayLevel("{'maxGems':30,'moves':9," + TwoColours + "}");
		Do("click quitButton");
		WaitDialog("quit");
		Do("click quit");
		WaitDialog("levelFailed");
		// Quitting counts as a loss and costs a life.
		Assert.Equal(4, FinanceManager.GetLivesNum());
		Do("click close", "wait 3");
		Assert.Equal("map", Application.loadedLevelName);
	}

	[Fact]
	public void Job14_PowerupsLockedUsedAndBought()
	{
		Store.SetUnlockedLevel(4);
		Store.SetPowerupNum("moveextend", 1);
		PlayLevel("{'maxGems':30,'moves':9," + TwoColours + "}");
		// At unlocked level 4 the ax powerup is locked and only opens a dialog.
		Do("click swipe", "click powerup_ax");
		WaitDialog("DisabledPowerup");
		Do("click escape", "wait 2");
		Assert.Null(Dialog);
		Do("click powerup_moveextend");
		Assert.True(Shown("use"));
		Do("click use", "wait 1");
		// The extension adds five moves, taking the count from 9 to 14, and uses the only one
		// stored.
		Assert.Equal(14, Progress.moveLeft);
		Assert.Equal(0, FinanceManager.GetPowerup("moveextend"));
		Do("click powerup_moveextend");
		WaitDialog("BuyPowerup");
		Do("click buy", "wait 1");
		// The failed purchase is shown inside the dialog and adds nothing.
		Assert.Equal(Unpaid, Text("errorMessage"));
		Assert.Equal(0, FinanceManager.GetPowerup("moveextend"));
	}

	[Fact]
	public void Job15_HelpTipsShowInOrderOnLevelStart()
	{
		Store.SetUnlockedLevel(3);
		Level(3, "{'maxGems':30,'moves':9," + TwoColours + "}");
		Start();
		Play(3);
		// Level 3 shows its two tips in a fixed order, each after the previous one is dismissed.
		WaitDialog("helpActualTip");
		Assert.Equal(App.text("makeAstar_text"), Text("title"));
		Do("click gotIt", "wait 1");
		WaitDialog("helpActualTip");
		Assert.Equal(App.text("starExplorure_text"), Text("title"));
		Do("click gotIt", "wait 2");
		Assert.Null(Dialog);
	}

	[Fact]
	public void Job16_RecordingStartsOnPlayAndStopsAfterWin()
	{
		Store.SetUnlockedLevel(7);
		Level(2, "{'maxGems':30,'moves':3,'star1Score':500," + Red + ",'targets':[{'type':'gem','kind':'red','num':3}]}");
		Start();
		Do("click point 2", "wait 1");
		WaitDialog("levelStart");
		// Recording is enabled by default on the start dialog.
		Assert.True(Shown("checker(Clone)") && Store.IsRecordEnabled());
		Do("click play", "wait 2");
		// Recording runs only while the level is being played.
		Assert.True(Everyplay.IsRecording() && Shown("recordingPanel"));
		Drag(Chain(3));
		WaitDialog("levelCompleted");
		Do("wait 4");
		Assert.False(Everyplay.IsRecording() || Shown("recordingPanel"));
	}

	[Fact]
	public void Job17_BuyMovesFailsWithUnpaidAlert()
	{
		PlayLevel("{'maxGems':30,'moves':1," + TwoColours + ",'targets':[{'type':'gem','kind':'blue','num':5}]}");
		Drag(Chain(3));
		WaitDialog("outOfMoves");
		Do("click playOn", "wait 1");
		Assert.Equal(Unpaid, Alert());
		// The failed move purchase leaves zero moves and keeps the outOfMoves dialog open.
		Assert.Equal(0, Progress.moveLeft);
		Assert.Equal("outOfMoves", Dialog);
	}

	[Fact]
	public void Job18_CanvasLogsInFillsPageCodeAndGivesTheBonusLifeFromItsLink()
	{
		Store.SetLivesNum(1);
		Store.SetLivesDate(DateTime.UtcNow);
		Store.SetUnlockedLevel(2);
		Level(2, "{'maxGems':30,'moves':1," + TwoColours + ",'targets':[{'type':'gem','kind':'blue','num':5}]}");
		Start("--web");
		// The test waits until the web login has stored an eval code, which is Base64 text
		// containing "dynamic_part".
		Until(() => FB.IsLoggedIn && Store.GetEvalCode(0) != "");
		Do("click level2", "wait 1");
		WaitDialog("levelStart");
		Do("click play", "wait 2");
		Assert.Contains("dynamic_part", gameUtils.Base64Decode(Store.GetEvalCode(0)));
		Drag(Chain(3));
		WaitDialog("outOfMoves");
		Do("click giveUp");
		WaitDialog("levelFailed");
		Do("click continue");
		WaitDialog("extraHeart");
		Do("click acceptLive");
		// Accepting the extra heart sends one bonusLife request and stores a bonus id for the
		// link.
		Until(() => Sent("bonusLife").Count == 1 && Store.GetBonusId() != "");
		string link = "https://apps.facebook.com/linkfruits/?fb_source=notification&bonus=";
		// A link with an unknown bonus id is logged as a query and grants nothing.
		Restart("--web", "--deeplink", link + "wrong");
		Until(() => Sent("logger").Any(l => l.Contains("\"type\":\"query\"")));
		Assert.Equal(0, FinanceManager.GetLivesNum());
		// The stored bonus id grants one life, shows the bonus text and is then cleared.
		Restart("--web", "--deeplink", link + Store.GetBonusId());
		Until(() => FinanceManager.GetLivesNum() == 1);
		Until(() => Player.Active().Any(g => g.GetComponent<TMPro.TextMeshPro>()?.text == App.text("got_a_bonus_live")));
		Assert.Equal("", Store.GetBonusId());
	}
}
