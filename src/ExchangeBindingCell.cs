/*
 * Displays a pair of input bindings as one cell, for two actions shown side by side with a
 * separator between them. Awake resolves each action path through MyInput and caches the action
 * and its binding id. It stops at the first action that cannot be found, so the later ids keep
 * their default Guid. UpdateView pushes the configured action paths into both icon views and
 * switches between the separator and the not-connected text.
 */
using System;
using Soldanex.Controller.InputSystem;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class ExchangeBindingCell : CacheBehaviour
{
    /// <summary> 対応する入力アクション１ </summary>
    [SerializeField]
    string actionA;
    /// <summary> 対応する入力アクション１のデフォルトのバインディングパス </summary>
    [SerializeField]
    string defaultPathA;
    /// <summary> 対応する入力アクション２ </summary>
    [SerializeField]
    string actionB;
    /// <summary> 対応する入力アクション２のデフォルトのバインディングパス </summary>
    [SerializeField]
    string defaultPathB;
    /// <summary> 対応する input group </summary>
    [SerializeField]
    string group;

    [SerializeField]
    AActionIconView iconViewA;
    [SerializeField]
    AActionIconView iconViewB;

    /// <summary> 入力対応付をつなげる記号 </summary>
    [SerializeField]
    Text slashText;
    /// <summary> デバイスが接続されていないときに表示するテキスト </summary>
    [SerializeField]
    Text notConnectedText;

    public InputAction ActionA { get; private set; }
    public InputAction ActionB { get; private set; }
    public Guid BindingIdA { get; private set; }
    public Guid BindingIdB { get; private set; }

    private void Awake()
    {
        // アクションバインド１
        var (_actionA, _paramsA) = SoldanexInputSystem.ParseActionPath(actionA);
        // The parsed name is used for the lookup, while the error message reports the raw
        // serialized path.
        ActionA = MyInput.gi().GetAction(_actionA);
        if (ActionA == null)
        {
            Debug.LogError("Action not found: " + actionA);
            return;
        }
        var bindingA = MyInput.gi().GetBinding(_actionA, _paramsA, group, defaultPathA);
        BindingIdA = bindingA.id;

        // アクションバインド2
        var (_actionB, _paramsB) = SoldanexInputSystem.ParseActionPath(actionB);
        // Reached only when action A resolved; if A was missing, ActionB and BindingIdB are never
        // set.
        ActionB = MyInput.gi().GetAction(_actionB);
        if (ActionB == null)
        {
            Debug.LogError("Action not found: " + actionB);
            return;
        }
        var bindingB = MyInput.gi().GetBinding(_actionB, _paramsB, group, defaultPathB);
        BindingIdB = bindingB.id;
    }


    public void UpdateView(bool isConnected)
    {
        this.iconViewA.ActionPath = actionA;
        this.iconViewB.ActionPath = actionB;
        iconViewA.UpdateView();
        iconViewB.UpdateView();

        // Exactly one of the two texts is visible: the separator when connected, the not-connected
        // notice otherwise.
        slashText.enabled = isConnected;
        notConnectedText.enabled = !isConnected;
    }
}
