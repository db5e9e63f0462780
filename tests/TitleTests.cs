// From the title scene: the intro and "press any key", new game (through the opening) and continue, the store
// and quit buttons, chapter select and the general settings, driven with the keys as a player does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// Each test boots the game from the title scene and drives it only through key presses, then
    /// checks the loaded level, the restart info, the save in memory and on disk, and the screen
    /// and audio state.
    /// </summary>
    public class TitleTests : GameTest
    {
        /// <summary>
        /// Input control paths handed to Press; navigation and confirmation in every test go
        /// through these, so a menu's cursor order decides how many Down or Left presses each step
        /// needs.
        /// </summary>
        const string Enter = "<Keyboard>/enter", Escape = "<Keyboard>/escape", Up = "<Keyboard>/upArrow",
            Down = "<Keyboard>/downArrow", Left = "<Keyboard>/leftArrow", Right = "<Keyboard>/rightArrow";

        /// <summary>
        /// Returns an active loaded object of type T, or null when there is none, so the panel
        /// looked up must already exist in the loaded scene.
        /// </summary>
        static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
        static string Level => Global.gi().GetLevelName();
        /// <summary>
        /// The scene init info read by the restart assertions; the tests check it both right after
        /// Start and again once the next level has loaded, to show it is carried across.
        /// </summary>
        static GameSceneInitInfo Info => Global.gi().TryGetSceneInitInfo<GameSceneInitInfo>();
        /// <summary>
        /// Reads and parses the save file on every access, so each use is a fresh snapshot of what
        /// was last written to disk, not of SaveData in memory.
        /// </summary>
        JsonElement SaveOnDisk => JsonDocument.Parse(File.ReadAllText(Path.Combine(Folder, "SaveData.json"))).RootElement;
        /// <summary>
        /// Volume of the AudioSource on the AudioManager child named "Bgm"; the settings test
        /// expects it to follow the BGM level divided by ten (8 gives 0.8).
        /// </summary>
        static float BgmVolume => AudioManager.gi().transform.Find("Bgm").GetComponent<AudioSource>().volume;

        // Boots Global, lets prepare edit the save, loads the title and presses a key at the entry panel: the menu is up.
        static TitleMenuPanel OpenMenu(Action<SaveData> prepare = null)
        {
            // Global is brought up before prepare runs, so the callback edits the same SaveData
            // instance the title scene will read.
            Global.gi();
            prepare?.Invoke(SaveData.gi());
            // Both scenes are registered before loading, because Start can move on to the opening
            // scene.
            Host.RegisterTitleScene();
            Host.RegisterOpeningScene();
            // prepare has already run at this point, which matters because the menu decides on
            // load whether ChapterSelectButton is shown from the stats.
            EngineHost.LoadSceneNow("TitleMenu");
            Until(() => Find<TitleEntryPanel>().IsVisibleAndStable());
            // Any key leaves the entry panel; space is used here, while the intro test uses k.
            Press("<Keyboard>/space");
            var menu = Find<TitleMenuPanel>();
            Until(menu.IsVisibleAndStable);
            return menu;
        }

        // A play save in progress: levels up to clearLevelMax cleared, restart in "Area3" at x 40, the given progress flags.
        static void SetPlay(SaveData save, int clearLevelMax, int chapterIdx, params string[] flags) =>
            save.mPlaySaveData.CloneFrom(clearLevelMax, true, new Coordinate { mAreaName = "Area3", Position = new Vector3(40, 0, 0) },
                flags, new KeyValue<string, int>[0], chapterIdx);

        // Stats of a past play (an area visit; the game time comes from the store), so chapter select is offered.
        static void Played(SaveData save) => save.mStatsSaveData.PushRecordArea("House", "Area0", new RecordArea { mExitTime = 60 });

        /// <summary>
        /// Precondition: the menu is up with its cursor on StartButton and the stats are not empty,
        /// otherwise ChapterSelectButton is hidden and Down lands on SettingsButton.
        /// </summary>
        static ChapterSelectPanel OpenChapterSelect()
        {
            Press(Down); // ChapterSelectButton, right below StartButton
            Press(Enter);
            var panel = Find<ChapterSelectPanel>();
            Until(panel.IsVisibleAndStable);
            return panel;
        }

        /// <summary>
        /// GameObject.Find only returns active objects, so this is called after the action that
        /// opens the dialog, and it waits until the dialog has finished appearing.
        /// </summary>
        static YesNoDialogPanel Dialog(string name)
        {
            var dialog = GameObject.Find(name).GetComponent<YesNoDialogPanel>();
            Until(dialog.IsVisibleAndStable);
            return dialog;
        }

        /// <summary>
        /// Precondition: the config category panel is visible and stable with its cursor still on
        /// GeneralButton.
        /// </summary>
        static void OpenGeneral()
        {
            Press(Enter); // GeneralButton, where the category panel puts the cursor
            Until(() => Find<ConfigGeneralPanel>().IsVisibleAndStable());
        }

        [Fact]
        public void TheIntroPlaysThenAnyKeyShowsTheMenu()
        {
            Host.RegisterTitleScene(playIntro: true);
            EngineHost.LoadSceneNow("TitleMenu");
            // One frame is enough for the intro to start: the logo BGM plays and the fade image is
            // fully opaque.
            Frames(1);
            var eyecatch = GameObject.Find("CircleEyecatch");
            var fade = GameObject.Find("FadeEffect").GetComponent<Image>();
            Assert.Equal("Logo2", PlayingBgm());
            Assert.Equal(1f, fade.color.a);
            var entry = Find<TitleEntryPanel>();
            bool eyecatchSeen = false;
            // The flag is OR-ed on every poll, so a single frame with the eyecatch active behind a
            // fully clear fade is enough, and later frames cannot reset it.
            Until(() => { eyecatchSeen |= eyecatch.activeSelf && fade.color.a == 0f; return entry.IsVisibleAndStable(); });
            Assert.True(eyecatchSeen);
            Assert.False(eyecatch.activeSelf);
            Assert.Equal(0f, fade.color.a);
            Assert.True(GameObject.Find("TitleLogoPanel").GetComponent<KuiComponent>().IsVisible());
            var menu = Find<TitleMenuPanel>();
            // Thirty frames with no input pass and the menu stays hidden; only a key press brings
            // it up.
            Frames(30);
            Assert.False(menu.IsVisible());

            Press("<Keyboard>/k");
            Until(menu.IsVisibleAndStable);
            Assert.False(entry.IsVisible());
            Assert.False(menu.transform.Find("ChapterSelectButton").gameObject.activeSelf); // the stats are empty
            AssertNoErrors();
        }

        [Fact]
        public void StartWithAnEmptyPlaySaveTypesTheOpeningThenEntersTheFirstStage()
        {
            OpenMenu();
            Press(Enter); // StartButton
            // The 400 passed here bounds the wait for the opening scene; the assertion below
            // expects the BGM to be silent by then.
            Until(() => Level == "Opening", 400);
            Assert.Equal("", PlayingBgm()); // the scene came once the BGM had faded out
            var first = Host.StageInfos[0].mFirstCoordinate.mCoordinate;
            Assert.True(Info.IsResetProgress && Info.IsPlayEntryDemo);
            // Assert.Same checks that the coordinate is the stage 0 first coordinate object
            // itself, not an equal copy.
            Assert.Same(first, Info.Coordinate);

            var label = GameObject.Find("MessageLabel").GetComponent<Text>();
            var messages = new List<string>();
            string last = "";
            int changes = 0;
            // Polls the message label until the first product level loads, counting each distinct
            // text as a change and recording the previous text as a finished message whenever the
            // label is cleared.
            Until(() =>
            {
                // The label belongs to the opening scene; Unity's overloaded null check turns true
                // once that scene unloads, so polling stops reading it.
                if (label != null && label.text != last)
                {
                    changes++;
                    if (label.text == "") messages.Add(last);
                    last = label.text;
                }
                return Level == Cons.cProductLevels[0];
            }, 4000);
            Assert.Equal(Enumerable.Range(1, 6).Select(i => "Opening " + i), messages);
            // With six messages this needs more than 24 changes; showing each line in one step
            // would give only about two changes per message (set, then clear).
            Assert.True(changes > 4 * messages.Count); // typed a few characters at a time
            // The same restart info is still in place after the opening, so the first stage starts
            // with progress reset, the entry demo and the stage 0 coordinate.
            Assert.True(Info.IsResetProgress && Info.IsPlayEntryDemo);
            Assert.Same(first, Info.Coordinate);
            AssertNoErrors();
        }

        [Theory]
        [InlineData(-1, "SomeProgress", "House")] // a progress flag alone makes the play save not empty
        [InlineData(3, null, "Museum")]            // all cleared: the last level
        public void StartWithASavedPlayResumesWithTheRestartInfo(int clearLevelMax, string flag, string level)
        {
            // A null flag becomes an empty flag list, so the second case is non-empty only through
            // its cleared levels.
            OpenMenu(save => SetPlay(save, clearLevelMax, 0, flag == null ? new string[0] : new[] { flag }));
            Press(Enter); // StartButton
            Until(() => Level == level, 400);
            // The Opening scene is never loaded when resuming a saved play.
            Assert.DoesNotContain("Log: Load level: Opening", EngineHost.Logs);
            Assert.False(Info.IsResetProgress || Info.IsPlayEntryDemo);
            // The coordinate checked here is the restart point written by SetPlay ("Area3", x 40).
            Assert.Equal(("Area3", 40f), (Info.Coordinate.mAreaName, Info.Coordinate.Position.x));
            AssertNoErrors();
        }

        [Fact]
        public void TheStoreButtonOpensItsPageAndQuitAsksToQuit()
        {
            OpenMenu();
            Press(Down); // SettingsButton (chapter select is hidden)
            Press(Down); // QuitGameButton
            Press(Down); // SteamStoreButton
            Press(Enter);
            // Exactly one page request is recorded, and the store button requests no quit.
            Assert.Equal(new[] { "https://store.example/app" }, EngineHost.OpenedUrls);
            Assert.False(EngineHost.QuitRequested);
            // Back up to QuitGameButton; one Enter there is enough for the host to record a quit
            // request.
            Press(Up);
            Press(Enter);
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void AChosenChapterReplacesThePlaySaveAndLoadsItsLevel()
        {
            OpenMenu(save =>
            {
                Played(save);
                // Unlock index 1 shows chapters 0 and 1, and the third button stays hidden, as the
                // next assertion expects.
                save.mStatsSaveData.mChapterUnlockIdx = 1;
                SetPlay(save, 2, 1, "SomeProgress");
            });
            var panel = OpenChapterSelect();
            var shown = panel.GetComponentsInChildren<ChapterButton>(true).Select(b => b.gameObject.activeInHierarchy);
            Assert.Equal(new[] { true, true, false }, shown);

            Press(Left); // from chapter 1 (the play save's) to chapter 0
            Press(Enter);
            var dialog = Dialog("ChapterConfirmPanel");
            Assert.StartsWith("Start from this chapter?", dialog.transform.Find("Message").GetComponent<TextMeshProUGUI>().text);
            Press(Left); // YesButton
            Press(Enter);
            // Choosing chapter 0 is expected to load the product level at index 1, within 600.
            Until(() => Level == Cons.cProductLevels[1], 600);
            var play = PlaySaveData.gi();
            // The play save is replaced: clear index 0, chapter 0, and the earlier progress flag
            // is gone.
            Assert.Equal((0, 0, false), (play.GetClearLevelIdxMax(), play.GetChapterIdx(), play.IsDoneProgress("SomeProgress")));
            // Progress is not reset by the restart info, but the entry demo plays and the restart
            // is at the first area of stage 1.
            Assert.False(Info.IsResetProgress);
            Assert.True(Info.IsPlayEntryDemo);
            Assert.Equal(Host.StageInfos[1].mFirstAreaName, Info.Coordinate.mAreaName);
            AssertNoErrors();
        }

        [Fact]
        public void WithNoChapterUnlockedOnlyCloseIsOffered()
        {
            // Played is passed as the prepare callback; the stats are not empty, so
            // ChapterSelectButton shows, but the unlock index is left as it is.
            var menu = OpenMenu(Played); // stats not empty, no chapter unlocked
            var panel = OpenChapterSelect();
            // Every chapter button is inactive, which leaves CloseButton as the only target for
            // the cursor.
            Assert.All(panel.GetComponentsInChildren<ChapterButton>(true), b => Assert.False(b.gameObject.activeInHierarchy));
            Press(Enter); // the cursor can only be on CloseButton
            Until(menu.IsVisibleAndStable);
            Assert.False(panel.IsVisible());
            Assert.Equal("TitleMenu", Level);
            AssertNoErrors();
        }

        [Fact]
        public void NoInAConfirmDialogLeavesAllAsItWas()
        {
            var menu = OpenMenu(save =>
            {
                Played(save);
                save.mStatsSaveData.mChapterUnlockIdx = 0;
                SetPlay(save, 2, 0, "SomeProgress");
                save.mBrightness = 3;
                save.mIsFullScreen = false;
            });
            // Chapter select: chapter 0, then No (Cancel), then CloseButton (Cancel) back to the menu.
            var panel = OpenChapterSelect();
            // The cursor starts on the play save's chapter, 0 here, and Enter opens its confirm
            // dialog.
            Press(Enter);
            var dialog = Dialog("ChapterConfirmPanel");
            // Escape answers No, and the chapter panel stays open underneath.
            Press(Escape);
            Until(() => dialog.IsHideAndStable());
            Assert.True(panel.IsVisibleAndStable());
            var play = PlaySaveData.gi();
            Assert.Equal((2, 0, true), (play.GetClearLevelIdxMax(), play.GetChapterIdx(), play.IsDoneProgress("SomeProgress")));
            // A second Escape closes the chapter panel back to the menu.
            Press(Escape);
            Until(menu.IsVisibleAndStable);

            // Settings: SetDefaultButton, then No.
            Press(Down); // SettingsButton
            Press(Enter);
            Until(() => Find<ConfigCategoryPanel>().IsVisibleAndStable());
            OpenGeneral();
            // Six Downs go past the language, screen, resolution, SE, BGM and brightness rows to
            // SetDefaultButton.
            for (int i = 0; i < 6; i++) Press(Down);
            Press(Enter);
            dialog = Dialog("YesNoDialogPanel");
            Press(Enter); // the cursor starts on NoButton
            Until(() => dialog.IsHideAndStable());
            // Brightness 3 and windowed mode set in prepare survive the No answer.
            Assert.Equal((3, false), (SaveData.gi().mBrightness, SaveData.gi().mIsFullScreen));
            Assert.Equal("TitleMenu", Level);
            AssertNoErrors();
        }

        [Fact]
        public void GeneralSettingsAreAppliedSavedToDiskAndSetBackToDefault()
        {
            OpenMenu();
            Press(Down); // SettingsButton (chapter select is hidden)
            Press(Enter);
            var category = Find<ConfigCategoryPanel>();
            Until(category.IsVisibleAndStable);
            OpenGeneral();
            Press(Left);                              // language: English -> Japanese
            Press(Down); Press(Right);                // screen: window
            Press(Down); Press(Right);                // resolution: 1920x1080 -> 1600x900
            Press(Down); Press(Left);                 // SE: 10 -> 9
            Press(Down); Press(Left); Press(Left);    // BGM: 10 -> 8
            Press(Down); Press(Left);                 // brightness: 10 -> 9
            // Screen changes apply as soon as a value changes, before anything is saved.
            Assert.Equal((1600, 900, false), (Screen.width, Screen.height, Screen.fullScreen));
            Assert.Equal(0.8f, BgmVolume, 3);
            // The disk still holds the default brightness 10 while the panel is open.
            Assert.Equal(10, SaveOnDisk.GetProperty("mBrightness").GetInt32()); // written when the panel hides
            Press(Escape); // CloseButton: the panel hides, the category panel saves
            Assert.NotEmpty(Object.FindObjectsOfType<Se2d>());
            // The cancel sound already plays at the new SE level, 9 of 10, so at 0.9.
            Assert.All(Object.FindObjectsOfType<Se2d>(), se => Assert.Equal(0.9f, se.GetAudioSource().volume, 3)); // its cancel SE
            Until(category.IsVisibleAndStable);
            // One more frame after the category panel settles, before the file on disk is read
            // back.
            Frames(1);

            var save = SaveOnDisk;
            var audio = save.GetProperty("mAudioSettings");
            Assert.Equal((int)eLanguage.Japanese, save.GetProperty("mLanguage").GetInt32());
            Assert.False(save.GetProperty("mIsFullScreen").GetBoolean());
            Assert.Equal((int)eResolution._1600_900, save.GetProperty("mResolution").GetInt32());
            // On disk the volumes are kept on a scale of 100, so levels 9 and 8 become 90 and 80.
            Assert.Equal((90f, 80f), (audio.GetProperty("mSeVolume").GetSingle(), audio.GetProperty("mBgmVolume").GetSingle()));
            Assert.Equal(9, save.GetProperty("mBrightness").GetInt32());

            // SetDefaultButton, asked in the new language; Yes.
            OpenGeneral();
            // The same six Downs as above reach SetDefaultButton in the reopened general panel.
            for (int i = 0; i < 6; i++) Press(Down);
            Press(Enter);
            var dialog = Dialog("YesNoDialogPanel");
            // The dialog text is now the Japanese message, since the language was switched earlier
            // in this test.
            Assert.Equal("設定を初期状態に戻しますか？", dialog.transform.Find("Message").GetComponent<TextMeshProUGUI>().text);
            Press(Left); // YesButton
            Press(Enter);
            Until(() => dialog.IsHideAndStable());
            var data = SaveData.gi();
            // Full screen, 1920x1080, brightness 10 and both volumes at 100 are the restored
            // general defaults.
            Assert.Equal((true, eResolution._1920_1080, 10), (data.mIsFullScreen, data.mResolution, data.mBrightness));
            Assert.Equal((100f, 100f), (data.mAudioSettings.mSeVolume, data.mAudioSettings.mBgmVolume));
            Assert.Equal(eLanguage.Japanese, data.mLanguage); // not a general default
            // The defaults are also applied at once to the screen and to the BGM source.
            Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
            Assert.Equal(1f, BgmVolume, 3);
            AssertNoErrors();
        }
    }
}
