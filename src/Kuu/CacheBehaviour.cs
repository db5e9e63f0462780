// CacheBehaviour: a MonoBehaviour whose InitCache() fills the fields marked [Me]/[Child]/[Brother]/[Parent]/[IdxChilds] from the object tree.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>The component of the field's type on this object.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class MeAttribute : Attribute
{
    public bool isSetInInspector { get; set; }
    public bool isGet { get; set; }
    public MeAttribute() { }
    public MeAttribute(bool isSetInInspector) { this.isSetInInspector = isSetInInspector; }
}

/// <summary>The child at the path (from this object, or from the root with root).</summary>
[AttributeUsage(AttributeTargets.Field)]
public class ChildAttribute : Attribute
{
    public readonly string mPath;
    public readonly bool mIsSetInInspector, mIsAdditionalChild, mNullable, mLoggingIfNotFound, mRoot;
    public bool isGet { get; set; }
    public ChildAttribute(string childName, bool isSetInInspector = false, bool isAdditionalChild = false, bool mNullable = false, bool loggingIfNotFound = false, bool root = false)
    {
        mPath = childName; mIsSetInInspector = isSetInInspector; mIsAdditionalChild = isAdditionalChild;
        this.mNullable = mNullable; mLoggingIfNotFound = loggingIfNotFound; mRoot = root;
    }
}

/// <summary>The object at the path under the same parent.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class BrotherAttribute : Attribute
{
    public readonly string mPath;
    public readonly bool mIsSetInInspector, mIsAdditionalChild, mNullable, mLoggingIfNotFound;
    public BrotherAttribute(string name, bool isSetInInspector = false, bool isAdditionalChild = false, bool mNullable = false, bool loggingIfNotFound = false)
    {
        mPath = name; mIsSetInInspector = isSetInInspector; mIsAdditionalChild = isAdditionalChild;
        this.mNullable = mNullable; mLoggingIfNotFound = loggingIfNotFound;
    }
}

/// <summary>The first component of the field's type in the parents.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class ParentAttribute : Attribute
{
    public readonly bool mNullable;
    public bool isSetInInspector { get; set; }
    public ParentAttribute(bool isSetInInspector = false, bool mNullable = false) { this.isSetInInspector = isSetInInspector; this.mNullable = mNullable; }
}

/// <summary>Children named by the format with 0, 1, 2... until one is missing.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class IdxChildsAttribute : Attribute
{
    public readonly string mFormat;
    public IdxChildsAttribute(string format) { mFormat = format; }
}

/// <summary>Editor hint: the field accepts only objects of this type.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class RestrictAttribute : Attribute
{
    public readonly Type mType;
    public RestrictAttribute(Type type) { mType = type; }
}

/// <summary>Editor hint: the string field holds a name of this enum.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class EnumStringAttribute : Attribute
{
    public readonly Type mEnumType;
    public EnumStringAttribute(Type enumType) { mEnumType = enumType; }
}

public class CacheBehaviour : MonoBehaviour
{
    /// <summary>Fills the marked fields (base classes and private ones too); false when a required one is missing.</summary>
    public virtual bool InitCache()
    {
        bool ok = true;
        // Walks from the runtime type up through its bases and stops before CacheBehaviour.
        // DeclaredOnly returns only the fields declared on each type, so visiting every base in
        // turn is what reaches the private fields of base classes.
        for (var type = GetType(); type != null && type != typeof(CacheBehaviour); type = type.BaseType)
        {
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                foreach (var a in f.GetCustomAttributes(false))
                {
                    switch (a)
                    {
                        // The &= operator always evaluates its right side, so every marked field
                        // is still filled and every missing one is still logged after a failure.
                        // Only the combined result turns false.
                        case MeAttribute me: ok &= Fill(f, me.isSetInInspector, false, false, "Me", () => transform); break;
                        case ChildAttribute c:
                            // mNullable and mIsAdditionalChild both make a missing child
                            // acceptable, because their OR is passed to Fill as nullable.
                            ok &= Fill(f, c.mIsSetInInspector, c.mNullable || c.mIsAdditionalChild, c.mLoggingIfNotFound, "Child " + c.mPath,
                                () => (c.mRoot ? Find(RootOf(transform), c.mPath) : null) ?? Find(transform, c.mPath)); break;
                        case BrotherAttribute b:
                            ok &= Fill(f, b.mIsSetInInspector, b.mNullable || b.mIsAdditionalChild, b.mLoggingIfNotFound, "Brother " + b.mPath,
                                () => transform.parent != null ? Find(transform.parent, b.mPath) : GameObject.Find(b.mPath)?.transform); break;
                        // A null source tells Fill to search the ancestors for the field's type
                        // instead of following a path.
                        case ParentAttribute p: ok &= Fill(f, p.isSetInInspector, p.mNullable, false, "Parent", null); break;
                        // IdxChilds has no inspector or nullable option. An empty result fails
                        // InitCache unless the field already holds a live array.
                        case IdxChildsAttribute ic: ok &= FillIdxChilds(f, ic.mFormat); break;
                    }
                }
            }
        }
        return ok;
    }

    public T Get<T>()
    {
        var c = GetComponent<T>();
        // The error is only logged. The possibly missing component is still returned to the
        // caller.
        if (!IsAlive(c)) Debug.LogErrorFormat(this, "{0}: no {1} on this object", name, typeof(T).Name);
        return c;
    }

    public T GetChild<T>(string path) => GetChild<T>(transform, path);

    public T GetChild<T>(Transform parent, string path)
    {
        // A null parent skips the search. ConvertTo turns the found Transform into a GameObject,
        // the Transform itself or a component of T.
        var v = parent != null ? ConvertTo(Find(parent, path), typeof(T)) : null;
        if (!IsAlive(v))
        {
            Debug.LogErrorFormat(this, "{0}: child [{1}] with {2} not found", name, path, typeof(T).Name);
            return default;
        }
        return (T)v;
    }

    public T[] GetIdxChilds<T>(string format, int count)
    {
        var ret = new T[count];
        // Each index is looked up on its own, so a gap leaves a default slot and logs an error.
        // With format "Item{0}" and count 3, it looks up Item0, Item1 and Item2.
        for (int i = 0; i < count; i++) ret[i] = GetChild<T>(string.Format(format, i));
        return ret;
    }

    bool Fill(FieldInfo f, bool setInInspector, bool nullable, bool logging, string what, Func<Transform> source)
    {
        var current = f.GetValue(this);
        // A live value already in the field is kept only when setInInspector is true. Otherwise
        // the field is searched again and overwritten if something is found.
        if (setInInspector && IsAlive(current)) return true;
        object value;
        if (source == null) value = FindInParents(f.FieldType);
        else
        {
            var t = source();
            // Array fields collect every matching object in the found child's subtree instead of
            // taking a single component.
            value = f.FieldType.IsArray ? CollectArray(t, f.FieldType.GetElementType()) : ConvertTo(t, f.FieldType);
        }
        if (IsAlive(value)) { f.SetValue(this, value); return true; }
        // The search failed but the field already held a live value, so that value is kept and
        // counted as success.
        if (IsAlive(current)) return true;
        if (!nullable || logging)
            Debug.LogWarningFormat(this, "{0}.{1}: [{2}] {3} not found", name, f.Name, what, f.FieldType.Name);
        // A miss returns nullable, so an optional field never makes InitCache fail. The warning
        // appears for required fields, or for optional ones that ask for logging.
        return nullable;
    }

    bool FillIdxChilds(FieldInfo f, string format)
    {
        var elem = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
        var list = new List<object>();
        // Counting stops at the first missing index. Children Item0, Item1 and Item3 give two
        // elements.
        for (int i = 0; ; i++)
        {
            var v = ConvertTo(Find(transform, string.Format(format, i)), elem);
            if (!IsAlive(v)) break;
            list.Add(v);
        }
        if (list.Count == 0 && IsAlive(f.GetValue(this))) return true;
        var arr = Array.CreateInstance(elem, list.Count);
        for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
        // Unless kept above, the field receives the new array even when it is empty.
        f.SetValue(this, arr);
        if (list.Count == 0) Debug.LogWarningFormat(this, "{0}.{1}: [IdxChilds {2}] none found", name, f.Name, format);
        return list.Count > 0;
    }

    object FindInParents(Type type)
    {
        // The search starts at the parent, so this object's own components are never returned.
        for (var t = transform.parent; t != null; t = t.parent)
        {
            var v = ConvertTo(t, type);
            if (IsAlive(v)) return v;
        }
        return null;
    }

    /// <summary>
    /// Transform.Find accepts slash-separated paths. A null or empty path gives null instead of
    /// searching.
    /// </summary>
    static Transform Find(Transform from, string path) => from == null || string.IsNullOrEmpty(path) ? null : from.Find(path);

    static Transform RootOf(Transform t)
    {
        while (t.parent != null) t = t.parent;
        return t;
    }

    // Every object of the subtree (the child itself first) that holds the element type.
    static Array CollectArray(Transform t, Type elem)
    {
        var list = new List<object>();
        void Walk(Transform x)
        {
            var v = ConvertTo(x, elem);
            if (IsAlive(v)) list.Add(v);
            // The walk is depth-first pre-order: the child comes first, then each subtree in
            // sibling order.
            foreach (Transform ch in x) Walk(ch);
        }
        if (t != null) Walk(t);
        // Null is returned instead of an empty array, so Fill treats an empty collection as not
        // found.
        if (list.Count == 0) return null;
        var arr = Array.CreateInstance(elem, list.Count);
        for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
        return arr;
    }

    static object ConvertTo(Transform t, Type type)
    {
        if (t == null) return null;
        if (type == typeof(GameObject)) return t.gameObject;
        if (type == typeof(Transform)) return t;
        // GameObject and Transform are returned directly. Any other type goes through
        // GetComponent, which gives null when the component is absent.
        return t.gameObject.GetComponent(type);
    }

    /// <summary>
    /// Unity objects are compared through their overloaded !=, so destroyed objects count as dead.
    /// Arrays count as alive only when they are non-empty.
    /// </summary>
    static bool IsAlive(object v) => v is UnityEngine.Object o ? o != null : v is Array a ? a.Length > 0 : v != null;
}
