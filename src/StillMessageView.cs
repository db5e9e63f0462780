/*
 * Message view shown over a still image. It works like the narration view: after a base update
 * that requests a window refresh, it measures the message's preferred height and moves the page
 * indicator to -height + offset, keeping the indicator's x. It also exposes the AudioSource that
 * plays voice lines.
 */
using UnityEngine;
using Kuu.Core.NovelEngine;
using UniRx.Async;
using TMPro;
using DG.Tweening;

/// <summary>
/// スチル画像上に表示されるメッセージビュー。
/// </summary>
public sealed class StillMessageView : KuuTMPNovelMessageView, IKuuNovelMessageSoundView
{
    /// <summary>
    /// ページのテクスチャのy座標オフセット値を定義します。
    /// </summary>
    private const float cPageTextureYOffset = -100;

    /// <summary>
    /// メッセージ文字の既定の色を取得します。
    /// </summary>
    [SerializeField]
    Color mDefaultCharColor;
    protected override Color DefaultCharColor => mDefaultCharColor;

    /// <summary>
    /// 音声再生ソースを取得します。
    /// </summary>
    /// <value>読み上げるボイスを再生するオーディオソース。</value>
    [field: SerializeField]
    public AudioSource AudioSource { get; private set; }

    /// <summary>
    /// メッセージビューを更新します。
    /// </summary>
    /// <param name="viewModel">メッセージビューのビューモデル。</param>
    public override void UpdateView(KuuNovelMessageViewModel viewModel)
    {
        base.UpdateView(viewModel);

        // Only refresh updates move the indicator; other updates leave its position unchanged.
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
        // An empty message is measured as a zero-width space, so it still counts as one line.
        mLabel.text = string.IsNullOrEmpty(message) ? "\u200B" : message;
        // For example, a preferred height of 120 gives y = -120 - 100 = -220.
        var y = mLabel.preferredHeight * -1.0f + cPageTextureYOffset;
        // The shown text is restored, because the label was changed only to measure it.
        mLabel.text = original_text;
        // The indicator's current x is kept; only its y depends on the message.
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
