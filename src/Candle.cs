/*
 * A collectible that uses its GameObject name as its id and its own sprite as its icon. It also
 * lets fireworks the player is holding react while they touch it.
 */
using UnityEngine;
public class Candle : CacheBehaviour, ICollectObj {
	[SerializeField] SpriteRenderer mSprite = null;
	public override bool InitCache() {
		mSprite = this.Get<SpriteRenderer>();
		return true;
	}
	public string GetCollectObjId() {
		return this.name;
	}
	public Sprite GetCollectObjSprite() {
		return mSprite.sprite;
	}
	void OnTriggerStay2D(Collider2D collision) {
		// The Fireworks component is looked up on the collider's parent, so colliders with no
		// parent are ignored.
		if( !collision.transform.parent || !collision.transform.parent.TryGetComponent(out Fireworks fireworks) ) {
			return;
		}
		if( !Player.Instance.IsHoldObj(fireworks) ) {
			return;
		}
		var hold_fireworks = Player.Instance.GetHoldObj<Fireworks>();
		hold_fireworks.OnHoldTouchStayCandle(this);
	}
	public bool IsValidCollect() {
		return true;
	}
}
