// Stand-in for Unity's UnityEngine: Component, Behaviour, Transform, RectTransform, CanvasGroup.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public override string name { get => go.name; set => go.name = value; }
		public string tag { get => go.tag; set => go.tag = value; }
		public Component GetComponent(Type t) => go.GetComponent(t);
		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(string type) => go.GetComponent(type);
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
		public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, null, options);
		public void BroadcastMessage(string methodName, object value = null) => go.BroadcastMessage(methodName, value);
		public Rigidbody2D rigidbody2D => go.rigidbody2D;
		public Collider2D collider2D => go.collider2D;
		public Renderer renderer => go.renderer;
		public Camera camera => go.camera;
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (this is MonoBehaviour mb && mb.awoken && go.activeInHierarchy && !mb.dying)
					Engine.Call(mb, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parentT;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		internal Vector3 localPosition_ = Vector3.zero;
		internal Quaternion localRotation_ = Quaternion.identity;
		internal Vector3 localScale_ = Vector3.one;

		public virtual Vector3 localPosition { get => localPosition_; set => localPosition_ = value; }
		public Quaternion localRotation { get => localRotation_; set => localRotation_ = value; }
		public Vector3 localScale { get => localScale_; set => localScale_ = value; }
		public Vector3 localEulerAngles { get => localRotation_.eulerAngles; set => localRotation_ = Quaternion.Euler(value); }

		public Vector3 position
		{
			get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
			set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => parentT == null ? localRotation_ : parentT.rotation * localRotation_;
			set => localRotation_ = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => parentT == null ? localScale_ : Vector3.Scale(parentT.lossyScale, localScale_);
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 right => rotation * Vector3.right;

		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
			return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
		}
		static float Div(float a, float b) => b == 0 ? 0 : a / b;

		public Transform parent { get => parentT; set => SetParent(value, true); }
		public Transform root => parentT == null ? this : parentT.root;
		public int childCount => children.Count;
		public Transform GetChild(int i) => children[i];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentT) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool was = go.activeInHierarchy;
			parentT?.children.Remove(this);
			parentT = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale_ = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Engine.ActiveChanged(go, was);
		}

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.Find(c => c.name == part && !c.destroyed);
				if (t == null) return null;
			}
			return t;
		}

		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
		public void Translate(Vector3 v, Space space = Space.Self) => position += space == Space.Self ? rotation * v : v;
		public void Rotate(Vector3 euler) => localRotation_ = localRotation_ * Quaternion.Euler(euler);

		internal void MoveTo(Transform t)
		{
			t.parentT = parentT;
			t.children = children;
			t.localPosition_ = localPosition_;
			t.localRotation_ = localRotation_;
			t.localScale_ = localScale_;
			if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = t;
			foreach (Transform c in children) c.parentT = t;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100, 100);
		/// <summary>
		/// anchoredPosition is simply the local position, whatever the anchors. Unity measures it
		/// from the anchor reference point, so the two agree only when anchors and pivots are
		/// centered.
		/// </summary>
		public Vector2 anchoredPosition { get => localPosition_; set => localPosition_ = new Vector3(value.x, value.y, localPosition_.z); }
		// The parent's size between the anchors plus sizeDelta; a root one (a canvas) has the screen's.
		Vector2 Size => parentT is RectTransform p ? new Vector2(p.Size.x * (anchorMax.x - anchorMin.x), p.Size.y * (anchorMax.y - anchorMin.y)) + sizeDelta : new Vector2(Screen.width, Screen.height);
		/// <summary>
		/// There is no pivot, so the rect is always centered on the transform, as Unity's is only
		/// for a pivot of (0.5, 0.5).
		/// </summary>
		public Rect rect { get { Vector2 size = Size; return new Rect(-size.x / 2, -size.y / 2, size.x, size.y); } }
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}
}
