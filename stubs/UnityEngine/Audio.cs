// Stand-in for UnityEngine's audio: AudioSource (plays silently; isPlaying lasts the clip's length), AudioClip, AudioListener, AudioSettings.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal float mLength;
        public float length => mLength;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, mLength = frequency > 0 ? (float)lengthSamples / frequency : 0 };
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public sealed class AudioSettings
    {
        public static double dspTime => Time.unscaledTime;
    }

    // Time runs on the unscaled clock, like audio. A clip of length 0 (or none) ends in the next frame.
    public sealed class AudioSource : Behaviour
    {
        bool mPlaying; double mStart, mEnd = double.MaxValue; float mSeek; int mStartFrame;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        float Rate => Math.Abs(pitch) > 1e-4f ? Math.Abs(pitch) : 1f;
        float Elapsed => (float)(Time.unscaledTime - mStart) * Rate;   // position in the clip, unwrapped
        public bool isPlaying
        {
            get
            {
                if (!mPlaying || Time.unscaledTime >= mEnd) return false;
                if (loop) return true;
                var len = clip?.length ?? 0;
                return len <= 0 ? Time.frameCount <= mStartFrame : Elapsed < len;
            }
        }
        // Set while stopped, it is where the next Play starts (as in Unity).
        public float time
        {
            get { if (!mPlaying) return mSeek; var l = clip?.length ?? 0; var e = Math.Max(0, Elapsed); return l > 0 ? (loop ? e % l : Math.Min(e, l)) : 0; }
            set { if (mPlaying) mStart = Time.unscaledTime - value / Rate; else mSeek = value; }
        }
        public void Play() => PlayScheduled(Time.unscaledTime);
        public void PlayScheduled(double time) { mPlaying = true; mStart = time - mSeek / Rate; mSeek = 0; mEnd = double.MaxValue; mStartFrame = Time.frameCount; }
        public void SetScheduledEndTime(double time) => mEnd = time;
        public void Stop() { mPlaying = false; mSeek = 0; }
    }
}
