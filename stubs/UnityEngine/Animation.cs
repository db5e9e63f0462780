// Stand-in for UnityEngine's animation: Animator (current state and its normalized time), AnimatorStateInfo, AnimationClip, RuntimeAnimatorController, Animation, StateMachineBehaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        internal float mLength; internal string mTag;
        public float length => mLength;
        public bool isLooping { get; set; }
    }

    // Built by the host with EngineHost.NewAnimatorController(name, clips): one state per clip, named like it.
    public class RuntimeAnimatorController : Object
    {
        internal AnimationClip[] mClips = new AnimationClip[0];
        public AnimationClip[] animationClips => mClips;
        internal AnimationClip Clip(int hash)
        {
            foreach (var c in mClips) if (c != null && (Animator.StringToHash(c.name) == hash || Animator.StringToHash("Base Layer." + c.name) == hash)) return c;
            return null;
        }
    }

    public struct AnimatorStateInfo
    {
        internal int mShort, mFull, mTag; internal float mNorm;
        public int fullPathHash => mFull;
        public int shortNameHash => mShort;
        public float normalizedTime => mNorm;
        public bool IsName(string name) { var h = Animator.StringToHash(name); return h == mShort || h == mFull; }
        public bool IsTag(string tag) => Animator.StringToHash(tag) == mTag;
        public override string ToString() => $"AnimatorStateInfo(hash {mShort}, normalizedTime {mNorm:F2})";
    }

    // Play(state) makes it current; its normalizedTime grows with time over its clip's length (no clip: 1 from the next frame).
    public class Animator : Behaviour
    {
        RuntimeAnimatorController mController;
        int mStateHash; AnimationClip mClip; float mStateTime;
        [NonSerialized] Dictionary<int, int> mParams = new Dictionary<int, int>();
        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => mController;
            set { mController = value; mClip = value?.Clip(mStateHash); mStateTime = 0; }
        }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? crc >> 1 ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        public void Play(string stateName) => Play(StringToHash(stateName), -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        /// <summary>
        /// Layer arguments are ignored here, in HasState and GetCurrentAnimatorStateInfo too; Unity
        /// uses them to pick the layer.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var clip = mController?.Clip(stateNameHash);
            if (clip != null) stateNameHash = StringToHash(clip.name);
            // Like Unity, playing the current state again without a time keeps it running.
            if (stateNameHash == mStateHash && float.IsNegativeInfinity(normalizedTime)) return;
            mStateHash = stateNameHash; mClip = clip;
            mStateTime = float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime * (clip?.length ?? 0);
        }

        /// <summary>
        /// Time runs only after Play sets a state; Unity enters the controller's default state by
        /// itself.
        /// </summary>
        internal void Advance(float dt) { if (mStateHash != 0) mStateTime += dt * speed; }
        public void Update(float deltaTime) => Advance(deltaTime);
        /// <summary>
        /// Empty here; Unity writes default values back to the animated properties.
        /// </summary>
        public void WriteDefaultValues() { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float len = mClip?.length ?? 0;
            return new AnimatorStateInfo
            {
                mShort = mStateHash, mFull = mClip != null ? StringToHash("Base Layer." + mClip.name) : mStateHash,
                mTag = StringToHash(mClip?.mTag ?? ""),
                mNorm = len > 0 ? mStateTime / len : mStateTime > 0 ? 1 : 0,
            };
        }
        public bool HasState(int layerIndex, int stateID) => mController?.Clip(stateID) != null;

        /// <summary>
        /// Only stored, never read, so it triggers nothing; in Unity parameters drive transitions.
        /// </summary>
        public void SetInteger(string name, int value) => mParams[StringToHash(name)] = value;
    }

    public sealed class Animation : Behaviour
    {
        // No clips here: nothing ever plays, so waits on isPlaying end at once.
        public bool isPlaying => false;
    }

    public abstract class StateMachineBehaviour : ScriptableObject { }
}

