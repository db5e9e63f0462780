// Stand-in for the Unity player itself: the host's entry (frames, scenes, assets, resources, logs) and the object lifecycle behind it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static int sGeneration, sAssetDepth, sLoading, sSilent;
        internal static int sVersion;   // bumped on every change of objects, components or active/enabled states
        internal static readonly List<GameObject> sObjects = new List<GameObject>();
        internal static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        static readonly List<(Object obj, float due)> sDestroyQueue = new List<(Object, float)>();
        internal static readonly Dictionary<string, Object> sResources = new Dictionary<string, Object>();
        static readonly Dictionary<string, Action> sScenes = new Dictionary<string, Action>();
        static readonly HashSet<Object> sDying = new HashSet<Object>();
        static string sPendingScene;
        internal static string sSceneName = "";
        static float sFixedAcc;
        static bool sQuitSent;

        // ---- host-facing settings and records ----
        public static float DeltaTime { get; set; } = 1f / 60f;
        public static string PersistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-standin-data");
        public static SystemLanguage SystemLanguage { get; set; } = SystemLanguage.English;
        public static int DisplayWidth { get; set; } = 1920;
        public static int DisplayHeight { get; set; } = 1080;
        public static bool QuitRequested { get; internal set; }
        public static List<string> OpenedUrls { get; } = new List<string>();
        public static List<string> Logs { get; } = new List<string>();
        public static event Action<string> LogWritten;

        internal static void Log(string line)
        {
            Logs.Add(line);
            LogWritten?.Invoke(line);
        }

        // Destroys everything silently and puts every engine static back to its start value.
        public static void Reset(string persistentDataPath = null)
        {
            sGeneration++; sVersion++;
            sObjects.Clear(); sCoroutines.Clear(); sDestroyQueue.Clear(); sResources.Clear(); sScenes.Clear(); sDying.Clear();
            sAssetDepth = sLoading = sSilent = 0;
            sPendingScene = null; sSceneName = ""; sFixedAcc = 0; sQuitSent = false;
            if (persistentDataPath != null) PersistentDataPath = persistentDataPath;
            DeltaTime = 1f / 60f; SystemLanguage = SystemLanguage.English; DisplayWidth = 1920; DisplayHeight = 1080;
            QuitRequested = false; OpenedUrls.Clear(); Logs.Clear();
            Time.Reset(); Physics2D.Reset(); Screen.Reset(); Application.sTargetFrameRate = -1; Shader.Reset();
            QualitySettings.sLevel = 0; RenderSettings.ambientLight = Color.black; Random.InitState(0); LayerMask.ResetNames();
            InputSystem.InputHost.Reset();
            UniRx.Async.UniTaskLoop.Reset();
            DG.Tweening.TweenRunner.Reset();
            Steamworks.SteamStandIn.Reset();
        }

        public static void SetLayerName(int layer, string name) => LayerMask.sNames[layer] = name;

        // ---- assets, resources, scenes ----
        public static GameObject BuildAsset(Func<GameObject> build)
        {
            sAssetDepth++;
            try { var go = build(); if (go != null) go.mIsAsset = true; return go; }
            finally { sAssetDepth--; }
        }
        public static void RegisterResource(string path, Object asset) => sResources[path] = asset;
        public static void RegisterScene(string name, Action build) => sScenes[name] = build;

        // Runs build with messages held back, then Awake+OnEnable for every active component in creation order.
        public static void LoadingScope(Action build)
        {
            sLoading++;
            try { build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { sLoading--; }
            if (sLoading == 0) AwakePending();
        }

        internal static void RequestScene(string name) => sPendingScene = name ?? "";
        public static void LoadSceneNow(string name)
        {
            sPendingScene = null;
            foreach (var go in sObjects.ToArray())
                if (!go.IsDead && go.mTransform.mParent == null && !go.mIsAsset && !go.mKeepOnLoad) DestroyNow(go);
            sDestroyQueue.RemoveAll(d => !d.obj);
            sSceneName = name ?? "";
            sScenes.TryGetValue(sSceneName, out var build);
            LoadingScope(build);
        }

        // ---- frames ----
        public static void RunFrames(int n, params string[] heldControls) { for (int i = 0; i < n; i++) RunFrame(heldControls); }
        public static bool RunUntil(Func<bool> done, int maxFrames, params string[] heldControls)
        {
            for (int i = 0; i < maxFrames; i++) { if (done()) return true; RunFrame(heldControls); }
            return done();
        }
        public static void RunFrame(params string[] heldControls)
        {
            Time.Advance(DeltaTime);
            InputSystem.InputHost.BeginFrame(heldControls ?? new string[0]);
            RunStarts();
            float fd = Time.fixedDeltaTime > 0 ? Time.fixedDeltaTime : DeltaTime;
            sFixedAcc += Time.deltaTime;
            // At most 8 fixed steps run per frame, and time still owed after that carries into
            // later frames, which then run extra steps; Unity instead clamps the frame's delta
            // with Time.maximumDeltaTime and drops the excess.
            for (int steps = 0; sFixedAcc >= fd - 1e-5f && steps < 8; steps++)
            {
                sFixedAcc -= fd;
                Time.sInFixed = true;
                try { Broadcast("FixedUpdate"); Physics2D.Step(fd); }
                finally { Time.sInFixed = false; }
            }
            if (sFixedAcc < 0) sFixedAcc = 0;
            RunStarts();
            Broadcast("Update");
            RunCoroutines(false);
            Guard(UniRx.Async.UniTaskLoop.RunUpdate);
            Guard(() => DG.Tweening.TweenRunner.Step(Time.deltaTime));
            // Each enabled Animator on an active object advances by Time.deltaTime after Update
            // and its coroutines, as in Unity's Normal update mode; the Animator here has no other
            // mode.
            foreach (var go in LiveObjects())
                foreach (var c in go.mComps.ToArray())
                    if (c is Animator a && a.mEnabled && go.activeInHierarchy) a.Advance(Time.deltaTime);
            Broadcast("LateUpdate");
            RunCoroutines(true);
            for (int i = 0; i < sDestroyQueue.Count; i++)
                if (sDestroyQueue[i].due <= Time.sTime) { var o = sDestroyQueue[i].obj; sDestroyQueue.RemoveAt(i--); DestroyNow(o); }
            // OnApplicationQuit goes out once, at the end of the frame, but nothing is torn down:
            // objects stay and later frames still run if the host asks for them, whereas a Unity
            // player disables and destroys its objects and exits.
            if (QuitRequested && !sQuitSent)
            {
                sQuitSent = true;
                foreach (var go in LiveObjects()) foreach (var c in go.mComps.ToArray()) if (c is MonoBehaviour && c) SendMessage(c, "OnApplicationQuit");
            }
            // The load happens at the end of the frame that asked for it, with the new scene's
            // Awake and OnEnable sent at once; Unity completes LoadScene during the next frame.
            if (sPendingScene != null) LoadSceneNow(sPendingScene);
        }
        static void Guard(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

        // ---- the scene ----
        internal static bool Live(GameObject go) => go != null && !go.IsDead && !go.IsAsset && go.activeInHierarchy;
        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (var go in sObjects.ToArray()) if (!go.IsDead && !go.IsAsset) yield return go;
        }
        internal static List<Object> FindAll(Type type, bool includeInactive, bool first)
        {
            var l = new List<Object>();
            foreach (var go in LiveObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) l.Add(go);
                else foreach (var c in go.mComps) if (type.IsInstanceOfType(c) && !c.IsDead) l.Add(c);
                if (first && l.Count > 0) break;
            }
            return l;
        }
        static List<GameObject> Subtree(GameObject go, List<GameObject> l = null)
        {
            l ??= new List<GameObject>();
            l.Add(go);
            foreach (var c in go.mTransform.mChildren.ToArray()) Subtree(c.mGo, l);
            return l;
        }

        internal static Component NewComponent(Type type, GameObject go)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.mGo = go;
            go.mComps.Add(c);
            sVersion++;
            return c;
        }
        internal static void OnAdded(Component c) { if (sLoading == 0 && sSilent == 0 && Live(c.mGo)) Activate(c); }

        // Swaps an object's Transform for a RectTransform (UI components need one), keeping its place and children.
        internal static RectTransform MakeRect(GameObject go)
        {
            if (go.mTransform is RectTransform r) return r;
            var old = go.mTransform;
            r = new RectTransform { mGo = go, mParent = old.mParent, mChildren = old.mChildren, mLocalPos = old.mLocalPos, mLocalRot = old.mLocalRot, mLocalScale = old.mLocalScale, mAwoken = old.mAwoken };
            if (old.mParent != null) old.mParent.mChildren[old.mParent.mChildren.IndexOf(old)] = r;
            foreach (var ch in r.mChildren) ch.mParent = r;
            go.mComps[0] = r; go.mTransform = r;
            old.mChildren = new List<Transform>(); old.mDestroyed = true;
            return r;
        }

        static void Activate(Component c)
        {
            if (c.IsDead || !Live(c.mGo)) return;
            if (!c.mAwoken) { c.mAwoken = true; if (c is MonoBehaviour) SendMessage(c, "Awake"); }
            if (c is Behaviour b && b.mEnabled && !b.mEnableSent && !c.IsDead && Live(c.mGo))
            {
                b.mEnableSent = true;
                if (c is MonoBehaviour) SendMessage(c, "OnEnable");
            }
        }
        static void Deactivate(Component c, bool objectGone)
        {
            if (c is Behaviour b && b.mEnableSent) { b.mEnableSent = false; if (c is MonoBehaviour) SendMessage(c, "OnDisable"); }
            if (objectGone && c is MonoBehaviour m) StopCoroutines(m);
        }
        static void AwakePending()
        {
            var l = new List<Component>();
            foreach (var go in sObjects.ToArray())
                if (Live(go)) foreach (var c in go.mComps) if (!c.mAwoken || c is Behaviour b && b.mEnabled && !b.mEnableSent) l.Add(c);
            // Awake and OnEnable go out in creation order here; Unity fixes no order between
            // objects of a loaded scene beyond script execution order.
            l.Sort((a, b) => a.mId.CompareTo(b.mId));
            foreach (var c in l) Activate(c);
        }

        // Runs a change that may alter which objects are active, then sends OnEnable/OnDisable (and Awake) as Unity does.
        internal static void ChangeHierarchy(GameObject go, Action change)
        {
            var sub = Subtree(go);
            var was = sub.ConvertAll(Live);
            change();
            sVersion++;
            if (sSilent > 0) return;
            for (int i = 0; i < sub.Count; i++)
            {
                bool now = Live(sub[i]);
                if (was[i] && !now) foreach (var c in sub[i].mComps.ToArray()) Deactivate(c, true);
                else if (!was[i] && now && sLoading == 0) foreach (var c in sub[i].mComps.ToArray()) Activate(c);
            }
        }
        internal static void OnEnabledChanged(Behaviour b)
        {
            sVersion++;
            if (sSilent > 0 || b.IsDead || !Live(b.mGo)) return;
            if (!b.mEnabled) Deactivate(b, false);
            else if (sLoading == 0) Activate(b);
        }

        internal static void KeepOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.mGo;
            // A child marks its root, so the whole hierarchy survives scene loads; Unity accepts
            // only root GameObjects and warns on a child instead.
            if (go != null) go.Root.mKeepOnLoad = true;
        }

        internal static void DestroyLater(Object o, float t) { if (o) sDestroyQueue.Add((o, Time.sTime + t)); }
        internal static void DestroyNow(Object o)
        {
            if (!o || !sDying.Add(o)) return;
            sVersion++;
            try
            {
                if (o is GameObject go)
                {
                    var sub = Subtree(go);
                    foreach (var g in sub) foreach (var c in g.mComps.ToArray()) Deactivate(c, true);
                    foreach (var g in sub) foreach (var c in g.mComps.ToArray()) if (c.mAwoken && c is MonoBehaviour && !c.mDestroyed) SendMessage(c, "OnDestroy");
                    go.mTransform.mParent?.mChildren.Remove(go.mTransform);
                    go.mTransform.mParent = null;
                    foreach (var g in sub) { g.mDestroyed = true; foreach (var c in g.mComps) c.mDestroyed = true; }
                    sObjects.RemoveAll(g => g.mDestroyed);
                }
                else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
                else if (o is Component c)
                {
                    Deactivate(c, true);
                    if (c.mAwoken && c is MonoBehaviour) SendMessage(c, "OnDestroy");
                    c.mGo?.mComps.Remove(c);
                    c.mDestroyed = true;
                }
                else o.mDestroyed = true;
            }
            finally { sDying.Remove(o); }
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> sMethods = new Dictionary<(Type, string), MethodInfo>();
        static MethodInfo FindMethod(Type type, string name)
        {
            if (sMethods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition) { m = mi; break; }
            return sMethods[(type, name)] = m;
        }
        // Calls a Unity message by reflection (most-derived declaration, any access); exceptions are logged.
        internal static object SendMessage(object target, string name, object arg = null)
        {
            var m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            var ps = m.GetParameters();
            if (ps.Length == 1 && !ps[0].ParameterType.IsInstanceOfType(arg)) return null;
            try { return m.Invoke(target, ps.Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); return null; }
        }
        static void Broadcast(string msg)
        {
            foreach (var go in sObjects.ToArray())
            {
                if (!Live(go)) continue;
                foreach (var c in go.mComps.ToArray())
                    if (c is MonoBehaviour m && m.mEnableSent && m.mStarted && !m.IsDead && Live(go)) SendMessage(m, msg);
            }
        }
        static void RunStarts()
        {
            foreach (var go in sObjects.ToArray())
            {
                if (!Live(go)) continue;
                foreach (var c in go.mComps.ToArray())
                    if (c is MonoBehaviour m && m.mEnableSent && !m.mStarted && !m.IsDead && Live(go))
                    {
                        m.mStarted = true;
                        if (SendMessage(m, "Start") is IEnumerator e && m && Live(go)) StartCoroutine(m, e);
                    }
            }
        }
        // Messages to every script on an object, enabled or not (physics callbacks reach disabled scripts too).
        internal static void SendToObject(GameObject go, string msg, object arg)
        {
            foreach (var c in go.mComps.ToArray()) if (c is MonoBehaviour && !c.IsDead && Live(go)) SendMessage(c, msg, arg);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (!Live(owner.mGo)) { Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!"); return null; }
            var co = new Coroutine { mOwner = owner, mRoot = routine };
            co.mStack.Push(routine);
            sCoroutines.Add(co);
            Step(co);
            return co;
        }
        internal static void StopCoroutines(MonoBehaviour m) { foreach (var co in sCoroutines) if (co.mOwner == m) co.mDone = true; }
        static void Step(Coroutine co)
        {
            while (!co.mDone)
            {
                var top = co.mStack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.mOwner); co.mDone = true; return; }
                if (co.mDone) return;
                if (!more) { co.mStack.Pop(); if (co.mStack.Count == 0) co.mDone = true; continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { co.mStack.Push(nested); continue; }
                co.mWait = y;
                co.mResumeFrame = Time.frameCount + 1;
                if (y is WaitForSeconds w) co.mResumeTime = Time.sTime + w.mSeconds;
                return;
            }
        }
        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in sCoroutines.ToArray())
            {
                if (co.mDone) continue;
                if (!co.mOwner) { co.mDone = true; continue; }
                bool eof = co.mWait is WaitForEndOfFrame;
                if (eof != endOfFrame) continue;
                if (!eof)
                {
                    if (Time.frameCount < co.mResumeFrame) continue;
                    if (co.mWait is WaitForSeconds && Time.sTime < co.mResumeTime) continue;
                    if (co.mWait is Coroutine other && !other.mDone) continue;
                }
                Step(co);
            }
            sCoroutines.RemoveAll(c => c.mDone);
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Material mat) return new Material(mat);
            var srcGo = original as GameObject ?? (original as Component)?.mGo;
            if (srcGo == null)
            {
                var so = original.CloneShallow();
                so.name = original.name + "(Clone)";
                return so;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            sSilent++;
            try
            {
                copy = CopyTree(srcGo, map);
                foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                    if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, map);
                copy.name = srcGo.name + "(Clone)";
                if (parent != null) copy.mTransform.SetParent(parent, worldStays);
                if (pos.HasValue) copy.mTransform.position = pos.Value;
                if (rot.HasValue) copy.mTransform.rotation = rot.Value;
            }
            finally { sSilent--; }
            if (sSilent == 0 && sLoading == 0)
                foreach (var g in Subtree(copy)) foreach (var c in g.mComps.ToArray()) if (Live(g)) Activate(c);
            return map[original];
        }
        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.mTransform is RectTransform ? new[] { typeof(RectTransform) } : null);
            go.mActive = src.mActive; go.layer = src.layer; go.tag = src.tag;
            Transform st = src.mTransform, t = go.mTransform;
            t.mLocalPos = st.mLocalPos; t.mLocalRot = st.mLocalRot; t.mLocalScale = st.mLocalScale;
            if (st is RectTransform sr && t is RectTransform r) { r.mSizeDelta = sr.mSizeDelta; r.pivot = sr.pivot; }
            map[src] = go; map[st] = t;
            foreach (var c in src.mComps)
                if (!(c is Transform) && !c.IsDead)
                {
                    var nc = map[c] = NewComponent(c.GetType(), go);
                    if (c is Behaviour sb) ((Behaviour)nc).mEnabled = sb.mEnabled;
                }
            foreach (var ch in st.mChildren.ToArray())
            {
                var cc = CopyTree(ch.mGo, map);
                cc.mTransform.mParent = t; t.mChildren.Add(cc.mTransform);
            }
            return go;
        }
        static readonly Assembly sEngine = typeof(EngineHost).Assembly;
        // Unity copies serialized fields (public or [SerializeField]); the stand-in's own components copy all but [NonSerialized] ones.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool all = t.Assembly == sEngine && typeof(Component).IsAssignableFrom(t);
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!all && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (TryCopy(f.GetValue(src), map, depth, all, out var v)) f.SetValue(dst, v);
                }
            }
        }
        static bool TryCopy(object v, Dictionary<Object, Object> map, int depth, bool all, out object result)
        {
            result = v;
            switch (v)
            {
                case null: case string _: return true;
                case Object o: result = map.TryGetValue(o, out var m) ? m : o; return true;
                case Delegate _: return all;
            }
            var type = v.GetType();
            if (type.IsValueType) return true;
            if (depth > 10) return false;
            if (v is Array arr)
            {
                var a = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) if (TryCopy(arr.GetValue(i), map, depth + 1, all, out var e)) a.SetValue(e, i);
                result = a; return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(type);
                foreach (var x in (IList)v) l.Add(TryCopy(x, map, depth + 1, all, out var e) ? e : null);
                result = l; return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System"))
            {
                if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return all;
                (v as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                var copy = Activator.CreateInstance(type, true);
                CopyFields(v, copy, map, depth + 1);
                (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                result = copy; return true;
            }
            return all;
        }

        // ---- animation assets (no public constructor with these values in Unity) ----
        public static AnimationClip NewClip(string name, float length, bool loop = false, string tag = null) => new AnimationClip { name = name, mLength = length, isLooping = loop, mTag = tag };
        public static RuntimeAnimatorController NewAnimatorController(string name, params AnimationClip[] clips) => new RuntimeAnimatorController { name = name, mClips = clips ?? new AnimationClip[0] };
    }
}
