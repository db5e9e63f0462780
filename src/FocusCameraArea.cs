/*
 * Trigger zone that points the main camera at mFocusTrans while the player is inside, and returns
 * it to following the player on exit or when disabled. Both transitions are skipped when the scene
 * is not playable. They are also skipped when the camera is already on the focus target at start,
 * or no longer on it at end, so repeated enters or exits do nothing. While the camera is focused,
 * the enclosing StageArea's left and right camera bounds are invalidated on the CameraFocusArea
 * channel, and they are validated again on release.
 */
using UnityEngine;

public class FocusCameraArea : CacheBehaviour {
    [SerializeField] [Me(true)] BoxCollider2D mCollider2D;
    public Transform mFocusTrans;
    LitTransTarget mFocusTarget;

    //-------- initialize --------
    void Awake(){
        // Built once in Awake and reused, so the start and end checks compare against one target
        // object.
        mFocusTarget = new LitTransTarget(mFocusTrans);
    }

    //-------- start event --------
    void OnTriggerEnter2D(Collider2D collision) {
        if (Player.Instance.IsMyCollider(collision)) {
            TryStartFocus();
        }
    }

    private void OnTriggerExit2D(Collider2D collision) {
        if (Player.Instance.IsMyCollider(collision)) {
            TryEndFocus();
        }
    }

    private void OnDisable() {
        TryEndFocus();
    }

    //-------- method --------
    void TryStartFocus(){
        if (!GameScene.Instance.IsPlayable()) {
            return;
        }
        if (SingletonBehaviourInScene<MainCamera>.gi().poser.IsCurrentTarget(mFocusTarget)) {
            return;
        }

        SingletonBehaviourInScene<MainCamera>.gi().poser.StartFollow2d(mFocusTarget);

        StageArea.FindInParent(this).InvalidateLeftBounds(eValidCameraBoundsChannel.CameraFocusArea);
        StageArea.FindInParent(this).InvalidateRightCameraBounds(eValidCameraBoundsChannel.CameraFocusArea);
    }

    void TryEndFocus(){
        if (!GameScene.Instance.IsPlayable()) {
            return;
        }
        if (!SingletonBehaviourInScene<MainCamera>.gi().poser.IsCurrentTarget(mFocusTarget)) {
            return;
        }

        SingletonBehaviourInScene<MainCamera>.gi().poser.StartFollow2d(Player.Instance);

        StageArea.FindInParent(this).ValidateLeftBounds(eValidCameraBoundsChannel.CameraFocusArea);
        StageArea.FindInParent(this).ValidateRightCameraBounds(eValidCameraBoundsChannel.CameraFocusArea);
    }

    void OnDrawGizmos() {
        if(mFocusTrans != null){
            Gizmos.color = Color.red;
            SoldanexGizmos.DrawArrowXy(transform.position, mFocusTrans.position, 4f);
            Gizmos.DrawWireSphere(mFocusTrans.position, 10f);
        }
    }
}
