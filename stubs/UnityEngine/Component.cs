// Stand-in for UnityEngine's Component, Behaviour, MonoBehaviour and coroutines (Coroutine, WaitForSeconds, WaitForEndOfFrame).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject mGo;
        internal bool mAwoken, mEnableSent, mStarted;   // message state, driven by EngineHost

        public GameObject gameObject => mGo;
        public Transform transform => mGo?.mTransform;
        internal override string GetName() => mGo != null ? mGo.name : base.GetName();
        internal override void SetName(string n) { if (mGo != null) mGo.name = n; else base.SetName(n); }
        public string tag { get => mGo.tag; set => mGo.tag = value; }

        public T GetComponent<T>() => mGo.GetComponent<T>();
        public Component GetComponent(Type type) => mGo.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => mGo.TryGetComponent(out component);
        public T[] GetComponents<T>() => mGo.GetComponents<T>();
        public T GetComponentInChildren<T>() => mGo.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => mGo.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => mGo.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => mGo.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => mGo.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool mEnabled = true;
        public bool enabled
        {
            get => mEnabled;
            set { if (mEnabled == value) return; mEnabled = value; EngineHost.OnEnabledChanged(this); }
        }
        public bool isActiveAndEnabled => mEnabled && mGo != null && mGo.activeInHierarchy && mEnableSent;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.mDone = true; }
        public void StopAllCoroutines() => EngineHost.StopCoroutines(this);
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in EngineHost.sCoroutines) if (c.mOwner == this && c.mRoot == routine) c.mDone = true;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour mOwner;
        internal IEnumerator mRoot;
        internal readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
        internal object mWait;          // what the top routine yielded last
        internal float mResumeTime;     // WaitForSeconds
        internal int mResumeFrame;      // yield null: the next frame
        internal bool mDone;
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal float mSeconds;
        public WaitForSeconds(float seconds) { mSeconds = seconds; }
    }

    /// <summary>
    /// Resumes right after LateUpdate here, as nothing is rendered; Unity resumes it once the frame
    /// has been rendered.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }
}
