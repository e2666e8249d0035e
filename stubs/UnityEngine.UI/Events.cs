// Stand-in for UnityEngine.Events (UnityAction, UnityEvent): runtime listeners only.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveAllListeners() { calls.Clear(); }

        public virtual void Invoke()
        {
            foreach (UnityAction call in calls.ToArray()) call();
        }
    }
}
