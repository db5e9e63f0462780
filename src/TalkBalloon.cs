/*
 * Speech-balloon message view. SetPosition places the tip on a row and horizontal offset and
 * records how far the tip sits across the balloon. On a refresh update, CalcBalloonPosSize
 * measures the text to get the fill's size, position and the label position. The sync path applies
 * these at once, while the async path snaps the tip and label and tweens the fill over 0.1
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using Kuu.Core.NovelEngine;
using UniRx.Async;
using TMPro;

/// <summary>
/// 会話吹き出しを表します。
/// </summary>
public sealed class TalkBalloon : KuuTMPNovelMessageView, IKuuNovelMessageSoundView
{
    /// <summary>
    /// 吹き出し幅の余白を取得または設定します。
    /// </summary>
    private const float cWidthPadding = 9.0f;
    /// <summary>
    /// 吹き出し幅の余白で、TIPが左右に振れている時向けのもの
    /// TIPが右　または　左→右ならマイナス
    /// TIPが左　または　右→左ならプラス
    /// </summary>
    private const float cWidthTipPadding = 50 * 0.5f;
    /// <summary>
    /// 吹き出し高さの合計余白を取得または設定します。
    /// </summary>
    private const float cHeightPaddingSum = 16.0f;

    /// <summary>
    /// Fill から Label までへのオフセット座標を取得または設定します。
    /// </summary>
    [SerializeField]
    Vector3 mFillToLabel;

    /// <summary>
    /// Vertical offset from the tip to the fill.
    /// </summary>
    [SerializeField]
    private float mFillYOffset = 7;

    /// <summary>
    /// Horizontal offset subtracted when placing the fill relative to the tip.
    /// </summary>
    [SerializeField]
    private float mFillXOffset = 25;

    /// <summary>
    /// Height of one row; the tip's local y is row times this value.
    /// </summary>
    [SerializeField]
    private float mRowHeight = 40;

    /// <summary>
    /// TIPの画像を取得します。
    /// </summary>
    [SerializeField]
    Image mTip;

    /// <summary>
    /// FILLの画像を取得します。
    /// </summary>
    [SerializeField, Child("Fill", true)]
    Image mFill;

    /// <summary>
    /// メッセージ文字の既定の色を取得します。
    /// </summary>
    [SerializeField]
    Color mDefaultCharColor;

    /// <summary>
    /// 吹き出しのスケールを、実行時に適当に補正させる場合、ここでX軸を指定
    /// </summary>
    private float mTipX;

    /// <summary>
    /// 吹き出しの座標(X軸)
    /// </summary>
    private float mOffsetX;

    /// <summary>
    /// ルビは含めずに。今回渡された文字が複数行になるか
    /// 何行目かを表します。0、1、2で使ってください。
    /// </summary>
    private float mRow;

    /// <summary>
    /// 音声再生ソースを取得します。
    /// </summary>
    [field: SerializeField]
    public AudioSource AudioSource { get; private set; }

    protected override Color DefaultCharColor => mDefaultCharColor;

    /// <summary>
    /// Stores row, offset and tip position for later size calculations, and places the parts at
    /// once without measuring any text.
    /// </summary>
    public void SetPosition(float row, float offset_x, float tip_x)
    {
        mOffsetX = offset_x;
        mRow = row;
        // The stored tip ratio is clamped to 0..1, but the flip test below uses the raw argument.
        mTipX = Mathf.Clamp01(tip_x);
        // A tip past the middle (above 0.5) is mirrored horizontally.
        var tip_scale = tip_x <= 0.5f ? Vector3.one : new Vector3(-1.0f, 1.0f, 1.0f);
        // For example, row 2 with the default row height of 40 puts the tip at y = 80.
        var tip_pos = new Vector3(offset_x, row * mRowHeight);
        SetPosition(tip_scale, tip_pos, new Vector3(tip_pos.x - mFillXOffset, tip_pos.y + mFillYOffset));
    }

    /// <summary>row と tip_x をリセットします。</summary>
    public void ResetPosition()
    {
        // Row 0, offset 0 and a centred tip.
        SetPosition(0, 0, 0.5f);
    }

    /// <summary>メッセージビューを更新します。</summary>
    /// <param name="viewModel">メッセージビューのビューモデル。</param>
    public override void UpdateView(KuuNovelMessageViewModel viewModel)
    {
        base.UpdateView(viewModel);

        // The balloon is resized only when the view model requests a window refresh.
        if (viewModel.RefreshWindow)
            RefleshBalloonPosSize(viewModel.Text.NoTagText);
    }

    /// <summary>メッセージビューを非同期的に更新します。</summary>
    /// <param name="viewModel">メッセージビューのビューモデル。</param>
    public override async UniTask UpdateViewAsync(KuuNovelMessageViewModel viewModel)
    {
        await base.UpdateViewAsync(viewModel);

        if (viewModel.RefreshWindow)
            await RefreshBalloonPosSizeAsync(viewModel.Text.NoTagText);
    }

    /// <summary>
    /// 吹き出し座標を設定する。
    /// </summary>
    private void SetPosition(Vector3 tip_scale, Vector3 tip_pos, Vector3 fill_pos)
    {
        var t = mTip.transform;
        t.localScale = tip_scale;
        t.localPosition = tip_pos;
        mFill.transform.localPosition = fill_pos;
        // Here the label is placed at the fill position plus mFillToLabel, without the text height
        // that CalcBalloonPosSize adds.
        mLabel.transform.localPosition = fill_pos + mFillToLabel;
    }

    /// <summary>指定したメッセージを表示する吹き出し座標とFILLのサイズを計算します。</summary>
    /// <param name="message">表示するメッセージ。</param>
    /// <param name="tip_pos">吹き出しの座標を格納します。</param>
    /// <param name="fill_size">FILLのサイズ値を格納します。</param>
    /// <param name="fill_pos">FILLの座標を格納します。</param>
    /// <param name="label_pos">ラベルの座標を格納します。</param>
    private void CalcBalloonPosSize(out Vector3 tip_pos, out Vector2 fill_size, out Vector3 fill_pos, out Vector3 label_pos, string message)
    {
        var original_text = mLabel.text;
        // An empty message is measured as a zero-width space, so the balloon keeps at least one
        // line's height.
        mLabel.text = string.IsNullOrEmpty(message) ? "\u200B" : message;
        // Text width is capped at the label rect's width, then padded by 9 on each side; for
        // example, a preferred width of 300 in a 250 rect gives 268.
        var width = Mathf.Min(mLabel.preferredWidth, mLabel.rectTransform.sizeDelta.x) + cWidthPadding * 2;
        // wd is the width left after the tip margin, never below 0; 268 gives 218.
        var wd = Mathf.Max(0, width - cWidthTipPadding * 2);
        var height = mLabel.preferredHeight + cHeightPaddingSum;
        mLabel.text = original_text;
        tip_pos = new Vector3(mOffsetX, mRow * mRowHeight);
        fill_size = new Vector2(width, height);
        // The fill shifts by wd times the tip's distance from the centre. With width 268 and wd
        // 218, the fill's x relative to the tip is -159 for a centred tip, -50 for a tip at 0 and
        // -268 for a tip at 1.
        fill_pos = tip_pos + new Vector3(-width * 0.5f - wd * (mTipX - 0.5f) - mFillXOffset, mFillYOffset);
        // The label is placed from the fill's top edge: fill position plus the text height, plus
        // mFillToLabel.
        label_pos = fill_pos + Vector3.up * height + mFillToLabel;
    }

    /// <summary>指定したメッセージを表示する吹き出し座標とFILLのサイズを更新する。</summary>
    /// <param name="message">表示するメッセージ。</param>
    private void RefleshBalloonPosSize(string message)
    {
        // All four values are applied at once, with no tween.
        CalcBalloonPosSize(out var tip_pos, out var fill_size, out var fill_pos, out var label_pos, message);
        mTip.transform.localPosition = tip_pos;
        mFill.rectTransform.sizeDelta = fill_size;
        mFill.transform.localPosition = fill_pos;
        mLabel.transform.localPosition = label_pos;
    }

    /// <summary>
    /// 指定したメッセージを表示する吹き出し座標とFILLのサイズを非同期的に更新する。
    /// </summary>
    /// <param name="message">表示するメッセージ。</param>
    private UniTask RefreshBalloonPosSizeAsync(string message)
    {
        CalcBalloonPosSize(out var tip_pos, out var size, out var pos, out var label_pos, message);

        // The tip and label move at once; only the fill is animated.
        mTip.transform.localPosition = tip_pos;
        mLabel.transform.localPosition = label_pos;

        var size_pre = mFill.rectTransform.sizeDelta;
        var pos_pre = mFill.transform.localPosition;

        // When the fill's size and position are unchanged, no tween is started and an already
        // completed task is returned.
        if (size_pre == size && pos_pre == pos)
            return UniTask.CompletedTask;

        return Task.ForNrm(0.1f, (t) =>
        {
            // SmoothStep eases the 0.1-second tween in and out.
            t = Mathf.SmoothStep(0, 1, t);
            mFill.rectTransform.sizeDelta = Vector2.Lerp(size_pre, size, t);
            mFill.transform.localPosition = Vector3.Lerp(pos_pre, pos, t);
        });
    }
}
