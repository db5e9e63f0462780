// Rebinding the keyboard and gamepad controls from the title scene's settings, saved at once and applied on the next boot.
using System.IO;
using System.Linq;
using System.Text.Json;
using Example;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test boots the title scene again and drives the settings menu with simulated presses.
    /// It then checks three views of a binding together: the effective path held by MyInput, the
    /// text a cell shows, and the override written to SaveData.json under Folder.
    /// </summary>
    public class RebindTests : GameTest
    {
        /// <summary>
        /// Enter confirms the selected menu item and Down moves the cursor one item down.
        /// </summary>
        const string Enter = "<Keyboard>/enter", Down = "<Keyboard>/downArrow";

        /// <summary>
        /// FindObjectOfType returns the first active loaded object of type T, so panels are looked
        /// up only once the presses that show them have run.
        /// </summary>
        static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

        // Boots the title scene and opens its settings with the keys: any key, then SettingsButton (the second button
        // while chapter select is hidden).
        static void OpenSettings()
        {
            Host.RegisterTitleScene();
            EngineHost.LoadSceneNow("TitleMenu");
            Until(() => Find<TitleEntryPanel>().IsVisibleAndStable());
            Press("<Keyboard>/space");
            Until(() => Find<TitleMenuPanel>().IsVisibleAndStable());
            Press(Down);
            Press(Enter);
            Until(() => Find<ConfigCategoryPanel>().IsVisibleAndStable());
        }

        // From the settings' category panel: its button at `category` (1 keyboard, 2 gamepad) opens the panel.
        static T EnterPanel<T>(int category) where T : AInputConfigPanel
        {
            // From the top item, `category` presses of Down reach the wanted button: one press for
            // keyboard, two for gamepad.
            for (int i = 0; i < category; i++) Press(Down);
            Press(Enter);
            // The panel instance is fetched first, so that Until can be given that instance's
            // IsVisibleAndStable as a method group.
            var panel = Find<T>();
            Until(panel.IsVisibleAndStable);
            return panel;
        }

        /// <summary>
        /// Cells are children of the panel found by name, such as "DoActionCell" or "ExchangeCell".
        /// </summary>
        static Transform Cell(AInputConfigPanel panel, string name) => panel.transform.Find(name);
        /// <summary>
        /// A cell's binding text sits under &lt;icon&gt;/Label. Exchange cells have two icons,
        /// IconA and IconB, which is why the icon name is a parameter.
        /// </summary>
        static string Label(Transform cell, string icon = "Icon") => cell.Find(icon + "/Label").GetComponent<Text>().text;

        // Presses the cell's button with the pointer, then the control that ends the rebind.
        static void Rebind(AInputConfigPanel panel, string cell, string control)
        {
            // Press returns whether the click was taken, so the assert fails if the cell's button
            // ignored it.
            Assert.True(Cell(panel, cell).Find("Button").GetComponent<OnPressCaller>().Press());
            // A frame passes before the control is pressed so the rebind is listening, and another
            // passes after it so the label and the save have caught up.
            Frames(1);
            Press(control);
            Frames(1);
        }

        // The saved overrides of an action ("" for none), by binding group.
        string Saved(string action, string group)
        {
            // The file is read again on every call, so each check sees what was saved at that
            // moment.
            var configs = JsonDocument.Parse(File.ReadAllText(Path.Combine(Folder, "SaveData.json"))).RootElement.GetProperty("mInputConfigs");
            // An entry matches on the action name and on its default path's group prefix, e.g.
            // mPath "<Keyboard>/z" for group "Keyboard". SingleOrDefault throws if two entries
            // match.
            var entry = configs.EnumerateArray().SingleOrDefault(c => c.GetProperty("mActionName").GetString() == action
                && c.GetProperty("mPath").GetString().StartsWith("<" + group + ">"));
            // The result has three outcomes: null when no entry matched (a default JsonElement has
            // ValueKind Undefined), "" when the entry's override is null, and otherwise the
            // override itself, such as "<Keyboard>/j".
            return entry.ValueKind == JsonValueKind.Undefined ? null : entry.GetProperty("mOverridePath").GetString() ?? "";
        }

        /// <summary>
        /// This is the path input currently resolves to, override or default, e.g.
        /// "&lt;Keyboard&gt;/z" for DoAction before any rebind.
        /// </summary>
        static string Effective(string action, string group) => MyInput.gi().GetBinding(action, group).effectivePath;

        [Fact]
        public void AKeyRebindFromTheTitleSettingsIsSavedAndWorksAfterANewBoot()
        {
            OpenSettings();
            var panel = EnterPanel<KeyConfigPanel>(1);
            var cell = Cell(panel, "DoActionCell");
            Assert.Equal("Z", Label(cell));

            Press(Enter); // the cursor starts on the first cell
            // The NowRebinding text being enabled shows the cell is waiting for a control.
            Assert.True(cell.Find("NowRebinding").GetComponent<Text>().enabled);
            Press("<Keyboard>/j");
            Frames(1);
            Assert.Equal("J", Label(cell));
            // The override is already in the save file before any reboot.
            Assert.Equal("<Keyboard>/j", Saved("DoAction", "Keyboard"));

            // After the reboot the title is loaded fresh, so the j binding can only come back from
            // the save file.
            Reboot();
            Host.RegisterTitleScene();
            EngineHost.LoadSceneNow("TitleMenu");
            Frames(2);
            EngineHost.RunFrame("<Keyboard>/j");
            Assert.True(MyInput.gi().GetButtonDown("DoAction"));
            Frames(1);
            // After an idle frame z is pressed, and the old key no longer triggers DoAction.
            EngineHost.RunFrame("<Keyboard>/z");
            Assert.False(MyInput.gi().GetButtonDown("DoAction"));
            AssertNoErrors();
        }

        [Fact]
        public void AKeyOutsideTheUsableListDoesNotBindAndEscapeCancelsTheRebind()
        {
            OpenSettings();
            var panel = EnterPanel<KeyConfigPanel>(1);
            var cell = Cell(panel, "DoActionCell");
            Rebind(panel, "DoActionCell", "<Keyboard>/e"); // a debug key, left out of Cons.cUsableKeys
            Assert.True(cell.Find("NowRebinding").GetComponent<Text>().enabled);
            Press("<Keyboard>/escape");
            Frames(1);
            Assert.False(cell.Find("NowRebinding").GetComponent<Text>().enabled);
            // After the cancel, both the effective binding and the label are still the default z.
            // A null from Saved means no entry was written at all.
            Assert.Equal(("<Keyboard>/z", "Z"), (Effective("DoAction", "Keyboard"), Label(cell)));
            Assert.Null(Saved("DoAction", "Keyboard"));
            Assert.True(panel.IsVisible()); // the escape that cancelled is not read as the panel's cancel
            AssertNoErrors();
        }

        [Fact]
        public void AnExchangeCellSwapsItsTwoActionsAndPressingItAgainRestoresThem()
        {
            OpenSettings();
            var panel = EnterPanel<KeyConfigPanel>(1);
            var cell = Cell(panel, "ExchangeCell");
            var button = cell.Find("Button").GetComponent<OnPressCaller>();

            // One press swaps z and x between DoAction and CancelAction, and both overrides are
            // saved at once.
            Assert.True(button.Press());
            Assert.Equal(("<Keyboard>/x", "<Keyboard>/z"), (Effective("DoAction", "Keyboard"), Effective("CancelAction", "Keyboard")));
            Assert.Equal(("X", "Z"), (Label(cell, "IconA"), Label(cell, "IconB")));
            Assert.Equal(("<Keyboard>/x", "<Keyboard>/z"), (Saved("DoAction", "Keyboard"), Saved("CancelAction", "Keyboard")));

            // A frame separates the two presses so the second one is taken as a new press.
            Frames(1);
            Assert.True(button.Press());
            Assert.Equal(("<Keyboard>/z", "<Keyboard>/x"), (Effective("DoAction", "Keyboard"), Effective("CancelAction", "Keyboard")));
            Assert.Equal(("Z", "X"), (Label(cell, "IconA"), Label(cell, "IconB")));
            // Swapping back leaves the entries in place with empty overrides, so Saved returns ""
            // rather than null.
            Assert.Equal(("", ""), (Saved("DoAction", "Keyboard"), Saved("CancelAction", "Keyboard")));
            AssertNoErrors();
        }

        [Fact]
        public void SetDefaultResetsOnlyThePanelsGroupAndSavesIt()
        {
            OpenSettings();
            var keys = EnterPanel<KeyConfigPanel>(1);
            // The keyboard is rebound first so the gamepad reset can be shown to leave it alone.
            Rebind(keys, "DoActionCell", "<Keyboard>/j");
            Press("<Keyboard>/escape"); // closes the panel
            Until(() => Find<ConfigCategoryPanel>().IsVisibleAndStable());
            // Escape returned to the category panel, where two Down presses reach the gamepad
            // button.
            var pad = EnterPanel<GamepadConfigPanel>(2);

            // The pad's cancel button is taken from CancelAction, which gets DoAction's old one; Submit and Cancel
            // are not rebindable and keep theirs.
            Rebind(pad, "DoActionCell", "<Gamepad>/buttonEast");
            Assert.Equal(("<Gamepad>/buttonEast", "<Gamepad>/buttonSouth"), (Effective("DoAction", "Gamepad"), Effective("CancelAction", "Gamepad")));
            Assert.Equal(("<Gamepad>/buttonSouth", "<Gamepad>/buttonEast"), (Effective("Submit", "Gamepad"), Effective("Cancel", "Gamepad")));
            Assert.Equal("<Gamepad>/buttonSouth", Saved("CancelAction", "Gamepad"));
            // The cell label shows the control's display text rather than its path.
            Assert.Equal("Button South", Label(Cell(pad, "CancelActionCell")));

            Assert.True(pad.transform.Find("SetDefaultButton").GetComponent<OnPressCaller>().Press());
            var dialog = Find<YesNoDialogPanel>();
            Until(dialog.IsVisibleAndStable);
            Press("<Keyboard>/leftArrow"); // from No to Yes
            Press(Enter);
            // The reset has run once the dialog is no longer visible.
            Until(() => !dialog.IsVisible());

            // Both gamepad actions are back to their defaults with empty saved overrides, while
            // the keyboard's j stays both effective and saved: the reset touches only the panel's
            // group.
            Assert.Equal(("<Gamepad>/buttonSouth", "<Gamepad>/buttonEast"), (Effective("DoAction", "Gamepad"), Effective("CancelAction", "Gamepad")));
            Assert.Equal(("", ""), (Saved("DoAction", "Gamepad"), Saved("CancelAction", "Gamepad")));
            Assert.Equal("Button East", Label(Cell(pad, "CancelActionCell")));
            Assert.Equal(("<Keyboard>/j", "<Keyboard>/j"), (Effective("DoAction", "Keyboard"), Saved("DoAction", "Keyboard")));
            AssertNoErrors();
        }

        [Fact]
        public void AnActionIconFollowsARebindAndTheLastDeviceUsed()
        {
            OpenSettings();
            var keys = EnterPanel<KeyConfigPanel>(1);
            // The config built here maps only the XInput south button path to a sprite, so the
            // icon has an image for that control alone.
            var configs = ScriptableObject.CreateInstance<ActionIconConfigs>();
            var sprite = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 100);
            configs.Configs = new() { new ActionIconConfig { BindingPath = "<XInputController>/buttonSouth", Image = sprite } };
            ActionGuideIconUGUI icon = null;
            // Auto device type lets the icon choose its device by the last one used.
            EngineHost.LoadingScope(() => icon = Host.Icon("Guide", null, configs, AActionIconView.DeviceType.Auto));
            icon.ActionPath = "DoAction";
            var image = icon.transform.Find("Image").gameObject;
            var label = icon.transform.Find("Label");
            Assert.Equal((false, "Z"), (image.activeSelf, label.GetComponent<Text>().text)); // the keys moved the menus

            Rebind(keys, "DoActionCell", "<Keyboard>/j");
            // The label updates right after the rebind, with no extra frames.
            Assert.Equal("J", label.GetComponent<Text>().text);

            Press("<Gamepad>/buttonNorth"); // Collection: nothing in the menus, but the pad is now the last device
            // With the pad as the last device, the image is shown and the text label is hidden.
            Assert.Equal((true, false), (image.activeSelf, label.gameObject.activeSelf));
            // The shown sprite is the very one put in the config.
            Assert.Same(sprite, image.GetComponent<Image>().sprite);

            // Unplugged: the icon falls back to the keyboard, and the pad's cells say so.
            InputSystem.RemoveDevice(Gamepad.current);
            Assert.Equal((false, "J"), (image.activeSelf, label.GetComponent<Text>().text));
            // Once no gamepad exists, the pad panel's cells show NotConnected and hide their icon.
            var padCell = Cell(Find<GamepadConfigPanel>(), "DoActionCell");
            Assert.True(padCell.Find("NotConnected").GetComponent<Text>().enabled);
            Assert.False(padCell.Find("Icon").gameObject.activeSelf);
            AssertNoErrors();
        }
    }
}
