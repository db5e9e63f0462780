// Stand-in for UnityEngine's rendering side (Gizmos, Shader, Material, textures, Sprite, renderers, Light, Camera, Canvas, CanvasGroup, ParticleSystem): keeps the values set, draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> sIds = new Dictionary<string, int>();
        internal static readonly Dictionary<int, object> sGlobals = new Dictionary<int, object>();
        internal static void Reset() => sGlobals.Clear();
        public static int PropertyToID(string name)
        {
            if (!sIds.TryGetValue(name, out var id)) sIds[name] = id = sIds.Count + 1;
            return id;
        }
        /// <summary>
        /// Always returns a new Shader with the given name, even for a name that matches no shader;
        /// Unity returns null then.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static void SetGlobalColor(string name, Color value) => sGlobals[PropertyToID(name)] = value;
        public static void SetGlobalColor(int nameID, Color value) => sGlobals[nameID] = value;
        public static void SetGlobalFloat(string name, float value) => sGlobals[PropertyToID(name)] = value;
        public static void SetGlobalFloat(int nameID, float value) => sGlobals[nameID] = value;
        public static void SetGlobalTexture(string name, Texture value) => sGlobals[PropertyToID(name)] = value;
        public static void SetGlobalVector(string name, Vector4 value) => sGlobals[PropertyToID(name)] = value;
    }

    // Properties live in one table keyed by Shader.PropertyToID; HasProperty answers for set ones and the usual sprite ones.
    public class Material : Object
    {
        [NonSerialized] Dictionary<int, object> mProps = new Dictionary<int, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            mProps = new Dictionary<int, object>(source.mProps);
        }
        T Get<T>(int id, T def) => mProps.TryGetValue(id, out var v) && v is T t ? t : def;
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => mProps.ContainsKey(nameID) || nameID == Shader.PropertyToID("_Color") || nameID == Shader.PropertyToID("_MainTex");
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public float GetFloat(string name) => Get(Shader.PropertyToID(name), 0f);
        public float GetFloat(int nameID) => Get(nameID, 0f);
        public void SetFloat(string name, float value) => mProps[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => mProps[nameID] = value;
        public Color GetColor(string name) => Get(Shader.PropertyToID(name), Color.white);
        public Color GetColor(int nameID) => Get(nameID, Color.white);
        public void SetColor(string name, Color value) => mProps[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => mProps[nameID] = value;
        public void SetMatrix(string name, Matrix4x4 value) => mProps[Shader.PropertyToID(name)] = value;
        public Vector2 GetTextureOffset(string name) => Get(Shader.PropertyToID(name + "_ST_offset"), Vector2.zero);
        public void SetTextureOffset(string name, Vector2 value) => mProps[Shader.PropertyToID(name + "_ST_offset")] = value;
        public Vector2 GetTextureScale(string name) => Get(Shader.PropertyToID(name + "_ST_scale"), Vector2.one);
        public void SetTextureScale(string name, Vector2 value) => mProps[Shader.PropertyToID(name + "_ST_scale")] = value;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
    }
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        /// <summary>
        /// Create only reports success and Release does nothing; no texture memory is made here,
        /// and the depth argument is ignored.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
    }

    public sealed class Sprite : Object
    {
        Texture2D mTexture; Rect mRect; Vector2 mPivot; float mPpu = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { mTexture = texture, mRect = rect, mPivot = pivot, mPpu = pixelsPerUnit };
        public Texture2D texture => mTexture;
        public Rect rect => mRect;
        public float pixelsPerUnit => mPpu;
        public Vector2 pivot => new Vector2(mPivot.x * mRect.width, mPivot.y * mRect.height);
        // Local bounds in units: the rect around the normalized pivot.
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(mRect.width / mPpu, mRect.height / mPpu, 0);
                return new Bounds(new Vector3((0.5f - mPivot.x) * size.x, (0.5f - mPivot.y) * size.y, 0), size);
            }
        }
    }

    public class Renderer : Component
    {
        Material mShared; [NonSerialized] Material mInstance;
        public bool enabled { get; set; } = true;
        // Unity gives every renderer a default material.
        public Material sharedMaterial { get => mShared ??= new Material((Shader)null) { name = "Default-Material" }; set { mShared = value; mInstance = null; } }
        // Like Unity, reading material gives this renderer its own copy of the shared one.
        public Material material
        {
            get { if (mInstance == null) { mInstance = new Material(sharedMaterial); mShared = mInstance; } return mShared; }
            set { mShared = value; mInstance = value; }
        }
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
        public Bounds bounds
        {
            get
            {
                var lb = LocalBounds; var s = transform.lossyScale;
                var size = new Vector3(Math.Abs(lb.size.x * s.x), Math.Abs(lb.size.y * s.y), Math.Abs(lb.size.z * s.z));
                return new Bounds(transform.TransformPoint(lb.center), size);
            }
        }
    }
    public sealed class SpriteRenderer : Renderer
    {
        Vector2 mSize = Vector2.one; bool mSizeSet;
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        /// <summary>
        /// A set size always replaces the sprite's size in LocalBounds; Unity's SpriteRenderer uses
        /// size only in its sliced and tiled draw modes, and this stub has no draw mode.
        /// </summary>
        public Vector2 size { get => mSizeSet || sprite == null ? mSize : (Vector2)sprite.bounds.size; set { mSize = value; mSizeSet = true; } }
        internal override Bounds LocalBounds => sprite == null ? base.LocalBounds : mSizeSet ? new Bounds(sprite.bounds.center, mSize) : sprite.bounds;
    }
    public sealed class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
        internal override Bounds LocalBounds => sprite == null ? base.LocalBounds : sprite.bounds;
    }
    public class MeshRenderer : Renderer { }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var o in EngineHost.FindAll(typeof(Camera), false, false))
                    if (o is Camera c && c.enabled && c.tag == "MainCamera") return c;
                return null;
            }
        }
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get => mAspect > 0 ? mAspect : (float)Screen.width / Screen.height; set => mAspect = value; }
        float mAspect;
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// Always uses orthographic math around the camera's position and ignores its rotation;
        /// Unity projects through the camera's full view, perspective included. Example:
        /// orthographicSize 5 and aspect 2 with a point 10 units right of the camera give x = 10 /
        /// 20 + 0.5 = 1.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = position - transform.position;
            return new Vector3(p.x / (2 * orthographicSize * aspect) + 0.5f, p.y / (2 * orthographicSize) + 0.5f, p.z);
        }
    }

    public sealed class Canvas : Behaviour { }
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public sealed class ParticleSystem : Component
    {
        bool mPlaying;
        public bool isPlaying => mPlaying;
        public void Play() => mPlaying = true;
        public void Stop() => mPlaying = false;
    }
}
