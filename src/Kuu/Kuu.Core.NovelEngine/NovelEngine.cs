// NovelEngine: a running talk script (its main process and sub processes), as the game sees it.
//
// Script format (a TextAsset, one item a line; blank lines and lines starting with # are skipped):
//   @name key=value key2="two words" flag   a command: NovelEventerBase.GetCallbacks()[name](attr), awaited
//                                           (a bare key means "true"); built in: @view index=N (the presenter's
//                                           SelectView), @hidewindow, @wait time=SEC, @fork id=ID ... @endfork
//                                           (the lines between run at once as sub process ID; the main process
//                                           waits for its sub processes at its end)
//   any other line                          a message: typed into the selected view, Submit completes it, the next
//                                           Submit goes on. Inline: <kw>word</kw> = a tag of the view's registered
//                                           AKuuNovelCharTweenTagHandler (<tag key=v>, other tags go to TMP),
//                                           {key} = a RegisterReplaceTagKeyValue value (also in commands), \n = new line.
//   e.g.  @inittalker obj=ghost view=0
//         Look at the <kw>moon</kw>!
//         @opengate obj=Gate
using System.Collections.Generic;
using Kuu.Core.NovelEngine;
using UniRx.Async;

public abstract class NovelEngine
{
    static readonly List<NovelEngine> sEngines = new List<NovelEngine>();

    // Shared by the main process and its sub processes.
    internal NovelEventerBase mEventer;
    internal Dictionary<string, string> mReplaces;
    internal Dictionary<string, NovelProc> mProcs;
    internal bool mIsEnd, mIsEnding;

    public bool IsEnd() => mIsEnd;

    public UniTask WaitForEnd() => UniTask.WaitUntil(() => mIsEnd);

    public abstract UniTask SuspendEnd();

    public void RegisterReplaceTagKeyValue(string key, string value) => mReplaces[key] = value;

    public void SetViews(List<IKuuNovelMessageView> views)
    {
        foreach (var proc in mProcs.Values) proc.GetNovelMessage().Presenter.SetViews(views);
    }

    // Like a destroyed Unity object, an engine that has ended reads as null (== null, != null and as a bool).
    static bool IsAlive(NovelEngine e) => (object)e != null && !e.mIsEnd;
    public static implicit operator bool(NovelEngine e) => IsAlive(e);
    public static bool operator ==(NovelEngine a, NovelEngine b) => (object)a == null || (object)b == null ? !IsAlive(a) && !IsAlive(b) : ReferenceEquals(a, b);
    public static bool operator !=(NovelEngine a, NovelEngine b) => !(a == b);
    public override bool Equals(object o) => base.Equals(o);
    public override int GetHashCode() => base.GetHashCode();

    internal static void AddPlaying(NovelEngine e) => sEngines.Add(e);

    internal static void RemovePlaying(NovelEngine e) => sEngines.Remove(e);

    // The first main process still running (its eventer alive), else null.
    internal static NovelEngine FindPlaying()
    {
        sEngines.RemoveAll(e => e.mIsEnd || e.mEventer == null);
        return sEngines.Count > 0 ? sEngines[0] : null;
    }
}
