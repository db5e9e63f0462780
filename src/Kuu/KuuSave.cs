// KuuSave (one save file under persistentDataPath), KuuSerialize (JSON by Unity's field rules, XML dump) and KuuFile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Xml;
using UnityEngine;

public static class KuuSave
{
    const string cFileName = "SaveData.json";
    const string cBackupSuffix = ".bak";
    /// <summary>
    /// Null until InitSavePath runs; SavePath fills it on first use, so a later InitSavePath call
    /// only recomputes the same path.
    /// </summary>
    static string sSavePath;

    public static void InitSavePath()
    {
        sSavePath = Path.Combine(Application.persistentDataPath, cFileName);
    }

    static string SavePath
    {
        get
        {
            if (sSavePath == null) InitSavePath();
            return sSavePath;
        }
    }

    /// <summary>Reads the save; with no file (or an unreadable one) makes a new data, calls Init() and writes it: a first start.</summary>
    public static void LoadSaveData<T>(ref T data) where T : SaveDataBase, new()
    {
        string path = SavePath;
        if (File.Exists(path))
        {
            try
            {
                // A file holding the JSON literal null deserializes to null, which falls through
                // to the first-start branch like a missing file.
                data = KuuSerialize.Deserialize<T>(File.ReadAllBytes(path));
                if (data != null)
                {
                    Debug.Log("Loaded save data: " + path);
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Cannot read save data {path}: {e.Message}");
                // Keeps the unreadable file as ".broken" (overwriting an older one) before the
                // first-start branch below overwrites the original save.
                File.Copy(path, path + ".broken", true);
            }
        }
        Debug.Log("No save data; first start: " + path);
        // The fresh data is written at once, so a save file exists after the first start even if
        // the game never saves.
        data = new T();
        data.Init();
        SaveSaveData(data);
    }

    public static void SaveSaveData<T>(T data)
    {
        string path = SavePath;
        // Writing to ".tmp" and then moving it over the save means an interrupted write leaves the
        // previous save whole rather than half written.
        KuuFile.SaveBytes(path + ".tmp", KuuSerialize.Serialize(data));
        File.Move(path + ".tmp", path, true);
    }

    /// <summary>Keeps a copy of the current save file beside it (the data itself when no file exists).</summary>
    public static void BackupSaveData<T>(T data)
    {
        string path = SavePath;
        // An existing ".bak" is overwritten, so only one backup is kept.
        if (File.Exists(path)) File.Copy(path, path + cBackupSuffix, true);
        else KuuFile.SaveBytes(path + cBackupSuffix, KuuSerialize.Serialize(data));
        Debug.Log("Backup save data: " + path + cBackupSuffix);
    }
}

public static class KuuFile
{
    public static void SaveBytes(string path, byte[] bytes)
    {
        // The full path is resolved first, so a bare relative file name still yields a directory;
        // CreateDirectory does nothing when it already exists.
        var dir = Path.GetDirectoryName(Path.GetFullPath(path));
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        File.WriteAllBytes(path, bytes);
    }
}

/// <summary>
/// Serialization by Unity's rules: public fields and [SerializeField] private ones (base classes too);
/// not [NonSerialized], static, const or readonly fields, properties or UnityEngine.Object references.
/// The [OnSerializing]/[OnDeserialized] methods are called as .NET serializers do.
/// </summary>
public static class KuuSerialize
{
    /// <summary>
    /// NaN and Infinity floats are written as the strings "NaN" and "Infinity" and read back; the
    /// resolver modifier rewrites each object contract.
    /// </summary>
    static readonly JsonSerializerOptions sOptions = new JsonSerializerOptions
    {
        WriteIndented = true,
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { ApplyUnityRules } },
    };

    public static byte[] Serialize<T>(T obj) => JsonSerializer.SerializeToUtf8Bytes(obj, sOptions);

    internal static T Deserialize<T>(byte[] bytes) => JsonSerializer.Deserialize<T>(bytes, sOptions);

    /// <summary>
    /// The copy holds only the fields the Unity rules serialize; other fields take what the
    /// constructor sets, or zero/null when there is none.
    /// </summary>
    public static T DeepClone<T>(T obj) => Deserialize<T>(Serialize(obj));

    /// <summary>Writes the object as XML (the JSON tree in XML form) for reading by eye.</summary>
    public static void OutSerializeXml<T>(T obj, string path)
    {
        var bytes = Serialize(obj);
        // The JSON reader presents the JSON as an XML tree, and WriteNode copies that tree into
        // the indented file.
        using var reader = System.Runtime.Serialization.Json.JsonReaderWriterFactory.CreateJsonReader(bytes, XmlDictionaryReaderQuotas.Max);
        var dir = Path.GetDirectoryName(Path.GetFullPath(path));
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        using var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true });
        writer.WriteNode(reader, true);
    }

    static void ApplyUnityRules(JsonTypeInfo ti)
    {
        // Arrays, lists, dictionaries and primitives keep the serializer's default handling; only
        // object contracts are rebuilt.
        if (ti.Kind != JsonTypeInfoKind.Object) return;
        var type = ti.Type;
        // Drops the default members (public properties and so on) so that only the fields chosen
        // below are written.
        ti.Properties.Clear();
        var names = new HashSet<string>();
        var chain = new List<Type>();
        // Collects the root base first, so base fields come first in the output; with a name
        // already taken by a base field, a same-named derived field is skipped.
        for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
        foreach (var t in chain)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // BindingFlags.Instance already leaves out static and const fields; IsInitOnly
                // removes readonly ones.
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || IsObjectRef(f.FieldType) || !names.Add(f.Name)) continue;
                if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                var p = ti.CreateJsonPropertyInfo(f.FieldType, f.Name);
                var field = f;
                p.Get = o => field.GetValue(o);
                p.Set = (o, v) => field.SetValue(o, v);
                ti.Properties.Add(p);
            }
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var method = m;
                // Each callback gets a default StreamingContext, so it must take exactly that one
                // parameter, as .NET serialization callbacks do.
                Action<object> call = o => method.Invoke(o, new object[] { default(StreamingContext) });
                // Callbacks are added from the root base down, so a base class's callback runs
                // before a derived one's.
                if (m.IsDefined(typeof(OnSerializingAttribute))) ti.OnSerializing += call;
                if (m.IsDefined(typeof(OnSerializedAttribute))) ti.OnSerialized += call;
                if (m.IsDefined(typeof(OnDeserializingAttribute))) ti.OnDeserializing += call;
                if (m.IsDefined(typeof(OnDeserializedAttribute))) ti.OnDeserialized += call;
            }
        }
        if (!type.IsValueType && !type.IsAbstract)
        {
            // Like Unity: the parameterless constructor when there is one (any access), else no constructor at all.
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            // GetUninitializedObject runs no constructor and no field initializer: a field absent
            // from the JSON stays 0 or null, not its declared initial value.
            ti.CreateObject = ctor != null ? () => ctor.Invoke(null) : () => RuntimeHelpers.GetUninitializedObject(type);
        }
    }

    static bool IsObjectRef(Type t)
    {
        // Looks one level into arrays and List<T>: a Sprite[] or List<Sprite> field is skipped
        // just like a single Sprite field.
        if (t.IsArray) t = t.GetElementType();
        else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
        return typeof(UnityEngine.Object).IsAssignableFrom(t);
    }
}
