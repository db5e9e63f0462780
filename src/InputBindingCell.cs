/*
 * Shows one action binding in a config list. Awake resolves its action and binding id once. Each
 * UpdateView call then switches between the icon, a rebinding placeholder and a not-connected
 * notice.
 */
using System;
using Soldanex.Controller.InputSystem;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class InputBindingCell : CacheBehaviour
{
    [SerializeField]
    AActionIconView iconView;

    /// <summary> 対応する入力アクション </summary>
    [Tooltip("対応するアクションの名前")]
    [SerializeField]
    string action;
    /// <summary> 対応する input group </summary>
    [Tooltip("対応する Binding group")]
    [SerializeField]
    string group;
    /// <summary> 対応する Binding の初期パス </summary>
    [Tooltip("対応する Binding の初期パス（指定なしの場合は空）")]
    [SerializeField]
    string defaultPath;
    /// <summary> リバインド中にコントロール名の代わりに表示するテキスト </summary>
    [Tooltip("リバインド中にコントロール名の代わりに表示するテキスト")]
    [SerializeField]
    Text nowRebindingText;
    /// <summary> デバイスが接続されていないときに表示するテキスト </summary>
    [Tooltip("デバイスが接続されていないときに表示するテキスト")]
    [SerializeField]
    Text notConnectedText;

    public InputAction Action { get; private set; }
    public Guid BindingId { get; private set; }

    private void Awake()
    {
        // アクションバインド
        var (_action, _params) = SoldanexInputSystem.ParseActionPath(action);
        Action = MyInput.gi().GetAction(_action);

        if (Action == null)
        {
            Debug.LogError("Action not found: " + action);
            return;
        }

        // Only reached when the action exists; otherwise BindingId keeps its default Guid.
        var binding = MyInput.gi().GetBinding(_action, _params, group, defaultPath);
        BindingId = binding.id;
    }

    public void UpdateView(bool isRebinding, bool isConnected)
    {
        this.iconView.ActionPath = action;

        // There are three states. Disconnected shows only the notice, connected while rebinding
        // shows only the placeholder, and connected otherwise shows only the icon.
        nowRebindingText.enabled = isConnected && isRebinding;
        notConnectedText.enabled = !isConnected;

        this.iconView.gameObject.SetActive(isConnected && !isRebinding);

        // The icon is refreshed only while it is visible; its content is left as is while it is
        // hidden.
        if (isConnected && !isRebinding)
        {
            iconView.UpdateView();
        }
    }
}
