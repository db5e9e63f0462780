// Mended slips, each under the job it breaks: every test fails with the slip and passes with its mend.
// Chapter select before a chapter is reached, a slide's time, DoAction on a tea pack with other things in hand,
// the ball coaster restored after all repairs, GhostPlayTV's steam, the wait for the collection to close,
// and the reception ghost's repairs going on once its fix line has ended.
using System;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using static Example.Host;

namespace Game.Tests
{
    public class SlipTests : GameTest
    {
        const string Left = "<Keyboard>/leftArrow", Right = "<Keyboard>/rightArrow", Down = "<Keyboard>/downArrow",
            DoAction = "<Keyboard>/z", Collection = "<Keyboard>/c", Enter = "<Keyboard>/enter";

        LevelBuilder level;
        KitchenWaterTap tap;
        Player P => level.Player;

        // The small level without entry demo: from its start, or restarted on a play save holding the flags.
        LevelBuilder Play(Action<LevelBuilder> addObjects, string levelName = "Station", params string[] flags)
        {
            level = LevelBuilder.Register(levelName, addObjects);
            level.EntryScript = null;
            if (flags.Length == 0)
                level.Load(GameSceneInitInfo.MakeForEntryAtFirst(level.Info));
            else
            {
                var at = new Coordinate { mAreaName = "Area0", Position = Vector3.zero, mIsRight = true };
                SaveData.gi().GetPlaySaveData().CloneFrom(2, true, at, flags, new KeyValue<string, int>[0], 2);
                level.Load(GameSceneInitInfo.MakeForEntryRestart());
            }
            return level;
        }

        void WalkTo(string key, ActionObjBase target) => Until(() => P.IsTargetObject(target), 600, key);

        // DoAction on the target, reached by walking that way; then the player is free again.
        void Act(string key, ActionObjBase target)
        {
            WalkTo(key, target);
            Press(DoAction);
            Until(() => level.Scene.IsPlayable() && P.IsIdle());
        }

        string MonologueText => level.MonologueText;

        static G AddGhost<G>(LevelBuilder b, string name, float x, params Type[] more) where G : Ghost => b.PlaceGhost<G>(name, x, 40, 60, more);

        // A cup (children Steam, Drops, TeaPack) that a ghost judges, and the kitchen tap that fills it.
        Cup AddCup(LevelBuilder b, float x, GhostBase ghost, float tapX)
        {
            var cup = b.Place<Cup>("Cup", b.Plane(0), x);
            Obj("Steam", cup.transform);
            foreach (var child in new[] { "Drops", "TeaPack" }) Obj(child, cup.transform, typeof(SpriteRenderer));
            cup.mTargetGhost = ghost;
            tap = b.Place<KitchenWaterTap>("Tap", b.Plane(0), tapX);
            Obj("KichinWaterTap_Water", tap.transform);
            return cup;
        }

        static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

        // ---------------- chapter select ----------------

        [Fact]
        public void ChapterSelectOpensFromTheTitleBeforeAnyChapterIsReached()
        {
            Global.gi();
            SaveData.gi().mStatsSaveData.PushRecordArea("House", "Area0", new RecordArea { mExitTime = 60 }); // played before
            SaveData.gi().mStatsSaveData.mChapterUnlockIdx = 1;
            Assert.Equal(-1, PlaySaveData.gi().GetChapterIdx()); // the play save's chapter index until a chapter is reached
            RegisterTitleScene();
            EngineHost.LoadSceneNow("TitleMenu");
            Until(() => Find<TitleEntryPanel>("TitleEntryPanel").IsVisibleAndStable());
            Press("<Keyboard>/space");
            Until(() => Find<TitleMenuPanel>("TitleMenuPanel").IsVisibleAndStable());

            Press(Down); // ChapterSelectButton
            Press(Enter);
            var panel = Find<ChapterSelectPanel>("ChapterSelectPanel");
            Until(panel.IsVisibleAndStable);
            Assert.Equal(new[] { true, true, false }, panel.GetComponentsInChildren<ChapterButton>(true).Select(b => b.gameObject.activeInHierarchy));
            Press(Enter); // the first chapter
            Until(() => Find<YesNoDialogPanel>("ChapterConfirmPanel").IsVisibleAndStable());
            AssertNoErrors();
        }

        // ---------------- examine: a slidable piece of furniture ----------------

        [Fact]
        public void ASlideLastsItsDistanceOverItsSpeedSoTheLongerSlideTakesLonger()
        {
            SlidableObject shortSlide = null, longSlide = null;
            Play(b =>
            {
                var spot = b.Place<PlaceArea>("Spot", b.Plane(0), LevelBuilder.DarkX); // empty: the slides are free
                shortSlide = b.Place<SlidableObject>("ShortSlide", b.Plane(0), -130);
                longSlide = b.Place<SlidableObject>("LongSlide", b.Plane(0), -250);
                foreach (var (s, distance) in new[] { (shortSlide, 30f), (longSlide, -120f) })
                    Set(Set(Set(s, "slideDistance", distance), "speed", 60f), "nearPlaceArea", spot);
            });

            float SlideSeconds(SlidableObject s, float toX)
            {
                WalkTo(Left, s);
                float start = Time.time;
                Press(DoAction);
                Until(() => Mathf.Abs(s.transform.position.x - toX) < 0.001f);
                return Time.time - start;
            }
            Assert.InRange(SlideSeconds(shortSlide, -100), 0.5f, 0.55f); // 30 / 60
            Assert.InRange(SlideSeconds(longSlide, -370), 2f, 2.05f); // 120 / 60
            AssertNoErrors();
        }

        // ---------------- hold and combine: a tea pack targeted with something else in hand ----------------

        [Fact]
        public void DoActionOnATeaPackWithACupOfTeaInHandRunsTheCupsOwnAction()
        {
            Cup cup = null;
            TeaPack tea = null, spare = null;
            Play(b =>
            {
                cup = AddCup(b, -230, AddGhost<Ghost>(b, "Ghost", LevelBuilder.DarkX), -280);
                spare = b.Place<TeaPack>("SpareTeaPack", b.Plane(0), -180);
                tea = b.Place<TeaPack>("TeaPack", b.Plane(0), -130);
            });
            Act(Left, tea); // take it
            Act(Left, cup); // put it into the cup
            Assert.True(cup.IsTeaPackIn());
            Act(Left, cup); // take the cup
            Act(Left, tap); // fill it
            Assert.True(cup.IsWaterFull());

            WalkTo(Right, spare);
            Press(DoAction);
            Until(() => MonologueText == "I don't want to drink this."); // the cup's drink: its ghost is not cleared yet
            Assert.True(spare.gameObject.activeSelf);
            Assert.True(P.IsHoldObj(cup));
            AssertNoErrors();
        }

        // ---------------- restoring progress: the ball coaster after all repairs ----------------

        // The reception ghost on its ladder at x 0, its ball coaster with two rails (twinkle, repair point, ball) at x 100 and
        // 200, 60 up, a fix line a rail and a demo for the end of the repairs, its ball anchor, parts and ball.
        static GhostReception AddReception(LevelBuilder b)
        {
            var coaster = Obj("BallCoaster", b.Plane(0), typeof(BallCoaster));
            var balls = Obj("Balls", coaster.transform).transform;
            for (int i = 0; i < 2; i++)
            {
                var twinkle = Obj("PhosphorescenceTwinkle" + i, coaster.transform, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(PhosphorescenceTwinkle));
                twinkle.transform.position = new Vector3(100 + 100 * i, StageLayer.Back.Y + 60, 0);
                Set(Set(twinkle.GetComponent<PhosphorescenceTwinkle>(), "mEmission", twinkle.GetComponent<SpriteRenderer>()), "mCol", twinkle.GetComponent<BoxCollider2D>());
                var point = Obj("BallCoasterRepairPoint" + i, coaster.transform, typeof(SpriteRenderer), typeof(BallCoasterRepairPoint));
                Set(point.GetComponent<BallCoasterRepairPoint>(), "mRenderer", point.GetComponent<SpriteRenderer>());
                Obj("BallCoasterBall" + i, balls, typeof(Animator));
            }
            foreach (var child in new[] { "BallCoaster_e", "BallCoaster_outofservice" }) Obj(child, coaster.transform, typeof(SpriteRenderer));
            var ghost = AddGhost<GhostReception>(b, "GhostReception", 200, typeof(SmKeeperObj));
            ghost.mSelfTalkWaitRepairs = ghost.mSelfTalkWaitBalls = new TextAsset[0];
            ghost.mFixTalks = new[] { new TextAsset("@wait time=0.5") { name = "Fix0" }, new TextAsset("@wait time=0.5") { name = "Fix1" } };
            ghost.mDemoFixComplete = StageObjectTest.Demo("DemoFixComplete", ghost.transform, "@wait time=0.1");
            ghost.mMoveAnchors = new[] { Obj("StepLadder", coaster.transform).transform };
            ghost.mWaitBallAnchor = Obj("WaitBallAnchor", b.Plane(0)).transform;
            ghost.mWaitBallAnchor.position = new Vector3(150, StageLayer.Back.Y, 0);
            ghost.mCoasterParts = b.Place<HoldableObject>("CoasterParts", b.Plane(0), 250);
            ghost.mBallCoasterBall = b.Place<HoldableObject>("CoasterBall", b.Plane(0), 300);
            coaster.GetComponent<BallCoaster>().mGhost = ghost;
            return ghost;
        }

        [Fact]
        public void AReloadAfterAllRepairsKeepsTheCoasterRepairedWithBallsHiddenAndTheGhostWaitingForTheBall()
        {
            GhostReception ghost = null;
            Play(b => ghost = AddReception(b), "Museum", nameof(StageProgress.Museum_ReceptionGiveCoasterParts), nameof(StageProgress.Museum_ReceptionFixAll));
            var coaster = ghost.mMoveAnchors[0].parent;

            Assert.All(coaster.GetComponentsInChildren<BallCoasterRepairPoint>(), p => Assert.False(p.IsCrashed()));
            Assert.All(coaster.Find("Balls").Cast<Transform>(), ball => Assert.False(ball.gameObject.activeSelf));
            Assert.Equal(ghost.mWaitBallAnchor.position, ghost.transform.position);
            Frames(30); // play goes on with the ghost waiting
            AssertNoErrors();
        }

        // ---------------- the reception ghost's repairs (a talk that has ended reads as null) ----------------

        [Fact]
        public void TheReceptionGhostRepairsEachRailTheBlackLightShowsAfterItsFixLineAndThenWaitsForTheBall()
        {
            GhostReception ghost = null;
            Play(b =>
            {
                ghost = AddReception(b);
                b.AddBlackLight(b.Areas[0].transform, 150, StageLayer.Back.Y + 60, 150, 40); // held over both rails
            }, "Museum", nameof(StageProgress.Museum_ReceptionGiveCoasterParts));
            var points = ghost.mMoveAnchors[0].parent.GetComponentsInChildren<BallCoasterRepairPoint>();

            Until(() => !points[0].IsCrashed(), 900);
            Assert.True(points[1].IsCrashed());
            Until(() => !points[1].IsCrashed(), 900);
            Until(() => ghost.IsWaitBall() && level.Scene.IsPlayable(), 900);
            Assert.True(PlaySaveData.gi().IsDoneProgress(nameof(StageProgress.Museum_ReceptionFixAll)));
            AssertNoErrors();
        }

        // ---------------- ghost clearing: GhostPlayTV, the game controller and a full cup ----------------

        [Fact]
        public void GhostPlayTVShowsItsSteamInTheDarkAndTheControllerAndAFullCupPlacedClearIt()
        {
            GhostPlayTV ghost = null;
            Cup cup = null;
            HoldableObject controller = null;
            PlaceArea gameSpot = null, cupSpot = null;
            Lamp lamp = null;
            Switcher switcher = null;
            Play(b =>
            {
                ghost = AddGhost<GhostPlayTV>(b, "GhostPlayTV", LevelBuilder.DarkX);
                Obj("Steam", ghost.transform);
                cupSpot = b.Place<PlaceArea>("CupSpot", b.Plane(0), -240);
                gameSpot = b.Place<PlaceArea>("GameSpot", b.Plane(0), -200);
                cup = AddCup(b, -160, ghost, -280);
                controller = b.Place<HoldableObject>("GameController", b.Plane(0), -120);
                // What its clear opens: a dark lamp and a locked switch in Area1.
                lamp = b.AddLamp(b.Areas[1].transform, 1700, 100, "TvLamp");
                lamp.mIsBright = false;
                switcher = b.Place<Switcher>("TvSwitch", b.Plane(1), 1650);
                switcher.mIsFirstUnlock = false;
                Set(switcher, "targetLamp", lamp);
                ghost.targetLamp = lamp;
                ghost.targetSwitcher = switcher;
                ghost.targetSwitcherEmission = Obj("TvSwitch_e", switcher.transform);
                ghost.targetSwitcherEmission.SetActive(false);
                ghost.targetGamePlaceArea = gameSpot;
                ghost.targetCupPlaceArea = cupSpot;
            });
            Frames(5);
            AssertNoErrors(); // the steam is found: no exception on a playable frame
            Assert.True(ghost.transform.Find("Steam").gameObject.activeSelf);

            Act(Left, controller);
            Act(Left, gameSpot);
            Assert.True(gameSpot.IsPutObjByName("GameController"));
            Act(Right, cup);
            Act(Left, tap);
            Frames(10);
            Assert.False(ghost.IsCleared()); // the cup is not there yet
            Act(Right, cupSpot);
            Until(() => ghost.IsCleared() && lamp.IsBright);
            Assert.True(ghost.targetSwitcherEmission.activeSelf);
            AssertNoErrors();
        }

        // ---------------- collection viewer ----------------

        [Fact]
        public void TheCollectionKeyOpensAndClosesTheViewerAndPlayResumesOnlyOnceItHasEasedOut()
        {
            Play(null);
            var panel = level.Ui.Find("CollectionPanel").GetComponent<CollectionPanel>();
            Press(Collection);
            Until(panel.IsVisibleAndStable);
            Assert.False(level.Scene.IsPlayable());

            Press(Collection);
            Assert.False(panel.IsVisible());
            Until(() => level.Scene.IsPlayable());
            Assert.True(panel.IsHideAndStable());
            AssertNoErrors();
        }
    }
}
