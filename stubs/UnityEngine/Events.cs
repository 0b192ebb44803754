// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent / UnityEvent<T0>
// (runtime listeners only; there are no inspector-persistent listeners here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        public int GetPersistentEventCount() => 0;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.RemoveAll(c => c.Equals(call));
        public void RemoveAllListeners() => calls.Clear();

        public void Invoke()
        {
            foreach (var c in calls.ToArray()) c();
        }
    }

    // Abstract in the engine; a plain class here so the game's UpdateEvent<T> (and others) can derive from it.
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.RemoveAll(c => c.Equals(call));
        public void RemoveAllListeners() => calls.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (var c in calls.ToArray()) c(arg0);
        }
    }
}
