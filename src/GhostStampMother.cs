/*
 * Mother ghost whose talk the child stamp ghost starts through StartTalkWithChild.
 */
using UnityEngine;

public class GhostStampMother : Ghost
{
  /// <summary>
  /// スタンプ親子関係
  /// </summary>
  public bool StartTalkWithChild(TextAsset talk_scr)
  {
    return StartTalk(talk_scr);
  }
}
