// The collection viewer and its first-time tutorial, opened with the Collection key in play.
using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class CollectionTests : GameTest
    {
        /// <summary>
        /// Key paths for the simulated keyboard. C both opens and closes the panel, while Backspace
        /// only cancels out of it.
        /// </summary>
        const string Right = "<Keyboard>/rightArrow", Down = "<Keyboard>/downArrow", Submit = "<Keyboard>/enter",
            Cancel = "<Keyboard>/backspace", Collection = "<Keyboard>/c";
        /// <summary>
        /// Path prefix of the scroll content. Under it, "CollectObj/&lt;stage&gt;" holds the object
        /// buttons and "Ghost/&lt;stage&gt;" holds the ghost buttons.
        /// </summary>
        const string Content = "CollectionPanel/Monitor/ScrollView/Viewport/Content/";

        LevelBuilder level;
        /// <summary>
        /// Looked up on each use rather than cached, because the level is built inside each test.
        /// </summary>
        CollectionPanel Panel => level.Ui.Find("CollectionPanel").GetComponent<CollectionPanel>();

        /// <summary>A ghost's collection entry: its info in the stage (once) and its button "Item_&lt;id&gt;" in the stage's ghost container.</summary>
        static CollectGhostInfo AddGhostEntry(LevelBuilder b, string level, string id)
        {
            // The stage's info is found through its product level index. A second call with the
            // same id reuses the existing CollectGhostInfo and only adds another button.
            var stage = Host.StageInfos[Global.GetProductLevelIdx(level)];
            var info = stage.mGhostInfos.FirstOrDefault(g => g.name == id);
            if (info == null)
            {
                info = ScriptableObject.CreateInstance<CollectGhostInfo>();
                info.name = id;
                info.mProgressStates = new[] { GhostProgressState.ToDo }; // found (progress 0), it asks for something
                // Arrays have a fixed length, so the stage's array is replaced by a copy with the
                // new info appended.
                stage.mGhostInfos = stage.mGhostInfos.Append(info).ToArray();
            }
            var item = Host.Obj("Item_" + id, b.Ui.Find(Content + "Ghost/" + level), typeof(RectTransform), typeof(OnPressCaller));
            // Placing the ghost button 100 units below the object buttons is what lets Down move
            // the cursor from the object row onto it.
            item.transform.localPosition = new Vector3(0, -100, 0); // the ghost row lies below the objects' row
            Host.Obj("Icon", item.transform, typeof(Image));
            Host.Obj("ProgressIcon", item.transform, typeof(Image));
            return info;
        }

        (string, string) Caption() => (level.Ui.Find("CollectionPanel/Monitor/Header").GetComponent<Text>().text,
            level.Ui.Find("CollectionPanel/Monitor/Caption/Description").GetComponent<TextMeshProUGUI>().text);

        /// <summary>
        /// Opening has to take play away from the scene. The wait for a stable panel keeps the test
        /// from checking captions while the panel is still easing in.
        /// </summary>
        void Open()
        {
            Press(Collection);
            Until(() => Panel.IsVisibleAndStable());
            Assert.False(level.Scene.IsPlayable());
        }

        /// <summary>
        /// Closing is done once play comes back. The panel must then be hidden, whichever key
        /// closed it.
        /// </summary>
        void Close(string key)
        {
            Press(key);
            Until(() => level.Scene.IsPlayable());
            Assert.False(Panel.IsVisible());
        }

        [Fact]
        public void TheCollectionKeyOpensTheFindsOfTheEnteredStagesTheCursorMovesOverThemAndCollectionOrCancelClose()
        {
            level = LevelBuilder.Register("Seaside", b => AddGhostEntry(b, "Seaside", "SeasideGhost0"));
            // No entry demo, so the level is playable as soon as it loads.
            level.EntryScript = null;
            // Finding Station's object and progressing Seaside's ghost to 0 happen before the
            // load, so the panel is built from this state.
            StatsSaveData.gi().FindCollectObj("StationObj0");
            PlaySaveData.gi().TryProgressGhost("SeasideGhost0", 0);
            level.Load(GameSceneInitInfo.MakeForEntryAtFirst(level.Info));

            Open();
            // Seaside (level 2) entered: Station's and Seaside's containers and tabs, not Museum's.
            Assert.Equal(new[] { true, true, false }, new[] { "Station", "Seaside", "Museum" }.Select(l => level.Ui.Find(Content + "CollectObj/" + l).gameObject.activeSelf));
            Assert.Equal(new[] { true, true, false }, new[] { "Station", "Seaside", "Museum" }.Select(l => level.Ui.Find("CollectionPanel/Monitor/Tab" + l).gameObject.activeSelf));
            Assert.Equal(("Ticket", "An old paper ticket."), Caption());
            // Right moves to SeasideObj0, which has not been found, so both texts show "???".
            Press(Right);
            Assert.Equal(("???", "???"), Caption()); // SeasideObj0, not found yet
            Press(Down);
            Assert.Equal(("Crab ghost", "It lost its shell."), Caption());
            Assert.True(level.Ui.Find(Content + "Ghost/Seaside/Item_SeasideGhost0/ProgressIcon").gameObject.activeSelf);
            Close(Cancel);

            Open();
            Close(Collection);
            // Holding Right for 10 frames moves the player past x 0, which proves that control
            // came back after closing with the same key that opened it.
            Frames(10, Right);
            Assert.True(level.Player.transform.position.x > 0);
            AssertNoErrors();
        }

        [Fact]
        public void TheFirstTimeTutorialRunsWhenTheStagesTriggerGhostIsFoundAndEnablesTheCollection()
        {
            level = LevelBuilder.Register(addObjects: b =>
            {
                var ghost = TalkTests.AddGhost(b, "PlatformGhost", 60, "Is the train late?");
                ghost.mCollectGhostInfo = AddGhostEntry(b, "Station", "StationGhost0");
                // The stage's tutorial state waits for this ghost to be found before it runs the
                // collection tutorial.
                b.Scene.transform.Find("StateTutorialCollection").GetComponent<SceneStateTutorialCollection>().mGhostTutorialTrigger = ghost;
            });
            level.Info.mIsDisableCollectionOnEntry = true;
            // Not waiting for play, because the entry demo's line has to be caught while it is
            // shown.
            level.Load(GameSceneInitInfo.MakeForEntryAtFirst(level.Info), untilPlayable: false);
            Assert.False(PlaySaveData.gi().IsEnableCollection());
            var balloon = level.Ui.Find("GameUiPanel/MessageWindowBalloon/Balloon0").GetComponentInChildren<TextMeshProUGUI>();
            Until(() => balloon.text == level.EntryScript); // the entry demo's line ...
            // Two presses get through the entry demo's line.
            Press(Submit);
            Press(Submit);

            // ... then the ghost talks, which finds it: the player is held until its line is read.
            Until(() => balloon.text == "Is the train late?");
            Assert.True(PlaySaveData.gi().IsFindGhost("StationGhost0"));
            Frames(2);
            // Two frames after the find, play is still held and the player is bound while the
            // ghost's line is on screen.
            Assert.False(level.Scene.IsPlayable());
            Assert.True(level.Player.IsBind());
            Press(Submit);
            Press(Submit);
            var guide = level.Ui.Find("GameUiPanel/ActionGuide").GetComponent<KuiComponent>();
            // The action guide appears once the talk is over. Only then is the Collection key
            // expected to start the tutorial.
            Until(() => guide.IsVisible());
            Press(Collection);

            var tutorial = level.Ui.Find("CollectionPanel/CollectionTutorial/MessageWindow");
            var submitIcon = tutorial.Find("SubmitIcon").GetComponent<KuiComponent>();
            var messages = new string[4];
            // The tutorial has four messages. Each one is read only after its submit icon has
            // settled, and is then passed with Submit.
            for (int i = 0; i < 4; i++)
            {
                Until(() => submitIcon.IsVisibleAndStable());
                Frames(2); // the wait for Submit starts after the icon's easing
                messages[i] = tutorial.Find("Label").GetComponent<TextMeshProUGUI>().text;
                Press(Submit);
            }
            // The messages read must be the localized CollectionTutorial/Message0 to Message3, in
            // that order.
            Assert.Equal(Enumerable.Range(0, 4).Select(i => MyLocalize.Get("MainMessage", "CollectionTutorial/Message" + i)), messages);
            Until(() => !tutorial.parent.gameObject.activeSelf);
            // Finishing the tutorial enables the collection for later openings.
            Assert.True(PlaySaveData.gi().IsEnableCollection());
            Assert.Equal(("Platform ghost", "It waits for a train."), Caption()); // the find set the focus
            Close(Cancel);
            Assert.False(level.Player.IsBind());

            Open(); // now the key opens it at once, without the tutorial
            Assert.False(tutorial.parent.gameObject.activeSelf);
            Close(Collection);
            AssertNoErrors();
        }

        [Fact]
        public void TheKeyDoesNothingWhileTheCollectionIsDisabledAndAGhostLabelFallsBackToALowerProgress()
        {
            level = LevelBuilder.Register("Seaside", b => AddGhostEntry(b, "Seaside", "SeasideGhost0"));
            level.EntryScript = null;
            level.Info.mIsDisableCollectionOnEntry = true;
            PlaySaveData.gi().TryProgressGhost("SeasideGhost0", 2);
            level.Load(GameSceneInitInfo.MakeForEntryAtFirst(level.Info));

            // The collection is disabled and no trigger ghost is set, so 20 frames after the key
            // the scene is still playable and the panel is hidden.
            Press(Collection); // disabled, and the stage has no trigger ghost
            Frames(20);
            Assert.True(level.Scene.IsPlayable());
            Assert.False(Panel.IsVisible());

            // Enabled directly, leaving the collection in the same state the tutorial would.
            PlaySaveData.gi().EnableCollection(); // as the tutorial leaves it
            Open();
            Press(Right);
            Press(Down);
            // Progress 2 has no labels: the name of progress 1 and the description of progress 0.
            Assert.Equal(("Happy crab ghost", "It lost its shell."), Caption());
            Assert.False(level.Ui.Find(Content + "Ghost/Seaside/Item_SeasideGhost0/ProgressIcon").gameObject.activeSelf); // past its states
            AssertNoErrors();
        }
    }
}
