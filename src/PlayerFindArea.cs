/*
 * Tracks interactable objects that touch the player's trigger box. Entering adds each
 * ActionObjBase once, leaving removes it, and NearStageObjects exposes the live list. EnableFind
 * and DisableFind toggle the collider, and ResetFound starts a new list.
 */
using System.Collections.Generic;
using UnityEngine;

/**************************************************
 * プレイヤーが調べる対象のオブジェクトを
 * 探すオブジェクト
 **************************************************/
public class PlayerFindArea : CacheBehaviour
{
    [SerializeField, Me]
    private BoxCollider2D mCollider;

    public List<ActionObjBase> NearStageObjects
    {
        get { return this.nearStageObjects; }
    }

    public void TryUnFind(ActionObjBase obj)
    {
        // Unity's null check skips missing or destroyed objects, so callers may pass whatever a
        // component lookup returns.
        if (obj && this.nearStageObjects.Contains(obj))
        {
            this.nearStageObjects.Remove(obj);
        }
    }
    
    public void ResetFound()
    {
        // A new list replaces the old one, so a reference taken earlier from NearStageObjects
        // keeps its old entries.
        this.nearStageObjects = new List<ActionObjBase>();
    }

    public void DisableFind()
    {
        mCollider.enabled = false;
    }

    public void EnableFind()
    {
        mCollider.enabled = true;
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        // Colliders without an ActionObjBase give null and are ignored.
        ActionObjBase obj = collider.GetComponent<ActionObjBase>();
        if (obj && !this.nearStageObjects.Contains(obj))
        {
            this.nearStageObjects.Add(obj);
        }
    }

    void OnTriggerExit2D(Collider2D collider)
    {
        ActionObjBase obj = collider.GetComponent<ActionObjBase>();
        TryUnFind(obj);
    }

    private List<ActionObjBase> nearStageObjects = new List<ActionObjBase>();
}
/** PlayerFindArea **/
