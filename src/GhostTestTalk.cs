/*
 * Test ghost that starts the Talk/TestTalk script when the player enters its 2D trigger, unless a
 * talk is already playing.
 */
using UnityEngine;

public class GhostTestTalk : Ghost
{
  void OnTriggerEnter2D(Collider2D collider)
  {
    if (GameScene.Instance.IsTalkPlaying()) return;

    if (collider.GetComponent<Player>() != null)
    {
      GameScene.Instance.TryStartTalk(
        this,
        KuuNovel.LoadScript("Talk/TestTalk")
      );
    }
  }
}
