// Stand-in for Unity Input System's actions: maps of actions with bindings (path, override, groups,
// 1D-axis parts), enable/disable, and press/value read from the bound controls' state of this frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public struct InputBinding
    {
        public string name { get; set; }   // part name of a composite ("Negative"/"Positive"), else null
        public Guid id { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string groups { get; set; } // "Keyboard" / "Gamepad" (';'-separated)
        public string action { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => hasOverrides ? overridePath : path;
        public bool hasOverrides => !string.IsNullOrEmpty(overridePath);

        public static InputBinding MaskByGroups(params string[] groups) => new InputBinding { groups = string.Join(";", groups) };

        internal bool InGroup(string group) =>
            !string.IsNullOrEmpty(group) && (groups ?? "").Split(';').Any(g => g.Equals(group, StringComparison.OrdinalIgnoreCase));

        public override string ToString() => $"{action}:{effectivePath}";
    }

    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        InputBinding? bindingMask { get; set; }
        void Enable();
        void Disable();
    }

    public sealed class InputActionMap : IInputActionCollection
    {
        readonly List<InputAction> mActions = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name; }

        public string name { get; }
        public IReadOnlyList<InputAction> actions => mActions;
        // Only bindings in one of the mask's groups drive the actions (null: all of them).
        public InputBinding? bindingMask { get; set; }
        /// <summary>
        /// True only when the map has actions and every one of them is enabled; Input System's map
        /// reports enabled when any of its actions is.
        /// </summary>
        public bool enabled => mActions.Count > 0 && mActions.All(a => a.enabled);

        public InputAction AddAction(string name)
        {
            var a = new InputAction(name) { actionMap = this };
            mActions.Add(a);
            return a;
        }

        /// <summary>
        /// Matches action names only, ignoring case; an id string finds nothing, whereas Input
        /// System also looks actions up by id.
        /// </summary>
        public InputAction FindAction(string nameOrId) =>
            mActions.FirstOrDefault(a => a.name.Equals(nameOrId, StringComparison.OrdinalIgnoreCase));

        public void Enable() { foreach (var a in mActions) a.Enable(); }
        public void Disable() { foreach (var a in mActions) a.Disable(); }
        public IEnumerator<InputAction> GetEnumerator() => mActions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class InputAction
    {
        readonly List<InputBinding> mBindings = new List<InputBinding>();

        public InputAction(string name = null) { this.name = name; }

        public string name { get; }
        public InputActionMap actionMap { get; internal set; }
        public IReadOnlyList<InputBinding> bindings => mBindings;
        public bool enabled => InputSystem.sEnabledActions.Contains(this);

        public void Enable() { if (!enabled) InputSystem.sEnabledActions.Add(this); }
        public void Disable() => InputSystem.sEnabledActions.Remove(this);

        // Bindings get fixed ids (from map, action and index), as the generated asset's ids stay the same between runs.
        public void AddBinding(string path, string interactions = null, string processors = null, string groups = null)
            => Add(path, groups, null);

        /// <summary>
        /// The composite name is ignored and no binding is added for the composite itself, unlike
        /// Input System, so part bindings sit one index lower. Every composite reads as a summed 1D
        /// axis in ReadValue.
        /// </summary>
        public CompositeSyntax AddCompositeBinding(string composite) => new CompositeSyntax(this);

        void Add(string path, string groups, string part)
        {
            var key = $"{actionMap?.name}/{name}/{mBindings.Count}";
            var hash = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(key));
            mBindings.Add(new InputBinding
            {
                id = new Guid(hash), path = path, groups = groups, action = name, name = part, isPartOfComposite = part != null
            });
        }

        public void ApplyBindingOverride(int bindingIndex, string path)
        {
            var b = mBindings[bindingIndex];
            b.overridePath = path;
            mBindings[bindingIndex] = b;
        }

        public void RemoveBindingOverride(int bindingIndex) => ApplyBindingOverride(bindingIndex, null);

        public void RemoveAllBindingOverrides()
        {
            for (int i = 0; i < mBindings.Count; i++) RemoveBindingOverride(i);
        }

        // (binding, control) for every control the active bindings resolve to on the present devices.
        IEnumerable<(InputBinding b, ButtonControl c)> Bound()
        {
            if (!enabled) yield break;
            var mask = actionMap?.bindingMask;
            foreach (var b in mBindings)
            {
                if (mask.HasValue && !(mask.Value.groups ?? "").Split(';').Any(b.InGroup)) continue;
                foreach (var c in InputSystem.Resolve(b.effectivePath)) yield return (b, c);
            }
        }

        public bool WasPressedThisFrame() => Bound().Any(x => x.c.wasPressedThisFrame);
        public bool WasReleasedThisFrame() => Bound().Any(x => x.c.wasReleasedThisFrame);
        public bool IsPressed() => Bound().Any(x => x.c.isPressed);

        // The held control that drives the action (the one pressed this frame first).
        public InputControl activeControl =>
            Bound().Where(x => x.c.isPressed).OrderBy(x => x.c.wasPressedThisFrame ? 0 : 1).Select(x => x.c).FirstOrDefault();

        // Buttons read 1 while held; a "Negative" part reads -1; the sum is clamped to -1..1.
        public TValue ReadValue<TValue>() where TValue : struct
        {
            float v = 0;
            foreach (var (b, c) in Bound())
                if (c.isPressed) v += "Negative".Equals(b.name, StringComparison.OrdinalIgnoreCase) ? -1 : 1;
            // Only float works here: any other TValue fails the unboxing cast, whereas Input
            // System also reads types such as Vector2.
            return (TValue)(object)Math.Clamp(v, -1f, 1f);
        }

        public override string ToString() => $"{actionMap?.name}/{name}";

        public struct CompositeSyntax
        {
            readonly InputAction mAction;
            internal CompositeSyntax(InputAction action) { mAction = action; }

            public CompositeSyntax With(string name, string binding, string groups = null)
            {
                mAction.Add(binding, groups, name);
                return this;
            }
        }
    }
}
