/*
 * Draws the key or button icon for one input action on the device in use, and leaves the drawing
 * itself to subclasses through three abstract methods. Awake indexes the serialized icon configs
 * by binding path. When autoUpdate is on, Awake also subscribes to MyInput's rebind and device
 * events, and each of these re-runs UpdateView; OnDestroy removes those subscriptions. UpdateView
 * picks a device, asks MyInput for the binding of ActionPath in that device's group, finds the
 * closest matching config and passes a finished ActionIconConfig to UpdateView(config).
 */
using System;
using System.Collections.Generic;
using Kuu;
using Kuu.Controller.InputSystem;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.Switch;
using UnityEngine.InputSystem.XInput;

/// <summary>
/// アクション キー アイコンのビューの抽象クラス。
/// バインド、デバイス変化により、ビューを更新できます。
/// 描画は、具象クラスによって実装されています。
/// </summary>
public abstract class AActionIconView : CacheBehaviour
{
    [SerializeField] private ActionIconConfigs configs;

    /// <summary>
    /// Background used when a matched config has no sprite or when no config matches. The keyboard
    /// background is used only when the device is a Keyboard; the gamepad one is used for every
    /// other device.
    /// </summary>
    [SerializeField] private Sprite fallbackBGKeyboard;

    [SerializeField] private Sprite fallbackBGGamepad;

    [SerializeField] private string actionPath;
    public string ActionPath
    {
        get => actionPath;
        // Redraws only when autoUpdate is on and the value actually changes. With autoUpdate off,
        // or when the same path is assigned again, the caller must call UpdateView itself.
        set
        {
            var prev = actionPath;
            actionPath = value;
            if (autoUpdate && prev != actionPath)
            {
                UpdateView();
            }
        }
    }

    /// <summary>
    /// Read in Awake to decide whether to subscribe to input events, so changing it afterwards
    /// neither subscribes nor unsubscribes.
    /// </summary>
    [SerializeField]
    private bool autoUpdate = true;

    /// <summary>
    /// Chooses whose binding is shown; Auto follows the last used device.
    /// </summary>
    [SerializeField] private DeviceType deviceType = default;

    protected Dictionary<string, ActionIconConfig> mConfigDic;
    private bool mIsListeningEvents;

    private void Awake()
    {
        mConfigDic = new Dictionary<string, ActionIconConfig>();
        foreach (var c in this.configs)
        {
            // Uses assignment rather than Add, so a repeated BindingPath keeps the last config
            // instead of throwing.
            mConfigDic[c.BindingPath] = c;
        }

        if (autoUpdate)
        {
            MyInput.gi().OnRebinded.AddListener(OnRebinded);
            MyInput.gi().OnRebindReset.AddListener(OnRebindReset);
            MyInput.gi().OnDeviceChanged.AddListener(OnDeviceChanged);
            MyInput.gi().OnLastDeviceChanged.AddListener(OnLastDeviceChanged);
            // Recorded so that OnDestroy removes listeners only when they were added.
            mIsListeningEvents = true;
        }
    }

    public void Start()
    {
        // First draw; later draws come from the ActionPath setter or from the input event
        // handlers.
        UpdateView();
    }

    private void OnDestroy()
    {
        // While the application is quitting, the listeners are left in place.
        if (GlobalBase.isApplicationQuit)
        {
            return;
        }

        if (mIsListeningEvents)
        {
            mIsListeningEvents = false;
            MyInput.gi().OnLastDeviceChanged.RemoveListener(OnLastDeviceChanged);
            MyInput.gi().OnDeviceChanged.RemoveListener(OnDeviceChanged);
            MyInput.gi().OnRebindReset.RemoveListener(OnRebindReset);
            MyInput.gi().OnRebinded.RemoveListener(OnRebinded);
        }
    }

    /// <summary>
    /// マネージャ・共有データが更新された後に、呼ばれます。
    /// ActionPathの更新、rebindなどに関わらず、ビュー描画を更新します。
    /// </summary>
    public void UpdateView()
    {
        // A null or empty path lets the subclass decide how to show an unassigned icon, and no
        // device lookup happens.
        if (string.IsNullOrEmpty(actionPath))
        {
            UpdateViewEmptyPath();
            return;
        }

        InputDevice device;
        switch (deviceType)
        {
            // Auto falls back from the last performed device to the current gamepad, then to the
            // current keyboard; the result is null only if all three are null.
            case DeviceType.Auto:
                device = MyInput.gi().LastPeformedDevice;
                if (!(device is null))
                {
                    break;
                }

                device = Gamepad.current;
                if (!(device is null))
                {
                    break;
                }

                device = Keyboard.current;
                break;
            case DeviceType.Keyboard:
                device = Keyboard.current;
                break;
            case DeviceType.Gamepad:
                device = Gamepad.current;
                break;
            default:
                throw new ArgumentOutOfRangeException($"Invalid device type: {deviceType}");
        }

        // Reached in Keyboard or Gamepad mode when that device is absent, or in Auto mode when
        // none of the three is present.
        if (device is null)
        {
            UpdateViewDeviceNotFound();
            return;
        }

        // Only Gamepad.current selects the Gamepad binding group; any other device, including a
        // gamepad that is not the current one, looks up the Keyboard group.
        var groupName = device == Gamepad.current ? "Gamepad" : "Keyboard";
        var binding = MyInput.gi().GetBinding(actionPath, groupName);
        var control = binding.GetEmbodiedControl();
        var effectivePath = binding.effectivePath;
        var path = control.path;

        // Collapses concrete pads into a family key so that one config can cover every DualShock,
        // XInput or Switch Pro model. For example, a control named buttonSouth on a DualShock pad
        // gives "<DualShockGamepad>/buttonSouth"; other devices reuse the exact path.
        var familyPath = control.device switch
        {
            DualShockGamepad _ => $"<DualShockGamepad>/{control.name}",
            XInputController _ => $"<XInputController>/{control.name}",
            SwitchProControllerHID _ => $"<SwitchProControllerHID>/{control.name}",
            _ => path
        };

        // The most specific key comes first: exact control path, then device family, then the
        // binding's effective path. This lets a per-model icon override a generic one.
        string[] searchOrder =
        {
            path, familyPath, effectivePath
        };

        var iconConfig = default(ActionIconConfig);
        var isFound = false;
        foreach (var searchKey in searchOrder)
        {
            if (mConfigDic.TryGetValue(searchKey, out var candidate))
            {
                // Builds a copy of the match, filling an empty Image with the device background
                // and an empty TextFallback with the binding's display name.
                iconConfig = new ActionIconConfig
                {
                    BindingPath = candidate.BindingPath,
                    Image = candidate.Image
                        ? candidate.Image
                        : device is Keyboard
                            ? fallbackBGKeyboard
                            : fallbackBGGamepad,
                    IsTextVisible = candidate.IsTextVisible,
                    TextFallback = string.IsNullOrEmpty(candidate.TextFallback)
                        ? binding.EmbodyBindingName()
                        : candidate.TextFallback
                };
                isFound = true;
                break;
            }
        }

        // No key matched, so the device background is shown with the binding name as text.
        if (!isFound)
        {
            iconConfig = new ActionIconConfig
            {
                BindingPath = effectivePath,
                Image = device is Keyboard ? fallbackBGKeyboard : fallbackBGGamepad,
                IsTextVisible = true,
                TextFallback = binding.EmbodyBindingName()
            };
        }

        UpdateView(iconConfig);
    }

    /// <summary>
    /// UpdateView (config) より具象クラスごとに個性をもって、
    /// キーアイコンの描画を実装します。
    /// </summary>
    public abstract void UpdateView(ActionIconConfig config);

    /// <summary>
    /// ActionIdが設定されていない場合の、具象クラスごとに個性を持った、
    /// キーアイコンの表示を実装します。（例：非表示にする。）
    /// </summary>
    public abstract void UpdateViewEmptyPath();

    /// <summary>
    /// アクティブな描画デバイスが見つからない場合の、具象クラスごとに個性を持った、
    /// キーアイコンの表示を実装します。（例：非表示にする。）
    /// </summary>
    public abstract void UpdateViewDeviceNotFound();

    /// <summary>
    /// These handlers ignore their arguments and redraw; subclasses may override them.
    /// </summary>
    protected virtual void OnRebinded(IInputSystemConfig config)
    {
        UpdateView();
    }

    protected virtual void OnRebindReset(List<IInputSystemConfig> configs)
    {
        UpdateView();
    }

    protected virtual void OnDeviceChanged(InputDevice device, InputDeviceChange change)
    {
        // Only Enabled, Reconnected and UsageChanged trigger a redraw; other changes, such as
        // Added or Removed, do not.
        if (change == InputDeviceChange.Enabled || change == InputDeviceChange.Reconnected
                                                || change == InputDeviceChange.UsageChanged)
        {
            UpdateView();
        }
    }

    protected virtual void OnLastDeviceChanged(InputDevice device)
    {
        UpdateView();
    }

    /// <summary>
    /// Reports through KuuDebug.AssertArg when autoUpdate is off, because ActionPath assignments
    /// would then leave the icon stale.
    /// </summary>
    public void AssertThatAutoUpdateIsEnabled()
    {
        if (!autoUpdate)
        {
            KuuDebug.AssertArg(nameof(autoUpdate), autoUpdate,
                "AActionIcon.ActionPathをプログラムから更新する場合は、autoUpdateを有効にしてください。");
        }
    }

    public enum DeviceType
    {
        Auto,
        Keyboard,
        Gamepad
    }
}
