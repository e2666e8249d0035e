// Stand-in for Unity's UnityEngine: Object (null semantics, Instantiate with serialized-field copy, Destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] string _name = "";
		[NonSerialized] internal bool destroyed, dying;

		public virtual string name { get => _name; set => _name = value; }
		public override string ToString() => name + " (" + GetType().FullName + ")";

		static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
		public static implicit operator bool(Object o) => Alive(o);
		public static bool operator ==(Object a, Object b) => !Alive(a) && !Alive(b) || ReferenceEquals(a, b) && Alive(a);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && !Alive(this);
		public override int GetHashCode() => base.GetHashCode();

		public static Object Instantiate(Object original) => Clone(original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (!Alive(obj)) return;
			// When there is no delay and no tick is running, the object is destroyed before this
			// call returns. Unity always delays destruction until after the current Update loop.
			if (!Engine.inTick && t <= 0f) Engine.DestroyNow(obj);
			else Engine.pendingDestroys.Add((obj, Time.time + t));
		}
		public static void DestroyImmediate(Object obj) { if (Alive(obj)) Engine.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) Engine.keptOnLoad.Add(go.transform.root.gameObject);
		}

		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		/// <summary>
		/// Only components are searched, so asking for typeof(GameObject) gives an empty array
		/// here. Unity also returns active GameObjects for that type.
		/// </summary>
		public static Object[] FindObjectsOfType(Type type) =>
			GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components)
				.Where(c => type.IsInstanceOfType(c) && !c.destroyed).Cast<Object>().ToArray();

		// ---- Instantiate: a new hierarchy, fields copied as Unity's serializer would ----
		static Object Clone(Object original, Vector3? pos, Quaternion? rot)
		{
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			// An object that is neither a GameObject nor a Component gets a shallow copy of every
			// field, non-serialized ones included, and shares whatever those fields refer to.
			// Unity copies only the serialized fields and duplicates nested serializable data.
			if (src == null) { Object o = (Object)original.MemberwiseClone(); o.destroyed = false; return o; }
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CloneTree(src, map);
			foreach (var pair in map.ToList())
				if (pair.Key is Component c) CopyFields(c, pair.Value, map, 0);
			copy.name = src.name + "(Clone)";
			copy.transform.position = pos ?? src.transform.position;
			copy.transform.rotation = rot ?? src.transform.rotation;
			if (src.activeSelf) copy.SetActive(true);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.transform.GetType(), src.name);
			go.activeSelf_ = false;
			go.tag = src.tag;
			go.layer = src.layer;
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (Component c in src.components)
				if (!(c is Transform) && !c.destroyed) map[c] = go.AddComponentRaw(c.GetType());
			foreach (Transform child in src.transform.children)
			{
				if (child.destroyed) continue;
				GameObject cc = CloneTree(child.gameObject, map);
				cc.transform.parentT = go.transform;
				go.transform.children.Add(cc.transform);
				cc.activeSelf_ = child.gameObject.activeSelf;
			}
			return go;
		}

		static bool FromStubs(Type t) => t.Assembly == typeof(Object).Assembly;

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.IsValueType && FromStubs(t)) return true;
			string an = t.Assembly.GetName().Name;
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType
				&& !an.StartsWith("System") && an != "mscorlib" && !typeof(Delegate).IsAssignableFrom(t);
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool stub = FromStubs(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || !stub && f.IsInitOnly) continue;
					if (!stub && (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType))) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
				}
			}
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
			if (v is Delegate d)
			{
				Delegate r = null;
				foreach (Delegate one in d.GetInvocationList())
					r = Delegate.Combine(r, one.Target is Object to && map.TryGetValue(to, out Object mt)
						? Delegate.CreateDelegate(one.GetType(), mt, one.Method) : one);
				return r;
			}
			if (depth > 7) return null;
			if (v is Array a)
			{
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList nl = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) nl.Add(CopyValue(e, map, depth + 1));
				return nl;
			}
			if (!FromStubs(t) && !Serializable(t)) return v;
			object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
				? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(v, n, map, depth + 1);
			return n;
		}
	}
}
