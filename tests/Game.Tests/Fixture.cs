using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a clean engine, an empty PlayerPrefs file and fresh game statics.
public abstract class GameTest : IDisposable
{
	/// <summary>
	/// Fragments of level JSON with single quotes; Level() turns them into double quotes. With Red
	/// alone every gem has the same colour.
	/// </summary>
	protected const string TwoColours = "'gemDistribution':[{'name':'red','quota':1},{'name':'green','quota':1}]";
	protected const string Red = "'gemDistribution':[{'name':'red','quota':1}]";
	protected static readonly StorageManager Store = StorageManager.GetInstance();
	/// <summary>
	/// A fresh file per test, so no test sees another's saved game.
	/// </summary>
	readonly string prefs = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".prefs");
	bool started;

	protected GameTest()
	{
		Reset();
	}

	// A clean engine and fresh game statics, as in a new run of the program.
	void Reset()
	{
		Engine.Reset();
		MessengerInternal.eventTable.Clear();
		// Setting the path drops any prefs held in memory, so the next read loads this test's
		// file.
		PlayerPrefs.filePath = prefs;
		foreach (string f in new[] { "networkService", "backboneService" })
			typeof(Session).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Session.uid = "0";
		Session.first_name = Session.bonusCode = "";
		Session.isInitialRequestSent = false;
		Session.secondsToPass = Session.bonusLevel = -1;
		Session.friendsData = new List<FriendsData>();
		Session.AllFriendsData = new List<FriendsData>();
		Session.requestsData = new List<RequestItem>();
		Session.lastFriendsDataUpdateTime = DateTime.MinValue;
		((List<RequestItem>)typeof(RequestManager).GetField("requests", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		RequestCommunicator.IsRequestReadingInProgress = false;
		MapManager.currentBlockNum = -1;
		DialogsSupervisor.activeDialog = null;
		ShadowManager.IsActive = false;
		ApplyPowerupManager.isPowerupModeOn = false;
		GLOBALS.IsMobileScreen = true;
		// A fixed seed makes the random draws, and so the bowl's layout, repeat from run to run.
		UnityEngine.Random.seed = 7;
	}

	public void Dispose()
	{
		// Quit is only sent to a player that was started.
		if (started)
			Player.Run("quit");
		Engine.Reset();
		PlayerPrefs.filePath = prefs; // drops the prefs held in memory, so none are saved at exit
		File.Delete(prefs);
	}

	protected void Start(params string[] args)
	{
		started = true;
		// The prefs file always comes last, after the caller's own arguments.
		Player.Start(args.Concat(new[] { "--prefs", prefs }).ToArray());
	}

	// Quits the player and starts it again on the same saved game.
	protected void Restart(params string[] args)
	{
		Player.Run("quit");
		Reset();
		Start(args);
	}

	// Runs player commands; each must be understood and find its object.
	protected static void Do(params string[] commands)
	{
		foreach (string c in commands) {
			string output = Player.Run(c);
			// Output starting with any of these words fails the test, naming the command and its
			// output.
			Assert.False(output.StartsWith("error") || output.StartsWith("no active") || output.StartsWith("unknown"), c + ": " + output);
		}
	}

	protected static string Dialog => DialogsSupervisor.activeDialog?.name;

	// Ticks, giving the server and the clock a little real time, until done (at most `seconds` of real time).
	protected static void Until(Func<bool> done, double seconds = 10)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done() && watch.Elapsed.TotalSeconds < seconds) {
			Player.Tick(1);
			Thread.Sleep(2);
		}
		// Checked once more after the loop, so a condition met on the last tick still passes.
		Assert.True(done(), "not reached in time");
	}

	// Waits until the dialog so named is on screen, and for its pop-up.
	protected static void WaitDialog(string name)
	{
		Until(() => Dialog == name);
		Player.Tick(45);
	}

	/// <summary>
	/// Instantiated copies carry the "(Clone)" suffix, so both spellings match.
	/// </summary>
	protected static bool Shown(string name) => Player.Active().Any(g => g.name == name || g.name == name + "(Clone)");

	// The text of the payment alert on screen, or null.
	protected static string Alert() => Player.Active().Select(g => g.GetComponent<AlertPaymentPanel>()).FirstOrDefault(a => a != null)?.label.text;

	// The text shown by the first active object so named.
	protected static string Text(string name)
	{
		GameObject go = Player.Active().First(g => g.name == name);
		// Tries the world-space text first, then the UI text; null when the object has neither.
		return go.GetComponent<TMPro.TextMeshPro>()?.text ?? go.GetComponent<TMPro.TextMeshProUGUI>()?.text;
	}

	protected static List<string> Sent(string actionId) => Player.server.Received(actionId);

	protected static LevelProgressData Progress => LevelManager.GetLevelProgressData();

	// A level as the server's levels config stores it.
	protected static void Level(int num, string json)
	{
		Store.SetLevelJson(num, json.Replace('\'', '"'));
		Store.SetLastLevelsUpdateDate(DateTime.UtcNow);
	}

	// Opens level `num` (of the first block) from its map point and presses play.
	protected static void Play(int num)
	{
		Do("click point " + num, "wait 1");
		WaitDialog("levelStart");
		Do("click play", "wait 2");
	}

	// Starts the player and plays `json` as level 2.
	protected void PlayLevel(string json)
	{
		// Unlocks at least level 2 without lowering a higher unlock already stored.
		Store.SetUnlockedLevel(Math.Max(2, Store.GetUnlockedLevel()));
		Level(2, json);
		Start();
		Play(2);
	}

	// The first chain of n linkable gems (each reachable from the last) found among the gems in the bowl.
	protected static List<GameObject> Chain(int n)
	{
		List<GameObject> gems = GemPool.GetGems(true, "normal", "", true);
		foreach (GameObject g in gems) {
			// Each gem is tried as a start in turn; with n of 1 the first gem is the chain.
			List<GameObject> chain = Extend(new List<GameObject> { g }, n);
			if (chain != null)
				return chain;
		}
		return null;
	}

	static List<GameObject> Extend(List<GameObject> chain, int n)
	{
		if (chain.Count == n)
			return chain;
		GameObject last = chain[chain.Count - 1];
		foreach (GameObject g in GemPool.GetReachableGems(last, 0.65f)) {
			// A new gem must be in the normal stage and matchable with every gem already in the
			// chain, not just the last; a gem is never used twice.
			if (chain.Contains(g) || g.GetComponent<Gem>().stage != "normal" || !chain.All(c => g.GetComponent<Gem>().isMatchabgeWithGem(c.GetComponent<Gem>())))
				continue;
			// Append makes a new list, so when this branch fails the next candidate extends the
			// shorter chain unchanged.
			List<GameObject> longer = Extend(chain.Append(g).ToList(), n);
			if (longer != null)
				return longer;
		}
		return null;
	}

	protected static void Drag(List<GameObject> chain)
	{
		Assert.NotNull(chain);
		Do("drag " + string.Join(" ", chain.Select(g => F(g.transform.position.x) + " " + F(g.transform.position.y))));
	}

	/// <summary>
	/// Invariant culture keeps '.' as the decimal point, whatever the machine's locale.
	/// </summary>
	static string F(float v) => v.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
