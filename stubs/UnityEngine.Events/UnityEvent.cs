// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvents with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Unlike Unity's UnityEventBase, nothing here holds persistent calls set in the Inspector;
    /// only listeners added at runtime run on Invoke.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase { }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> mCalls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => mCalls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => mCalls.Remove(call);
        public void Invoke(T0 arg0) { foreach (var c in mCalls.ToArray()) c(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0, T1>> mCalls = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) => mCalls.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => mCalls.Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (var c in mCalls.ToArray()) c(arg0, arg1); }
    }
}
