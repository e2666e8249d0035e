// Stand-in for Unity's UnityEngine: Time, Screen, Camera, Application, PlayerPrefs, Resources, Debug, WWW, art holders, attributes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
	}

	public static class Screen
	{
		public static int width { get; set; } = 1024;
		public static int height { get; set; } = 768;
		public static float dpi { get; set; } = 96f;
	}

	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float aspect => (float)Screen.width / Screen.height;

		public static Camera main => GameObject.all.Where(g => g.tag == "MainCamera" && !g.destroyed && g.activeInHierarchy)
			.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

		float UnitsPerPixel => 2f * orthographicSize / Screen.height;
		/// <summary>
		/// This always maps as an unrotated orthographic camera, whatever orthographic and the
		/// transform's rotation say, while Unity uses the camera's full projection. With size 5 and
		/// height 768, a pixel is 10/768 world units, so the screen centre (512, 384) lands on the
		/// camera's x and y.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 c = transform.position;
			return new Vector3((w.x - c.x) / UnitsPerPixel + Screen.width / 2f, (w.y - c.y) / UnitsPerPixel + Screen.height / 2f, w.z - c.z);
		}
		public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.forward);
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		internal static Application.LogCallback callback;
		static void Write(string kind, object message, LogType type)
		{
			string text = message?.ToString() ?? "Null";
			Console.Error.WriteLine(kind + text);
			// Unity hands the log callback the stack trace, but this stub always passes an empty
			// string.
			callback?.Invoke(text, "", type);
		}
		public static void Log(object message) => Write("", message, LogType.Log);
		public static void LogWarning(object message) => Write("Warning: ", message, LogType.Warning);
		public static void LogError(object message) => Write("Error: ", message, LogType.Error);
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static string pendingLevel;
		public static string loadedLevelName { get; internal set; } = "";
		public static string absoluteURL => "";

		public static void RegisterScene(string name, Action build) => scenes[name] = build;
		public static void RegisterLogCallback(LogCallback handler) => Debug.callback = handler;
		/// <summary>
		/// OpenURL and ExternalEval only log in this stub, and absoluteURL is always empty; Unity
		/// opens the page or runs the script in the hosting page.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
		public static void ExternalEval(string script) => Debug.Log("ExternalEval: " + script);

		public static void LoadLevel(string name)
		{
			pendingLevel = name;
			// Outside a tick the level loads at once, while Unity loads it only at the end of the
			// frame.
			if (!Engine.inTick) DoLoad();
		}

		internal static void DoLoad()
		{
			string name = pendingLevel;
			pendingLevel = null;
			foreach (GameObject root in GameObject.GetRootObjects())
				if (!Engine.keptOnLoad.Contains(root)) Engine.DestroyNow(root);
			// Unity keeps the current scene when the level name is unknown, but here every root
			// not kept on load is already destroyed before the error is logged.
			if (!scenes.TryGetValue(name, out Action build)) { Debug.LogError("Level '" + name + "' couldn't be loaded"); return; }
			loadedLevelName = name;
			build();
		}
	}

	public static class PlayerPrefs
	{
		static string path = Path.Combine(Path.GetTempPath(), "unity-playerprefs.json");
		static Dictionary<string, JsonElement> prefs;
		static bool saveAtExit;
		public static string filePath { get => path; set { path = value; prefs = null; } }

		static Dictionary<string, JsonElement> Prefs
		{
			get
			{
				if (prefs != null) return prefs;
				prefs = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) : new Dictionary<string, JsonElement>();
				if (!saveAtExit) AppDomain.CurrentDomain.ProcessExit += (s, e) => Save();
				saveAtExit = true;
				return prefs;
			}
		}
		static void Set(string key, object v) => Prefs[key] = JsonSerializer.SerializeToElement(v);

		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value);
		public static int GetInt(string key, int defaultValue = 0) =>
			Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int i) ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) =>
			Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
		public static string GetString(string key, string defaultValue = "") =>
			Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static void DeleteKey(string key) => Prefs.Remove(key);
		public static void DeleteAll() => Prefs.Clear();
		public static void Save()
		{
			if (prefs != null) File.WriteAllText(path, JsonSerializer.Serialize(prefs));
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
		public byte[] bytes { get; internal set; }
	}

	public static class Resources
	{
		/// <summary>
		/// Every file found comes back as a TextAsset holding its bytes and UTF-8 text, so
		/// Load&lt;T&gt; for any other type gives null. Unity gives a texture, prefab or other
		/// asset by the file's type.
		/// </summary>
		public static Object Load(string path)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string dir = Path.GetDirectoryName(file);
			if (!File.Exists(file))
				file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(file) + ".*").FirstOrDefault() : null;
			if (file == null) return null;
			byte[] bytes = File.ReadAllBytes(file);
			return new TextAsset { name = Path.GetFileNameWithoutExtension(file), bytes = bytes, text = Encoding.UTF8.GetString(bytes) };
		}
		public static T Load<T>(string path) where T : Object => Load(path) as T;
	}

	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? ""))));
	}

	public sealed class WWW : IDisposable
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
		readonly Task task;
		readonly HttpRequestMessage request;
		public string url { get; }
		public string error { get; private set; }
		public byte[] bytes { get; private set; } = new byte[0];
		public bool isDone => task.IsCompleted;
		public string text => Encoding.UTF8.GetString(bytes);

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null)
			{
				req.Content = new ByteArrayContent(postData);
				req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			}
			foreach (var h in headers ?? new Dictionary<string, string>())
				if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
				{
					req.Content.Headers.Remove(h.Key);
					req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			request = req;
			task = Run(req);
		}

		// releases the request and its posted content (an unfinished request ends with an error)
		public void Dispose() => request.Dispose();

		async Task Run(HttpRequestMessage req)
		{
			try
			{
				using HttpResponseMessage res = await http.SendAsync(req).ConfigureAwait(false);
				byte[] body = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				if (!res.IsSuccessStatusCode) error = (int)res.StatusCode + " " + res.ReasonPhrase;
				bytes = body;
			}
			catch (Exception e) { error = e.InnerException?.Message ?? e.Message; }
		}

		// blank art: PNG size read from its header, else 8x8
		public Texture2D texture
		{
			get
			{
				byte[] b = bytes;
				if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
					return new Texture2D(b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23]);
				return new Texture2D(8, 8);
			}
		}
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Sprite : Object
	{
		public Rect rect { get; private set; }
		public Texture2D texture { get; private set; }
		public Vector2 pivot { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
	}

	public class Material : Object
	{
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		public Material(Material source) { color = source.color; mainTexture = source.mainTexture; }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class MeshRenderer : Renderer { }

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
	}

	public static class Social
	{
		public static void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute
	{
		public readonly float min, max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type type;
		public RequireComponent(Type type) { this.type = type; }
	}
}
