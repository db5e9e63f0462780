// Stand-in for Unity's Input System: the host's side, which feeds the controls held in each frame.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    internal static class InputHost
    {
        // held: Input System paths ("<Keyboard>/space", "<Gamepad>/dpad/up"); a control is pressed this frame when
        // held now and not in the previous frame. Each newly pressed control then goes to onAnyButtonPress.
        internal static void BeginFrame(string[] held)
        {
            held ??= new string[0];
            var now = new List<ButtonControl>();
            foreach (var p in held)
            {
                var r = InputSystem.Resolve(p);
                if (r.Length == 0) Debug.LogWarning("InputHost: no control for " + p);
                now.AddRange(r.Except(now));
            }
            foreach (var c in InputSystem.sDevices.SelectMany(d => d.mControls))
            {
                c.mWas = c.mIs;
                c.mIs = now.Contains(c);
            }
            foreach (var c in now.Where(c => c.wasPressedThisFrame))
                foreach (var o in InputSystem.sAnyPress.ToArray()) o.OnNext(c);
        }

        // Fresh devices (keyboard and gamepad, nothing held), no enabled action, no listener.
        internal static void Reset() => InputSystem.Reset();

        internal static bool AnyPressedThisFrame() => InputSystem.sDevices.Any(d => d.mControls.Any(c => c.wasPressedThisFrame));
    }
}
