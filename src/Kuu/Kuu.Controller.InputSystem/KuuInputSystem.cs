// Helpers over the Input System: the saved rebinding list, and what a binding points at now.
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace Kuu.Controller.InputSystem
{
    public static class KuuInputSystem
    {
        // Replaces the entry for the same binding, or adds the config.
        public static void UpdateRebindingList(List<InputSystemConfig> list, InputSystemConfig config)
        {
            int i = list.FindIndex(c => c.mBindingId == config.mBindingId && c.mActionName == config.mActionName);
            if (i >= 0) list[i] = config;
            else list.Add(config);
        }
    }

    public static class InputBindingExtensions
    {
        // The control of a present device that the binding's effective path points at (null if none).
        public static InputControl GetEmbodiedControl(this InputBinding b) => UnityEngine.InputSystem.InputSystem.FindControl(b.effectivePath);

        // The name to show for the binding: its control's display name, else the last part of its path.
        public static string EmbodyBindingName(this InputBinding b)
        {
            var c = b.GetEmbodiedControl();
            if (c != null) return c.displayName;
            var p = b.effectivePath ?? "";
            return p.Substring(p.LastIndexOf('/') + 1);
        }
    }
}
