/*
 * Shows a save icon for one second each time StartSaving is called. A call made while the icon is
 * still showing is ignored, because the previous task has not completed yet.
 */
using UniRx.Async;
using UnityEngine;

/// <summary> どの GameScene でも表示しているオーバーレイの用のパネル </summary>
public class OverlayPanel : KuiPanelControl
{
    [SerializeField]
    [Child("SaveIcon", mNullable: true)]
    Transform mSaveIcon;

    public void StartSaving()
    {
        if (this.mSaveTask.IsCompleted)
        {
            this.mSaveTask = this.TaskStartSaving();
        }
    }

    UniTask mSaveTask;
    async UniTask TaskStartSaving()
    {
        mSaveIcon.gameObject.SetActive(true);

        await SoldanexTime.Wait(1f);

        mSaveIcon.gameObject.SetActive(false);
    }
}
