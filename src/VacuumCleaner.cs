/*
 * Holdable vacuum that cannot be locked while the closet door covers it. It swaps places with a
 * grab object to attach to a socket, and Connect and Disconnect invert the parenting between the
 * two, so they work as a pair.
 */
using UnityEngine;
using UniRx.Async;

public class VacuumCleaner : HoldableObject
{
    [SerializeField, Child(nameof(VacuumCleanerGrab), true)] private VacuumCleanerGrab mCleanerGrab;
    public ActionObjBase mClosetDoor;

    private bool mIsAlreadyHold;

    public override bool CanLockOn()
    {
        if (ActorUtil.CalcIsHideByCover(mCollider, mClosetDoor))
        {
            return false;
        }
        return base.CanLockOn();
    }

    public override void OnHold(Transform parent)
    {
        base.OnHold(parent);
        // Stays true after the first hold; nothing here resets it.
        mIsAlreadyHold = true;
    }

    protected override void Awake()
    {
        base.Awake();
        mCleanerGrab.Init(this);
    }

    // ソケットにくっつくモード開始
    public void Connect(Socket socket, bool is_vacuum_to_right)
    {
        // The grab moves to the cleaner's parent and the cleaner is nested under it before
        // visibility is swapped, so the hidden cleaner travels with the grab; the player then
        // holds the grab instead.
        Player.Instance.UnHoldObj(this);
        mCleanerGrab.transform.parent = transform.parent;
        transform.parent = mCleanerGrab.transform;

        mCleanerGrab.gameObject.SetActive(true);
        gameObject.SetActive(false);
        Player.Instance.StartGrabNow(mCleanerGrab, is_vacuum_to_right);

        mCleanerGrab.Connect(socket);
    }

    // ソケットにくっつくモード終了
    public void Disconnect()
    {
        // Reverses Connect: the cleaner goes back to the grab's parent, and the grab goes back
        // under the cleaner, hidden.
        transform.parent = mCleanerGrab.transform.parent;
        mCleanerGrab.transform.parent = transform;

        mCleanerGrab.gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    public bool IsAlreadyHold()
    {
        return mIsAlreadyHold;
    }
}
