// The small level a level scene of the game holds (the minimal level host), built in code as the editor
// saved it and registered as a product level: "Main" with two areas joined by a door pair and a linker, the player,
// the camera, the GameScene object (with an entry demo) and UiRootGame with its panels.
// Area0: x -400..400, StageBack + StageCenter (no StageFront), a lamp over LitX and one over its door, walls at the
// ends. Area1: x 1000..1800, StageBack only, all lit, a linker at its right end back to Area0's anchor.
// Objects the tests add (Place, AddLamp) get trigger boxes: solid boxes without a body stop the player as walls do.
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Example.Host;

namespace Game.Tests
{
    public class LevelBuilder
    {
        public const float LitX = -200, DarkX = 120, Door0X = 300, Door1X = 1100, LinkerX = 1750, AnchorX = -350;
        const int cPlayerLayer = 22, cWallLayer = 23, cLampLayer = 8, cBlackLightLayer = 17;

        public string Level { get; }
        public StageInfo Info => StageInfos[Global.GetProductLevelIdx(Level)];
        /// <summary>The entry demo's script (Balloon view); null: the scene has no entry demo.</summary>
        public string EntryScript = "Welcome to the level.";

        // The objects of the latest load of the scene.
        public GameScene Scene { get; private set; }
        public Player Player { get; private set; }
        public MainCamera Camera { get; private set; }
        public StageArea[] Areas { get; private set; }
        public Door[] Doors { get; private set; }
        public AreaLinker Linker { get; private set; }
        public SceneDemo EntryDemo { get; private set; }
        /// <summary>UiRootGame (Monologue, CollectionPanel, PausePanel, GameUiPanel ...).</summary>
        public Transform Ui { get; private set; }

        /// <summary>A plane of an area ("StageBack", "StageCenter"; Area1 has only StageBack).</summary>
        public Transform Plane(int area, string plane = "StageBack") => Areas[area].transform.Find(plane);

        LevelBuilder(string level) => Level = level;

        /// <summary>Registers the scene (again after a Reboot); addObjects runs inside each build, after the level's own objects and
        /// before InitCache of the roots Main, Player, MainCamera, UiRootGame, EntryDemo and GameScene (other new roots: InitCacheAll them).</summary>
        public static LevelBuilder Register(string level = "Station", Action<LevelBuilder> addObjects = null)
        {
            var b = new LevelBuilder(level);
            Assert.Equal("Area0", b.Info.mFirstCoordinate.mCoordinate.mAreaName); // Host's StageInfo starts there, at x 0
            EngineHost.RegisterScene(level, () =>
            {
                b.Build();
                addObjects?.Invoke(b);
                foreach (var root in new[] { "Main", "Player", "MainCamera", "UiRootGame", "EntryDemo", "GameScene" })
                    if (GameObject.Find(root) is GameObject go) InitCacheAll(go);
            });
            return b;
        }

        /// <summary>Loads the level as the game does (MyLoadLevel with the info) and runs frames until it is loaded and, if asked, playable.</summary>
        public void Load(GameSceneInitInfo info, bool untilPlayable = true)
        {
            Scene = null;
            Global.gi().MyLoadLevel(Level, info);
            Assert.True(EngineHost.RunUntil(() => Scene != null && !Global.gi().IsLoadingLevel() && (!untilPlayable || Scene.IsPlayable()), 600),
                "level not loaded: " + string.Join("\n", EngineHost.Logs));
        }

        /// <summary>An object with a trigger box (w x h, standing on its plane's floor) and T, at world x.</summary>
        public T Place<T>(string name, Transform parent, float x, float w = 30, float h = 40, params Type[] more) where T : Component
        {
            var go = Obj(name, parent, new[] { typeof(SpriteRenderer), typeof(BoxCollider2D) }.Concat(more).Append(typeof(T)).ToArray());
            go.transform.position = new Vector3(x, FloorY(parent), parent.position.z);
            Box(go, w, h, true);
            if (typeof(HoldableObject).IsAssignableFrom(typeof(T))) Obj("Shadow", go.transform, typeof(SpriteRenderer));
            return go.GetComponent<T>();
        }

        /// <summary>A ghost as a scene holds one (box, sprite, animator, then `more`) at x on Area0's back plane (dark
        /// there), its serialized lists empty as the editor saves them.</summary>
        public G PlaceGhost<G>(string name, float x, float w, float h, params Type[] more) where G : GhostBase
        {
            var ghost = Place<G>(name, Plane(0), x, w, h, more.Prepend(typeof(Animator)).ToArray());
            if (ghost is Ghost g)
            {
                g.mSelfTalkDefalts = g.mReactionSelfTalks = new TextAsset[0];
                g.mReactionItems = new HoldableObject[0];
                g.mReactionAchievements = new string[0];
            }
            return ghost;
        }

        /// <summary>The text of the player's monologue label.</summary>
        public string MonologueText => Ui.Find("Monologue/Label/Text").GetComponent<TextMeshProUGUI>().text;

        /// <summary>A bright lamp (volume light box on the lamp layer) over world x; put it under an area, not in a plane.</summary>
        public Lamp AddLamp(Transform area, float x, float width = 200, string name = "Lamp")
        {
            var go = Obj(name, area, typeof(Animator), typeof(Lamp));
            go.layer = cLampLayer;
            go.transform.position = new Vector3(x, 0, 0);
            var light = Obj("VolumeLight", go.transform, typeof(SpriteRenderer), typeof(BoxCollider2D));
            light.layer = cLampLayer;
            light.transform.localPosition = new Vector3(0, -250, 0);
            Box(light, width, 400, true);
            Obj("Lamp_e", go.transform);
            var lamp = go.GetComponent<Lamp>();
            lamp.mOutAreaSyncEmissions = new SpriteRenderer[0];
            return lamp;
        }

        /// <summary>A black light (a w x h trigger box on the black light layer) centred at world (x, y); put it under an area.</summary>
        public void AddBlackLight(Transform area, float x, float y, float w, float h)
        {
            var go = Obj("BlackLight", area, typeof(BoxCollider2D));
            go.layer = cBlackLightLayer;
            go.transform.position = new Vector3(x, y, 0);
            (go.GetComponent<BoxCollider2D>().size, go.GetComponent<BoxCollider2D>().isTrigger) = (new Vector2(w, h), true);
        }

        static float FloorY(Transform t)
        {
            for (; t != null; t = t.parent)
                if (t.name == "StageCenter") return StageLayer.Center.Y;
                else if (t.name == "StageFront") return StageLayer.Front.Y;
            return StageLayer.Back.Y;
        }

        static BoxCollider2D Box(GameObject go, float w, float h, bool trigger)
        {
            var box = go.GetComponent<BoxCollider2D>() ?? go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(w, h);
            box.offset = new Vector2(0, h / 2);
            box.isTrigger = trigger;
            return box;
        }

        static GameObject R(string name, Transform parent, params Type[] components) =>
            Obj(name, parent, new[] { typeof(RectTransform) }.Concat(components).ToArray());

        // ---------------- the scene ----------------

        void Build()
        {
            var main = Obj("Main", null).transform;
            Areas = new[] { Area(main, "Area0", -400, 400, true), Area(main, "Area1", 1000, 1800, false) };
            AddLamp(Areas[0].transform, LitX, 200, "LampLit");
            AddLamp(Areas[0].transform, Door0X, 100, "LampDoor");
            AddLamp(Areas[1].transform, 1400, 1000);
            Doors = new[] { Place<Door>("Door0", Plane(0), Door0X, 40, 80), Place<Door>("Door1", Plane(1), Door1X, 40, 80) };
            Doors[0].mTargetDoor = Doors[1];
            Doors[1].mTargetDoor = Doors[0];
            var anchor = Obj("AnchorFromArea1", Areas[0].transform, typeof(AreaInAnchor));
            anchor.transform.position = new Vector3(AnchorX, StageLayer.Back.Y, 0);
            Linker = Place<AreaLinker>("LinkerToArea0", Areas[1].transform, LinkerX, 20, 200);
            var linkerAnchor = Obj("Anchor", Linker.transform).transform;
            linkerAnchor.position = new Vector3(LinkerX - 60, StageLayer.Back.Y, 0);
            Linker.mLinkToCache = anchor.GetComponent<AreaInAnchor>();
            Set(Linker, "mAnchor", linkerAnchor);
            Set(Linker, "mCollider2D", Linker.GetComponent<BoxCollider2D>());

            BuildPlayer();
            BuildCamera();
            BuildUi();
            if (EntryScript != null)
            {
                var demo = Obj("EntryDemo", null, typeof(SceneDemo), typeof(NovelEventer));
                EntryDemo = demo.GetComponent<SceneDemo>();
                EntryDemo.mScript = new TextAsset(EntryScript) { name = "EntryDemo" };
            }
            var scene = Obj("GameScene", null, typeof(GameScene), typeof(TalkCtrl), typeof(NovelEventer), typeof(SmKeeperObj), typeof(DemoManager));
            scene.tag = "GameController";
            Obj("StateTutorialCollection", scene.transform, typeof(SceneStateTutorialCollection));
            Obj("InterphoneCounter", scene.transform, typeof(InterphoneCounter));
            Scene = scene.GetComponent<GameScene>();
            Scene.mStageInfo = Info;
            Scene.mStageFirstDemo = EntryDemo;
            Set(Scene, "mDemoManager", scene.GetComponent<DemoManager>());
        }

        StageArea Area(Transform main, string name, float left, float right, bool center)
        {
            var area = Obj(name, main, typeof(StageArea));
            Obj("AreaEnd_L", area.transform).transform.position = new Vector3(left, 0, 0);
            Obj("AreaEnd_R", area.transform).transform.position = new Vector3(right, 0, 0);
            Obj("StageBack", area.transform);
            if (center) Obj("StageCenter", area.transform);
            foreach (var (wall, x) in new[] { ("Wall_L", left - 10), ("Wall_R", right + 10) })
            {
                var go = Obj(wall, area.transform, typeof(BoxCollider2D));
                go.layer = cWallLayer;
                go.transform.position = new Vector3(x, -300, 0);
                Box(go, 20, 600, false);
            }
            return area.GetComponent<StageArea>();
        }

        void BuildPlayer()
        {
            var go = Obj("Player", null, typeof(Player), typeof(Animator), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(SpriteRenderer), typeof(SmKeeperObj));
            go.tag = "Player";
            go.layer = cPlayerLayer;
            Box(go, 30, 60, false);
            foreach (var child in new[] { "Player_e", "MoyamoyaSprite", "MoyamoyaSprite_e", "Shadow" })
                Obj(child, go.transform, typeof(SpriteRenderer));
            Box(Obj("FindArea", go.transform, typeof(BoxCollider2D), typeof(PlayerFindArea)), 70, 80, true);
            Obj("HoldAnchor", go.transform).transform.localPosition = new Vector3(10, 30, 0);
            Box(Obj("WholeLayerArea", go.transform, typeof(BoxCollider2D)), 30, 60, true);
            // One state per PlayerAnim, named like it: idle, walk and swim loop; the others are one-time (tag "Onetime").
            var clips = typeof(PlayerAnim).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(f => ((PlayerAnim)f.GetValue(null)).state_name).Distinct()
                .Select(n => n.Contains("Idle") || n.Contains("Walk") || n.Contains("Swim")
                    ? EngineHost.NewClip(n, 0.5f, loop: true) : EngineHost.NewClip(n, 0.2f, tag: "Onetime")).ToArray();
            var controller = EngineHost.NewAnimatorController("Player", clips);
            go.GetComponent<Animator>().runtimeAnimatorController = controller;
            Player = go.GetComponent<Player>();
            Player.mNormalAnimatorController = Player.mGhostAnimatorController = controller;
        }

        void BuildCamera()
        {
            var go = Obj("MainCamera", null, typeof(Camera), typeof(PoserCamera), typeof(TrainCameraQuake), typeof(MainCamera));
            go.tag = "MainCamera";
            Obj("VolumeLightCamera", go.transform, typeof(Camera));
            foreach (var child in new[] { "TrainTunnelCover", "PhotoFlashCover", "HouseQteScreenCover" })
                Obj(child, go.transform, typeof(SpriteRenderer));
            Obj("TrainTunnelCoverMask", go.transform, typeof(SpriteMask));
            Obj("RailBridgeMask", go.transform, typeof(SpriteMask));
            Obj("AudioListener", go.transform, typeof(AudioListener));
            var sky = Obj("Sky", go.transform, typeof(SkyCtrl));
            foreach (var s in new[] { "Default", "HouseA", "Moon" }) Obj(s, sky.transform);
            Obj("FogDust", go.transform, typeof(FogDustCtrl));
            Camera = go.GetComponent<MainCamera>();
        }

        void BuildUi()
        {
            Ui = Obj("UiRootGame", null, typeof(Canvas)).transform;
            var monologue = R("Monologue", Ui, typeof(Monologue));
            R("Text", R("Label", monologue.transform, typeof(KuiComponent)).transform, typeof(TextMeshProUGUI));
            R("StageMargin", Ui);
            R("WipeFade", Ui, typeof(Image), typeof(FadeEffect)).GetComponent<Image>().color = new Color(0, 0, 0, 0);
            Obj("2dCamera", Ui, typeof(Camera));
            BuildCollectionPanel();
            var menuBack = R("MenuBackPanel", Ui, typeof(KuiComponent)).GetComponent<KuiComponent>();
            var pause = R("PausePanel", Ui, typeof(PausePanel));
            foreach (var b in new[] { "ContinueButton", "SettingsButton", "ChapterSelectButton", "TitleButton", "QuitGameButton" })
                Button(b, pause.transform);
            BuildConfigUiSet(Ui, menuBack);
            BuildYesNoDialog(Ui);
            BuildChapterSelectPanel(Ui, menuBack);
            BuildGameUiPanel();
            var demoUi = R("DemoUiPanel", Ui, typeof(LitDemoUiPanel));
            R("CinemaBandUp", demoUi.transform, typeof(KuiComponent));
            R("CinemaBandDown", demoUi.transform, typeof(KuiComponent));
        }

        // The Monitor/... paths of CollectionPanel, one object and one ghost container per play level (named after it),
        // an "Item_<id>" button for each level's first CollectObjInfo.
        void BuildCollectionPanel()
        {
            var panel = R("CollectionPanel", Ui, typeof(CollectionPanel)).GetComponent<CollectionPanel>();
            var monitor = R("Monitor", panel.transform, typeof(KuiComponent)).transform;
            var content = R("Content", R("Viewport", R("ScrollView", monitor).transform).transform).transform;
            var objs = R("CollectObj", content).transform;
            var ghosts = R("Ghost", content).transform;
            R("Header", monitor, typeof(Text));
            R("Description", R("Caption", monitor).transform, typeof(TextMeshProUGUI));
            var arrow = R("Arrow", monitor).transform;
            foreach (var a in new[] { "Up", "Down", "Right", "Left" }) R(a, arrow, typeof(Image));
            var levels = Cons.cProductLevels.Skip(1).ToArray();
            Set(panel, "mStageObjContainers", levels.Select(l => (RectTransform)R(l, objs).transform).ToArray());
            Set(panel, "mStageGhostContainers", levels.Select(l => (RectTransform)R(l, ghosts).transform).ToArray());
            Set(panel, "mTabIcons", levels.Select(l => R("Tab" + l, monitor, typeof(Image)).GetComponent<Image>()).ToArray());
            foreach (var (level, i) in levels.Select((l, i) => (l, i)))
            {
                var item = R("Item_" + StageInfos[i + 1].mObjInfos[0].name, objs.GetChild(i), typeof(OnPressCaller));
                R("Icon", item.transform, typeof(Image));
            }
            var tutorial = R("CollectionTutorial", panel.transform, typeof(CollectionTutorial)).transform;
            foreach (var k in new[] { "Cover1", "Cover2", "MessageWindow", "CollectionIcon" }) R(k, tutorial, typeof(KuiComponent));
            R("Label", tutorial.Find("MessageWindow"), typeof(TextMeshProUGUI));
            R("SubmitIcon", tutorial.Find("MessageWindow"), typeof(KuiComponent));
            tutorial.gameObject.SetActive(false);
        }

        void BuildGameUiPanel()
        {
            var panel = R("GameUiPanel", Ui, typeof(GameUiPanel));
            Set(panel.GetComponent<GameUiPanel>(), "mShowOnAwake", true);
            var balloon = R("Balloon0", R("MessageWindowBalloon", panel.transform).transform, typeof(KuiComponent), typeof(TalkBalloon));
            R("Fill", balloon.transform, typeof(Image));
            Set(balloon.GetComponent<TalkBalloon>(), "mTip", R("Tip", balloon.transform, typeof(Image)).GetComponent<Image>());
            R("Label", balloon.transform, typeof(TextMeshProUGUI));
            foreach (var (name, view) in new[] { ("MessageWindowMonologue", typeof(MonologueMessageView)), ("MessageWindowStill", typeof(StillMessageView)) })
            {
                var go = R(name, panel.transform, typeof(KuiComponent), view);
                R("Label", go.transform, typeof(TextMeshProUGUI));
                Set(go.GetComponent(view), "mPageIndicator", R("PageIndicator", go.transform).transform);
            }
            foreach (var (name, ctrl) in new[] { ("ActionGuide", typeof(ActionGuideCtrl)), ("LockOnGuide", typeof(LockOnGuideCtrl)) })
            {
                var model = R("Model", R(name, panel.transform, typeof(KuiComponent), ctrl).transform, typeof(Animator)).transform;
                Icon(model);
                R("Label", model, typeof(Text));
            }
            var effect = R("Effect", R("LockOnEffect", panel.transform, typeof(LockOnEffect)).transform).transform;
            foreach (var e in new[] { "Radial", "Arrow", "Combination" }) R(e, effect, typeof(Animator));
            var tips = R("ActionTips", panel.transform, typeof(ActionTipsCtrl)).transform;
            foreach (var t in new[] { "Tips0", "Tips1" })
            {
                var tip = R(t, tips, typeof(KuiComponent)).transform;
                Icon(tip);
                R("Label", tip, typeof(Text));
            }
            R("StillTalkerDummy", panel.transform, typeof(StillTalkerDummy));
            R("Image", R("CollectNotice", R("CoverUiPanel", Ui).transform, typeof(KuiComponent)).transform, typeof(Animator));
            R("EndingMenu", Ui, typeof(Animation));
            var still = R("Still", Ui, typeof(StillCtrl)).transform;
            R("Image", still, typeof(CanvasGroup));
            R("ImageBase", still, typeof(CanvasGroup));
            R("StillRawImage", Ui, typeof(RawImage));
            R("DemoWipeFade", Ui, typeof(Image), typeof(FadeEffect)).GetComponent<Image>().color = new Color(0, 0, 0, 0);
        }

        // An action icon ("Icon") with no icon configs: it falls back to the binding's name.
        static void Icon(Transform parent)
        {
            var icon = R("Icon", parent, typeof(ActionGuideIconUGUI)).GetComponent<ActionGuideIconUGUI>();
            var configs = ScriptableObject.CreateInstance<ActionIconConfigs>();
            configs.Configs = new System.Collections.Generic.List<ActionIconConfig>();
            Set(icon, "configs", configs);
            Set(icon, "icon", R("Image", icon.transform, typeof(Image)).GetComponent<Image>());
            Set(icon, "label", R("Label", icon.transform, typeof(Text)).GetComponent<Text>());
        }
    }
}
