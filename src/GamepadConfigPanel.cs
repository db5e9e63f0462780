/*
 * Sets up the shared input-config panel for gamepads. The Start button cancels a rebind, with the
 * keyboard Escape key used when no gamepad is present. The usable controls are the Cons button
 * names turned into Gamepad binding paths.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;

public class GamepadConfigPanel : AInputConfigPanel
{
    protected override InputControl CancelRebindControl
        => Gamepad.current?.startButton ?? Keyboard.current.escapeKey;
    protected override string InputGroup => "Gamepad";
    protected override IEnumerable<string> UsableControls 
        => Cons.cUsablePadButtons.Select(x=>Soldanex.Controller.InputSystem.SoldanexInputSystem.NewBindingPath("Gamepad", x));
    protected override ISet<string> ReplacableActionPaths => Cons.cRebindableActionPathsGamepad;

    protected override bool IsDeviceConnected() => Gamepad.current != null;
}
