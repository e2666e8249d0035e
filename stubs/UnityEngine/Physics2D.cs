// Stand-in for Unity's UnityEngine: plain 2D physics (gravity, circle/box push-apart, settling, contact messages, point/ray queries).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode2D { Force, Impulse }

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		/// <summary>
		/// Step never reads angularVelocity or fixedAngle, so bodies keep their rotation, unlike
		/// Unity, which turns a body by its angular velocity.
		/// </summary>
		public float angularVelocity;
		public float gravityScale = 1f, mass = 1f, drag;
		public bool fixedAngle;
		bool kinematic;
		[NonSerialized] internal Vector2 force;
		public bool isKinematic { get => kinematic; set { kinematic = value; if (value) velocity = Vector2.zero; } }
		public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force) { if (mode == ForceMode2D.Impulse) velocity += f / mass; else force += f; }
	}

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 center;
		public Vector2 offset { get => center; set => center = value; }
		public Rigidbody2D attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
					if (t.GetComponent<Rigidbody2D>() is Rigidbody2D rb) return rb;
				return null;
			}
		}
	}

	public class CircleCollider2D : Collider2D { public float radius = 0.5f; }
	public class BoxCollider2D : Collider2D { public Vector2 size = Vector2.one; }

	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
		public Rigidbody2D rigidbody => collider.attachedRigidbody;
		public GameObject gameObject => collider.gameObject;
		public Transform transform => collider.transform;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point, normal;
		public float distance, fraction;
		public Rigidbody2D rigidbody => collider?.attachedRigidbody;
		public Transform transform => collider?.transform;
		public static implicit operator bool(RaycastHit2D h) => h.collider != null;
	}

	public static class Physics2D
	{
		public static Vector2 gravity = new Vector2(0f, -9.81f);
		static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
		static Dictionary<(Collider2D, Collider2D), (float, float)> warm = new Dictionary<(Collider2D, Collider2D), (float, float)>();

		internal static void Reset()
		{
			contacts.Clear();
			warm.Clear();
		}

		class Shape
		{
			public Collider2D col;
			public Rigidbody2D body;
			public bool dyn, circle;
			public Vector2 c, half;
			public float r, angle;
			public float w => dyn ? 1f / Mathf.Max(body.mass, 1e-4f) : 0f;
		}

		static List<Shape> Shapes()
		{
			var list = new List<Shape>();
			foreach (GameObject go in GameObject.all)
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component comp in go.components)
				{
					if (!(comp is Collider2D col) || !col.enabled || col.destroyed) continue;
					Transform t = col.transform;
					Vector3 ls = t.lossyScale;
					var s = new Shape { col = col, body = col.attachedRigidbody, c = t.TransformPoint(col.center) };
					s.dyn = s.body != null && !s.body.isKinematic;
					if (col is CircleCollider2D cc) { s.circle = true; s.r = cc.radius * Mathf.Max(Math.Abs(ls.x), Math.Abs(ls.y)); }
					else if (col is BoxCollider2D bc)
					{
						s.half = new Vector2(bc.size.x * Math.Abs(ls.x), bc.size.y * Math.Abs(ls.y)) / 2f;
						s.angle = t.rotation.eulerAngles.z * Mathf.Deg2Rad;
					}
					list.Add(s);
				}
			}
			return list;
		}

		static Vector2 Rot(Vector2 v, float a)
		{
			float cs = (float)Math.Cos(a), sn = (float)Math.Sin(a);
			return new Vector2(v.x * cs - v.y * sn, v.x * sn + v.y * cs);
		}

		// normal points from a to b; returns penetration depth (<= 0: apart)
		static float Overlap(Shape a, Shape b, out Vector2 n)
		{
			if (a.circle && b.circle)
			{
				Vector2 d = b.c - a.c;
				float dist = d.magnitude;
				n = dist > 1e-6f ? d / dist : new Vector2(0, 1);
				return a.r + b.r - dist;
			}
			if (!a.circle && b.circle) { float p = Overlap(b, a, out n); n = -n; return p; }
			if (a.circle)
			{
				Vector2 p = Rot(a.c - b.c, -b.angle);
				Vector2 q = new Vector2(Mathf.Clamp(p.x, -b.half.x, b.half.x), Mathf.Clamp(p.y, -b.half.y, b.half.y));
				float pen;
				Vector2 outN;
				if (q == p)
				{
					float dx = b.half.x - Math.Abs(p.x), dy = b.half.y - Math.Abs(p.y);
					if (dx < dy) { outN = new Vector2(Math.Sign(p.x) == 0 ? 1 : Math.Sign(p.x), 0); pen = a.r + dx; }
					else { outN = new Vector2(0, Math.Sign(p.y) == 0 ? 1 : Math.Sign(p.y)); pen = a.r + dy; }
				}
				else
				{
					Vector2 d = p - q;
					float dist = d.magnitude;
					outN = d / dist;
					pen = a.r - dist;
				}
				n = -Rot(outN, b.angle);
				return pen;
			}
			// Two boxes are compared as axis-aligned, with their angles ignored, so rotated boxes
			// collide by their unrotated extents here. Unity collides them as rotated.
			Vector2 dd = b.c - a.c;
			float ox = a.half.x + b.half.x - Math.Abs(dd.x), oy = a.half.y + b.half.y - Math.Abs(dd.y);
			if (ox < oy) { n = new Vector2(dd.x < 0 ? -1 : 1, 0); return Math.Min(ox, oy); }
			n = new Vector2(0, dd.y < 0 ? -1 : 1);
			return Math.Min(ox, oy);
		}

		static bool Solid(Shape a, Shape b) => (a.dyn || b.dyn) && !a.col.isTrigger && !b.col.isTrigger && !ReferenceEquals(a.body ?? (object)a, b.body ?? (object)b);

		internal static void Step(float dt)
		{
			List<Shape> shapes = Shapes();
			var bodies = new List<Rigidbody2D>();
			foreach (GameObject go in GameObject.all)
				if (go.activeInHierarchy && !go.destroyed && go.GetComponent<Rigidbody2D>() is Rigidbody2D rb && !rb.isKinematic) bodies.Add(rb);
			foreach (Rigidbody2D b in bodies)
			{
				b.velocity += (gravity * b.gravityScale + b.force / Mathf.Max(b.mass, 1e-4f)) * dt;
				b.velocity *= 1f / (1f + b.drag * dt);
				b.force = Vector2.zero;
			}

			var pairs = new List<(Shape a, Shape b)>();
			for (int i = 0; i < shapes.Count; i++)
				for (int j = i + 1; j < shapes.Count; j++)
				{
					Shape a = shapes[i], b = shapes[j];
					float reach = Bound(a) + Bound(b) + 0.1f + ((a.dyn ? a.body.velocity.magnitude : 0) + (b.dyn ? b.body.velocity.magnitude : 0)) * dt;
					if (Solid(a, b) && (a.c - b.c).sqrMagnitude < reach * reach) pairs.Add((a, b));
				}

			var touching = new List<(Shape a, Shape b, Vector2 n, float gap)>();
			foreach (var (a, b) in pairs)
			{
				float pen = Overlap(a, b, out Vector2 n);
				if (pen > -0.05f) touching.Add((a, b, n, Math.Max(-pen, 0f) / dt));
			}
			// sequential impulses, no bounce; a Coulomb-like tangential damping (0.4, Unity's default friction) lets piles come to rest;
			// a circle against a box has none, as it would roll down the box (there is no rotation model)
			var jn = new float[touching.Count];
			var jt = new float[touching.Count];
			var nextWarm = new Dictionary<(Collider2D, Collider2D), (float, float)>();
			for (int k = 0; k < touching.Count; k++)
				if (warm.TryGetValue((touching[k].a.col, touching[k].b.col), out var last))
				{
					(jn[k], jt[k]) = last;
					Vector2 n = touching[k].n;
					Apply(touching[k].a, touching[k].b, n * jn[k] + new Vector2(-n.y, n.x) * jt[k]);
				}
			for (int it = 0; it < 20; it++)
				for (int k = 0; k < touching.Count; k++)
				{
					var (a, b, n, gap) = touching[k];
					Vector2 t = new Vector2(-n.y, n.x);
					float w = a.w + b.w, dj = -(Vector2.Dot(Rel(a, b), n) + gap) / w, old = jn[k];
					jn[k] = Math.Max(old + dj, 0f);
					Apply(a, b, n * (jn[k] - old));
					float dt2 = -Vector2.Dot(Rel(a, b), t) / w, oldT = jt[k], max = (a.circle == b.circle ? 0.4f : 0f) * jn[k];
					jt[k] = Mathf.Clamp(oldT + dt2, -max, max);
					Apply(a, b, t * (jt[k] - oldT));
				}
			for (int k = 0; k < touching.Count; k++) nextWarm[(touching[k].a.col, touching[k].b.col)] = (jn[k], jt[k]);
			warm = nextWarm;
			var resting = new HashSet<Rigidbody2D>(touching.Where(t => t.gap < 0.01f / dt).SelectMany(t => new[] { t.a.body, t.b.body }).Where(x => x != null));

			var moved = new Dictionary<Rigidbody2D, Vector2>();
			ILookup<Rigidbody2D, Shape> byBody = shapes.Where(s => s.dyn).ToLookup(s => s.body);
			void Move(Rigidbody2D body, Vector2 d)
			{
				moved[body] = (moved.TryGetValue(body, out Vector2 m) ? m : Vector2.zero) + d;
				foreach (Shape s in byBody[body]) s.c += d;
			}
			foreach (Rigidbody2D b in bodies)
			{
				// A resting body loses 2% of its speed each step and stops outright below 0.05, a
				// slowdown Unity's solver does not apply.
				if (resting.Contains(b)) b.velocity = b.velocity.magnitude < 0.05f ? Vector2.zero : b.velocity * 0.98f;
				if (b.velocity != Vector2.zero) Move(b, b.velocity * dt);
			}
			for (int it = 0; it < 8; it++)
				foreach (var (a, b) in pairs)
				{
					float pen = Overlap(a, b, out Vector2 n) - 0.005f;
					if (pen <= 0) continue;
					Vector2 push = n * (pen * 0.8f / (a.w + b.w));
					if (a.dyn) Move(a.body, -push * a.w);
					if (b.dyn) Move(b.body, push * b.w);
				}
			foreach (var kv in moved) kv.Key.transform.position += (Vector3)kv.Value;
			SendContactMessages(shapes);
		}

		static Vector2 Rel(Shape a, Shape b) => (b.dyn ? b.body.velocity : Vector2.zero) - (a.dyn ? a.body.velocity : Vector2.zero);
		static void Apply(Shape a, Shape b, Vector2 impulse)
		{
			if (a.dyn) a.body.velocity -= impulse * a.w;
			if (b.dyn) b.body.velocity += impulse * b.w;
		}

		static float Bound(Shape s) => s.circle ? s.r : s.half.magnitude;

		static void SendContactMessages(List<Shape> shapes)
		{
			var now = new HashSet<(Collider2D, Collider2D)>();
			for (int i = 0; i < shapes.Count; i++)
				for (int j = i + 1; j < shapes.Count; j++)
				{
					Shape a = shapes[i], b = shapes[j];
					bool trigger = a.col.isTrigger || b.col.isTrigger;
					if (trigger ? a.body == null && b.body == null : !Solid(a, b)) continue;
					if (Overlap(a, b, out _) > -0.02f) now.Add((a.col, b.col));
				}
			foreach (var p in now.Where(p => !contacts.Contains(p)).ToList()) Notify(p.Item1, p.Item2, "Enter");
			foreach (var p in contacts.Where(p => !now.Contains(p)).ToList())
				if (p.Item1 && p.Item2 && p.Item1.enabled && p.Item2.enabled && p.Item1.gameObject.activeInHierarchy && p.Item2.gameObject.activeInHierarchy)
					Notify(p.Item1, p.Item2, "Exit");
			contacts = now;
		}

		static void Notify(Collider2D a, Collider2D b, string phase)
		{
			bool trigger = a.isTrigger || b.isTrigger;
			Send(a, b, trigger, phase);
			Send(b, a, trigger, phase);
		}

		static void Send(Collider2D self, Collider2D other, bool trigger, string phase)
		{
			object arg = trigger ? other : (object)new Collision2D { collider = other };
			string msg = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
			self.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody2D rb = self.attachedRigidbody;
			if (rb != null && rb.gameObject != self.gameObject) rb.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
		}

		// ---- queries ----
		static float HitDistance(Shape s, Vector2 o, Vector2 d, float max)
		{
			if (s.circle)
			{
				Vector2 m = o - s.c;
				float cc = Vector2.Dot(m, m) - s.r * s.r;
				if (cc <= 0) return 0f;
				float bb = Vector2.Dot(m, d), disc = bb * bb - cc;
				if (d == Vector2.zero || bb > 0 || disc < 0) return -1f;
				float t = -bb - (float)Math.Sqrt(disc);
				return t <= max ? t : -1f;
			}
			Vector2 lo = Rot(o - s.c, -s.angle), ld = Rot(d, -s.angle);
			float tmin = 0f, tmax = max;
			for (int k = 0; k < 2; k++)
			{
				float p = k == 0 ? lo.x : lo.y, dir = k == 0 ? ld.x : ld.y, h = k == 0 ? s.half.x : s.half.y;
				if (Math.Abs(dir) < 1e-7f) { if (p < -h || p > h) return -1f; continue; }
				float t1 = (-h - p) / dir, t2 = (h - p) / dir;
				tmin = Math.Max(tmin, Math.Min(t1, t2));
				tmax = Math.Min(tmax, Math.Max(t1, t2));
				if (tmin > tmax) return -1f;
			}
			return tmin;
		}

		public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity)
		{
			Vector2 d = direction.normalized;
			var hits = Shapes().Select(s => (s, t: HitDistance(s, origin, d, distance))).Where(h => h.t >= 0).OrderBy(h => h.t).Take(results.Length).ToList();
			// Every hit's normal is the reversed ray direction, not the surface normal Unity
			// reports. There is no layer mask, so no collider is filtered out by layer.
			for (int i = 0; i < hits.Count; i++)
				results[i] = new RaycastHit2D
				{
					collider = hits[i].s.col, point = origin + d * hits[i].t, distance = hits[i].t,
					fraction = float.IsInfinity(distance) ? 0f : hits[i].t / distance, normal = -d
				};
			return hits.Count;
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
		{
			var r = new RaycastHit2D[1];
			RaycastNonAlloc(origin, direction, r, distance);
			return r[0];
		}

		public static Collider2D OverlapPoint(Vector2 point) => Raycast(point, Vector2.zero, 0f).collider;
	}
}
