// Stand-in for HOTween (Holoville.HOTween): tweens of a named field/property driven by the engine tick.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
    /// <summary>
    /// Only four ease types exist here; real HOTween offers many more.
    /// </summary>
    public enum EaseType { EaseOutQuad, EaseInCubic, EaseOutCubic, EaseOutBounce }

    public enum LoopType { Restart, Yoyo }

    /// <summary>
    /// Has no Ease or OnComplete setters here, unlike the real TweenParms.
    /// </summary>
    public class TweenParms
    {
        internal readonly List<PropTween> props = new List<PropTween>();
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal EaseType ease = EaseType.EaseOutQuad;

        public TweenParms Prop(string propName, object endValue) { return Prop(propName, endValue, false); }
        public TweenParms Prop(string propName, object endValue, bool isRelative) { props.Add(new PropTween(propName, endValue, isRelative)); return this; }
        public TweenParms Delay(float delay) { this.delay = delay; return this; }
        public TweenParms Loops(int loops, LoopType loopType) { this.loops = loops; this.loopType = loopType; return this; }
    }

    /// <summary>
    /// Exposes no Play, Pause or Complete here, unlike the real Tweener.
    /// </summary>
    public class Tweener
    {
        internal readonly object target;
        readonly float duration;
        readonly TweenParms parms;
        float elapsed;
        bool started;
        internal bool killed;

        internal Tweener(object target, float duration, TweenParms parms, bool isFrom)
        {
            this.target = target;
            this.duration = duration;
            this.parms = parms;
            if (isFrom)
            {
                started = true;
                foreach (PropTween p in parms.props) p.Startup(target, true);
            }
        }

        // Returns true when the tween is over.
        internal bool Step(float dt)
        {
            if (target is UnityEngine.Object o && o == null) return true;
            elapsed += dt;
            float t = elapsed - parms.delay;
            if (t < 0) return false;
            if (!started)
            {
                started = true;
                foreach (PropTween p in parms.props) p.Startup(target, false);
            }
            bool done = parms.loops >= 0 && t >= duration * parms.loops;
            int loop = done ? parms.loops - 1 : (int)(t / duration);
            float f = done ? 1 : (t - loop * duration) / duration;
            if (parms.loopType == LoopType.Yoyo && loop % 2 == 1) f = 1 - f;
            float e = Ease(parms.ease, f);
            foreach (PropTween p in parms.props) p.Apply(target, e);
            return done;
        }

        static float Ease(EaseType ease, float t)
        {
            switch (ease)
            {
                case EaseType.EaseInCubic: return t * t * t;
                case EaseType.EaseOutCubic: t -= 1; return t * t * t + 1;
                case EaseType.EaseOutBounce:
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                default: return -t * (t - 2);
            }
        }
    }

    public class HOTween
    {
        static readonly List<Tweener> tweens = new List<Tweener>();

        static HOTween()
        {
            Engine.tweenStep += Update;
            Engine.onReset += tweens.Clear;
        }

        public static Tweener To(object target, float duration, string propName, object endValue)
        {
            return To(target, duration, new TweenParms().Prop(propName, endValue));
        }

        public static Tweener To(object target, float duration, string propName, object endValue, bool isRelative, EaseType easeType, float delay)
        {
            TweenParms parms = new TweenParms().Prop(propName, endValue, isRelative).Delay(delay);
            parms.ease = easeType;
            return To(target, duration, parms);
        }

        public static Tweener To(object target, float duration, TweenParms parms)
        {
            return Add(new Tweener(target, duration, parms, false));
        }

        public static Tweener From(object target, float duration, string propName, object fromValue)
        {
            return From(target, duration, new TweenParms().Prop(propName, fromValue));
        }

        public static Tweener From(object target, float duration, TweenParms parms)
        {
            return Add(new Tweener(target, duration, parms, true));
        }

        public static int Kill(object target)
        {
            List<Tweener> gone = tweens.FindAll(t => t.target == target);
            foreach (Tweener t in gone) { t.killed = true; tweens.Remove(t); }
            return gone.Count;
        }

        static Tweener Add(Tweener tween)
        {
            tweens.Add(tween);
            return tween;
        }

        static void Update(float dt)
        {
            foreach (Tweener t in tweens.ToArray())
            {
                if (t.killed) continue;
                try { if (t.Step(dt)) tweens.Remove(t); }
                catch (Exception e) { tweens.Remove(t); Debug.LogError("HOTween: " + e.Message); }
            }
        }
    }
}

namespace Holoville.HOTween.Core
{
    // One tweened field or property: float, Vector2, Vector3, Color, or a Quaternion driven by Euler angles (Vector3 value).
    public class PropTween
    {
        readonly string name;
        readonly object value;
        readonly bool isRelative;
        PropertyInfo property;
        FieldInfo field;
        bool euler;
        object from, to;

        public PropTween(string name, object value, bool isRelative)
        {
            this.name = name;
            this.value = value;
            this.isRelative = isRelative;
        }

        internal void Startup(object target, bool isFrom)
        {
            property = target.GetType().GetProperty(name);
            if (property == null) field = target.GetType().GetField(name);
            object current = property != null ? property.GetValue(target) : field.GetValue(target);
            euler = current is Quaternion && value is Vector3;
            if (euler) current = ((Quaternion)current).eulerAngles;
            object v = isRelative ? Mix(current, value, 1, 1) : value;
            from = isFrom ? v : current;
            to = isFrom ? current : v;
            if (isFrom) Apply(target, 0);
        }

        internal void Apply(object target, float e)
        {
            object v = Mix(from, to, 1 - e, e);
            if (euler) v = Quaternion.Euler((Vector3)v);
            if (property != null) property.SetValue(target, v);
            else field.SetValue(target, v);
        }

        // a * ka + b * kb, by components
        static object Mix(object a, object b, float ka, float kb)
        {
            // Other value types throw here; real HOTween tweens more, such as int, Rect and
            // string, through its plugins.
            switch (a)
            {
                case float f: return f * ka + Convert.ToSingle(b) * kb;
                case Vector2 p: { Vector2 q = (Vector2)b; return new Vector2(p.x * ka + q.x * kb, p.y * ka + q.y * kb); }
                case Vector3 p: { Vector3 q = (Vector3)b; return new Vector3(p.x * ka + q.x * kb, p.y * ka + q.y * kb, p.z * ka + q.z * kb); }
                case Color p: { Color q = (Color)b; return new Color(p.r * ka + q.r * kb, p.g * ka + q.g * kb, p.b * ka + q.b * kb, p.a * ka + q.a * kb); }
            }
            throw new NotSupportedException("HOTween stand-in cannot tween " + a.GetType().Name);
        }
    }
}
