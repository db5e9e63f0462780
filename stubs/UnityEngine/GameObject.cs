// Stand-in for UnityEngine.GameObject: name/tag/layer/active state, its components, and the scene-wide Find calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComps = new List<Component>();
        internal Transform mTransform;
        internal bool mActive = true;
        internal bool mIsAsset;        // made inside EngineHost.BuildAsset: a prefab, never live (the root's flag counts)
        internal bool mKeepOnLoad;     // DontDestroyOnLoad (the root's flag counts)
        internal GameObject Root { get { var t = mTransform; while (t.mParent != null) t = t.mParent; return t.mGo; } }
        internal bool IsAsset => Root.mIsAsset;
        int mLayer;
        string mTag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            mIsAsset = EngineHost.sAssetDepth > 0;
            bool rect = components != null && Array.Exists(components, t => t == typeof(RectTransform));
            mTransform = rect ? new RectTransform() : new Transform();
            mTransform.mGo = this;
            mComps.Add(mTransform);
            EngineHost.sObjects.Add(this);
            if (components != null)
                foreach (var t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        public Transform transform => mTransform;
        public GameObject gameObject => this;
        public bool activeSelf => mActive;
        public bool activeInHierarchy
        {
            get { for (var t = mTransform; t != null; t = t.mParent) if (!t.mGo.mActive) return false; return !IsDead; }
        }
        /// <summary>
        /// Any int is stored as the layer here, with no range check; Unity reports an error for a
        /// layer outside 0 to 31 and does not take it.
        /// </summary>
        public int layer { get => mLayer; set => mLayer = value; }
        /// <summary>
        /// Any string is accepted as a tag here; Unity reports an error when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get => mTag; set => mTag = value ?? "Untagged"; }
        public void SetActive(bool value)
        {
            if (mActive == value) return;
            EngineHost.ChangeHierarchy(this, () => mActive = value);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return EngineHost.MakeRect(this);
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type) || type == typeof(Transform))
            {
                Debug.LogError($"AddComponent: can't add {type.Name} to {name}");
                return null;
            }
            if (typeof(EventSystems.UIBehaviour).IsAssignableFrom(type) || type == typeof(Canvas)) EngineHost.MakeRect(this);
            var c = EngineHost.NewComponent(type, this);
            EngineHost.OnAdded(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in mComps) if (c is T t && !c.IsDead) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in mComps) if (type.IsInstanceOfType(c) && !c.IsDead) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in mComps) if (c is T t && !c.IsDead) l.Add(t); return l.ToArray(); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var t = GetComponent<T>();
            if (t != null) return t;
            foreach (var ch in mTransform.mChildren.ToArray())
            {
                if (!includeInactive && !ch.mGo.mActive) continue;
                t = ch.mGo.GetComponentInChildren<T>(includeInactive);
                if (t != null) return t;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(this, includeInactive, l);
            return l.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> results)
        {
            foreach (var c in go.mComps) if (c is T t && !c.IsDead) results.Add(t);
            foreach (var ch in go.mTransform.mChildren.ToArray())
                if (includeInactive || ch.mGo.mActive) Collect(ch.mGo, includeInactive, results);
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var tr = mTransform; tr != null; tr = tr.mParent)
            {
                if (!includeInactive && !tr.mGo.activeInHierarchy) continue;
                var t = tr.mGo.GetComponent<T>();
                if (t != null) return t;
            }
            return default;
        }

        // Active scene objects only, like Unity. "a/b" walks the hierarchy from an object named a.
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            var path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (var go in EngineHost.LiveObjects())
            {
                if (go.name != first || !go.activeInHierarchy) continue;
                if (name.StartsWith("/") && go.mTransform.mParent != null) continue;
                if (slash < 0) return go;
                var t = go.mTransform.Find(path.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        /// <summary>
        /// A tag that was never defined just gives an empty array here, unlike Unity, which throws
        /// a UnityException for an undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var l = new List<GameObject>();
            foreach (var go in EngineHost.LiveObjects()) if (go.mTag == tag && go.activeInHierarchy) l.Add(go);
            return l.ToArray();
        }
        /// <summary>
        /// An undefined tag gives null here, while Unity throws a UnityException for it.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in EngineHost.LiveObjects()) if (go.mTag == tag && go.activeInHierarchy) return go;
            return null;
        }
    }
}
