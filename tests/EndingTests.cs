// Level clear and endings, achievements and stats, debug keys.
using System.IO;
using System.Linq;
using Example;
using Steamworks;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;
using static Example.Host;

namespace Game.Tests
{
    public class EndingTests : GameTest
    {
        /// <summary>
        /// Z is the action key used to take, put and use objects. Left and Right walk the player.
        /// </summary>
        const string Enter = "<Keyboard>/enter", Left = "<Keyboard>/leftArrow", Right = "<Keyboard>/rightArrow", DoAction = "<Keyboard>/z";
        /// <summary>
        /// A StageProgress flag used as a marker. It is cleared in the Station test and required by
        /// Museum's chapter in the chapter test.
        /// </summary>
        const string Flag = nameof(StageProgress.Station_MeetTicketGate);

        // "EndCreditGood" / "EndCreditSleep": EndCreditScene (short roll), its canvas, a credit roll holding
        // one CreditObject per stage object (House's first, then Station's) and a CreditGhost.
        static void RegisterEndCredits()
        {
            // Registers the same scene builder twice, once as the good ending and once as the
            // sleep ending, differing only in mIsSleepEnd.
            foreach (var sleep in new[] { false, true })
                EngineHost.RegisterScene(sleep ? "EndCreditSleep" : "EndCreditGood", () =>
                {
                    var scene = Obj("EndCreditScene", null, typeof(SmKeeperObj), typeof(AudioSource), typeof(EndCreditScene)).GetComponent<EndCreditScene>();
                    (scene.mIsSleepEnd, scene.mIntroRollDelayTime, scene.mCreditRollTime, scene.mFinImageIconDelayTime) = (sleep, 1, 2, 0.5f);
                    // A mono clip of 600 samples at 10 Hz, that is 60 s, long enough to still be
                    // playing when the test checks the audio.
                    scene.GetComponent<AudioSource>().clip = AudioClip.Create("Credit", 600, 1, 10, false);
                    var canvas = Obj("CanvasEndCredit", null, typeof(Canvas), typeof(CanvasEndCredit));
                    // The roll runs from y -300 to y 300. The test checks both ends against
                    // RollHolder's local position.
                    var roll = Obj("CreditRollCtrl", canvas.transform, typeof(CreditRollCtrl)).GetComponent<CreditRollCtrl>();
                    (roll.mRollStartPos, roll.mRollEndPos) = (-300, 300);
                    var holder = Obj("RollHolder", roll.transform).transform;
                    for (int i = 0; i < 2; i++)
                        Obj("Credit" + i, holder, typeof(SpriteRenderer), typeof(CreditObject)).GetComponent<CreditObject>().mObjInfo = StageInfos[i].mObjInfos[0];
                    Obj("CreditGhost", holder, typeof(SpriteRenderer), typeof(CreditGhost));
                    Obj("FinPanel", canvas.transform, typeof(KuiComponent));
                    Obj("SubmitIcon", canvas.transform, typeof(KuiComponent));
                    Obj("IntroTimeline", canvas.transform, typeof(PlayableDirector));
                    Obj("Particle", Obj("RandomParticleHolder", canvas.transform).transform, typeof(ParticleSystem));
                    // Set assigns the scene's mCanvasEndCredit field by name.
                    Set(scene, "mCanvasEndCredit", canvas.GetComponent<CanvasEndCredit>());
                    // InitCacheAll runs after every child exists, once for the scene object and
                    // once for the canvas tree.
                    InitCacheAll(scene.gameObject);
                    InitCacheAll(canvas);
                });
        }

        // A scene demo (root object) playing the script.
        static SceneDemo Demo(string name, string script)
        {
            // A root object with a SceneDemo and a NovelEventer. The script text becomes a
            // TextAsset named after the demo.
            var demo = Obj(name, null, typeof(SceneDemo), typeof(NovelEventer)).GetComponent<SceneDemo>();
            demo.mScript = new TextAsset(script) { name = name };
            InitCacheAll(demo.gameObject);
            return demo;
        }

        /// <summary>
        /// Holds the key for up to 600 frames until the condition holds.
        /// </summary>
        static void WalkUntil(string key, System.Func<bool> done) => Until(done, 600, key);

        /// <summary>
        /// GameObject.Find only returns active objects, so this works only once the named object is
        /// active.
        /// </summary>
        static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();
        static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        /// <summary>
        /// Checks that the good end credits set the ending flag, roll to the end, show the fin
        /// panel and return to the title on Submit.
        /// </summary>
        [Fact]
        public void TheEndCreditsSetTheEndingFlagRollAndGoBackToTheTitleOnSubmit()
        {
            RegisterEndCredits();
            RegisterTitleScene();
            EngineHost.LoadSceneNow("EndCreditGood");
            Frames(1);
            Assert.True(StatsSaveData.gi().mIsScenarioEndGood);
            Assert.False(StatsSaveData.gi().mIsScenarioEndSleep);
            var holder = GameObject.Find("RollHolder").transform;
            Assert.Equal(-300, holder.localPosition.y);
            var timeline = Find<PlayableDirector>("IntroTimeline");
            // The music starts 2.5 s ahead on the DSP clock; the intro timeline waits for it.
            Frames(140);
            Assert.Equal(PlayState.Paused, timeline.state);
            Frames(20);
            Assert.Equal(PlayState.Playing, timeline.state);
            Assert.True(Find<EndCreditScene>("EndCreditScene").GetComponent<AudioSource>().isPlaying);

            // The roll moves up and stops at the end; then the fin panel and the submit icon.
            Until(() => holder.localPosition.y > 0);
            var icon = Find<KuiComponent>("SubmitIcon");
            Until(icon.IsVisibleAndStable);
            // The roll stops exactly at its end position, 300.
            Assert.Equal(300, holder.localPosition.y, 0);
            Assert.True(Find<KuiComponent>("FinPanel").IsVisible());
            // Credit1 is Station's object, which was never found, and it stays black because this
            // ending does no fade.
            Assert.Equal(Color.black, Find<SpriteRenderer>("Credit1").color); // unfound, and no fading in this ending
            // One extra frame before Submit, so the press is not taken in the same frame the icon
            // settles.
            Frames(1);
            Press(Enter);
            Until(() => Scene == "TitleMenu");
            AssertNoErrors();
        }

        [Fact]
        public void AClearDoorsDemoRecordsTheClearUnlocksTheNextChapterAndLoadsTheNextLevelFromItsStart()
        {
            DoorLevelClear door = null;
            var station = LevelBuilder.Register("Station", b =>
            {
                // The clear door sits at LitX, so WalkUntil Left reaches it. Its clear demo just
                // runs the @clearlevel command.
                door = b.Place<DoorLevelClear>("ClearDoor", b.Plane(0), LevelBuilder.LitX, 40, 80);
                door.mClearDemo = Demo("ClearDemo", "@clearlevel");
            });
            station.EntryScript = null;
            var seaside = LevelBuilder.Register("Seaside");
            station.Load(GameSceneInitInfo.MakeForEntryAtFirst(station.Info));
            // Clears the flag in the live scene. The next level's start is then expected to have
            // reset progress, which leaves the flag not done.
            station.Scene.ClearProgress(Flag);

            // Five frames after reaching the door let the target settle before the action key is
            // pressed.
            WalkUntil(Left, () => station.Player.IsTargetObject(door));
            Frames(5);
            Press(DoAction);
            Until(() => PlaySaveData.gi().IsClearLevel(1));
            // The clear is recorded while Station is still the active scene, before the wipe of
            // about 5 s.
            Assert.Equal("Station", Scene); // recorded before the 5 s wipe
            Assert.Equal(1, StatsSaveData.gi().GetClearLevelMax());
            // Station is level 1. The chapter that follows is index 1 (Seaside's), and both the
            // play chapter and the unlock index move to it.
            Assert.Equal((1, 1), (PlaySaveData.gi().GetChapterIdx(), StatsSaveData.gi().mChapterUnlockIdx)); // Seaside's chapter

            // Up to 900 frames are allowed, covering the 5 s wipe and the load.
            Until(() => Scene == "Seaside", 900);
            var info = Global.gi().TryGetSceneInitInfo<GameSceneInitInfo>();
            // A clear sends the next level in with a progress reset and its entry demo played.
            Assert.True(info.IsResetProgress && info.IsPlayEntryDemo);
            Until(() => seaside.EntryDemo.IsPlayed());
            Assert.False(PlaySaveData.gi().IsDoneProgress(Flag));
            // The clear_chapter1 achievement is requested at the new level's start, not at the
            // clear.
            Assert.Contains("clear_chapter1", SteamStandIn.Achievements); // the new level's start asks for it
            AssertNoErrors();
        }

        [Fact]
        public void AChapterWaitsForItsProgressUnlessTheNextLevelIsClearedAndTheLastClearLoadsTheGoodEnding()
        {
            // Museum's chapter now also needs Flag, which this test never sets, so clearing
            // Seaside alone does not unlock it.
            ChapterInfos[2].mProgressName1 = Flag; // Museum's chapter: Seaside cleared and Flag done
            RegisterEndCredits();
            var seaside = LevelBuilder.Register("Seaside");
            var museum = LevelBuilder.Register("Museum");
            seaside.EntryScript = museum.EntryScript = null;
            seaside.Load(GameSceneInitInfo.MakeForEntryAtFirst(seaside.Info));
            Assert.Equal(1, StatsSaveData.gi().mChapterUnlockIdx);

            // Forget starts the clear without awaiting it. The frame loop in Until drives it to
            // the next scene.
            seaside.Scene.ClearLevel().Forget();
            Until(() => Scene == "Museum" && museum.Scene.IsPlayable(), 900);
            Assert.True(PlaySaveData.gi().IsClearLevel(2));
            // The unlock index stays at 1 because Flag is missing.
            Assert.Equal(1, StatsSaveData.gi().mChapterUnlockIdx);

            museum.Scene.ClearLevel().Forget();
            Until(() => Scene == "EndCreditGood", 900);
            // Clearing Museum raises the unlock index to 2 even though Flag is still not done, and
            // the last clear goes to the good ending.
            Assert.Equal(2, StatsSaveData.gi().mChapterUnlockIdx); // Museum cleared: its chapter is reached all the same
            AssertNoErrors();
        }

        /// <summary>
        /// Filled in by BaggageHouse's builder when the level loads. They are then shared by
        /// PutBaggage and the baggage tests.
        /// </summary>
        MovingBaggageBox box;
        MovingBaggage baggage;
        MovingBaggageDst trash;
        HouseABed bed;

        // "House" (no entry demo): a box (x -260) handing out its one baggage, the cardboard box (x 200) that clears,
        // the trash bag (x -140) that kills, and the bed (x -40) that then opens; addMore adds to it.
        LevelBuilder BaggageHouse(System.Action<LevelBuilder> addMore = null)
        {
            var house = LevelBuilder.Register("House", b =>
            {
                // A 0.1 s wait used as the script of every demo here, so each demo ends almost at
                // once.
                const string wait = "@wait time=0.1";
                box = b.Place<MovingBaggageBox>("BaggageBox", b.Plane(0), -260);
                baggage = b.Place<MovingBaggage>("Baggage", box.transform, -260);
                // The baggage starts inactive inside the box and becomes active only when the box
                // hands it out.
                baggage.gameObject.SetActive(false);
                box.mCardboardBox = b.Place<MovingBaggageDst>("Cardboard", b.Plane(0), 200);
                trash = b.Place<MovingBaggageDst>("Trash", b.Plane(0), -140);
                trash.mIsTrash = true;
                // The bed is placed at x -40, between the trash bag and the cardboard box. Its
                // death demo also just waits.
                bed = b.Place<HouseABed>("Bed", b.Plane(0), -40, 60, 30);
                (bed.mTweenSprites, bed.mDead2Demo) = (new SpriteRenderer[0], Demo("Dead2Demo", wait));
                box.mTrashBag = trash;
                box.mClearProgress = nameof(StageProgress.House_StartHouseQte);
                (box.mLastItemDemo, box.mClearDemo, box.mDeadDemo, box.mBed) = (Demo("LastDemo", wait), Demo("ClearDemo", wait), Demo("DeadDemo", wait), bed);
                // After a death the cardboard box is disabled and the dead block collider,
                // inactive until then, becomes available to the box.
                box.mDeadDisableObjs = new ActionObjBase[] { box.mCardboardBox };
                box.mDeadBlockCollider = Obj("DeadBlock", b.Plane(0), typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
                box.mDeadBlockCollider.gameObject.SetActive(false);
                // Runs last, so additions can use the box, trash and bed already placed.
                addMore?.Invoke(b);
            });
            house.EntryScript = null;
            return house;
        }

        /// <summary>Takes the baggage from the box and puts it into dst.</summary>
        void PutBaggage(LevelBuilder house, MovingBaggageDst dst)
        {
            var player = house.Player;
            WalkUntil(Left, () => player.IsTargetObject(box));
            // Five frames let the box become the target before the action key is pressed.
            Frames(5);
            Press(DoAction);
            // Waits until the player holds the baggage and play is back, since handing it out
            // holds play for a while.
            Until(() => player.IsHoldObj(baggage) && house.Scene.IsPlayable());
            // Both destinations lie to the right of the box (-260), the trash bag at -140 and the
            // cardboard box at 200.
            WalkUntil(Right, () => player.IsTargetObject(dst));
            Frames(5);
            Press(DoAction);
        }

        [Fact]
        public void TheBaggageInTheCardboardClearsOnceWhileItsGateWaitsInPlay()
        {
            HouseLivingEntry entry = null;
            var house = BaggageHouse(b =>
            {
                b.AddLamp(b.Areas[0].transform, 200, 60, "CardboardLamp");
                // An inner gate with no gates to cache, no focus and the cleared progress "Non",
                // used only as the entry's mGateInner.
                var inner = Obj("InnerGates", b.Areas[0].transform, typeof(GateController)).GetComponent<GateController>();
                (inner.mGateCaches, inner.mClearedProgress, inner.mIsEnableFocus) = (new CacheBehaviour[0], "Non", false);
                // The living entry waits half a second in play before it opens.
                entry = Obj("LivingEntry", b.Areas[0].transform, typeof(HouseLivingEntry)).GetComponent<HouseLivingEntry>();
                (entry.mBlockingDepthHoles, entry.mBlockingRoomLampSwitches, entry.mGateInner) = (new DepthHole[0], new RoomLampSwitch[0], inner);
                entry.mLampCorriderLeak = b.AddLamp(b.Areas[0].transform, 350, 20, "CorridorLeak");
                // The box opens this entry when it clears.
                box.mOpenGate = entry;
            });
            house.Load(GameSceneInitInfo.MakeForEntryAtFirst(house.Info));
            PutBaggage(house, box.mCardboardBox);
            // Up to 900 frames for the clear demo and the progress it records.
            Until(() => PlaySaveData.gi().IsDoneProgress(box.mClearProgress), 900);
            // The clear demo does not start again while the entry waits.
            Until(() => { Assert.True(house.Scene.IsPlayable()); return entry.IsActivated(); }, 60);
            Assert.True(box.IsCleared());
            AssertNoErrors();
        }

        [Fact]
        public void TheLastBaggageInTheTrashOpensTheBedWhoseSleepEndsInTheSleepCreditsWithUnfoundObjectsDark()
        {
            var house = BaggageHouse();
            RegisterEndCredits();
            house.Load(GameSceneInitInfo.MakeForEntryAtFirst(house.Info));
            var player = house.Player;
            // Only House's first object is found, so Credit0 should be white and Credit1 black.
            StatsSaveData.gi().FindCollectObj(StageInfos[0].mObjInfos[0].Id); // House's object found, Station's not

            PutBaggage(house, trash);
            // Putting the last baggage into the trash kills the player and then opens the bed. The
            // wait covers the death demo and the return of play.
            Until(() => bed.CanLockOn() && house.Scene.IsPlayable());
            // The cardboard box was in mDeadDisableObjs, so the death left it disabled.
            Assert.False(box.mCardboardBox.enabled);
            WalkUntil(Right, () => player.IsTargetObject(bed));
            Frames(5);
            Press(DoAction);
            Until(() => Scene == "EndCreditSleep", 900);

            Frames(2);
            Assert.True(StatsSaveData.gi().mIsScenarioEndSleep);
            var found = Find<SpriteRenderer>("Credit0");
            var unfound = Find<SpriteRenderer>("Credit1");
            Assert.Equal((Color.white, Color.black), (found.color, unfound.color));
            // Rolled up into place, the credits fade out.
            Until(() => unfound.color.a == 0 && found.color.a == 0 && Find<SpriteRenderer>("CreditGhost").color.a == 0);
            AssertNoErrors();
        }

        [Fact]
        public void ALevelWithTheLegacyStaffRollShowsItsAreasAndCreditsThenGoesToTheTitleOnSubmit()
        {
            var level = LevelBuilder.Register("Station", b =>
            {
                // Builds the legacy staff roll: a canvas with a rolling panel, a fin panel holding
                // a page texture, and a fade effect.
                var canvas = Obj("CanvasStaffRoll", null, typeof(Canvas), typeof(CanvasStaffRollOld));
                var panel = Obj("StaffCreditPanel", canvas.transform, typeof(StaffCreditPanelOld)).GetComponent<StaffCreditPanelOld>();
                (panel.mRollStartPos, panel.mRollEndPos) = (-300, 300);
                Obj("RollHolder", panel.transform);
                Obj("PageTexture", Obj("FinPanel", canvas.transform, typeof(KuiComponent)).transform, typeof(KuiComponent));
                Obj("FadeEffect", canvas.transform, typeof(Image), typeof(FadeEffect));
                InitCacheAll(canvas);
                var roll = Obj("StaffRoll", null, typeof(SmKeeperObj), typeof(StaffRollOld)).GetComponent<StaffRollOld>();
                (roll.mCreditRollTime, roll.mStageAreas) = (5, b.Areas);
                InitCacheAll(roll.gameObject);
                // The scene plays this staff roll in place of normal play.
                b.Scene.mStaffRollOld = roll;
            });
            level.EntryScript = null;
            RegisterTitleScene();
            // Not waiting for play, because the staff roll keeps the scene unplayable.
            level.Load(GameSceneInitInfo.MakeForEntryAtFirst(level.Info), untilPlayable: false);
            Frames(2);
            // Two frames in, the staff roll's music is already the one playing.
            Assert.Equal(nameof(BgmList.LastZipperRollIiCu), PlayingBgm());
            Assert.False(level.Scene.IsPlayable());
            // Each area is shown for 8 s, then the next one comes in behind the fade.
            Frames(480);
            // 480 frames are 8 s at 60 frames a second. At that point area 0 is still shown, and
            // area 1 comes in next.
            Assert.True(level.Areas[0].gameObject.activeSelf);
            Until(() => level.Areas[1].gameObject.activeSelf);
            // Only one area is active at a time.
            Assert.False(level.Areas[0].gameObject.activeSelf);
            Assert.Equal(300, GameObject.Find("RollHolder").transform.localPosition.y, 0);
            var page = Find<KuiComponent>("PageTexture");
            // Up to 900 frames until the page is shown.
            Until(page.IsVisibleAndStable, 900);
            Frames(1);
            Press(Enter);
            Until(() => Scene == "TitleMenu");
            AssertNoErrors();
        }

        [Fact]
        public void DebugKeysSkipTheDemoPutInTheDarkFindTheCollectionAndResetTheStoreAndTheDumpWritesThePlayLog()
        {
            HoldableObject box = null;
            // A holdable box at LitX, which the player carries into the dark later in the test.
            var level = LevelBuilder.Register("Station", b => box = b.Place<HoldableObject>("Box", b.Plane(0), LevelBuilder.LitX));
            level.Load(GameSceneInitInfo.MakeForEntryAtFirst(level.Info), untilPlayable: false);
            var player = level.Player;
            // Q: the entry demo ends without reading its line.
            Until(() => level.Ui.Find("GameUiPanel/MessageWindowBalloon/Balloon0").GetComponentInChildren<TMPro.TextMeshProUGUI>().text != "");
            // Q is pressed only once the entry demo's line has appeared, and the level must turn
            // playable within 60 frames.
            Press("<Keyboard>/q");
            Until(level.Scene.IsPlayable, 60);

            // E: put down in the dark.
            WalkUntil(Left, () => player.IsTargetObject(box));
            Press(DoAction);
            Until(player.IsIdle);
            // The player walks right while carrying the box until reaching DarkX.
            WalkUntil(Right, () => player.transform.position.x >= LevelBuilder.DarkX);
            Frames(5);
            // E and X are pressed together to put the box down in the dark. The wait ends when the
            // player holds nothing.
            Press("<Keyboard>/e", "<Keyboard>/x");
            Until(() => !player.IsHoldAny());

            // O, in the collection: every stage's objects found.
            var collection = level.Ui.Find("CollectionPanel").GetComponent<CollectionPanel>();
            Press("<Keyboard>/c");
            Until(collection.IsVisibleAndStable);
            // O only works with the collection open, and it marks every stage's first object as
            // found.
            Press("<Keyboard>/o");
            Assert.All(StageInfos, stage => Assert.True(StatsSaveData.gi().IsFindCollectObj(stage.mObjInfos[0].Id)));

            // P: the store's stats and achievements are reset.
            GlobalReference.gi().TryUnlockAchievement(eAchievement.Light);
            Frames(2);
            Assert.NotEmpty(SteamStandIn.Stats);
            // P clears the store's achievements and stats at once, with no frames in between.
            Press("<Keyboard>/p");
            Assert.Empty(SteamStandIn.Achievements);
            Assert.Empty(SteamStandIn.Stats);

            // The dump goes to "PlayLog" under the working directory.
            var cwd = Directory.GetCurrentDirectory();
            // The dump writes relative to the working directory, which is switched to Folder. The
            // finally block restores it even if the dump throws, so later tests are not affected.
            try
            {
                Directory.SetCurrentDirectory(Folder);
                Global.gi().DumpCurrentSaveData();
            }
            finally { Directory.SetCurrentDirectory(cwd); }
            // Sorted by name, the base file comes before the same name with ".xml" appended.
            var files = Directory.GetFiles(Path.Combine(Folder, "PlayLog")).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            // The name is 14 digits followed by ".save_data".
            Assert.Matches(@"^\d{14}\.save_data$", files[0]);
            Assert.Equal(new[] { files[0], files[0] + ".xml" }, files);
            var dump = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(Folder, "PlayLog", files[0]))).RootElement;
            // The dumped play data has a clear max of 0.
            Assert.Equal(0, dump.GetProperty("mPlaySaveData").GetProperty("mClearLevelMax").GetInt32());
            AssertNoErrors();
        }

        [Fact]
        public void WithTheStoreOwnedAchievementsAndStatsReachTheStore()
        {
            // The store already holds a play time and an achievement from an earlier session.
            SteamAPI.Init();
            // Writes a play time of 500 and the TossJuice achievement through the store's API
            // before the game boots.
            SteamUserStats.RequestCurrentStats();
            SteamUserStats.SetStat("TotalPlayTime", 500);
            SteamUserStats.SetAchievement("TossJuice");
            SteamUserStats.StoreStats();
            Global.gi();
            var stats = StatsSaveData.gi();
            (stats.mIsScenarioEndGood, stats.mChapterUnlockIdx) = (true, 2);
            foreach (var stage in StageInfos) stats.FindCollectObj(stage.mObjInfos[0].Id);

            // The title's entry asks for the scenario and collection achievements.
            RegisterTitleScene();
            EngineHost.LoadSceneNow("TitleMenu");
            Until(() => SteamStandIn.Achievements.Contains("all_collect"));
            Frames(2);
            // Ordinal sorting gives a fixed order to compare, regardless of the order in which the
            // unlocks arrived.
            Assert.Equal(new[] { "TossJuice", "all_collect", "scenario_end_good" }, SteamStandIn.Achievements.OrderBy(a => a, System.StringComparer.Ordinal));
            // At boot the store's play time of 500 replaced the save's own game time.
            Assert.Equal(500, stats.mGameTime); // the store's play time replaced the save's
            Assert.Equal((500, 2, 4), (SteamStandIn.Stats["TotalPlayTime"], SteamStandIn.Stats["ChapterUnlock"], SteamStandIn.Stats["CollectObjCount"]));
            // The local unlock state mirrors the store: TossJuice is unlocked and Light is not.
            Assert.True(SteamDirector.gi().IsUnlockAchievementLocal(eAchievement.TossJuice));
            Assert.False(SteamDirector.gi().IsUnlockAchievementLocal(eAchievement.Light));

            // A direct unlock (as the stage objects do) is stored with the stats of the moment.
            stats.mGameTime = 612.8;
            GlobalReference.gi().TryUnlockAchievement(eAchievement.Light);
            Frames(2);
            Assert.Contains("Light", SteamStandIn.Achievements);
            // The game time of 612.8 is sent as 612, cut down to the whole number rather than
            // rounded.
            Assert.Equal(612, SteamStandIn.Stats["TotalPlayTime"]);
            Assert.Contains("Log: Achievement 'Light' unlocked!", EngineHost.Logs);
            AssertNoErrors();
        }

        [Fact]
        public void WithTheStoreNotOwnedAnUnlockOnlyLogs()
        {
            // Not owned: every unlock only writes a log line, and the store stays empty.
            SteamStandIn.Owned = false;
            Global.gi();
            StatsSaveData.gi().mIsScenarioEndSleep = true;
            foreach (var stage in StageInfos) StatsSaveData.gi().FindCollectObj(stage.mObjInfos[0].Id);
            RegisterTitleScene();
            EngineHost.LoadSceneNow("TitleMenu");
            // The title's entry logs the collection and sleep ending achievements instead of
            // sending them.
            Until(() => EngineHost.Logs.Contains("Log: Achievement[all_collect] is unlocked!"));
            Assert.Contains("Log: Achievement[scenario_end_sleep] is unlocked!", EngineHost.Logs);
            GlobalReference.gi().TryUnlockAchievement(eAchievement.Light);
            Frames(2);
            Assert.Contains("Log: Achievement[Light] is unlocked!", EngineHost.Logs);
            Assert.Empty(SteamStandIn.Achievements);
            Assert.Empty(SteamStandIn.Stats);
            // Nothing is recorded as unlocked locally either.
            Assert.False(SteamDirector.gi().IsUnlockAchievementLocal(eAchievement.Light));
        }
    }
}
