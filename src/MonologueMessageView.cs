/*
 * Narration message view on top of the novel engine's TMP message view. After each sync or async
 * base update that asks for a window refresh, it measures how tall the message text would be and
 * moves the page indicator to below that height, keeping the indicator's x.
 */
using UnityEngine;
using Kuu.Core.NovelEngine;
using UniRx.Async;
using TMPro;
using DG.Tweening;

/// <summary>
/// 地の文のメッセージビューを表します。
/// </summary>
public sealed class MonologueMessageView : KuuTMPNovelMessageView
{
    /// <summary>
    /// ページのテクスチャのy座標オフセット値を定義します。
    /// </summary>
    private const float cPageTextureYOffset = 25;

    /// <summary>
    /// メッセージ文字の既定の色を取得します。
    /// </summary>
    [SerializeField]
    Color mDefaultCharColor;
    protected override Color DefaultCharColor => mDefaultCharColor;

    /// <summary>
    /// メッセージビューを更新します。
    /// </summary>
    /// <param name="viewModel">メッセージビューのビューモデル。</param>
    public override void UpdateView(KuuNovelMessageViewModel viewModel)
    {
        base.UpdateView(viewModel);

        // The indicator moves only when the view model asks for a window refresh, so ordinary text
        // updates leave it where it is.
        if (viewModel.RefreshWindow)
            RefreshPageTexturePos(viewModel.Text.NoTagText);
    }

    /// <summary>
    /// メッセージビューを非同期的に更新します。
    /// </summary>
    /// <param name="viewModel">メッセージビューのビューモデル。</param>
    public override async UniTask UpdateViewAsync(KuuNovelMessageViewModel viewModel)
    {
        await base.UpdateViewAsync(viewModel);

        if (viewModel.RefreshWindow)
            RefreshPageTexturePos(viewModel.Text.NoTagText);
    }

    /// <summary>
    /// 指定したメッセージに基づいて、ページテクスチャの座標を計算します。
    /// </summary>
    /// <param name="message">対象のメッセージ。</param>
    /// <returns>ページテクスチャの座標。</returns>
    private Vector2 CalcPageTexturePos(string message)
    {
        var original_text = mLabel.text;
        // An empty message is measured as a zero-width space, so the height is still one line
        // rather than zero.
        mLabel.text = string.IsNullOrEmpty(message) ? "\u200B" : message;
        // For example, a preferred height of 120 gives y = -120 + 25 = -95.
        var y = mLabel.preferredHeight * -1.0f + cPageTextureYOffset;
        // The label's text was swapped only for measuring, and the shown text is restored before
        // returning.
        mLabel.text = original_text;
        return new Vector2((PageIndicator as RectTransform).anchoredPosition.x, y);
    }
    
    /// <summary>
    /// 指定したメッセージに基づいて、ページテクスチャの座標を更新します。
    /// </summary>
    /// <param name="message">対象のメッセージ。</param>
    private void RefreshPageTexturePos(string message)
    {
        (PageIndicator as RectTransform).anchoredPosition = CalcPageTexturePos(message);
    }
}
