// Stand-in for UnityEngine.Object and ScriptableObject: identity, Unity's null rule, Instantiate/Destroy/Find entry points.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int sNextId;
        internal int mId = ++sNextId;
        internal int mGeneration = EngineHost.sGeneration;   // EngineHost.Reset kills every older object
        internal bool mDestroyed;
        string mName = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => mName;
        internal virtual void SetName(string n) => mName = n ?? "";

        internal bool IsDead => mDestroyed || mGeneration != EngineHost.sGeneration;
        static bool IsNull(Object o) => (object)o == null || o.IsDead;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && IsNull(this);
        public override int GetHashCode() => mId;
        public override string ToString() => IsDead ? "null" : $"{name} ({GetType().FullName})";

        // Used by Instantiate for objects that are neither GameObjects nor components.
        internal Object CloneShallow() { var c = (Object)MemberwiseClone(); c.mId = ++sNextId; c.mDestroyed = false; return c; }

        public static void Destroy(Object obj) => EngineHost.DestroyLater(obj, 0f);
        public static void Destroy(Object obj, float t) => EngineHost.DestroyLater(obj, t);
        public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target) => EngineHost.KeepOnLoad(target);

        public static T Instantiate<T>(T original) where T : Object => (T)EngineHost.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)EngineHost.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)EngineHost.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)EngineHost.Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)EngineHost.Clone(original, parent, false, position, rotation);

        // Like Unity: only components on active scene objects are found.
        public static T FindObjectOfType<T>() where T : Object { var l = EngineHost.FindAll(typeof(T), false, true); return l.Count > 0 ? (T)l[0] : null; }
        public static T[] FindObjectsOfType<T>() where T : Object => EngineHost.FindAll(typeof(T), false, false).ConvertAll(o => (T)o).ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            // An abstract type makes this throw, since Activator.CreateInstance cannot build one;
            // Unity instead logs an error and returns null.
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineHost.SendMessage(so, "Awake");
            EngineHost.SendMessage(so, "OnEnable");
            return so;
        }
    }

    public class TextAsset : Object
    {
        readonly string mText; readonly byte[] mBytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { mText = text ?? ""; mBytes = System.Text.Encoding.UTF8.GetBytes(mText); }
        internal TextAsset(byte[] bytes) { mBytes = bytes; mText = System.Text.Encoding.UTF8.GetString(bytes); if (mText.Length > 0 && mText[0] == '\uFEFF') mText = mText.Substring(1); }
        public string text => mText;
        public byte[] bytes => mBytes;
        public override string ToString() => mText;
    }

    // Editor attributes: kept for the compiler, no effect here (SerializeField also marks what Instantiate copies).
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
