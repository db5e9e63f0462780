// Stand-in for UnityEngine.Playables: PlayableDirector records Play and its time; Playable keeps the time set on it.
namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1 }

    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }

    // The handle carries the playable's state (Playable is a struct, so copies share it through here).
    public sealed class PlayableHandle
    {
        internal double mTime;
    }

    public struct Playable : IPlayable
    {
        PlayableHandle mHandle;
        public PlayableHandle GetHandle() => mHandle ??= new PlayableHandle();
    }

    public static class PlayableExtensions
    {
        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable => playable.GetHandle().mTime = value;
        public static double GetTime<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().mTime;
    }

    public class PlayableDirector : Behaviour
    {
        public PlayState state { get; private set; }
        public double time { get; set; }
        public void Play() { state = PlayState.Playing; }
        public void Stop() { state = PlayState.Paused; time = 0; }
    }
}
