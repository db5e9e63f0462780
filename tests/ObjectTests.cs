// Objects (examine and collect, hold and place, grab, light and power, gates) placed in the small level
// (LevelBuilder) and played with the default keys.
using System;
using System.IO;
using System.Linq;
using Example;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>What the object and ghost tests share: the level with their objects, walking, and the objects built for them.</summary>
    public abstract class StageObjectTest : GameTest
    {
        /// <summary>
        /// The key paths shared by the object and ghost tests.
        /// </summary>
        protected const string Left = "<Keyboard>/leftArrow", Right = "<Keyboard>/rightArrow",
            DoAction = "<Keyboard>/z", CancelAction = "<Keyboard>/x", Submit = "<Keyboard>/enter";

        /// <summary>
        /// Set by every call to Play and replaced on each Reload.
        /// </summary>
        protected LevelBuilder level;
        protected Player P => level.Player;

        /// <summary>The level (no entry demo) with the test's objects, loaded from its start (or restarted) and playable.</summary>
        protected LevelBuilder Play(Action<LevelBuilder> addObjects, bool restart = false)
        {
            level = LevelBuilder.Register(addObjects: addObjects);
            level.EntryScript = null;
            // restart chooses the saved restart coordinate instead of the level's first entry.
            level.Load(restart ? GameSceneInitInfo.MakeForEntryRestart() : GameSceneInitInfo.MakeForEntryAtFirst(level.Info));
            return level;
        }

        /// <summary>Walks until the player stands at x (within a step), then lets the state settle.</summary>
        protected void WalkTo(float x)
        {
            // The direction is chosen once, from where the player stands now.
            var key = x > P.transform.position.x ? Right : Left;
            // Holds that key until the player reaches or passes x, at most 600 frames. The final
            // step can overshoot x slightly.
            Until(() => key == Right ? P.transform.position.x >= x : P.transform.position.x <= x, 600, key);
            Frames(3);
        }

        protected string MonologueText => level.MonologueText;

        /// <summary>A scene demo (SceneDemo + NovelEventer) under parent, playing script.</summary>
        internal static SceneDemo Demo(string name, Transform parent, string script)
        {
            var demo = Host.Obj(name, parent, typeof(NovelEventer), typeof(SceneDemo)).GetComponent<SceneDemo>();
            // The script asset is given the demo's name.
            demo.mScript = new TextAsset(script) { name = name };
            return demo;
        }

        /// <summary>A RotateSprite (and its SpriteRenderer) with one frame.</summary>
        protected static RotateSprite Rotater(string name, Transform parent)
        {
            var r = Host.Obj(name, parent, typeof(SpriteRenderer), typeof(RotateSprite)).GetComponent<RotateSprite>();
            // One sprite slot, with no sprite in it.
            r.mSprites = new Sprite[1];
            return r;
        }

        /// <summary>A pixii generator (six-bar display, emission, SE, magnet) on Area0's back plane at x, driven by its spoke handle.</summary>
        protected static PixiiPowerGenerator Generator(LevelBuilder b, string name, float x, GhostGenerator ghost)
        {
            var gen = Host.Obj(name, b.Plane(0), typeof(PixiiPowerGenerator));
            // The generator stands at the back plane's Y.
            gen.transform.position = new Vector3(x, StageLayer.Back.Y, 0);
            var display = Host.Obj("ElectricPowerDisplay", gen.transform, typeof(ElectricPowerDisplay));
            // Six bar children under the display. Bars counts the active ones, from 0 to 6.
            for (int i = 0; i < 6; i++) Host.Obj("Bar" + i, display.transform, typeof(SpriteRenderer));
            Host.Obj("PixiiPowerGenerator_e", gen.transform, typeof(SpriteRenderer));
            Host.Obj("Se", gen.transform, typeof(AudioSource));
            Rotater("PixiiPowerGenerator_magnet", gen.transform);
            // The spoke handle is a child of the generator at the same x. It is what the player
            // targets and grips.
            var handle = b.Place<SpokeHandle>("SpokeHandle", gen.transform, x);
            foreach (var r in new[] { "Handle", "Dummy", "DummyEmission" }) Rotater(r, handle.transform);
            Host.Obj("Arrow", handle.transform, typeof(SpriteRenderer));
            handle.mGripAnchor = new Vector3(-20, 0, 0);
            // The handle knows its ghost, so cranking it can act on that ghost.
            handle.mGhostGenerator = ghost;
            return gen.GetComponent<PixiiPowerGenerator>();
        }

        /// <summary>Grips the generator's handle (unless gripping) and pushes DoAction until done (or 60 pushes).</summary>
        protected void Crank(GeneratorBase gen, Func<bool> done)
        {
            // The player grips first only when not already bound, so Crank can be called again on
            // a handle that is still held.
            if (!P.IsBind())
            {
                Assert.True(P.IsTargetObject(gen.GetComponentInChildren<SpokeHandle>()));
                Press(DoAction);
                Frames(30); // walks to the grip
            }
            // done is checked before every press, for at most 60 presses.
            for (int i = 0; i < 60 && !done(); i++) Press(DoAction);
            // If 60 presses were not enough, the test fails here.
            Assert.True(done());
        }

        /// <summary>The bars lit on a generator's display.</summary>
        protected static int Bars(GeneratorBase gen) =>
            gen.transform.Find("ElectricPowerDisplay").Cast<Transform>().Count(t => t.gameObject.activeSelf);

        /// <summary>A ghost of type T at x on Area0's back plane (dark there), with one self-talk line, clearing progress "cleared".</summary>
        protected static T Ghost<T>(LevelBuilder b, string name, float x, string cleared) where T : GhostBase
        {
            var ghost = b.PlaceGhost<T>(name, x, 40, 80, typeof(SmKeeperObj));
            ghost.mClearedProgress = cleared;
            // Only the Ghost type gets the short self-talk line; other GhostBase types are
            // returned as placed.
            if (ghost is Ghost g) g.mSelfTalkDefalts = new[] { new TextAsset("@wait time=0.1") };
            return ghost;
        }

        /// <summary>Reboots on the same save and loads the level again from the restart coordinate, with the same objects.</summary>
        protected void Reload(Action<LevelBuilder> addObjects)
        {
            Frames(1); // the playable loop writes what was marked to save
            // Reboot keeps the save that the frame before wrote, and the restart load reads from
            // it.
            Reboot();
            Play(addObjects, restart: true);
        }
    }

    public class ObjectTests : StageObjectTest
    {
        /// <summary>
        /// Five presses of one interphone: only the first collects and writes a save, and only the
        /// fifth unlocks the achievement.
        /// </summary>
        [Fact]
        public void AnInterphoneIsCollectedOnceOnItsFirstPressAndItsFifthPressUnlocksTheAchievement()
        {
            Interphone phone = null;
            Play(b =>
            {
                phone = b.Place<Interphone>("Interphone", b.Plane(0), LevelBuilder.LitX);
                // The phone uses the level's first CollectObjInfo. Its name is the id checked
                // below.
                phone.mCollectObjInfo = b.Info.mObjInfos[0];
            });
            var id = level.Info.mObjInfos[0].name;
            var save = Path.Combine(Folder, "SaveData.json");
            var notice = level.Ui.Find("CoverUiPanel/CollectNotice").GetComponent<KuiComponent>();
            WalkTo(LevelBuilder.LitX);
            Assert.True(P.IsTargetObject(phone));

            // The save file is deleted so that a new file proves this press wrote one.
            File.Delete(save);
            Press(DoAction);
            Assert.True(StatsSaveData.gi().IsFindCollectObj(id));
            Assert.True(File.Exists(save)); // marked dirty, written by the playable loop
            Until(() => notice.IsVisible());
            // The collect notice appears and then fades, within 400 frames.
            Until(() => !notice.IsVisible() && P.IsIdle(), 400);

            // Deleted again: presses 2 to 4 must not write anything.
            File.Delete(save);
            for (int i = 2; i <= 4; i++)
            {
                Press(DoAction);
                Until(() => P.IsIdle());
            }
            Frames(10);
            Assert.False(File.Exists(save)); // nothing new to save
            Assert.False(notice.IsVisible());
            // After four presses the achievement is not yet unlocked.
            Assert.DoesNotContain("INTERPHONE_MANY", SteamStandIn.Achievements);

            Press(DoAction);
            // Two frames after the fifth press the achievement is there.
            Frames(2);
            Assert.Contains("INTERPHONE_MANY", SteamStandIn.Achievements);
            Until(() => MonologueText == "I've pressed it enough.");
            AssertNoErrors();
        }

        [Fact]
        public void AContainerGivesItsHatWhichIsWornThenPutIntoAPlaceAreaAndTakenBack()
        {
            HoldableContainer box = null;
            Hat hat = null;
            PlaceArea shelf = null;
            Play(b =>
            {
                box = b.Place<HoldableContainer>("HatBox", b.Plane(0), -260);
                // The hat is placed at the box's x and set as the box's holdable, and the box
                // keeps it stocked.
                box.mHoldable = hat = b.Place<Hat>("Hat", b.Plane(0), -260);
                shelf = b.Place<PlaceArea>("Shelf", b.Plane(0), -150);
                // A dry plant in the dark, walked over on the way: its trigger meets the player's own collider.
                var plant = b.Place<PlantDry>("Plant", b.Plane(0), -60);
                Host.Obj("Water", plant.transform, typeof(Animator));
                Host.Obj("PlantWetWater", plant.transform, typeof(SpriteRenderer));
            });
            Assert.False(hat.gameObject.activeSelf); // stocked in the box
            WalkTo(-260);
            Assert.True(P.IsTargetObject(box));
            Press(DoAction);
            // Taking from the box puts the hat straight into the player's hands.
            Until(() => P.IsHoldObj(hat) && P.IsIdle());
            // Both the box and the hat are recorded as found.
            Assert.True(StatsSaveData.gi().IsFindCollectObj("HatBox") && StatsSaveData.gi().IsFindCollectObj("Hat"));

            Press(DoAction); // the box takes nothing while the hands are full: the hat's own action
            Assert.True(hat.IsUsing);

            WalkTo(-150);
            Assert.True(P.IsTargetObject(shelf));
            Press(DoAction);
            Until(() => shelf.IsPutObj(hat) && P.IsIdle());
            // Putting the hat on the shelf empties the hands and ends its use.
            Assert.False(P.IsHoldAny() || hat.IsUsing);
            Assert.Same(shelf.transform, hat.transform.parent);

            Frames(2);
            Assert.True(P.IsTargetObject(hat)); // the shelf hands the lock-on to what it holds
            Press(DoAction);
            Until(() => P.IsHoldObj(hat));
            // Taking the hat back leaves the shelf empty.
            Assert.False(shelf.IsPutAny());
            AssertNoErrors();
        }

        [Fact]
        public void AGrabbedCartIsDraggedByTheWalkAndLetGoWhereItStands()
        {
            GrabObject cart = null;
            Play(b =>
            {
                cart = b.Place<GrabObject>("Cart", b.Plane(0), -200, 40, 40);
                // The grab point is 25 left of the cart's centre and 20 up.
                cart.mGrabPosition = new Vector2(-25, 20);
                // mCollide is set through Host.Set to the collider of a Collide child.
                Host.Set(cart, "mCollide", Host.Obj("Collide", cart.transform, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>());
                Host.Obj("Shadow", cart.transform, typeof(SpriteRenderer));
            });
            WalkTo(-150);
            Assert.True(P.IsTargetObject(cart));
            Press(DoAction);
            Until(() => P.IsGrabObj(cart));
            Assert.True(P.IsLookRight()); // walked round to the grab point on the cart's left
            // -200 - 25 - 10 = -235: the player stands 10 further left of the grab point, facing
            // right.
            Assert.Equal(-200 - 25 - 10, P.transform.position.x, 2);
            Assert.True(StatsSaveData.gi().IsFindCollectObj("Cart"));

            Frames(30, Right);
            Assert.True(P.transform.position.x > -225);
            // The cart keeps 35 ahead of the player, 25 + 10, the same gap as at the grab.
            Assert.Equal(P.transform.position.x + 35, cart.transform.position.x, 2); // glued to the hands
            Frames(30, Left);
            Assert.True(P.IsGrabObj(cart) && P.IsLookRight()); // backs off without turning
            Press(CancelAction);
            Assert.False(P.IsGrabAny());
            // The x is kept so the next walk can show that the cart no longer follows.
            float x = cart.transform.position.x;
            // Let go, the cart goes back under plane 0.
            Assert.Same(level.Plane(0), cart.transform.parent);
            Frames(20, Left);
            Assert.Equal(x, cart.transform.position.x);
            AssertNoErrors();
        }

        [Fact]
        public void ASwitchTurnsItsLampOffAndOnAndLockOnFollowsTheLight()
        {
            Switcher sw = null;
            Lamp lamp = null;
            HoldableObject vase = null;
            Play(b =>
            {
                sw = b.Place<Switcher>("Switch", b.Plane(0), LevelBuilder.LitX);
                // targetLamp is set through Host.Set. The lamp stands above the vase at x 100.
                Host.Set(sw, "targetLamp", lamp = b.AddLamp(b.Areas[0].transform, 100, 100, "RoomLamp"));
                vase = b.Place<HoldableObject>("Vase", b.Plane(0), 100);
            });
            // At first the lamp is on, so the vase is lockable.
            WalkTo(100);
            Assert.True(P.IsTargetObject(vase));
            // The first press turns the lamp off, the second turns it back on. The vase is
            // lockable only while its lamp is bright.
            foreach (var bright in new[] { false, true })
            {
                WalkTo(LevelBuilder.LitX);
                Assert.True(P.IsTargetObject(sw));
                Press(DoAction);
                Assert.Equal(bright, lamp.IsBright);
                // The lamp's VolumeLight child is shown or hidden with it.
                Assert.Equal(bright, lamp.transform.Find("VolumeLight").gameObject.activeSelf);
                Until(() => P.IsIdle());
                WalkTo(100);
                Assert.Equal(bright, P.IsTargetObject(vase));
            }
            AssertNoErrors();
        }

        [Fact]
        public void AGeneratorCrankedToItsMaxMovesTheGhostItPowersOnToTheNextFloor()
        {
            GhostGenerator ghost = null;
            PixiiPowerGenerator gen0 = null;
            SceneDemo mile = null;
            Play(b =>
            {
                ghost = Ghost<GhostGenerator>(b, "GeneratorGhost", 80, "Non");
                // gen0 at LitX is cranked. Generator1 at 250 never is.
                gen0 = Generator(b, "Generator0", LevelBuilder.LitX, ghost);
                var anchor = Host.Obj("Floor1Anchor", b.Plane(0)).transform;
                // The next floor's anchor at x 140 on the back plane. The ghost walks there after
                // its mile demo.
                anchor.position = new Vector3(140, StageLayer.Back.Y, 0);
                ghost.mGenerators = new GeneratorBase[] { gen0, Generator(b, "Generator1", 250, ghost) };
                ghost.mMileDemos = new[] { mile = Demo("MileDemo", ghost.transform, "@wait time=0.2") };
                ghost.mStandAnchors = new[] { anchor };
            });
            WalkTo(LevelBuilder.LitX);
            Assert.Equal(0, Bars(gen0));
            int bars = 0;
            // The bar count goes up and down while cranking, so the highest count seen is kept and
            // the first crank stops once it reaches 3.
            Crank(gen0, () => (bars = Math.Max(bars, Bars(gen0))) >= 3);
            // Cranking goes on until the mile demo plays. By then all 6 bars are lit.
            Crank(gen0, () => mile.IsPlayed());
            Assert.Equal(6, Bars(gen0));
            Until(() => level.Scene.IsPlayable() && ghost.transform.position.x > 100);
            // The wait for the ghost to reach the anchor at 140 gets up to 300 frames.
            Until(() => ghost.transform.position.x == 140, 300); // walks on to the next floor's anchor
            // Generator1 is never cranked, and the ghost is not cleared.
            Assert.False(ghost.IsCleared());
            Press(CancelAction); // lets go of the handle: the generator runs down
            Assert.False(P.IsBind());
            // Once released, the bars fall back to 0 within 900 frames.
            Until(() => Bars(gen0) == 0, 900);
            AssertNoErrors();
        }

        [Fact]
        public void Rule_LampsOfBothLampLayersLightForLockOnAndPutDownABlackLightDoesNotAndADisplayNeedsNoLight()
        {
            HoldableObject vase = null, pot = null;
            Display screen = null;
            Play(b =>
            {
                var spot = b.AddLamp(b.Areas[0].transform, 100, 60, "SpotLamp");
                // The spot lamp and its VolumeLight are both put on layer 13, and the vase under
                // it must still be lockable.
                spot.gameObject.layer = spot.transform.Find("VolumeLight").gameObject.layer = 13;
                // A black light over x -50, where the pot stands.
                b.AddBlackLight(b.Areas[0].transform, -50, -250, 60, 400);
                vase = b.Place<HoldableObject>("Vase", b.Plane(0), 100);
                pot = b.Place<HoldableObject>("Pot", b.Plane(0), -50);
                screen = b.Place<Display>("Screen", b.Plane(0), 30);
            });
            Frames(2);
            Assert.True(P.IsTargetObject(screen)); // in the dark
            WalkTo(-50);
            // Under the black light the pot is not lockable.
            Assert.False(P.IsTargetObject(pot));
            WalkTo(100);
            Assert.True(P.IsTargetObject(vase));
            Press(DoAction);
            Until(() => P.IsHoldObj(vase) && P.IsIdle());
            WalkTo(-31); // facing left: it would go down under the black light
            // Facing left at -31, the vase would land at -50, under the black light, so it stays
            // in hand.
            Press(CancelAction);
            Frames(30);
            Assert.True(P.IsHoldObj(vase));
            // Walking right to 81, the player faces right, and the vase lands at 81 + 19 = 100,
            // under the spot lamp.
            WalkTo(81);
            Press(CancelAction);
            Until(() => !P.IsHoldAny());
            Assert.Equal(P.transform.position.x + 19, vase.transform.position.x, 2); // under the spot lamp
            AssertNoErrors();
        }

        [Fact]
        public void AButtonOpensTheGatesOfItsControllerInBothAreasRecordsItsFlagAndANewLoadRestoresThem()
        {
            const string flag = nameof(StageProgress.Museum_ActivateMonkeyToHuman);
            FromMonkeyToHumanButton button = null;
            Lamp lamp0 = null, lamp1 = null;
            void Add(LevelBuilder b)
            {
                // One controller with a gate lamp in each area. The button and the controller
                // share the same flag.
                var gates = Host.Obj("GateController", b.Areas[0].transform, typeof(GateController)).GetComponent<GateController>();
                lamp0 = b.AddLamp(b.Areas[0].transform, 100, 100, "GateLamp0");
                lamp1 = b.AddLamp(b.Areas[1].transform, 1500, 100, "GateLamp1");
                gates.mGateCaches = new CacheBehaviour[] { lamp0, lamp1 };
                gates.mClearedProgress = flag;
                button = b.Place<FromMonkeyToHumanButton>("MonkeyButton", b.Plane(0), LevelBuilder.LitX);
                Host.Set(button, "mButton", Host.Obj("Button", button.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
                // A 4 by 4 sprite, so the test can check that the button shows it after the
                // reload.
                button.mButtonOnSprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero, 100);
                button.mOpenGate = gates;
                button.mClearedProgress = flag;
            }
            Play(Add);
            Assert.False(lamp0.IsBright || lamp1.IsBright); // closed by the controller's Init
            WalkTo(LevelBuilder.LitX - 30);
            WalkTo(LevelBuilder.LitX); // it is stepped on facing right
            Assert.True(P.IsTargetObject(button));
            Press(DoAction);
            // The flag is recorded at the press itself, before the demo.
            Assert.True(PlaySaveData.gi().IsDoneProgress(flag));
            Assert.False(level.Scene.IsPlayable());
            Until(() => lamp0.IsBright);
            // At first only Area0's gate is open. Area1's opens only once the demo has moved
            // there.
            Assert.False(lamp1.IsBright);
            Until(() => level.Scene.CurrentStageArea == level.Areas[1]); // the demo shows the gate in the other area
            Until(() => lamp1.IsBright);
            Until(() => level.Scene.IsPlayable(), 900);
            // When the demo ends the player is back in Area0.
            Assert.Same(level.Areas[0], level.Scene.CurrentStageArea);

            Reload(Add);
            // After the reload both gates are open, the button shows its on sprite, and it can no
            // longer be locked on.
            Assert.True(lamp0.IsBright && lamp1.IsBright);
            Assert.Same(button.mButtonOnSprite, button.transform.Find("Button").GetComponent<SpriteRenderer>().sprite);
            Assert.False(button.CanLockOn());
            AssertNoErrors();
        }

        [Fact]
        public void Rule_ALoadRestoresFromTheFlagsAnAndSwitchOnlyWhenAllItsFlagsAreDoneAndClosesAControllerWhoseFlagIsNot()
        {
            Lamp andLamp = null, lamp = null;
            BergmannRule fennec = null;
            void Add(LevelBuilder b)
            {
                // Builds a GateController in Area0 from its gates and its flag.
                GateController Gates(string name, string flag, params CacheBehaviour[] gates)
                {
                    var g = Host.Obj(name, b.Areas[0].transform, typeof(GateController)).GetComponent<GateController>();
                    (g.mGateCaches, g.mClearedProgress) = (gates, flag);
                    return g;
                }
                var and = Host.Obj("SwitchAnd", b.Areas[0].transform, typeof(SwitchAnd)).GetComponent<SwitchAnd>();
                // The And switch's target is a controller whose flag "Non" is never set in either
                // case.
                and.mLinkTo = Gates("AndGates", "Non", andLamp = b.AddLamp(b.Areas[0].transform, 0, 60, "AndLamp"));
                and.mLinkFrom = new System.Collections.Generic.List<CacheBehaviour> { and, and }; // only their count is read
                and.mLinkFromFlags = new[] { "Station_MeetTicketGate", "Station_OpenTicketGate" };
                // A fennec gate whose own lamp starts dark opens with the other.
                fennec = Host.Obj("Bergmann", b.Areas[0].transform, typeof(Animator), typeof(BergmannRule)).GetComponent<BergmannRule>();
                // Its Animator gets a controller with a one-frame "Appear" clip.
                fennec.GetComponent<Animator>().runtimeAnimatorController = EngineHost.NewAnimatorController("Bergmann", EngineHost.NewClip("Appear", 1));
                // A PlaceArea at x 250 under BergmannFennec_Base/Sprite.
                b.Place<PlaceArea>("PlaceArea", Host.Obj("Sprite", Host.Obj("BergmannFennec_Base", fennec.transform).transform).transform, 250);
                fennec.mLamp = b.AddLamp(b.Areas[0].transform, 250, 60, "FennecLamp");
                // The fennec's lamp starts dark, so a bright one can only come from opening.
                fennec.mLamp.mIsBright = false;
                Gates("Gates", "Station_ClearGirlInTrain", lamp = b.AddLamp(b.Areas[0].transform, 150, 60, "GateLamp"), fennec);
            }
            // In case 1, only one And flag is done, together with the controller's flag: the And
            // gate is closed and the rest open. In case 2, both And flags are done but not the
            // controller's: the And gate is open and the rest closed.
            foreach (var (flags, andOpen, open) in new[] {
                (new[] { "Station_MeetTicketGate", "Station_ClearGirlInTrain" }, false, true),
                (new[] { "Station_MeetTicketGate", "Station_OpenTicketGate" }, true, false) })
            {
                // Every case reboots first, so no save state carries over from the case before.
                Reboot();
                level = LevelBuilder.Register(addObjects: Add);
                level.EntryScript = null;
                // The save is filled with the case's flags at the level's first coordinate before
                // the restart load reads it.
                SaveData.gi().GetPlaySaveData().CloneFrom(0, true, level.Info.mFirstCoordinate.mCoordinate, flags, new KeyValue<string, int>[0], 0);
                level.Load(GameSceneInitInfo.MakeForEntryRestart());
                // The controller's lamp, the fennec and the fennec's lamp must all agree with
                // open.
                Assert.Equal((andOpen, open, open, open), (andLamp.IsBright, lamp.IsBright, fennec.IsOpen(), fennec.mLamp.IsBright));
            }
            AssertNoErrors();
        }
    }
}
