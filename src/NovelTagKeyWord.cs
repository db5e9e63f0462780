/*
 * Handles the novel text tag "kw" by coloring each tagged character with the keyword color. A
 * single shared instance exists because the constructor is private.
 */
using CharTween;
using DG.Tweening;
using Kuu;
using Kuu.Core.NovelEngine;
using UnityEngine;
using UnityEngine.UI;

public class NovelTagKeyWord : AKuuNovelCharTweenTagHandler
{
    /// <summary>
    /// Parsed once from the hex constant when the instance is created.
    /// </summary>
    private Color mColor = KuuColor.GetFromHex24(Cons.cColorKeyWord);

    public override string TagName
    {
        get { return "kw"; }
    }

    public static NovelTagKeyWord Instance { get; } = new NovelTagKeyWord();

    private NovelTagKeyWord()
    {
    }

    protected override void ResetToDefault()
    {
    }

    protected override void ParseAttribute(string key, string value)
    {
    }

    /// <summary>
    /// Sets the color at once, then starts a 1-second DOColor tween to that same color that loops
    /// forever (-1).
    /// </summary>
    protected override Tween ApplyToChar(CharTweener tweener, int charIndex, float timeAfterRefresh)
    {
        tweener.SetColor(charIndex, mColor);
        return tweener.DOColor(charIndex, mColor, 1).SetLoops(-1);
    }
}
