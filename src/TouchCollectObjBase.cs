/*
 * Base for touchable objects that are also collectibles. Its helpers mix the touch sound,
 * registering through GameScene.TryCollectObj, and a caption or monologue in different ways for
 * subclasses to pick from. The collect id and sprite come from mCollectObjInfo when it is set,
 * otherwise from the GameObject name and its own SpriteRenderer.
 */
using UnityEngine;

public abstract class TouchCollectObjBase : TouchObjBase, ICollectObj
{
	public CollectObjInfo mCollectObjInfo;


	protected void CollectAndReactionAndMessage(string touch_caption_key)
	{
		OnlyReaction();
		CollectThis();
		this.ShowTouchCaption(touch_caption_key);
	}
	protected void OnlyReaction()
	{
		PlaySeTouch();
	}

	protected void CollectAndReactionNoMessage()
	{
		OnlyReaction();
		CollectThis();
	}

	protected void CollectAndReaction()
	{
		OnlyReaction();
		bool is_collect_now = CollectThis();
		TryShowTouchMonologue(is_collect_now);
	}

	protected void CollectAndNoReaction()
	{
		bool is_collect_now = CollectThis();
		TryShowTouchMonologue(is_collect_now);
	}

	protected bool CollectThis()
	{
		// The result is used as is_collect_now by the monologue helpers.
		return GameScene.Instance.TryCollectObj(this);
	}


	#region ICollectObj
	public string GetCollectObjId()
	{
		if (mCollectObjInfo != null)
		{
			return mCollectObjInfo.name;
		}
		return gameObject.name;
	}
	public Sprite GetCollectObjSprite()
	{
		if (mCollectObjInfo != null)
		{
			return mCollectObjInfo.mSprite;
		}
		// With no info asset and no SpriteRenderer, the sprite is null.
		SpriteRenderer render = GetComponent<SpriteRenderer>();
		if (render)
		{
			return render.sprite;
		}
		return null;
	}
	#endregion

	void TryShowTouchMonologue(bool is_collect_now)
	{
		// A set mTouchCaption always wins. Otherwise the collect monologue plays in both branches,
		// whether the collect happened now or before.
		if (HasTouchCaption())
		{
			ShowTouchCaption(mTouchCaption);
		}
		else if (is_collect_now)
		{
			GameScene.Instance.Monologue.PlayTextCollectObj(this);
		}
		else
		{
			GameScene.Instance.Monologue.PlayTextCollectObj(this);
		}
	}

	#region ICollectObj
	public virtual bool IsValidCollect()
	{
		return true;
	}
	#endregion
}
