// Talk scenes, cutscenes, monologues and stills: a demo script of the test's own, a ghost's self-talk, a caption.
using System.Linq;
using CharTween;
using Example;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test builds a level with LevelBuilder and loads it. It then follows lines as they are
    /// typed into TextMeshPro labels under the level's UI, advancing with simulated key presses.
    /// </summary>
    public class TalkTests : GameTest
    {
        /// <summary>
        /// Left and Right move the player, z is DoAction (used here to touch an object) and enter
        /// is Submit, which advances a line.
        /// </summary>
        const string Left = "<Keyboard>/leftArrow", Right = "<Keyboard>/rightArrow", DoAction = "<Keyboard>/z", Submit = "<Keyboard>/enter";

        /// <summary>
        /// Each test sets this before calling View or Window, because both look under its Ui.
        /// </summary>
        LevelBuilder level;

        /// <summary>A ghost on Area0's back plane at x (dark; x 60 is near the start), saying its self-talk lines in turn.</summary>
        public static Ghost AddGhost(LevelBuilder b, string name, float x, params string[] selfTalks)
        {
            var ghost = b.PlaceGhost<Ghost>(name, x, 30, 60);
            // Each line becomes a TextAsset named by ghost and index, e.g. "GhostATalk0". With no
            // lines the ghost gets an empty array.
            ghost.mSelfTalkDefalts = selfTalks.Select((line, i) => new TextAsset(line) { name = name + "Talk" + i }).ToArray();
            return ghost;
        }

        /// <summary>
        /// View returns the first TextMeshProUGUI under GameUiPanel/&lt;path&gt;, the text a window
        /// types into. Window returns the KuiComponent on that same node, for visibility checks.
        /// </summary>
        TextMeshProUGUI View(string path) => level.Ui.Find("GameUiPanel/" + path).GetComponentInChildren<TextMeshProUGUI>();
        KuiComponent Window(string path) => level.Ui.Find("GameUiPanel/" + path).GetComponent<KuiComponent>();

        /// <summary>Runs frames until the label holds the line, fully typed.</summary>
        static void Typed(TextMeshProUGUI label, string line) =>
            Until(() => label.text == line && label.maxVisibleCharacters == line.Length);

        [Fact]
        public void ADemoScriptTypesEachLineInItsViewAdvancesOnSubmitActsOnTheLevelAndGivesPlayBack()
        {
            Lamp lamp = null;
            GameObject sign = null;
            level = LevelBuilder.Register(addObjects: b =>
            {
                var ghost = AddGhost(b, "Ghost", 60);
                lamp = b.AddLamp(b.Areas[0].transform, 200, 60, "LampDark");
                lamp.mIsBright = false;
                sign = Host.Obj("Sign", b.EntryDemo.transform); // the eventer's children start hidden
                // The objects the script names by obj=, namely Ghost, LampDark and Door1, are
                // listed here for the eventer.
                b.EntryDemo.GetComponent<NovelEventer>().mRefNovelObjs = new[] { ghost.transform, lamp.transform, b.Doors[1].transform };
            });
            // Lines starting with @ are commands and the # line is never typed. Other lines are
            // spoken by the current talker, and {gameobject_name} is filled in as "EntryDemo"
            // below.
            level.EntryScript = string.Join("\n",
                "# the ghost speaks in its balloon",
                "@inittalker obj=Ghost view=0",
                "Look at the <kw>lamp</kw>, {gameobject_name}.",
                "@focus obj=LampDark time=0",
                "@opengate obj=LampDark",
                "@appear obj=Sign",
                "@changetalker obj=pl",
                "Now it is bright.",
                "@changearea obj=Door1",
                "@changetalker obj=still",
                "@showstillnow name=Still0",
                "A picture of the station.",
                "@hidestill");
            // untilPlayable is false because the demo keeps the scene unplayable until its last
            // line.
            level.Load(GameSceneInitInfo.MakeForEntryAtFirst(level.Info), untilPlayable: false);
            var balloon = View("MessageWindowBalloon/Balloon0");
            var monologue = View("MessageWindowMonologue");
            var still = View("MessageWindowStill");
            var stillCtrl = level.Ui.Find("Still").GetComponent<StillCtrl>();
            var band = level.Ui.Find("DemoUiPanel/CinemaBandUp").GetComponent<KuiComponent>();

            // The <kw> tags are gone from the typed text, and the placeholder became the eventer's
            // name.
            Typed(balloon, "Look at the lamp, EntryDemo.");
            Assert.False(level.Scene.IsPlayable());
            Assert.True(band.IsVisible());
            Assert.True(Window("MessageWindowBalloon/Balloon0").IsVisible());
            var keyword = KuuColor.GetFromHex24(Cons.cColorKeyWord);
            var tweener = balloon.GetComponent<CharTweener>();
            // Characters 12 to 16 are "lamp,": the four letters of lamp take the keyword colour
            // and the comma stays white.
            Assert.Equal(new[] { keyword, keyword, keyword, keyword, Color.white }, Enumerable.Range(12, 5).Select(tweener.GetColor));
            // The lamp command follows the first line, so it has not run yet.
            Assert.False(lamp.IsOpen());
            Press(Submit);

            Typed(monologue, "Now it is bright.");
            Assert.True(lamp.IsOpen());
            Assert.True(sign.activeSelf);
            // The camera sits near x 200, where the lamp was added.
            Assert.InRange(level.Camera.transform.position.x, 195f, 205f); // focused on the lamp
            Assert.False(Window("MessageWindowBalloon/Balloon0").IsVisible());
            Assert.True(Window("MessageWindowMonologue").IsVisible());
            Press(Submit);

            Typed(still, "A picture of the station.");
            Assert.Same(level.Areas[1], level.Scene.CurrentStageArea);
            // Changing area puts the player at Door1X in area 1.
            Assert.Equal(LevelBuilder.Door1X, level.Player.transform.position.x);
            Assert.True(stillCtrl.IsVisible());
            Assert.NotNull(level.Ui.Find("Still/Image/Still0(Clone)"));
            Assert.False(Window("MessageWindowMonologue").IsVisible());
            Assert.False(level.Scene.IsPlayable());
            Press(Submit);

            // After the last Submit the still is hidden, the demo ends and play returns. Holding
            // Right for ten frames then moves the player.
            Until(() => level.Scene.IsPlayable());
            Assert.False(stillCtrl.IsVisible());
            Assert.False(Window("MessageWindowStill").IsVisible());
            Assert.False(band.IsVisible());
            float x = level.Player.transform.position.x;
            Frames(10, Right);
            Assert.True(level.Player.transform.position.x > x);
            AssertNoErrors();
        }

        [Fact]
        public void AGhostsSelfTalkShowsInItsBalloonWhileASecondGhostIsRefusedUntilItEnds()
        {
            level = LevelBuilder.Register(addObjects: b =>
            {
                // GhostA stands right of the start and GhostB to its left.
                AddGhost(b, "GhostA", 60, "Do you hear the train?");
                AddGhost(b, "GhostB", -60, "It is late.");
            });
            // With no entry script the level opens playable, which leaves the ghosts free to start
            // their self-talk.
            level.EntryScript = null;
            level.Load(GameSceneInitInfo.MakeForEntryAtFirst(level.Info));
            var balloon = View("MessageWindowBalloon/Balloon0");

            Typed(balloon, "Do you hear the train?");
            Assert.True(level.Scene.IsPlayable()); // self-talk is no demo
            Assert.True(PlaySaveData.gi().IsFindGhost("GhostA"));
            Assert.True(PlaySaveData.gi().IsFindGhost("GhostB")); // its refused start still finds it
            var window = Window("MessageWindowBalloon/Balloon0").transform.localPosition;
            Assert.True(window.x > 0, "the balloon follows its ghost, right of the player: " + window);
            // Thirty more frames leave the text unchanged, so the line waits for Submit rather
            // than moving on.
            Frames(30);
            Assert.Equal("Do you hear the train?", balloon.text);

            Press(Submit);
            // GhostB's line follows in the same balloon only after GhostA's ends.
            Typed(balloon, "It is late.");
            Press(Submit);
            Until(() => !Window("MessageWindowBalloon/Balloon0").IsVisible());
            AssertNoErrors();
        }

        [Fact]
        public void ACaptionTypesItsDictionaryLineInTheMonologueWithItsKeywordAndHidesIt()
        {
            CaptionObj timetable = null;
            level = LevelBuilder.Register(addObjects: b =>
                timetable = Host.Set(b.Place<CaptionObj>("Timetable", b.Plane(0), LevelBuilder.LitX), "mTouchCaption", "Timetable"));
            level.EntryScript = null;
            level.Load(GameSceneInitInfo.MakeForEntryAtFirst(level.Info));
            var caption = level.Ui.Find("Monologue").GetComponent<Monologue>();
            var text = level.Ui.Find("Monologue/Label/Text").GetComponent<TextMeshProUGUI>();
            var label = level.Ui.Find("Monologue/Label").GetComponent<KuiComponent>();
            // Left is held for up to 600 frames until the player targets the timetable.
            Until(() => level.Player.IsTargetObject(timetable), 600, Left);
            Frames(5);

            Press(DoAction); // "The <kw>last train</kw> has gone."
            Until(() => text.text.Length > 0);
            Assert.True(label.IsVisible());
            // This waits until the first two letters of the keyword have been typed.
            Until(() => text.text.StartsWith("The <color=#FFB860><b>la"));
            Assert.Equal("The <color=#FFB860><b>la</b></color>", text.text); // the open keyword is closed while typing
            Until(() => text.text.EndsWith("has gone."));
            Assert.Equal("The <color=#FFB860><b>last train</b></color> has gone.", text.text);
            Frames(240);
            Assert.True(label.IsVisible()); // it stays 5 s at least
            // Within 120 more frames the caption goes idle and its label is hidden.
            Until(() => caption.IsIdle(), 120);
            Assert.False(label.IsVisible());
            AssertNoErrors();
        }
    }
}
