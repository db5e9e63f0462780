/*
 * Sets up the shared input-config panel for the keyboard. Escape cancels a rebind, the usable
 * controls are the Cons key names turned into Keyboard binding paths, and the device counts as
 * connected when a current keyboard exists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;

public class KeyConfigPanel : AInputConfigPanel
{
    protected override InputControl CancelRebindControl => Keyboard.current.escapeKey;
    protected override string InputGroup => "Keyboard";
    protected override IEnumerable<string> UsableControls
        => Cons.cUsableKeys.Select(x => Soldanex.Controller.InputSystem.SoldanexInputSystem.NewBindingPath("Keyboard", x));
    protected override ISet<string> ReplacableActionPaths => Cons.cRebindableActionPathsKeyboard;

    protected override bool IsDeviceConnected() => Keyboard.current != null;
}
