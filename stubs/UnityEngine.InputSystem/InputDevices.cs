// Stand-in for Unity Input System's devices and controls: one keyboard and one XInput-style gamepad whose
// buttons the host holds each frame (InputHost), control paths ("<Gamepad>/dpad/up") and device events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.XInput;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal string mLocalPath; // path below the device, e.g. "dpad/up"
        public string name { get; internal set; }
        public string displayName { get; internal set; }
        public InputDevice device { get; internal set; }
        public string path => device == this ? "/" + name : device.path + "/" + mLocalPath;
        public override string ToString() => path;

        // "leftStick/left" -> "Left Stick Left"
        internal static string Humanize(string s)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var c in s)
            {
                if (c == '/') { sb.Append(' '); continue; }
                if (char.IsUpper(c) && sb.Length > 0 && sb[^1] != ' ') sb.Append(' ');
                sb.Append(sb.Length == 0 || sb[^1] == ' ' ? char.ToUpperInvariant(c) : c);
            }
            return sb.ToString();
        }
    }

    public class InputDevice : InputControl
    {
        internal readonly List<ButtonControl> mControls = new List<ButtonControl>();
        internal readonly List<string> mLayouts = new List<string>(); // own layout first, then the base ones

        protected InputDevice()
        {
            device = this;
            name = displayName = GetType().Name;
            for (var t = GetType(); t != typeof(InputDevice); t = t.BaseType) mLayouts.Add(t.Name);
        }

        internal T AddControl<T>(string local) where T : ButtonControl, new()
        {
            var c = new T { mLocalPath = local, device = this, name = local.Substring(local.LastIndexOf('/') + 1), displayName = Humanize(local) };
            mControls.Add(c);
            return c;
        }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current => InputSystem.Current<Keyboard>();
        readonly Dictionary<Key, KeyControl> mKeys = new Dictionary<Key, KeyControl>();

        public Keyboard()
        {
            foreach (Key k in Enum.GetValues(typeof(Key)))
            {
                if (k == Key.None) continue;
                var n = k.ToString();
                mKeys[k] = AddControl<KeyControl>(char.ToLowerInvariant(n[0]) + n.Substring(1));
                mKeys[k].keyCode = k;
            }
        }

        public KeyControl this[Key key] => mKeys[key];
        public KeyControl escapeKey => mKeys[Key.Escape];
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current => InputSystem.Current<Gamepad>();
        /// <summary>
        /// Every control here is a plain ButtonControl that is either held or not. Sticks exist
        /// only as four direction buttons and triggers carry no analog value, unlike Input System's
        /// stick and axis controls.
        /// </summary>
        static readonly string[] cControls =
        {
            "buttonSouth", "buttonEast", "buttonWest", "buttonNorth", "start", "select", "leftShoulder", "rightShoulder",
            "leftTrigger", "rightTrigger", "leftStickPress", "rightStickPress", "dpad/up", "dpad/down", "dpad/left",
            "dpad/right", "leftStick/up", "leftStick/down", "leftStick/left", "leftStick/right",
        };

        protected Gamepad()
        {
            foreach (var c in cControls) AddControl<ButtonControl>(c);
            startButton = mControls.First(c => c.name == "start");
        }

        public ButtonControl startButton { get; }
    }

    // The keys the game and its bindings use (names as Unity's Key enum).
    public enum Key
    {
        None, Space, Enter, Tab, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace,
    }

    public enum InputDeviceChange { Added, Removed, Enabled, Reconnected, UsageChanged }

    public static class InputControlPath
    {
        // "<Layout>/a/b" matches a control of a device of that layout (or a derived one); "/DeviceName/a/b" of that device.
        public static bool Matches(string expected, InputControl control)
        {
            // Only exact layout or device names and local paths match; wildcards and usages, which
            // Input System paths allow, never match here, and a device itself never matches.
            if (string.IsNullOrEmpty(expected) || control == null || control.device == control) return false;
            string dev, rest;
            bool byLayout = expected[0] == '<';
            if (byLayout)
            {
                int e = expected.IndexOf('>');
                if (e < 0) return false;
                dev = expected.Substring(1, e - 1);
                rest = expected.Substring(e + 1).TrimStart('/');
            }
            else
            {
                var s = expected.TrimStart('/');
                int i = s.IndexOf('/');
                if (i < 0) return false;
                dev = s.Substring(0, i);
                rest = s.Substring(i + 1);
            }
            var d = control.device;
            bool devOk = byLayout ? d.mLayouts.Any(l => l.Equals(dev, StringComparison.OrdinalIgnoreCase))
                                  : d.name.Equals(dev, StringComparison.OrdinalIgnoreCase);
            return devOk && rest.Equals(control.mLocalPath, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class InputSystem
    {
        internal static readonly List<InputDevice> sDevices = new List<InputDevice>();
        internal static readonly List<InputAction> sEnabledActions = new List<InputAction>();
        static readonly Dictionary<string, ButtonControl[]> sResolved = new Dictionary<string, ButtonControl[]>();
        internal static readonly List<IObserver<InputControl>> sAnyPress = new List<IObserver<InputControl>>();

        static InputSystem() { Reset(); }

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;
        // Each control the host presses (in the frame it goes down), in the host's order.
        public static IObservable<InputControl> onAnyButtonPress { get; } = new AnyPress();

        public static InputControl FindControl(string path) => Resolve(path).FirstOrDefault();

        public static void AddDevice(InputDevice device)
        {
            if (sDevices.Contains(device)) return;
            sDevices.Add(device);
            sResolved.Clear();
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (!sDevices.Remove(device)) return;
            sResolved.Clear();
            foreach (var c in device.mControls) c.mIs = c.mWas = false;
            onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
        }

        /// <summary>
        /// The last device of the type that was added is current; using a device does not make it
        /// current, as it does in Input System.
        /// </summary>
        internal static T Current<T>() where T : InputDevice => sDevices.OfType<T>().LastOrDefault();

        internal static ButtonControl[] Resolve(string path)
        {
            if (string.IsNullOrEmpty(path)) return Array.Empty<ButtonControl>();
            if (!sResolved.TryGetValue(path, out var r))
                sResolved[path] = r = sDevices.SelectMany(d => d.mControls).Where(c => InputControlPath.Matches(path, c)).ToArray();
            return r;
        }

        internal static void Reset()
        {
            sDevices.Clear();
            sResolved.Clear();
            sEnabledActions.Clear();
            sAnyPress.Clear();
            onDeviceChange = null;
            // After Reset, one keyboard and one XInput gamepad are always present whatever
            // hardware exists, and adding them raises no onDeviceChange.
            sDevices.Add(new Keyboard());
            sDevices.Add(new XInputController());
        }

        sealed class AnyPress : IObservable<InputControl>
        {
            public IDisposable Subscribe(IObserver<InputControl> observer)
            {
                sAnyPress.Add(observer);
                return new Unsubscriber(() => sAnyPress.Remove(observer));
            }
        }

        sealed class Unsubscriber : IDisposable
        {
            Action mAction;
            public Unsubscriber(Action a) { mAction = a; }
            public void Dispose() { mAction?.Invoke(); mAction = null; }
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public static class Observable
    {
        // Calls the action for each value until the returned handle is disposed.
        public static IDisposable Call<TValue>(this IObservable<TValue> source, Action<TValue> action)
            => source.Subscribe(new ActionObserver<TValue>(action));

        sealed class ActionObserver<T> : IObserver<T>
        {
            readonly Action<T> mAction;
            public ActionObserver(Action<T> a) { mAction = a; }
            public void OnNext(T value) => mAction(value);
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        internal bool mIs, mWas; // held this frame / in the previous frame
        public bool isPressed => mIs;
        public bool wasPressedThisFrame => mIs && !mWas;
        public bool wasReleasedThisFrame => !mIs && mWas;
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }
}

namespace UnityEngine.InputSystem.XInput
{
    public class XInputController : Gamepad { }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad { }
}

namespace UnityEngine.InputSystem.Switch
{
    public class SwitchProControllerHID : Gamepad { }
}
