/*
 * Trigger area that passes the player's entry on to the linked ghost's OnTriggerEnterPlayer, and
 * ignores entries while the game scene isn't playable.
 */
using KuuLibrary;
using UnityEngine;

public class AreaMeetGhost : CacheBehaviour
{
    public GhostBase mGhost;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!SingletonMonoBehaviour<GameScene>.Instance.IsPlayable())
        {
            return;
        }

        if (Player.Instance.IsMyCollider(other))
        {
            mGhost.OnTriggerEnterPlayer();
        }
    }
}
