// Running a level, moving, targeting and acting, areas and pause: the small level played with the default keys.
using System.IO;
using System.Linq;
using System.Text.Json;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Plays the LevelBuilder level with the default key bindings and checks loading, saving,
    /// moving between planes and areas, holding and the pause menu.
    /// </summary>
    public class LevelTests : GameTest
    {
        /// <summary>
        /// Keys are input-control paths. Press and Frames drive the game with them.
        /// </summary>
        const string Left = "<Keyboard>/leftArrow", Right = "<Keyboard>/rightArrow", Up = "<Keyboard>/upArrow", Down = "<Keyboard>/downArrow",
            DoAction = "<Keyboard>/z", CancelAction = "<Keyboard>/x", Pause = "<Keyboard>/escape", Submit = "<Keyboard>/enter", Cancel = "<Keyboard>/backspace";

        LevelBuilder level;
        /// <summary>
        /// Player is read from the current level on every use, so after a new Load it refers to the
        /// new player.
        /// </summary>
        Player P => level.Player;

        // A level without entry demo, loaded from its start and playable.
        LevelBuilder Play(System.Action<LevelBuilder> addObjects = null)
        {
            level = LevelBuilder.Register(addObjects: addObjects);
            // With no entry script there is no entry demo, so Load can wait until the level is
            // playable.
            level.EntryScript = null;
            level.Load(GameSceneInitInfo.MakeForEntryAtFirst(level.Info));
            return level;
        }

        /// <summary>
        /// Holds key for at most 600 frames, or until done returns true.
        /// </summary>
        void WalkUntil(string key, System.Func<bool> done) => Until(done, 600, key);

        string MonologueText => level.MonologueText;

        [Fact]
        public void TheLevelStartsWithItsEntryDemoThenPlaysCountsTimeAndSavesTheCoordinate()
        {
            level = LevelBuilder.Register();
            // untilPlayable is false, so the test can watch the entry demo, which still holds the
            // game.
            level.Load(GameSceneInitInfo.MakeForEntryAtFirst(level.Info), untilPlayable: false);

            Assert.Equal(0, PlaySaveData.gi().GetClearLevelIdxMax()); // entering Station (1) counts House (0) as cleared
            Assert.True(level.Areas[0].gameObject.activeSelf);
            Assert.False(level.Areas[1].gameObject.activeSelf);
            Assert.Equal((int)KuuLayers.StageBack, level.Doors[1].gameObject.layer); // the inactive area was Init-ed too
            // A first entry places the player at x 0 on the back plane, at its Y and its player
            // depth, facing right.
            Assert.Equal(new Vector3(0, StageLayer.Back.Y, StageLayer.Back.playerZ), P.transform.position);
            Assert.True(P.IsLookRight());

            // The entry demo holds the game until the player reads its line.
            var balloon = level.Ui.Find("GameUiPanel/MessageWindowBalloon/Balloon0").GetComponentInChildren<TextMeshProUGUI>();
            Until(() => balloon.text == "Welcome to the level.");
            Assert.False(level.Scene.IsPlayable());
            // The first Submit goes through the line and the second closes the window. Only then
            // is the game playable.
            Press(Submit);
            Press(Submit);
            Until(() => level.Scene.IsPlayable());
            Assert.True(level.EntryDemo.IsPlayed());

            double time = StatsSaveData.gi().mGameTime;
            Frames(60);
            // 60 frames add one second of game time to within 3 decimals, so each frame counts
            // 1/60 s.
            Assert.Equal(time + 1, StatsSaveData.gi().mGameTime, 3);
            // Reads the saved file itself to check that the restart coordinate was written to disk
            // with the area and facing.
            var coordinate = JsonDocument.Parse(File.ReadAllText(Path.Combine(Folder, "SaveData.json"))).RootElement
                .GetProperty("mPlaySaveData").GetProperty("mRestartCoordinate");
            Assert.Equal("Area0", coordinate.GetProperty("mAreaName").GetString());
            Assert.True(coordinate.GetProperty("mIsRight").GetBoolean());
            AssertNoErrors();
        }

        [Fact]
        public void ARestartResumesAtTheSavedCoordinateWithItsProgressAndNoDemoWhileAnEntryFromTheStartResetsBoth()
        {
            level = LevelBuilder.Register();
            const string flag = nameof(StageProgress.Station_MeetTicketGate);
            // The saved coordinate puts the player in Area1 at x 1500, facing left, which is far
            // from the first entry point.
            var at = new Coordinate { mAreaName = "Area1", Position = new Vector3(1500, 0, 0), mIsRight = false };
            // The save is filled before the load, with the coordinate and one progress flag done.
            SaveData.gi().GetPlaySaveData().CloneFrom(0, true, at, new[] { flag }, new KeyValue<string, int>[0], 0);

            // A restart must use that coordinate and flag, and the entry demo does not play.
            level.Load(GameSceneInitInfo.MakeForEntryRestart());
            Assert.Same(level.Areas[1], level.Scene.CurrentStageArea);
            Assert.False(level.Areas[0].gameObject.activeSelf);
            Assert.Equal((1500f, false), (P.transform.position.x, P.IsLookRight()));
            Assert.False(level.EntryDemo.IsPlayed());
            Assert.True(PlaySaveData.gi().IsDoneProgress(flag));

            // Entering from the start again resets both: the player is back in Area0 at x 0 and
            // the flag is gone.
            level.Load(GameSceneInitInfo.MakeForEntryAtFirst(level.Info), untilPlayable: false);
            Assert.Same(level.Areas[0], level.Scene.CurrentStageArea);
            Assert.Equal(0f, P.transform.position.x);
            Assert.False(PlaySaveData.gi().IsDoneProgress(flag));
            // Within 2 frames the entry demo has started and holds the game.
            Frames(2);
            Assert.True(level.EntryDemo.IsPlayed());
            Assert.False(level.Scene.IsPlayable());
            AssertNoErrors();
        }

        [Fact]
        public void ArrowsWalkThePlayerUpToTheWallAndDownUpChangeThePlane()
        {
            Play();
            Frames(2, Right); // Update starts the walk; physics moves the body from the next frame on
            float x = P.transform.position.x;
            // Over five more frames the x must grow every frame, showing that the walk is
            // continuous.
            for (int i = 0; i < 5; i++)
            {
                Frames(1, Right);
                Assert.True(P.transform.position.x > x);
                x = P.transform.position.x;
            }
            // A single frame of Left turns the player to face left.
            Frames(1, Left);
            Assert.False(P.IsLookRight());

            WalkUntil(Right, () => P.transform.position.x >= 385f); // Wall_R's face at 400, the player 15 wide each side
            // Holding Right against the wall for 30 more frames must not push the player past 385.
            Frames(30, Right);
            Assert.Equal(385f, P.transform.position.x, 3);
            Assert.True(level.Camera.transform.position.x <= 245f, "camera " + level.Camera.transform.position); // the camera stops at the area's bounds

            // Two idle frames end the walk, so the depth key is taken as a plane change.
            Frames(2);
            Press(Down);
            Until(() => P.IsIdle() && P.transform.position.y == StageLayer.Center.Y);
            Assert.Equal(StageLayer.Center.playerZ, P.transform.position.z);
            Press(Up);
            Until(() => P.IsIdle() && P.transform.position.y == StageLayer.Back.Y);
            AssertNoErrors();
        }

        [Fact]
        public void ADepthMoveNeedsTheNextPlaneInTheAreaAndAClearLine()
        {
            // A solid box on StageCenter in front of the start: the line to that plane is blocked there.
            Play(b =>
            {
                // A 40 by 40 solid table at x 0 on the centre plane blocks the line from the start
                // to that plane.
                var table = Host.Obj("Table", b.Plane(0, "StageCenter"), typeof(BoxCollider2D));
                table.transform.position = new Vector3(0, StageLayer.Center.Y, 0);
                table.GetComponent<BoxCollider2D>().size = new Vector2(40, 40);
            });
            Press(Up); // nothing behind StageBack
            // Down at x 0 is blocked by the table, and Up has no plane behind. After 20 frames the
            // player is still on the back plane.
            Press(Down);
            Frames(20);
            Assert.Equal(StageLayer.Back.Y, P.transform.position.y);

            // Beyond x 100 the player is clear of the table, which spans -20 to 20, so Down works.
            WalkUntil(Right, () => P.transform.position.x > 100);
            Frames(2);
            Press(Down);
            Until(() => P.IsIdle() && P.transform.position.y == StageLayer.Center.Y);
            Press(Down); // Area0 has no StageFront
            Frames(20);
            Assert.Equal(StageLayer.Center.Y, P.transform.position.y);
            AssertNoErrors();
        }

        HoldableObject box, darkBox;
        /// <summary>
        /// One box at LitX and one at DarkX, to compare lock-on in light and in the dark.
        /// </summary>
        LevelBuilder PlayWithBoxes() => Play(b =>
        {
            box = b.Place<HoldableObject>("Box", b.Plane(0), LevelBuilder.LitX);
            darkBox = b.Place<HoldableObject>("DarkBox", b.Plane(0), LevelBuilder.DarkX);
        });

        [Fact]
        public void OnlyALitObjectIsLockedOnDoActionTakesItAndCancelActionPutsItDownInTheLight()
        {
            PlayWithBoxes();
            // The walk stops at DarkX, where the dark box is in reach.
            WalkUntil(Right, () => P.transform.position.x >= LevelBuilder.DarkX);
            Frames(5);
            Assert.False(P.IsTargetObject(darkBox)); // in reach, but dark

            // Walking back left, the lit box becomes the target.
            WalkUntil(Left, () => P.IsTargetObject(box));
            Frames(5);
            Assert.True(LockOnEffect.gi().IsLockTarget(box));
            Press(DoAction);
            Assert.True(P.IsHoldObj(box));
            Assert.Same(P.transform, box.transform.parent.parent); // on the hold anchor
            Until(() => P.IsIdle());

            Press(CancelAction);
            Until(() => !P.IsHoldAny());
            Assert.Same(level.Areas[0].transform, box.transform.parent);
            // After the walk left the player faces left, so the box lands 19 in front of them, at
            // x - 19.
            Assert.Equal(P.transform.position.x - 19f, box.transform.position.x, 3); // in front of the player, who faces left
            AssertNoErrors();
        }

        [Fact]
        public void AnObjectIsNotPutDownInTheDark()
        {
            PlayWithBoxes();
            WalkUntil(Left, () => P.IsTargetObject(box));
            Press(DoAction);
            Until(() => P.IsIdle());
            // By x 0 the player is in the dark, still holding the box.
            WalkUntil(Right, () => P.transform.position.x >= 0);
            Frames(5);

            Press(CancelAction);
            Frames(60);
            Assert.True(P.IsHoldObj(box));
            // The refusal is explained in a monologue line.
            Assert.Equal("It's too dark to put it here.", MonologueText);
            AssertNoErrors();
        }

        [Fact]
        public void ADoorAndALinkerMoveThePlayerBetweenTheAreas()
        {
            Play();
            WalkUntil(Right, () => P.IsTargetObject(level.Doors[0]));
            Frames(5);
            Press(DoAction);
            // The door takes the player to Area1, and control comes back once the move is done.
            Until(() => level.Scene.CurrentStageArea == level.Areas[1] && level.Scene.IsPlayable());

            Assert.False(level.Areas[0].gameObject.activeSelf);
            Assert.True(level.Areas[1].gameObject.activeSelf);
            Assert.Equal(LevelBuilder.Door1X, P.transform.position.x);
            // Leaving Area0 records one visit and some time for it in its stats.
            var stats = StatsSaveData.gi().GetStatsArea("Station", "Area0");
            Assert.Equal(1, stats.mTotalPlayNum);
            Assert.True(stats.mTotalPlayTime > 0);
            Assert.Equal(1155f, level.Camera.transform.position.x, 1); // Area1's left camera bound (1000 - 85 + 240)

            // Walking right in Area1 leads to a linker that takes the player back to Area0, at
            // LevelBuilder.AnchorX.
            WalkUntil(Right, () => level.Scene.CurrentStageArea == level.Areas[0]);
            Until(() => level.Scene.IsPlayable());
            Assert.Equal(LevelBuilder.AnchorX, P.transform.position.x);
            Assert.Equal(1, StatsSaveData.gi().GetStatsArea("Station", "Area1").mTotalPlayNum);
            AssertNoErrors();
        }

        [Fact]
        public void PauseOpensTheMenuWhoseButtonsContinueOpenSettingsAndChapterSelectAndGoToTheTitle()
        {
            // The title scene is registered first, so the Title button has a scene to load.
            Host.RegisterTitleScene();
            Play();
            var pause = level.Ui.Find("PausePanel").GetComponent<PausePanel>();
            Press(Pause);
            Until(() => pause.IsVisibleAndStable());
            Assert.False(level.Scene.IsPlayable());
            // The pause menu opens on its first button, so Submit continues the game.
            Press(Submit); // ContinueButton
            Until(() => level.Scene.IsPlayable());

            Press(Pause);
            Until(() => pause.IsVisibleAndStable());
            Press(Down); // SettingsButton
            Press(Submit);
            var category = level.Ui.Find("ConfigUiSet/ConfigCategoryPanel").GetComponent<KuiComponent>();
            Until(() => category.IsVisibleAndStable());
            // Backspace closes the settings and returns to the pause menu, which must be stable
            // again before the next key.
            Press(Cancel);
            Until(() => pause.IsVisibleAndStable());

            Press(Down); // ChapterSelectButton
            Press(Submit);
            var chapters = level.Ui.Find("ChapterSelectPanel").GetComponent<KuiComponent>();
            Until(() => chapters.IsVisibleAndStable());
            Press(Cancel);
            Until(() => pause.IsVisibleAndStable());

            Press(Down); // TitleButton
            Press(Submit);
            var dialog = level.Ui.Find("YesNoDialogPanel").GetComponent<KuiComponent>();
            Until(() => dialog.IsVisibleAndStable());
            // The dialog opens on No, so Up moves to Yes before Submit.
            Press(Up); // from No to Yes
            Press(Submit);
            Until(() => SceneManager.GetActiveScene().name == "TitleMenu");
            AssertNoErrors();
        }
    }
}
