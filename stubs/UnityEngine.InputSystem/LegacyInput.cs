// Stand-in for Unity's legacy UnityEngine.Input, read from the Input System stand-in's state.
using System.Linq;

namespace UnityEngine
{
    public sealed class Input
    {
        // Any key or pad button went down this frame.
        public static bool anyKeyDown => InputSystem.InputHost.AnyPressedThisFrame();

        // An enabled action of that name was pressed this frame.
        public static bool GetButtonDown(string buttonName) =>
            InputSystem.InputSystem.sEnabledActions.Any(a => a.name == buttonName && a.WasPressedThisFrame());
    }
}
