// The first Global.gi() boots the global services from the save folder.
using System.IO;
using System.Text.Json;
using Example;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BootTests : GameTest
    {
        /// <summary>
        /// The save file that the boot reads, or writes on a first start. The version-1 test also
        /// checks the ".bak" copy beside it.
        /// </summary>
        string SavePath => Path.Combine(Folder, "SaveData.json");

        /// <summary>
        /// Parses the whole file into a JSON tree, so a test can check stored fields by name
        /// without going through the game's own loader.
        /// </summary>
        static JsonElement ReadJson(string path) => JsonDocument.Parse(File.ReadAllText(path)).RootElement;

        [Fact]
        public void TheTitleSceneBootsGlobalAndAFirstStartWritesDefaults()
        {
            // A first start takes its defaults from the host. The language comes from the system
            // language, and the resolution is fitted to this 1700x1000 display, which is expected
            // to give 1600x900.
            EngineHost.SystemLanguage = SystemLanguage.French;
            EngineHost.DisplayWidth = 1700;
            EngineHost.DisplayHeight = 1000;
            Host.RegisterTitleScene();
            EngineHost.LoadSceneNow("TitleMenu");
            // Three frames give the title scene time to boot the globals and write the first save
            // before the file is read back.
            Frames(3);

            var global = Global.gi();
            Assert.Equal("Global", global.name);
            var save = ReadJson(SavePath);
            Assert.Equal((int)eLanguage.French, save.GetProperty("mLanguage").GetInt32());
            Assert.Equal((int)eResolution._1600_900, save.GetProperty("mResolution").GetInt32());
            Assert.True(save.GetProperty("mIsFullScreen").GetBoolean());
            Assert.Equal(2, save.GetProperty("mSaveDataVersion").GetInt32());
            // The chosen resolution is applied to the screen at boot, not only stored.
            Assert.Equal((1600, 900), (Screen.width, Screen.height));
            Assert.False(EngineHost.QuitRequested);

            // Kept across scene loads: the next scene finds the same Global.
            EngineHost.LoadSceneNow("TitleMenu");
            Frames(1);
            Assert.Same(global, Global.gi());
            AssertNoErrors();
        }

        [Fact]
        public void ASavedSettingIsThereOnTheNextBoot()
        {
            // No save exists yet, so this is a first start. The values below overwrite its
            // defaults in memory until Save writes them out.
            Global.gi();
            SaveData.gi().mLanguage = eLanguage.Japanese;
            SaveData.gi().mResolution = eResolution._1280_720;
            SaveData.gi().mIsFullScreen = false;
            // One persistent stat (a found object) and one session-only stat (the clear max). Both
            // are checked after the reboot to tell the two kinds apart.
            StatsSaveData.gi().FindCollectObj("HouseObj0");
            StatsSaveData.gi().TrySyncClearLevelMax(2);
            Global.gi().Save();

            // Reboot drops the running globals, so the next Global.gi() has to load SaveData.json
            // rather than start fresh.
            Reboot();
            Global.gi();
            // Loaded, not a first start (which would take English from the system) and applied at boot.
            Assert.Equal(eLanguage.Japanese, SaveData.gi().mLanguage);
            Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
            // Found objects are kept across runs; the stats' clear max lasts only for the session.
            Assert.True(StatsSaveData.gi().IsFindCollectObj("HouseObj0"));
            Assert.Equal(-1, StatsSaveData.gi().GetClearLevelMax());
            AssertNoErrors();
        }

        [Fact]
        public void AVersion1SaveMissingItsStatsIsBackedUpAndUpgraded()
        {
            KuuSave.InitSavePath();
            // A version-1 save with no stats block, a stored 960x540 and a brightness of 3. The
            // brightness has to survive the upgrade.
            var old = new SaveData { mSaveDataVersion = 1, mStatsSaveData = null, mResolution = eResolution._960_540, mBrightness = 3 };
            KuuSave.SaveSaveData(old);

            Global.gi();
            // The boot keeps the old file as SaveData.json.bak before upgrading, still at version
            // 1 and with the null stats.
            var backup = ReadJson(SavePath + ".bak");
            Assert.Equal(1, backup.GetProperty("mSaveDataVersion").GetInt32());
            Assert.Equal(JsonValueKind.Null, backup.GetProperty("mStatsSaveData").ValueKind);
            var save = SaveData.gi();
            Assert.Equal(2, save.mSaveDataVersion);
            Assert.NotNull(save.mStatsSaveData);
            Assert.Equal(eResolution._1920_1080, save.mResolution); // refit to the display, as something was missing
            Assert.Equal(3, save.mBrightness);
            // The upgrade so far exists only in memory, so Global reports that a save is still
            // due.
            Assert.True(Global.gi().IsNeedSave());
            AssertNoErrors();
        }

        [Fact]
        public void WithTheStoreNotOwnedTheGameAsksToQuit()
        {
            SteamStandIn.Owned = false;
            Global.gi();
            // With ownership off, the first Global.gi() requests a quit instead of going on.
            Assert.True(EngineHost.QuitRequested);
        }
    }
}
