// NovelProc: one process of a talk script: runs its lines (messages, commands) on the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UniRx.Async;
using UnityEngine;

namespace Kuu.Core.NovelEngine
{
    public class NovelProc : global::NovelEngine
    {
        /// <summary>
        /// Group 1 is the key, group 2 a quoted value, group 3 an unquoted one. For example,
        /// obj=Gate gives key obj and value Gate, while a bare flag matches with no value.
        /// </summary>
        static readonly Regex sToken = new Regex("([^\\s=]+)(?:=(?:\"([^\"]*)\"|(\\S*)))?");
        /// <summary>
        /// Only {key} made of word characters is matched. Unknown keys stay as written.
        /// </summary>
        static readonly Regex sReplace = new Regex("\\{(\\w+)\\}");

        readonly string mPid;
        readonly List<string> mLines;
        readonly NovelMessage mMessage;
        readonly Dictionary<string, NovelEventCallback> mCallbacks;
        bool mIsStop;

        public NovelMessage GetNovelMessage() => mMessage;

        // The main process of a script.
        internal NovelProc(NovelEventerBase eventer, TextAsset script, IKuuNovelMessagePresenter presenter)
        {
            mEventer = eventer;
            mPid = "";
            // A null script gives a single empty line, which Run skips.
            mLines = (script != null ? script.text ?? "" : "").Replace("\r", "").Split('\n').ToList();
            mMessage = new NovelMessage(presenter);
            mReplaces = new Dictionary<string, string>();
            // The main process sits under the empty id, which IsMain, GetProc(null) and Fork rely
            // on.
            mProcs = new Dictionary<string, NovelProc> { [mPid] = this };
            mCallbacks = eventer.GetCallbacks();
            AddPlaying(this);
        }

        // A sub process: shares the main one's eventer, replace tags, process table and views.
        NovelProc(NovelProc main, string pid, List<string> lines)
        {
            mEventer = main.mEventer;
            mReplaces = main.mReplaces;
            mProcs = main.mProcs;
            mCallbacks = main.mCallbacks;
            mPid = pid;
            mLines = lines;
            var presenter = new KuuDefaultNovelMessagePresenter();
            // Copies the main presenter's views at fork time, with its own selection starting at
            // 0. A later SetViews on the engine still reaches it through mProcs.
            presenter.SetViews(main.mMessage.Presenter.Views);
            mMessage = new NovelMessage(presenter);
            // Being in mProcs makes the main process wait for this one at its end, until End
            // removes it.
            mProcs[pid] = this;
        }

        bool IsMain => mPid == "";

        bool IsStop() => mIsStop || mEventer == null;

        internal NovelProc GetProc(string pid) => mProcs.TryGetValue(pid ?? "", out var p) ? p : null;

        internal void Start() => Run().Forget();

        async UniTask Run()
        {
            try
            {
                // From the next frame, so the caller can register replace tags first.
                await UniTask.Yield();
                // IsStop is checked before each line, so SuspendEnd or a null eventer stops the
                // walk between lines.
                for (int i = 0; i < mLines.Count && !IsStop(); i++)
                {
                    string line = mLines[i].Trim();
                    if (line.Length == 0 || line[0] == '#') continue;
                    // Replacement runs before the '@' check, so replaced values also reach command
                    // attributes.
                    line = sReplace.Replace(line, m => mReplaces.TryGetValue(m.Groups[1].Value, out var v) ? v : m.Value);
                    if (!line.StartsWith("@"))
                    {
                        // A literal \n in the script becomes a line break.
                        await mMessage.ShowMessage(new KuuNovelText(line.Replace("\\n", "\n")), IsStop);
                        continue;
                    }
                    var tokens = sToken.Matches(line.Substring(1)).Cast<Match>().ToList();
                    if (tokens.Count == 0) continue;
                    string name = tokens[0].Groups[1].Value;
                    var attr = new Dictionary<string, string>();
                    foreach (var t in tokens.Skip(1))
                        attr[t.Groups[1].Value] = t.Groups[2].Success ? t.Groups[2].Value : t.Groups[3].Success ? t.Groups[3].Value : "true";
                    // Fork returns the @endfork index, and the loop's i++ moves past it.
                    if (name == "fork") i = Fork(attr, i);
                    else await DoCommand(name, attr);
                }
                // The main process finishes only once every sub process has removed itself from
                // mProcs, or when it is stopped.
                if (IsMain) await UniTask.WaitUntil(() => IsStop() || mProcs.Values.All(p => p == this));
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            // A suspended process is ended by SuspendEnd itself, so here End runs only for a
            // finished or failed walk.
            if (!mIsStop) await End();
        }

        async UniTask DoCommand(string name, Dictionary<string, string> attr)
        {
            // Every command sees its calling process under cProcessKey; the main process is the
            // empty string.
            attr[NovelEventerBase.cProcessKey] = mPid;
            try
            {
                switch (name)
                {
                    case "view":
                        // A missing or unparsable index selects view 0.
                        mMessage.Presenter.SelectView(int.TryParse(attr.GetValueOrDefault("index"), out int idx) ? idx : 0);
                        break;
                    case "hidewindow":
                        await mMessage.DoHideWindow(attr);
                        break;
                    case "wait":
                        float.TryParse(attr.GetValueOrDefault("time"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float sec);
                        // Sums frame times, so the wait ends on the first frame at or past sec. An
                        // unparsable time gives 0 and no wait.
                        for (float t = 0; t < sec && !IsStop(); t += Time.deltaTime) await UniTask.Yield();
                        break;
                    default:
                        if (mCallbacks.TryGetValue(name, out var callback)) await callback(attr);
                        else KuuNovel.LogError("unknown command: " + name);
                        break;
                }
            }
            catch (Exception e)
            {
                // A failing command is logged, and the script goes on with the next line.
                Debug.LogError(e);
            }
        }

        // Starts the lines up to the matching @endfork as a sub process; returns the index of that @endfork.
        int Fork(Dictionary<string, string> attr, int start)
        {
            int depth = 0, i = start + 1;
            var lines = new List<string>();
            for (; i < mLines.Count; i++)
            {
                string s = mLines[i].Trim();
                // A nested @fork raises depth so its @endfork stays inside these lines. For
                // example, fork, fork, endfork, endfork stops at the second endfork.
                if (s.StartsWith("@fork")) depth++;
                else if (s.StartsWith("@endfork") && depth-- == 0) break;
                lines.Add(mLines[i]);
            }
            string pid = attr.GetValueOrDefault("id");
            // A missing or already used id is only logged, and the lines are still skipped by the
            // caller.
            if (string.IsNullOrEmpty(pid) || mProcs.ContainsKey(pid)) KuuNovel.LogError("fork needs a new id: " + pid);
            else new NovelProc(IsMain ? this : mProcs[""], pid, lines).Start();
            // With no matching @endfork, i equals the line count, so the rest of the script goes
            // to the sub process and the caller's loop ends.
            return i;
        }

        public override async UniTask SuspendEnd()
        {
            // A second call while ending waits for the first End instead of running it again.
            if (mIsEnding)
            {
                await WaitForEnd();
                return;
            }
            mIsStop = true;
            await End();
        }

        // Hides the windows, tells the eventer and marks the end (sub processes first).
        async UniTask End()
        {
            mIsEnding = true;
            // Sub processes are suspended together and awaited first. The list is copied because
            // each End removes its process from mProcs.
            if (IsMain) await UniTask.WhenAll(mProcs.Values.Where(p => p != this).ToList().Select(p => p.SuspendEnd()));
            try
            {
                await mMessage.DoHideWindow(null);
                if (mEventer != null) await (IsMain ? mEventer.OnEndOrSuspend() : mEventer.OnSubProcessEnd(mPid));
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            // Removing the id lets the main process's wait see it gone, and frees the id for a
            // later fork.
            if (!IsMain) mProcs.Remove(mPid);
            mIsEnd = true;
            RemovePlaying(this);
        }
    }
}
