// The game's input front: one action map of an input actions class, button/axis reads, rebinding and its events.
using System;
using System.Collections.Generic;
using System.Linq;
using Kuu.Controller.InputSystem;
using Soldanex.Controller.InputSystem;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

// gi() (the base) makes it on first use, on its own object kept across scenes.
public class MyInput : SingletonBehaviourCreateDontDestroy<MyInput>
{
    /// <summary>
    /// Raised once for each binding whose override changes, with a config read after the change.
    /// </summary>
    public UnityEvent<IInputSystemConfig> OnRebinded { get; } = new UnityEvent<IInputSystemConfig>();
    /// <summary>
    /// Raised once per reset call with every binding cleared, possibly an empty list.
    /// </summary>
    public UnityEvent<List<IInputSystemConfig>> OnRebindReset { get; } = new UnityEvent<List<IInputSystemConfig>>();
    public UnityEvent<InputDevice, InputDeviceChange> OnDeviceChanged { get; } = new UnityEvent<InputDevice, InputDeviceChange>();
    public UnityEvent<InputDevice> OnLastDeviceChanged { get; } = new UnityEvent<InputDevice>();
    // The device of the last control that pressed an action.
    public InputDevice LastPeformedDevice { get; private set; }

    /// <summary>
    /// mActions holds only the chosen map's actions; every lookup, read and rebind below goes
    /// through it, not through mControls.
    /// </summary>
    IInputActionCollection mControls;
    List<InputAction> mActions = new List<InputAction>();
    /// <summary>
    /// Kept so that a mask set before InitInputSystemControls still reaches the actions created
    /// there; null means no mask.
    /// </summary>
    InputBinding? mBindingMask;

    /// <summary>
    /// Ordinal and case-insensitive, so "submit" finds "Submit".
    /// </summary>
    static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// groups is ';'-separated, e.g. "Keyboard;Gamepad" is in group "gamepad"; null groups split to
    /// one empty name, matching only the group "".
    /// </summary>
    static bool InGroup(InputBinding b, string group) => (b.groups ?? "").Split(';').Any(g => Eq(g, group));
    /// <summary>
    /// A composite part gives "Move/up"; a plain binding, with a null name, gives just "Jump".
    /// </summary>
    static string ActionPathOf(InputBinding b) => b.name == null ? b.action : b.action + "/" + b.name;

    // Keyboard and gamepad both drive the game.
    public void SetInputStyleKeyPad()
    {
        // Bindings outside both groups are masked off.
        mBindingMask = InputBinding.MaskByGroups("Keyboard", "Gamepad");
        if (mControls != null) mControls.bindingMask = mBindingMask;
    }

    // Creates the actions class T and uses (and enables) its map of that name.
    public void InitInputSystemControls<T>(string map) where T : IInputActionCollection, new()
    {
        // The old map's actions are disabled before mControls is replaced, so they stop reacting.
        DisableAllActions();
        mControls = new T();
        mControls.bindingMask = mBindingMask;
        // An action with no map has a null map name, which matches no non-null map.
        mActions = mControls.Where(a => Eq(a.actionMap?.name, map)).ToList();
        if (mActions.Count == 0) Debug.LogError("MyInput: no action map " + map);
        EnableAllActions();
    }

    public void EnableAllActions() { foreach (var a in mActions) a.Enable(); }
    public void DisableAllActions() { foreach (var a in mActions) a.Disable(); }

    /// <summary>
    /// Null when the map has no such action, which the reads below turn into false or 0.
    /// </summary>
    public InputAction GetAction(string name) => mActions.FirstOrDefault(a => Eq(a.name, name));

    public bool GetButtonDown(string name) => GetAction(name)?.WasPressedThisFrame() ?? false;
    public bool GetSubmitDown() => GetButtonDown("Submit");
    /// <summary>
    /// Math.Sign turns the analog value into -1, 0 or 1, e.g. 0.3 gives 1; a missing action gives
    /// 0.
    /// </summary>
    public float GetHorizontalRaw() => Math.Sign(GetAction("Horizontal")?.ReadValue<float>() ?? 0);
    public float GetVerticalRaw() => Math.Sign(GetAction("Vertical")?.ReadValue<float>() ?? 0);

    // Debug keys read the keyboard itself, whatever the actions, and only in a develop build.
    public bool GetDebugKey(Key key) => KuuDebug.isDevelop && Keyboard.current?[key].isPressed == true;
    /// <summary>
    /// Keyboard.current is null without a keyboard, and the comparison with true then yields false.
    /// </summary>
    public bool GetDebugKeyDown(Key key) => KuuDebug.isDevelop && Keyboard.current?[key].wasPressedThisFrame == true;

    #region bindings

    /// <summary>
    /// Scans every binding of every action in the map; on a match, index is that binding's position
    /// in its action.
    /// </summary>
    bool TryFind(Guid id, out InputAction action, out int index)
    {
        foreach (var a in mActions)
            for (index = 0; index < a.bindings.Count; index++)
                if (a.bindings[index].id == id) { action = a; return true; }
        action = null;
        index = -1;
        return false;
    }

    /// <summary>
    /// An unknown id gives default(InputBinding), whose id is the empty Guid.
    /// </summary>
    public InputBinding GetBinding(Guid bindingId) => TryFind(bindingId, out var a, out var i) ? a.bindings[i] : default;

    public InputBinding GetBinding(string actionPath, string group)
    {
        var (action, parameters) = SoldanexInputSystem.ParseActionPath(actionPath);
        return GetBinding(action, parameters, group, null);
    }

    // The action's binding in the group (and of the part that parameters name), preferring the one whose default is defaultPath.
    public InputBinding GetBinding(string action, string[] parameters, string group, string defaultPath)
    {
        // Only the first parameter is used, as a composite part name; null means any part.
        var part = parameters?.FirstOrDefault();
        var list = GetAction(action)?.bindings.Where(b => InGroup(b, group) && (part == null || Eq(b.name, part))).ToList();
        if (list == null || list.Count == 0) return default;
        // Falls back to the first matching binding when defaultPath is empty or matches none of
        // them.
        return list.FirstOrDefault(b => !string.IsNullOrEmpty(defaultPath) && Eq(b.path, defaultPath), list[0]);
    }

    static void SetOverride(InputAction a, int i, string path)
    {
        // An empty path, or one equal to the default, removes the override, so the config raised
        // then carries a null override path.
        if (string.IsNullOrEmpty(path) || Eq(path, a.bindings[i].path)) a.RemoveBindingOverride(i);
        else a.ApplyBindingOverride(i, path);
    }

    static InputSystemConfig Config(InputAction a, int i)
    {
        var b = a.bindings[i];
        return new InputSystemConfig { mActionName = a.name, mBindingId = b.id.ToString(), mPath = b.path, mOverridePath = b.overridePath };
    }

    public void Rebind(Guid bindingId, string path)
    {
        // An id outside the map changes nothing and raises no event.
        if (!TryFind(bindingId, out var a, out var i)) return;
        SetOverride(a, i, path);
        OnRebinded.Invoke(Config(a, i));
    }

    // Waits for the next control pressed: one of usableControls becomes the binding's path (a replaceable binding of
    // the group that had it takes the old path) and true; cancelControl gives false; other controls are ignored.
    public async UniTask<bool> InteractiveRebindAsync(InputAction action, Guid bindingId, InputControl cancelControl,
        IEnumerable<string> usableControls, string group, ISet<string> replacablePaths)
    {
        // The id must belong to the action passed in; otherwise no wait starts.
        if (!TryFind(bindingId, out var a, out var index) || a != action) return false;
        var usable = usableControls.ToList();
        string chosen = null;
        // null while waiting, false on cancel, true once a usable control is pressed; presses
        // after the first result are ignored.
        bool? done = null;
        // Call returns a subscription, and disposing it when the block ends stops listening.
        using (UnityEngine.InputSystem.InputSystem.onAnyButtonPress.Call(c =>
               {
                   if (done.HasValue) return;
                   if (c == cancelControl) done = false;
                   else if ((chosen = usable.FirstOrDefault(p => InputControlPath.Matches(p, c))) != null) done = true;
               }))
        {
            // The wait also ends if this object is destroyed, and that case returns false below.
            await UniTask.WaitUntil(() => done.HasValue || this == null);
        }
        if (done != true || this == null) return false;

        // The old effective path (override or default) is read before any change, so a swapped
        // binding can take it.
        var old = action.bindings[index].effectivePath;
        foreach (var other in mActions)
            for (int i = 0; i < other.bindings.Count; i++)
            {
                var b = other.bindings[i];
                // Swaps only a binding of the same group that now uses the chosen path and is
                // listed in replacablePaths; e.g. Submit picks Space while Jump is on Space and
                // "Jump" is listed, so Jump gets Submit's old path. A null set swaps nothing.
                if ((other == action && i == index) || !InGroup(b, group) || !Eq(b.effectivePath, chosen)
                    || replacablePaths == null || !replacablePaths.Any(p => Eq(p, ActionPathOf(b)))) continue;
                SetOverride(other, i, old);
                OnRebinded.Invoke(Config(other, i));
            }
        // The rebound binding's override is set after the swaps, and its event comes last.
        SetOverride(action, index, chosen);
        OnRebinded.Invoke(Config(action, index));
        return true;
    }

    public void ResetRebindings(string group) => ResetRebindings(null, group);

    // Removes the overrides of the group's bindings (of those actions only, if given).
    public void ResetRebindings(string[] actionNames, string group)
    {
        var reset = new List<IInputSystemConfig>();
        // A null actionNames resets every action in the map.
        foreach (var a in mActions.Where(a => actionNames == null || actionNames.Any(n => Eq(n, a.name))))
            for (int i = 0; i < a.bindings.Count; i++)
            {
                // Bindings without an override are skipped, so the reset list names only bindings
                // that changed.
                if (!InGroup(a.bindings[i], group) || !a.bindings[i].hasOverrides) continue;
                a.RemoveBindingOverride(i);
                reset.Add(Config(a, i));
            }
        OnRebindReset.Invoke(reset);
    }

    // Applies saved rebinds (found by binding id, else by action and default path).
    public void ApplyRebindingList(List<InputSystemConfig> list)
    {
        if (list == null) return;
        foreach (var c in list)
        {
            // The saved id is tried first; when it is not in the current actions, the binding is
            // found by action name and default path.
            if (Guid.TryParse(c.mBindingId, out var id) && TryFind(id, out var a, out var i)) { SetOverride(a, i, c.mOverridePath); continue; }
            a = GetAction(c.mActionName);
            // The first binding whose default path equals the saved one takes the override; with
            // no match the entry is skipped.
            i = a == null ? -1 : a.bindings.ToList().FindIndex(b => Eq(b.path, c.mPath));
            if (i >= 0) SetOverride(a, i, c.mOverridePath);
        }
    }

    #endregion

    void Update()
    {
        // Of the actions pressed this frame, the first in map order decides; one with no active
        // control changes nothing.
        var d = mActions.FirstOrDefault(a => a.WasPressedThisFrame())?.activeControl?.device;
        if (d != null && d != LastPeformedDevice)
        {
            LastPeformedDevice = d;
            OnLastDeviceChanged.Invoke(d);
        }
    }

    void OnDeviceChange(InputDevice device, InputDeviceChange change)
    {
        // Losing the last-used device clears it and raises OnLastDeviceChanged(null) before the
        // general device event.
        if (change == InputDeviceChange.Removed && device == LastPeformedDevice)
        {
            LastPeformedDevice = null;
            OnLastDeviceChanged.Invoke(null);
        }
        OnDeviceChanged.Invoke(device, change);
    }

    /// <summary>
    /// The device-change handler is attached only while this component is enabled.
    /// </summary>
    void OnEnable() => UnityEngine.InputSystem.InputSystem.onDeviceChange += OnDeviceChange;
    void OnDisable() => UnityEngine.InputSystem.InputSystem.onDeviceChange -= OnDeviceChange;
}
