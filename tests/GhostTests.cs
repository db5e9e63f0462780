// Meeting and clearing ghosts (one per family), a stage sequence (GhostFireworks), and the rules they rest on.
using System;
using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Every test builds its objects in a local Add (or a lambda) handed to Play, so Reload can
    /// rebuild the same level. The captured variables are reassigned on each build, and checks that
    /// run after a reload must read them again.
    /// </summary>
    public class GhostTests : StageObjectTest
    {
        /// <summary>
        /// From NearX the player stands 200 - 130 = 70 from a ghost at GhostX, inside the meeting
        /// range. Objects at LevelBuilder.LitX stand in the light.
        /// </summary>
        const float GhostX = 200, NearX = 130; // the ghosts stand in the dark; the player meets them within 80

        /// <summary>
        /// Reads the find record from PlaySaveData under the ghost's name rather than from the
        /// ghost, so it checks what the save holds.
        /// </summary>
        static bool Found(GhostBase g) => PlaySaveData.gi().IsFindGhost(g.name);

        /// <summary>Cleared: flag and ghost progress 1 recorded, hidden; then the same after a new load.</summary>
        void AssertClearedAndStaysSoAfterAReload(Func<GhostBase> ghost, string flag, Action<LevelBuilder> add)
        {
            // All three must hold together, within 900 frames: the ghost is cleared, its flag is
            // recorded, and control is back, which means the clear demo has ended.
            Until(() => ghost().IsCleared() && PlaySaveData.gi().IsDoneProgress(flag) && level.Scene.IsPlayable(), 900);
            Assert.Equal(1, PlaySaveData.gi().GetGhostProgress(ghost().name));
            Assert.False(ghost().GetComponent<SpriteRenderer>().enabled); // replaced by the clear effect
            // Reload rebuilds every object through add, so ghost must be a Func. Reading it
            // afterwards returns the rebuilt ghost, not the one destroyed by the reboot.
            Reload(add);
            Assert.True(ghost().IsCleared() && !ghost().IsOpen());
            // After the reload the check is on alpha 0, not on the renderer being disabled as it
            // was at the clear itself.
            Assert.Equal(0f, ghost().GetComponent<SpriteRenderer>().color.a);
            AssertNoErrors();
        }

        [Fact]
        public void BringAnItem_AGhostMetIsFoundAndTheItemBroughtClearsItWithItsDemo()
        {
            // nameof keeps the flag string equal to the StageProgress member's name.
            const string flag = nameof(StageProgress.Seaside_ClearWantJuice);
            GhostWantItem ghost = null;
            HoldableObject juice = null;
            void Add(LevelBuilder b)
            {
                ghost = Ghost<GhostWantItem>(b, "WantGhost", GhostX, flag);
                // The juice is placed at LitX so it can be locked on and taken. In the dark it
                // could not be.
                ghost.mWantItem = juice = b.Place<HoldableObject>("Juice", b.Plane(0), LevelBuilder.LitX);
                // The demo's script is plain text, and it is the text the balloon is later matched
                // against.
                ghost.mClearDemo = Demo("ThanksDemo", ghost.transform, "Thank you.");
            }
            Play(Add);
            Assert.False(Found(ghost));
            WalkTo(NearX);
            Until(() => Found(ghost));
            // Meeting the ghost only records it as found. The item is still needed to clear it.
            Assert.False(ghost.IsCleared());

            WalkTo(LevelBuilder.LitX);
            Press(DoAction);
            Until(() => P.IsHoldObj(juice) && P.IsIdle());
            // No action is pressed here: walking back into range while holding the wanted item is
            // what starts the clear demo.
            WalkTo(NearX);
            var balloon = level.Ui.Find("GameUiPanel/MessageWindowBalloon/Balloon0").GetComponentInChildren<TextMeshProUGUI>();
            Until(() => balloon.text == "Thank you.");
            Assert.False(ghost.IsCleared()); // the demo plays first
            // Two Submit presses go through the message and close it, as with the entry demo in
            // LevelTests.
            Press(Submit);
            Press(Submit);
            AssertClearedAndStaysSoAfterAReload(() => ghost, flag, Add);
        }

        [Fact]
        public void PlaceAnItem_TheBonePutOnItsStandClearsTheGhostOpensItsGateAndIsBackOnTheStandAfterAReload()
        {
            const string flag = "Museum_ClearIganodon";
            GhostIganodon ghost = null;
            HoldableObject bone = null;
            PlaceArea stand = null;
            Lamp lamp = null;
            void Add(LevelBuilder b)
            {
                ghost = Ghost<GhostIganodon>(b, "Iganodon", GhostX, flag);
                ghost.mWantItem = bone = b.Place<HoldableObject>("Bone", b.Plane(0), -280);
                ghost.mStegosaurus_Needle = b.Place<HoldableObject>("Needle", b.Plane(0), -380);
                ghost.mItemPutPlaceArea = stand = b.Place<PlaceArea>("BoneStand", b.Plane(0), -150);
                // The gate controller lives in Area0 and its only gate is a lamp, so lamp.IsBright
                // shows whether the gate is open. Its flag is the ghost's, so a load can restore
                // it.
                var gates = Host.Obj("GateController", b.Areas[0].transform, typeof(GateController)).GetComponent<GateController>();
                gates.mGateCaches = new CacheBehaviour[] { lamp = b.AddLamp(b.Areas[0].transform, 20, 60, "GateLamp") };
                gates.mClearedProgress = flag;
                ghost.mOpenGate = gates;
            }
            Play(Add);
            // The gate starts closed, before anything is placed on the stand.
            Assert.False(lamp.IsBright);
            WalkTo(-280);
            Press(DoAction);
            Until(() => P.IsHoldObj(bone) && P.IsIdle());
            WalkTo(-150);
            // With the bone in hand at -150, the stand must be the target, or DoAction would do
            // something else.
            Assert.True(P.IsTargetObject(stand));
            Press(DoAction);
            Until(() => stand.IsPutObj(bone));
            Until(() => lamp.IsBright); // the gate opens in the clear demo
            AssertClearedAndStaysSoAfterAReload(() => ghost, flag, Add);
            // These checks run after the reload. The gate lamp, the bone on the stand and its
            // parent all come back from the saved flag and state.
            Assert.True(lamp.IsBright);
            Assert.True(stand.IsPutObj(bone));
            Assert.Same(stand.transform, bone.transform.parent);
        }

        [Fact]
        public void Proximity_AGhostClearedByNearingItPlaysTheClearEffect()
        {
            const string flag = "Station_ClearNear";
            GhostClearByNear ghost = null;
            void Add(LevelBuilder b) => ghost = Ghost<GhostClearByNear>(b, "NearGhost", GhostX, flag);
            Play(Add);
            // At the start position, 30 frames pass far from the ghost to show that it neither
            // clears nor is found on its own.
            Frames(30);
            Assert.False(ghost.IsCleared() || Found(ghost));
            WalkTo(NearX);
            // Unity appends "(Clone)" to an instantiated object's name. This waits for the clear
            // effect to be spawned under the ghost.
            Until(() => ghost.transform.Find("GhostClear(Clone)") != null);
            AssertClearedAndStaysSoAfterAReload(() => ghost, flag, Add);
        }

        [Fact]
        public void Device_TheLastGeneratorAtItsMaxClearsTheGeneratorGhost()
        {
            const string flag = "Station_ClearGenerator";
            GhostGenerator ghost = null;
            PixiiPowerGenerator gen = null;
            void Add(LevelBuilder b)
            {
                ghost = Ghost<GhostGenerator>(b, "GeneratorGhost", GhostX, flag);
                // The ghost has a single generator, so that generator is also its last one.
                ghost.mGenerators = new GeneratorBase[] { gen = Generator(b, "Generator", LevelBuilder.LitX, ghost) };
            }
            Play(Add);
            WalkTo(LevelBuilder.LitX);
            // Cranking stops as soon as the scene stops being playable, which is when the clear
            // demo takes control. The loop ends there instead of pressing on into the demo.
            Crank(gen, () => !level.Scene.IsPlayable());
            Assert.True(gen.IsGeneratorMax());
            AssertClearedAndStaysSoAfterAReload(() => ghost, flag, Add);
        }

        [Fact]
        public void ClearedByAnother_TheCrossWalkSwitchClearsItsGhost()
        {
            const string flag = "Seaside_ClearCrossWalk";
            GhostCrossWalk ghost = null;
            CrossWalkSwitch sw = null;
            void Add(LevelBuilder b)
            {
                ghost = Ghost<GhostCrossWalk>(b, "CrossWalkGhost", GhostX, flag);
                sw = b.Place<CrossWalkSwitch>("CrossWalkSwitch", b.Plane(0), LevelBuilder.LitX);
                // The indicator child starts inactive. The test watches it switch on and off again
                // to follow the crossing sequence.
                Host.Obj("Indicator", sw.transform, typeof(SpriteRenderer)).SetActive(false);
                sw.mClearGhost = ghost;
            }
            Play(Add);
            WalkTo(LevelBuilder.LitX);
            Press(DoAction);
            var indicator = sw.transform.Find("Indicator").gameObject;
            Until(() => indicator.activeSelf);
            // While the indicator is on, the game is held, so the switch is running a demo.
            Assert.False(level.Scene.IsPlayable());
            Until(() => !indicator.activeSelf);
            AssertClearedAndStaysSoAfterAReload(() => ghost, flag, Add);
            // The switch itself is recorded as a collected object under its object name.
            Assert.True(StatsSaveData.gi().IsFindCollectObj("CrossWalkSwitch"));
        }

        [Fact]
        public void Riddle_ARiddleLineRefusedWhileAnotherGhostTalksIsPlayedAfterItAndTheAnswerClearsTheGhost()
        {
            GhostParabola ghost = null;
            Ghost other = null;
            Play(b =>
            {
                b.Place<Castanets>("Castanets", b.Plane(0), LevelBuilder.LitX, 30, 40, typeof(Animator));
                ghost = Ghost<GhostParabola>(b, "ParabolaGhost", GhostX, "Non");
                // The castanets' sound has to fall inside the parabola's box for the riddle to
                // begin.
                ghost.mParabola = b.Place<Parabola>("Parabola", b.Plane(0), 100, 60, 80); // the castanets sound in its box
                // A TalkAnchor child under the parabola.
                Host.Obj("TalkAnchor", ghost.mParabola.transform);
                ghost.mParabolaTalks = new[] { new TextAsset("@wait time=0.1") };
                // The other ghost stands at x 40 with a one-second line, so it holds the talk long
                // enough for the answer to land during its turn.
                other = TalkTests.AddGhost(b, "OtherGhost", 40, "@wait time=1"); // beside the parabola, talking in turn
            });
            // TalkCtrl on the scene decides which host is talking, and the test polls it.
            var talk = level.Scene.GetComponent<TalkCtrl>();
            WalkTo(LevelBuilder.LitX);
            Press(DoAction);
            Until(() => P.IsHoldObj<Castanets>() && P.IsIdle());
            // At x 90 the player, holding the castanets, stands in the parabola's area near the
            // riddle ghost.
            WalkTo(90);
            Until(() => talk.IsTalkHost(ghost, "")); // the riddle's first line, then the answer is awaited
            // The test waits until the other ghost has the turn, so the next press falls while it
            // talks.
            Until(() => talk.IsTalkHost(other, ""));
            Press(DoAction); // the answer: the next line is refused while the other ghost talks
            // The refused line is still played once the other ghost is done, and that answer
            // clears the riddle ghost within 900 frames. Nothing is reloaded, so its flag is not
            // checked.
            Until(() => ghost.IsCleared() && level.Scene.IsPlayable(), 900);
            AssertNoErrors();
        }

        [Fact]
        public void Rule_AGhostStaysAsItWasWhileItsConditionIsNotMet()
        {
            GhostWantItem picky = null, lit = null;
            HoldableObject juice = null, cup = null;
            Play(b =>
            {
                // The juice at -200 and the cup at -130 are taken one after the other. Only the
                // juice is wanted.
                juice = b.Place<HoldableObject>("Juice", b.Plane(0), -200);
                cup = b.Place<HoldableObject>("Cup", b.Plane(0), -130);
                picky = Ghost<GhostWantItem>(b, "PickyGhost", GhostX, "Non"); // takes the juice only on its (unset) stand
                (picky.mWantItem, picky.mIsOnlyByPlaceArea) = (juice, true);
                lit = Ghost<GhostWantItem>(b, "LitGhost", -260, "Non"); // stands in the light: hidden
                // Both ghosts want the same juice. The lit one is at -260, close to where the
                // juice lies.
                lit.mWantItem = juice;
            });
            WalkTo(-130);
            Press(DoAction);
            Until(() => P.IsHoldObj(cup) && P.IsIdle());
            WalkTo(NearX); // the wrong item
            // Even with the wrong item in hand, nearing the picky ghost records it as found.
            Until(() => Found(picky));
            WalkTo(-110);
            // The cup is put down at -110 so the hands are free for the juice.
            Press(CancelAction);
            Until(() => !P.IsHoldAny());
            WalkTo(-200);
            Press(DoAction);
            Until(() => P.IsHoldObj(juice) && P.IsIdle());
            Frames(60); // the juice beside the hidden ghost
            WalkTo(NearX);
            Frames(60); // beside the picky one
            // Nothing is cleared, and the ghost standing in the light is never found, although the
            // player passed it with its item.
            Assert.False(picky.IsCleared() || lit.IsCleared() || Found(lit));
            // No clear demo took control.
            Assert.True(level.Scene.IsPlayable());
            // Ghost progress stays at 0, against the 1 that a clear records.
            Assert.Equal(0, PlaySaveData.gi().GetGhostProgress(picky.name));
            AssertNoErrors();
        }

        // The fireworks tutorial: a bucket, a fountain, a candle (with its own small light) and a fireworks set, in Area0.
        const float BucketX = -250, FountainX = -120, CandleX = 230;
        /// <summary>
        /// Fields rather than locals, because AddFireworks is a method. Each call (each Play) sets
        /// them again.
        /// </summary>
        GhostFireworks fireworksGhost;
        WaterBucket bucket;
        WaterBucketPut bucketPut;

        /// <summary>
        /// Builds the tutorial's chain of objects. The bucket and fountain are linked both ways,
        /// the candle has a separate lamp, and BucketPut stays inactive until demo 6 swaps it in.
        /// </summary>
        void AddFireworks(LevelBuilder b)
        {
            var plane = b.Plane(0);
            var ghost = fireworksGhost = Ghost<GhostFireworks>(b, "FireworksGhost", 100, "Seaside_ClearFireworks");
            // Seven demos, Demo1 to Demo7, sit at indices 0 to 6. The test checks mSceneDemos[n -
            // 1] for demo n.
            ghost.mSceneDemos = Enumerable.Range(1, 7).Select(i => Demo("Demo" + i, ghost.transform, "@wait time=0.1")).ToArray();
            bucket = ghost.mWaterBucket = b.Place<WaterBucket>("Bucket", plane, BucketX);
            Host.Obj("Drops", bucket.transform, typeof(SpriteRenderer));
            var fountain = ghost.mDrinkingFountain = b.Place<DrinkingFountain>("Fountain", plane, FountainX, 40, 60);
            var water = Host.Obj("Water", fountain.transform).transform;
            water.localPosition = new Vector3(-30, 0, 0); // pours at x -150
            // mWater is set through Host.Set; the fountain's mWaterHitSize below is public.
            Host.Set(fountain, "mWater", water);
            fountain.mWaterHitSize = new Vector3(60, 200, 0);
            // The fountain and the bucket each hold a reference to the other.
            fountain.mWaterBucket = bucket;
            bucket.mDrinkingFountain = fountain;
            ghost.mCandle = b.Place<Candle>("Candle", plane, CandleX, 10, 40);
            // The candle's light is a separate lamp at the candle's x. It is this lamp that makes
            // the spot in front of the candle lit.
            b.AddLamp(b.Areas[0].transform, CandleX, 40, "CandleLight");
            // BucketPut stands 16 left of the candle, at 230 - 16 = 214, so the player at CandleX
            // - 25 = 205 can target it later.
            bucketPut = ghost.mWaterBucketPut = b.Place<WaterBucketPut>("BucketPut", plane, CandleX - 16);
            Host.Obj("Fireworks", bucketPut.transform).SetActive(false);
            // It starts inactive and only appears when demo 6 replaces the bucket with it.
            bucketPut.gameObject.SetActive(false);
            // An InfiniteContainer hands out a new sparkler from mHoldablePrefab each time it is
            // taken from.
            var set = ghost.mFireworksSet = b.Place<InfiniteContainer>("FireworksSet", plane, -290);
            set.mHoldablePrefab = EngineHost.BuildAsset(() =>
            {
                // The sparkler prefab carries its own Lamp, so a lit sparkler brightens and its
                // light goes out when it is tossed away.
                var fw = Host.Obj("Fireworks", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Lamp), typeof(Fireworks));
                fw.GetComponent<BoxCollider2D>().size = new Vector2(10, 30);
                Host.Obj("Shadow", fw.transform, typeof(SpriteRenderer));
                var light = Host.Obj("VolumeLight", fw.transform, typeof(SpriteRenderer), typeof(BoxCollider2D));
                light.layer = 8;
                light.GetComponent<BoxCollider2D>().size = new Vector2(20, 20);
                // An empty emission list for the sparkler's lamp.
                fw.GetComponent<Lamp>().mOutAreaSyncEmissions = new SpriteRenderer[0];
                var fire = Host.Obj("Fire", fw.transform, typeof(Animator), typeof(BoxCollider2D)); // the lit tip touches the candle
                // The fire sits 15 to the right of the sparkler's centre, and its trigger is
                // raised by 10.
                fire.transform.localPosition = new Vector3(15, 0, 0);
                var tip = fire.GetComponent<BoxCollider2D>();
                (tip.size, tip.offset, tip.isTrigger) = (new Vector2(20, 20), new Vector2(0, 10), true);
                var info = ScriptableObject.CreateInstance<CollectObjInfo>();
                info.name = "FireworksInfo";
                // The sparkler carries a CollectObjInfo named FireworksInfo as its
                // mReplaceCollectObj.
                fw.GetComponent<Fireworks>().mReplaceCollectObj = info;
                // The caches are initialised on the built prefab before it is returned as the
                // asset.
                Host.InitCacheAll(fw);
                return fw;
            });
        }

        [Fact]
        public void TheFireworksGhostsTutorialRunsFromTheFirstMeetingToItsClearOnThePlayersActions()
        {
            Play(AddFireworks);
            // Settle waits up to 900 frames for control and an idle player, then 2 more frames, so
            // the next input is not swallowed by the end of a demo.
            void Settle() { Until(() => level.Scene.IsPlayable() && P.IsIdle(), 900); Frames(2); }

            WalkTo(20); // meets the ghost: demo 1
            Until(() => fireworksGhost.mSceneDemos[0].IsPlayed());
            Settle();
            WalkTo(BucketX); // stands at the bucket for 2.5 s: demo 2
            // Demo 2 needs 2.5 s of standing, about 150 frames at 60 per second. The limit of 300
            // leaves twice that.
            Until(() => fireworksGhost.mSceneDemos[1].IsPlayed(), 300);
            Settle();
            Press(DoAction); // takes it: demo 3
            Until(() => fireworksGhost.mSceneDemos[2].IsPlayed());
            Settle();
            WalkTo(-180);
            // Putting the bucket down at -180 draws it to -150, where the fountain's water falls:
            // its x of -120 minus the water's offset of 30.
            Press(CancelAction); // under the fountain (drawn to its middle)
            Until(() => !P.IsHoldAny() && P.IsIdle());
            Assert.Equal(-150f, bucket.transform.position.x);
            WalkTo(-100);
            Press(DoAction); // pours: demo 4
            // Pouring fills the bucket over time. Both the full bucket and demo 4 must be reached
            // within 600 frames.
            Until(() => bucket.IsWaterFull() && fireworksGhost.mSceneDemos[3].IsPlayed(), 600);
            Settle();
            WalkTo(-150);
            Press(DoAction);
            Until(() => P.IsHoldObj(bucket) && P.IsIdle());
            WalkTo(CandleX - 35); // the player keeps left of the candle, whose trigger takes only sparklers' parts
            // Two frames of Left turn the player away from the candle, so the spot in front of
            // them is dark.
            Frames(2, Left);
            Frames(3);
            Press(CancelAction); // too dark in front: demo 5
            Until(() => fireworksGhost.mSceneDemos[4].IsPlayed());
            Settle();
            // The refused put-down leaves the bucket in hand.
            Assert.True(P.IsHoldObj(bucket));
            Frames(2, Right); // turns to the candle's light
            Frames(3);
            Press(CancelAction); // puts it down in it: demo 6 swaps it for the bucket to toss into
            Until(() => fireworksGhost.mSceneDemos[5].IsPlayed());
            Settle();
            // Demo 6 has made BucketPut active and hidden the original bucket.
            Assert.True(bucketPut.gameObject.activeSelf && !bucket.gameObject.activeSelf);

            WalkTo(-290);
            Press(DoAction); // a sparkler from the set
            Until(() => P.IsHoldObj<Fireworks>() && P.IsIdle());
            // At CandleX - 25 the fire's trigger, 15 ahead of the sparkler, reaches the candle.
            WalkTo(CandleX - 25); // holds its tip to the candle until it lights: demo 7
            Until(() => fireworksGhost.mSceneDemos[6].IsPlayed(), 400);
            var sparkler = P.GetHoldObj<Fireworks>();
            // A lit sparkler also lights its own Lamp.
            Assert.True(sparkler.IsFire() && sparkler.GetComponent<Lamp>().IsBright);
            Settle();
            Assert.True(P.IsTargetObject(bucketPut));
            Press(DoAction); // tossed into the bucket, where it and its light go out: the ghost is cleared
            // This is checked right after the press: the sparkler is in BucketPut and its lamp is
            // already dark, before the clear flag is written.
            Assert.True(bucketPut.IsPutFireworks() && !sparkler.GetComponent<Lamp>().IsBright);
            Until(() => PlaySaveData.gi().IsDoneProgress("Seaside_ClearFireworks"), 900);
            Assert.True(fireworksGhost.IsCleared() && level.Scene.IsPlayable());
            AssertNoErrors();
        }
    }
}
