// The game's input actions (as Unity generates them from the input actions asset): the "Main" map.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public class MainControls : IInputActionCollection, IDisposable
{
    readonly InputActionMap m_Main = new InputActionMap("Main");

    public MainControls()
    {
        // Keyboard controls, then gamepad controls; "-"/"+" mark the Negative/Positive part of a 1D axis.
        Add("DoAction", "z", "buttonSouth");
        Add("CancelAction", "x", "buttonEast");
        Add("Collection", "c", "buttonNorth");
        Add("Pause", "escape", "start");
        Add("Submit", "enter space z", "buttonSouth");
        Add("Cancel", "escape backspace x", "buttonEast");
        Add("Horizontal", "-leftArrow +rightArrow -a +d", "-dpad/left +dpad/right -leftStick/left +leftStick/right");
        Add("Vertical", "+upArrow -downArrow +w -s", "+dpad/up -dpad/down +leftStick/up -leftStick/down");
    }

    void Add(string action, string keys, string pads)
    {
        var a = m_Main.AddAction(action);
        foreach (var (group, controls) in new[] { ("Keyboard", keys), ("Gamepad", pads) })
            foreach (var c in controls.Split(' '))
            {
                var path = $"<{group}>/{c.TrimStart('-', '+')}";
                if (c[0] == '-' || c[0] == '+') a.AddCompositeBinding("1DAxis").With(c[0] == '-' ? "Negative" : "Positive", path, group);
                else a.AddBinding(path, groups: group);
            }
    }

    public InputBinding? bindingMask { get => m_Main.bindingMask; set => m_Main.bindingMask = value; }
    public void Enable() => m_Main.Enable();
    public void Disable() => m_Main.Disable();
    public void Dispose() => m_Main.Disable();
    public IEnumerator<InputAction> GetEnumerator() => m_Main.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
