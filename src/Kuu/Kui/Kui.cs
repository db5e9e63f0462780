// Kui: static helpers of the panel library (panel hand-over, filling delimited messages into a label).
using System.Text;
using TMPro;
using UniRx.Async;

public static class Kui
{
    /// <summary> Marks where a message may be broken into lines. </summary>
    const char cDelimeter = '|';

    public static async UniTask HideAndShowPanel(KuiPanelControl hide, KuiPanelControl show)
    {
        await hide.HideTs();
        await show.ShowTs();
    }

    /// <summary>
    /// Packs the delimited parts of a message into lines as wide as the label allows, breaking only at a
    /// delimiter; the delimiters are dropped. A message without delimiters stays as it is.
    /// </summary>
    public static void TryFillDelimeterLabelMessage(ref string message, TMP_Text label)
    {
        if (string.IsNullOrEmpty(message) || message.IndexOf(cDelimeter) < 0) return;

        var rect_transform = label != null ? label.rectTransform : null;
        float width = rect_transform != null ? rect_transform.rect.width : 0f;
        string keep = label != null ? label.text : null;
        var sb = new StringBuilder();
        string line = "";
        foreach (var part in message.Split(cDelimeter))
        {
            if (line.Length > 0 && width > 0f && MeasureLastLine(label, line + part) > width)
            {
                sb.Append(line).Append('\n');
                line = part;
            }
            else
            {
                line += part;
            }
        }
        if (label != null) label.text = keep;
        message = sb.Append(line).ToString();
    }

    static float MeasureLastLine(TMP_Text label, string text)
    {
        int i = text.LastIndexOf('\n');
        label.text = i < 0 ? text : text.Substring(i + 1);
        return label.preferredWidth;
    }
}
