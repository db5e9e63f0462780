// Replacement for UniTask's player loop: runs the continuations that wait on the frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx.Async
{
    internal static class UniTaskLoop
    {
        // A waiting step runs once per RunUpdate, from frame mFrom on, until it returns false.
        struct Item { public int mFrom; public Func<bool> mStep; }
        static List<Item> sItems = new List<Item>();
        static int sGen;

        internal static void Add(Func<bool> step, bool nextFrame)
        {
            sItems.Add(new Item { mFrom = Time.frameCount + (nextFrame ? 1 : 0), mStep = step });
        }

        // Called by EngineHost once per frame after Update. Steps added while it runs wait for the next call.
        internal static void RunUpdate()
        {
            var run = sItems;
            sItems = new List<Item>();
            var kept = new List<Item>(run.Count);
            int gen = sGen, frame = Time.frameCount;
            foreach (var it in run) {
                if (gen != sGen) return;
                bool keep = true;
                if (it.mFrom <= frame) {
                    try { keep = it.mStep(); }
                    catch (Exception e) { Debug.LogException(e); keep = false; }
                }
                if (keep) kept.Add(it);
            }
            if (gen != sGen) return;
            kept.AddRange(sItems);
            sItems = kept;
        }

        // Drops every pending wait (their tasks never complete).
        internal static void Reset()
        {
            sGen++;
            sItems = new List<Item>();
        }

        // A task completed by the loop once done() is true; a thrown exception faults it.
        internal static UniTask Poll(Func<bool> done, bool nextFrame, System.Threading.CancellationToken ct = default)
        {
            var p = new Promise();
            Add(() => {
                if (ct.IsCancellationRequested) { p.Set(Promise.cCanceled); return false; }
                try { if (!done()) return true; }
                catch (Exception e) { p.Fail(e); return false; }
                p.Set(Promise.cDone);
                return false;
            }, nextFrame);
            return new UniTask(p);
        }
    }
}
