/*
 * Water zone that reports to the player, on each trigger-stay callback, how far into it they are.
 * It also enables a solid collision only while the player holds or grabs something.
 */
using UnityEngine;

public class WaterArea : CacheBehaviour {
    [SerializeField] [Me(true)] BoxCollider2D mCollider2D;
    [SerializeField] [Child("Collision", true)] BoxCollider2D mCollision;
    public float mShoreLength;
        
    private void OnTriggerStay2D(Collider2D collision) {
        if(Player.Instance.IsMyCollider(collision)){
            // Depth ramps over mShoreLength from the right edge. With max.x at 500 and
            // mShoreLength at 100, x=450 gives 0.5, x=500 gives 0, and anything left of 400 gives
            // 1.
            float t = Mathf.InverseLerp(mCollider2D.bounds.max.x, mCollider2D.bounds.max.x - mShoreLength, Player.Instance.transform.position.x);
            t = Mathf.Clamp01(t);
            Player.Instance.OnWaterStay(t);
        }
    }

    void OnTriggerExit2D(Collider2D collision) {
        if (Player.Instance.IsMyCollider(collision)) {
            Player.Instance.OnWaterExit();
        }
    }

    void OnDrawGizmos() {
        if(mCollider2D != null){
            Color col = Color.cyan;
            col.a = 0.3f;
            Gizmos.color = col;

            Vector3 pos = mCollider2D.bounds.center;
            float max = mCollider2D.bounds.max.x;
            float min = mCollider2D.bounds.max.x - mShoreLength;
            Gizmos.DrawCube(new Vector3(0.5f * (min + max), pos.y, pos.z), new Vector3(max - min, 50f, 50f));
        }
    }

    void Update() {
        mCollision.gameObject.SetActive(Player.Instance.IsHoldOrGrabAny());
    }
}
