// Kui: a yes/no question; StartDialog shows the message and ends when Yes, No or Cancel (= No) is pressed.
using TMPro;
using UniRx.Async;
using UnityEngine;

/// <summary>
/// The dialog stays shown when StartDialog ends (its control off); the caller hides it, as every caller
/// does with HideTs. The cursor starts on No.
/// </summary>
public class YesNoDialogPanel : KuiPanelControl
{
    [SerializeField, Child("Message")]
    TMP_Text mMessage;
    [SerializeField, Child("YesButton")]
    OnPressCaller mYesButton;
    [SerializeField, Child("NoButton")]
    OnPressCaller mNoButton;

    bool mIsYes;
    bool mIsWaiting;

    public async UniTask StartDialog(string message)
    {
        mMessage.text = message;
        mIsYes = false;
        mIsWaiting = true;
        kuiPanelManager.mCancelButton = mNoButton;
        kuiPanelManager.SetCursorStartButton(mNoButton);
        kuiPanelManager.EnableControl();
        Show();
        kuiPanelManager.GetPanelCursor().SetCursor(mNoButton, true);
        await UniTask.WaitWhile(() => mIsWaiting && this != null);
        kuiPanelManager.DisableControl();
    }

    public override void OnPress(GameObject button, bool isPress)
    {
        base.OnPress(button, isPress);
        if (!isPress || !mIsWaiting) return;
        if (button == mYesButton.gameObject || button == mNoButton.gameObject)
        {
            mIsYes = button == mYesButton.gameObject;
            mIsWaiting = false;
        }
    }

    public bool IsYes() => mIsYes;
}
