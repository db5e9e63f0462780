/*
 * Awaits the whole settings menu: it shows the category panel and completes once that panel is
 * hidden, stable and no longer yielding.
 */
using UniRx.Async;
using UnityEngine;

public class ConfigUiSet : CacheBehaviour
{
    [SerializeField, Child("ConfigCategoryPanel", true)]
    ConfigCategoryPanel mConfigCategoryPanel;
        
    public async UniTask StartAndWaitEnd()
    {
        await mConfigCategoryPanel.ShowTs();
        await UniTask.WaitUntil(() => mConfigCategoryPanel.IsHideAndStable() && !mConfigCategoryPanel.IsYield());
    }
}
