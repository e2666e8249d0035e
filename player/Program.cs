/*
 * Runs the game from a console. Start reads the command-line flags, starts the local game and
 * picture servers, registers the map and level builders and loads the map. Main then passes each
 * input line to Run. Run acts through the simulated Input and Engine, then runs ten frames so the
 * game reacts before the next command is read. Show prints the active object tree as text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// The start: settings, the server stand-in, the scenes, and a frame loop driven by typed commands.
public static class Player
{
	/// <summary>
	/// Fifty frames a second, so wait multiplies seconds by 50.
	/// </summary>
	public const float Frame = 1f / 50f; // one FixedUpdate a frame, as the game reads clicks there
	public static GameServer.Server server;
	static Facebook.PictureServer pictures;

	public static void Main(string[] args)
	{
		Start(args);
		string line;
		// Lines are echoed with "> " only when input is redirected, so a scripted run's transcript
		// shows each command above its output; empty output prints nothing.
		while ((line = Console.ReadLine()) != null) {
			if (Console.IsInputRedirected)
				Console.WriteLine("> " + line);
			string output = Run(line);
			if (output != "")
				Console.WriteLine(output);
			// For quit, Run has already saved prefs and stopped both servers; at end of input the
			// loop falls through to the same cleanup below.
			if (line.Trim() == "quit")
				return;
		}
		Run("quit");
	}

	public static void Start(string[] args)
	{
		// Without --web the game runs as a 720 by 1280 portrait phone; with it, as a 1024 by 768
		// web window.
		GLOBALS.IsMobileScreen = !args.Contains("--web");
		Session.isFBCanvas = !GLOBALS.IsMobileScreen; // the web variant is the Facebook canvas app
		int deepLink = Array.IndexOf(args, "--deeplink");
		// --deeplink, --prefs and --note each take the next argument as their value.
		FB.deepLink = deepLink < 0 ? null : args[deepLink + 1];
		Screen.width = GLOBALS.IsMobileScreen ? 720 : 1024; // a portrait phone, or a landscape browser window
		Screen.height = GLOBALS.IsMobileScreen ? 1280 : 768;
		int prefs = Array.IndexOf(args, "--prefs");
		// Without --prefs, the prefs file is a temp file named with the process id, so each
		// process gets its own.
		PlayerPrefs.filePath = prefs < 0 ? Path.Combine(Path.GetTempPath(), "linkfruits-" + Environment.ProcessId + ".prefs") : Path.GetFullPath(args[prefs + 1]);
		// Start may run more than once: any earlier server and picture server are stopped before
		// new ones are made.
		server?.Stop();
		server = new GameServer.Server();
		int note = Array.IndexOf(args, "--note");
		if (note >= 0)
			server.externalNoteFile = Path.GetFullPath(args[note + 1]);
		// The URLs the servers return replace the GLOBALS defaults before any scene loads.
		GLOBALS.backboneURL = server.Start();
		pictures?.Stop();
		pictures = new Facebook.PictureServer();
		GLOBALS.fbPictureURL = pictures.Start();
		Scenes.Register(Session.mapSceneName, MapScene.Build);
		Scenes.Register(Session.levelSceneName, LevelScene.Build);
		Application.LoadLevel(Session.mapSceneName);
		Tick(10);
	}

	public static void Tick(int frames)
	{
		for (int i = 0; i < frames; i++)
			Engine.Tick(Frame);
	}

	// Runs one command; returns what it prints.
	public static string Run(string command)
	{
		// A null separator array splits on any whitespace; blank lines and lines starting with #
		// do nothing.
		string[] a = command.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (a.Length == 0 || a[0].StartsWith("#"))
			return "";
		try {
			string output = "";
			switch (a[0]) {
				// The optional count is 1-based: "click level3 2" clicks the second active object
				// named level3.
				case "click": output = Click(a[1], a.Length > 2 ? int.Parse(a[2]) : 1); break;
				case "drag": Drag(a.Skip(1).Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray()); break;
				case "key": Input.PressKey(Enum.Parse<KeyCode>(a[1], true)); break;
				case "screen": Screen.width = int.Parse(a[1]); Screen.height = int.Parse(a[2]); break;
				// Seconds become frames at 50 a second, rounded: "wait 0.5" runs 25 frames, then
				// the usual ten more.
				case "wait": Tick((int)Math.Round(double.Parse(a[1], CultureInfo.InvariantCulture) * 50)); break;
				// show returns at once, with no extra frames.
				case "show": return Show(a.Length > 1 ? a[1] : null);
				case "quit":
					PlayerPrefs.Save();
					server.Stop();
					pictures.Stop();
					return "";
				default: return "unknown command: " + a[0];
			}
			Tick(10);
			return output;
		} catch (Exception e) {
			return "error: " + e.Message;
		}
	}

	static IEnumerable<GameObject> Tree(GameObject go)
	{
		// Depth-first, parent before children; an inactive child is skipped with its whole
		// subtree.
		return go.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).SelectMany(t => Tree(t.gameObject)).Prepend(go);
	}

	public static IEnumerable<GameObject> Active()
	{
		return GameObject.GetRootObjects().Where(g => g.activeSelf).SelectMany(Tree);
	}

	static Vector3 ScreenOf(Vector3 world)
	{
		return Camera.main.WorldToScreenPoint(world);
	}

	// The first (or n-th) active object so named: a uGUI Button is clicked, anything else gets the mouse messages.
	static string Click(string name, int n)
	{
		// Also matches Unity's "(Clone)" suffix on instantiated copies; the count follows Active's
		// order, roots first, then depth-first.
		GameObject go = Active().Where(g => g.name == name || g.name == name + "(Clone)").Skip(n - 1).FirstOrDefault();
		if (go == null)
			return "no active object " + name;
		Button button = go.GetComponent<Button>();
		// A non-interactable Button is a silent no-op.
		if (button != null) {
			if (button.interactable)
				button.onClick.Invoke();
			return "";
		}
		// The mouse is held at the object's screen point for two frames between down and up, so
		// code polling Input in FixedUpdate sees it pressed.
		Vector3 p = ScreenOf(go.transform.position);
		Input.SetMouse(p, true);
		go.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
		Tick(2);
		Input.SetMouse(p, false);
		go.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
		return "";
	}

	// Press at the first world point, move through the others a few frames each, release.
	static void Drag(float[] xy)
	{
		// Points come as world x y pairs; "drag 1 1 2 1" presses at (1, 1), moves a third, two
		// thirds and all the way to (2, 1) one frame each, then releases. A trailing odd value is
		// ignored.
		Vector3 last = ScreenOf(new Vector3(xy[0], xy[1], 0f));
		Input.SetMouse(last, true);
		Tick(2);
		for (int i = 2; i + 1 < xy.Length; i += 2) {
			Vector3 next = ScreenOf(new Vector3(xy[i], xy[i + 1], 0f));
			for (int s = 1; s <= 3; s++) {
				Input.SetMouse(Vector3.Lerp(last, next, s / 3f), true);
				Tick(1);
			}
			last = next;
		}
		Input.SetMouse(last, false);
	}

	// The renderer's stand-in: active objects as a tree with world position and text.
	public static string Show(string filter)
	{
		StringBuilder sb = new StringBuilder();
		foreach (GameObject root in GameObject.GetRootObjects().Where(g => g.activeSelf))
			Show(root, 0, filter, sb);
		return sb.ToString().TrimEnd();
	}

	static void Show(GameObject go, int depth, string filter, StringBuilder sb)
	{
		// A non-matching object is not printed, but its active children are searched at the same
		// depth; a match prints its whole active subtree with the filter dropped.
		if (filter != null && !go.name.Contains(filter)) {
			foreach (Transform t in go.transform)
				if (t.gameObject.activeSelf)
					Show(t.gameObject, depth, filter, sb);
			return;
		}
		Vector3 p = go.transform.position;
		// Two spaces of indent a level, then name and world x, y rounded to two places.
		sb.Append(new string(' ', depth * 2)).Append(go.name).Append(" (").Append(Round(p.x)).Append(", ").Append(Round(p.y)).Append(')');
		string text = Text(go);
		if (text != null)
			sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
		string art = go.GetComponent<SpriteRenderer>()?.sprite?.name;
		if (!string.IsNullOrEmpty(art))
			sb.Append(" [").Append(art).Append(']');
		sb.Append('\n');
		foreach (Transform t in go.transform)
			if (t.gameObject.activeSelf)
				Show(t.gameObject, depth + 1, null, sb);
	}

	static string Round(float v)
	{
		// The invariant culture keeps a dot as the decimal separator in any locale.
		return Math.Round(v, 2).ToString(CultureInfo.InvariantCulture);
	}

	static string Text(GameObject go)
	{
		// The first text component found wins, in this order.
		return go.GetComponent<TextMeshPro>()?.text ?? go.GetComponent<TextMeshProUGUI>()?.text
			?? go.GetComponent<Text>()?.text ?? go.GetComponent<TextMesh>()?.text;
	}
}
