using UnityEngine.Playables;

/// <summary>
/// PlayableExtensionsに追加処理を行う拡張メソッドを定義したクラス。
/// </summary>
public static class CustomPlayableExtensions
{
    /// <summary>
    /// タイムラインの現在時刻を再設定するメソッドです。
    /// </summary>
    /// <param name="playable">Timelineのコンポーネントに！</param>
    /// <param name="time">セットしたい再生時間</param>
    public static void ResetTime(this Playable playable, float time)
    {
        // SetTime is applied twice in a row to the same time.
        playable.SetTime(time);
        playable.SetTime(time);
    }
}
