// Stand-in for Unity's UnityEngine: the player loop the host drives (Engine.Tick), messages, lifecycle, coroutines, destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static event Action<float> tweenStep;
		public static event Action onReset;

		internal static bool inTick;
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<(Object obj, float time)> pendingDestroys = new List<(Object, float)>();
		internal static HashSet<GameObject> keptOnLoad = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);
		static float fixedTime;

		public static void Tick(float dt)
		{
			inTick = true;
			try
			{
				Time.unscaledDeltaTime = dt;
				// Unlike Unity, deltaTime is not clamped to Time.maximumDeltaTime, so one long
				// Tick passes its whole scaled dt to Update, coroutines and tweenStep.
				Time.deltaTime = dt * Time.timeScale;
				Time.time += Time.deltaTime;
				Time.frameCount++;
				Input.BeginFrame();
				RunStarts();
				float frameDelta = Time.deltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				// Catch-up is capped at 20 fixed steps per Tick, and the next step throws away any
				// remaining backlog; Unity bounds catch-up through Time.maximumDeltaTime instead.
				// Example: with fixedDeltaTime 0.02 and a first Tick of 1, there are 20
				// FixedUpdates, fixedTime reaches 0.4, and then it jumps to 1.
				for (int n = 0; fixedTime + Time.fixedDeltaTime <= Time.time && n < 20; n++)
				{
					fixedTime += Time.fixedDeltaTime;
					CallAll("FixedUpdate");
					Physics2D.Step(Time.fixedDeltaTime);
				}
				if (Time.time - fixedTime > Time.fixedDeltaTime) fixedTime = Time.time;
				Time.deltaTime = frameDelta;
				RunStarts();
				CallAll("Update");
				StepCoroutines();
				try { tweenStep?.Invoke(Time.deltaTime); }
				catch (Exception e) { Debug.LogError(e.ToString()); }
				CallAll("LateUpdate");
				var due = pendingDestroys;
				pendingDestroys = new List<(Object, float)>();
				foreach (var p in due)
					if (p.time <= Time.time) DestroyNow(p.obj); else pendingDestroys.Add(p);
			}
			finally { inTick = false; }
			if (Application.pendingLevel != null) Application.DoLoad();
		}

		public static void Reset()
		{
			inTick = false;
			foreach (GameObject go in GameObject.GetRootObjects()) DestroyNow(go);
			GameObject.all.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroys.Clear();
			keptOnLoad.Clear();
			Application.pendingLevel = null;
			Application.loadedLevelName = "";
			Time.time = Time.deltaTime = 0f;
			Time.frameCount = 0;
			fixedTime = 0f;
			Input.Reset();
			Physics2D.Reset();
			onReset?.Invoke();
		}

		static void RunStarts()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.awoken && !mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy)
				{
					mb.started = true;
					Call(mb, "Start");
				}
		}

		static void CallAll(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy && FindMethod(mb.GetType(), message, false) != null)
					Call(mb, message);
		}

		// ---- messages ----
		static readonly Dictionary<(Type, string, bool), MethodInfo> methodCache = new Dictionary<(Type, string, bool), MethodInfo>();

		internal static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			if (methodCache.TryGetValue((type, name, withArg), out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
			{
				var ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
					.OrderBy(m => m.GetParameters().Length == (withArg ? 1 : 0) ? 0 : 1);
				found = ms.FirstOrDefault();
			}
			return methodCache[(type, name, withArg)] = found;
		}

		internal static bool Call(MonoBehaviour mb, string name, object arg = null, bool withArg = false)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, withArg);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null
				: new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			try
			{
				if (m.Invoke(mb, args) is IEnumerator routine) StartCoroutine(mb, routine, null);
			}
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException.ToString()); }
			catch (ArgumentException e) { Debug.LogError("Failed to call " + name + " of " + mb.GetType().Name + ": " + e.Message); }
			return true;
		}

		// ---- lifecycle ----
		internal static void Wake(MonoBehaviour mb)
		{
			mb.awoken = true;
			Call(mb, "Awake");
			if (mb.enabled && !mb.destroyed && !mb.dying && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
		}

		internal static void ActiveChanged(GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (!was && now) Activate(go);
			else if (was && !now) Deactivate(go);
		}

		static void Activate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (!go.activeInHierarchy || go.dying) return;
				if (c is MonoBehaviour mb && !mb.destroyed)
				{
					if (!mb.awoken) Wake(mb);
					else if (mb.enabled) Call(mb, "OnEnable");
				}
			}
			foreach (Transform t in go.transform.children.ToArray())
				if (t.gameObject.activeSelf && !t.destroyed && go.activeInHierarchy) Activate(t.gameObject);
		}

		static void Deactivate(GameObject go)
		{
			foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
			{
				if (mb.awoken && mb.enabled && !mb.destroyed) Call(mb, "OnDisable");
				StopCoroutines(mb);
			}
			foreach (Transform t in go.transform.children.ToArray())
				if (t.gameObject.activeSelf) Deactivate(t.gameObject);
		}

		// ---- destroy ----
		internal static void DestroyNow(Object o)
		{
			if (o.destroyed || o.dying) return;
			if (o is GameObject go)
			{
				Kill(go, go.activeInHierarchy);
				go.transform.parentT?.children.RemoveAll(t => ReferenceEquals(t, go.transform));
				GameObject.all.RemoveAll(g => g.destroyed);
				behaviours.RemoveAll(b => b.destroyed);
			}
			else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted.");
			else if (o is Component c)
			{
				KillComponent(c, c.gameObject.activeInHierarchy, true);
				c.gameObject.components.RemoveAll(x => ReferenceEquals(x, c));
				behaviours.RemoveAll(b => b.destroyed);
			}
			else o.destroyed = true;
		}

		static void Kill(GameObject go, bool active)
		{
			go.dying = true;
			foreach (Component c in go.components) c.dying = true;
			var mbs = go.components.OfType<MonoBehaviour>().ToArray();
			foreach (MonoBehaviour mb in mbs) if (active && mb.awoken && mb.enabled) Call(mb, "OnDisable");
			foreach (Transform t in go.transform.children.ToArray()) Kill(t.gameObject, active && t.gameObject.activeSelf);
			foreach (Component c in go.components.ToArray()) KillComponent(c, false, false);
			go.destroyed = true;
			keptOnLoad.Remove(go);
		}

		static void KillComponent(Component c, bool active, bool disable)
		{
			c.dying = true;
			if (c is MonoBehaviour mb)
			{
				if (disable && active && mb.awoken && mb.enabled) Call(mb, "OnDisable");
				if (mb.awoken) Call(mb, "OnDestroy");
				StopCoroutines(mb);
			}
			c.destroyed = true;
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (!mb.gameObject.activeInHierarchy || mb.destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = mb, routine = routine, methodName = methodName };
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour mb)
		{
			foreach (Coroutine c in coroutines) if (ReferenceEquals(c.owner, mb)) c.done = true;
		}

		static void Step(Coroutine c)
		{
			while (true)
			{
				bool more;
				try { more = c.routine.MoveNext(); }
				catch (Exception e) { Debug.LogError(e.ToString()); more = false; }
				if (!more || c.done)
				{
					c.done = true;
					foreach (Coroutine waiter in coroutines.Where(x => x.waitOn == c && !x.done && x.resumeFrame <= Time.frameCount).ToList()) Step(waiter);
					return;
				}
				object y = c.routine.Current;
				c.waitOn = null;
				c.resumeTime = 0f;
				c.resumeFrame = Time.frameCount + 1;
				if (y is Coroutine inner && inner.done) continue;
				if (y is WaitForSeconds w) c.resumeTime = Time.time + w.seconds;
				else if (y is Coroutine || y is WWW) c.waitOn = y;
				return;
			}
		}

		static void StepCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
				if (Time.frameCount < c.resumeFrame || Time.time < c.resumeTime) continue;
				if (c.waitOn is Coroutine inner && !inner.done || c.waitOn is WWW www && !www.isDone) continue;
				Step(c);
			}
			coroutines.RemoveAll(c => c.done);
		}
	}
}
