// Stand-in for Unity's UnityEngine: GameObject (activation, components, lookup, SendMessage).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal static List<GameObject> all = new List<GameObject>();
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool activeSelf_ = true;
		[NonSerialized] Transform _transform;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(typeof(Transform), name) { }
		public GameObject(string name, params Type[] components) : this(typeof(Transform), name)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(Type transformType, string name)
		{
			this.name = name;
			all.Add(this);
			_transform = (Transform)AddComponentRaw(transformType);
		}

		public static List<GameObject> GetRootObjects() => all.Where(g => g._transform.parentT == null && !g.destroyed).ToList();

		public Transform transform => _transform;
		public GameObject gameObject => this;
		public bool activeSelf => activeSelf_;
		public bool activeInHierarchy => activeSelf_ && (_transform.parentT == null || _transform.parentT.gameObject.activeInHierarchy);
		public bool active { get => activeInHierarchy; set => SetActive(value); }

		public void SetActive(bool value)
		{
			if (activeSelf_ == value) return;
			bool was = activeInHierarchy;
			activeSelf_ = value;
			Engine.ActiveChanged(this, was);
		}

		internal Component AddComponentRaw(Type t)
		{
			var c = (Component)Activator.CreateInstance(t, true);
			c.go = this;
			components.Add(c);
			if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
			return c;
		}

		public Component AddComponent(Type t)
		{
			foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(rc.type) == null) AddComponent(rc.type);
			if (typeof(Transform).IsAssignableFrom(t))
			{
				if (t.IsInstanceOfType(_transform)) return _transform;
				var nt = (Transform)AddComponentRaw(t);
				components.Remove(nt);
				components[components.IndexOf(_transform)] = nt;
				_transform.MoveTo(nt);
				_transform = nt;
				return nt;
			}
			Component c = AddComponentRaw(t);
			if (c is MonoBehaviour mb && activeInHierarchy) Engine.Wake(mb);
			return c;
		}
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component GetComponent(Type t) => components.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.destroyed);
		public T GetComponent<T>() => (T)(object)components.FirstOrDefault(c => c is T && !c.destroyed);
		public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
		public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
		public Component[] GetComponents(Type t) => components.Where(c => t.IsInstanceOfType(c) && !c.destroyed).ToArray();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
			Walk(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) =>
			Walk(includeInactive).SelectMany(g => g.GetComponents(t)).ToArray();
		public T GetComponentInChildren<T>() => Walk(false).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
		public Component GetComponentInChildren(Type t) => Walk(false).Select(g => g.GetComponent(t)).FirstOrDefault(c => c != null);

		internal IEnumerable<GameObject> Walk(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (Transform c in _transform.children.ToArray())
				foreach (GameObject g in c.gameObject.Walk(includeInactive)) yield return g;
		}

		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				string[] parts = name.Trim('/').Split('/', 2);
				foreach (GameObject r in GetRootObjects().Where(g => g.name == parts[0] && g.activeInHierarchy))
				{
					Transform t = parts.Length > 1 ? r._transform.Find(parts[1]) : r._transform;
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return all.FirstOrDefault(g => g.name == name && !g.destroyed && g.activeInHierarchy);
		}
		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) => all.FirstOrDefault(g => g.tag == tag && !g.destroyed && g.activeInHierarchy);
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		/// <summary>
		/// A tag that is not defined gives an empty array here, where Unity throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) => all.Where(g => g.tag == tag && !g.destroyed && g.activeInHierarchy).ToArray();

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool found = false;
			foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToArray())
				if (!mb.destroyed) found |= Engine.Call(mb, methodName, value, true);
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		/// <summary>
		/// The options argument is ignored and a missing receiver is never reported, unlike Unity,
		/// which logs an error when RequireReceiver finds no receiver.
		/// </summary>
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (GameObject g in Walk(false).ToArray()) g.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
		}

		public Rigidbody2D rigidbody2D => GetComponent<Rigidbody2D>();
		public Collider2D collider2D => GetComponent<Collider2D>();
		public Renderer renderer => GetComponent<Renderer>();
		public Camera camera => GetComponent<Camera>();
	}
}
