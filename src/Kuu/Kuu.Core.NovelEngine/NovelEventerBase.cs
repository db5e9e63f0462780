// NovelEventerBase: a scene object that runs novel scripts: their commands, their named objects, their processes.
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

namespace Kuu.Core.NovelEngine
{
    /// <summary>
    /// The task a callback returns is what the running process awaits, so a command holds its
    /// process until that task ends; attr holds the command's parsed key=value pairs.
    /// </summary>
    public delegate UniTask NovelEventCallback(Dictionary<string, string> attr);

    public class NovelEventerBase : CacheBehaviour
    {
        // The attribute the engine adds to every command: the id of the process running it ("" = main).
        internal const string cProcessKey = "_pid";

        // The last script loaded here.
        NovelProc mCurrent;

        public virtual Dictionary<string, NovelEventCallback> GetCallbacks() => new Dictionary<string, NovelEventCallback>();

        /// <summary>
        /// Transform.Find takes a path relative to this object, so "Door/Handle" reaches a
        /// grandchild; a null or empty name returns null without searching.
        /// </summary>
        public virtual Transform GetNovelObj(string obj_str) => string.IsNullOrEmpty(obj_str) ? null : transform.Find(obj_str);

        public Transform GetNovelObjByKeyTrans(Dictionary<string, string> attr, string key)
        {
            // Neither a missing key nor an unknown object throws: each logs and gives null, so a
            // callback must check the result.
            if (!attr.TryGetValue(key, out string name))
            {
                KuuNovel.LogError("attribute '" + key + "' is missing");
                return null;
            }
            var obj = GetNovelObj(name);
            if (obj == null) KuuNovel.LogError("novel object not found: " + name);
            return obj;
        }

        public T GetNovelObjByKey<T>(Dictionary<string, string> attr, string key)
        {
            var obj = GetNovelObjByKeyTrans(attr, key);
            // For a reference type T, default is null, so a missing object and a missing component
            // both come back as null.
            return obj != null ? obj.GetComponent<T>() : default;
        }

        public NovelProc GetProcess(string process_id)
        {
            // Before any LoadNovel, mCurrent is null and this logs and returns null.
            var proc = mCurrent?.GetProc(process_id);
            if (proc == null) KuuNovel.LogError("no process: " + process_id);
            return proc;
        }

        /// <summary>
        /// A null attr and an attr without the key both count as the main process "".
        /// </summary>
        public static string GetProcessId(Dictionary<string, string> attr)
            => attr != null && attr.TryGetValue(cProcessKey, out string pid) ? pid : "";

        public static bool IsMainProcess(Dictionary<string, string> attr) => GetProcessId(attr) == "";

        // Creates the engine for the script and starts it from the next frame.
        public virtual global::NovelEngine LoadNovel(TextAsset novel, IKuuNovelMessagePresenter message_presenter)
        {
            // Replaces mCurrent, so GetProcess afterwards looks only in the newest script's
            // processes.
            mCurrent = new NovelProc(this, novel, message_presenter);
            mCurrent.Start();
            return mCurrent;
        }

        public virtual UniTask OnEndOrSuspend() => UniTask.CompletedTask;

        public virtual UniTask OnSubProcessEnd(string process_id) => UniTask.CompletedTask;

        /// <summary>
        /// The callback's method name is passed, so the log names the command handler that lacked
        /// the keys.
        /// </summary>
        public void RequireKeys(NovelEventCallback callback, Dictionary<string, string> attr, params string[] keys)
            => KuuNovel.RequireKeys(callback.Method.Name, attr, keys);
    }
}
