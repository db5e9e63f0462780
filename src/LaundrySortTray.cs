/*
 * A tray for one clothing category, parsed from a string in Awake. Holding acceptable Clothing
 * turns the lock-on into a put-in combination. Touching then stacks the item on the tray, folds it
 * and refreshes the tween over the tray and its items. Clothing of the wrong category or an object
 * that isn't clothing gets a caption, and an empty hand gets a plain reaction. DoTouchAction never
 * takes items back out.
 */
using Constant;
using System.Collections.Generic;
using UnityEngine;

public class LaundrySortTray : TouchObjBase
{
	[EnumString(typeof(eClothCategory))]
	public string mClothCategory;

	private List<HoldableObject> mTrayClothings = new List<HoldableObject>();

	private eClothCategory mCategoryEnum;

	protected override void Awake()
	{
		base.Awake();
		// eClothCategory.Any is passed as the default for the parse. A tray whose category is Any
		// accepts only Any clothing, because other categories must equal the tray's.
		mCategoryEnum = KuuEnum.Parse(mClothCategory, eClothCategory.Any);
	}

	public override bool CanTouchWhenHold()
	{
		return true;
	}

	protected override LockOnType GetLockOnType()
	{
		if (IsCanTouchCombination())
		{
			return LockOnType.Combination;
		}
		return base.GetLockOnType();
	}

	public override eActionTips GetLockOnActionTips()
	{
		if (!IsCanTouchCombination())
		{
			return base.GetLockOnActionTips();
		}
		return eActionTips.PutIn;
	}

	private bool IsClothingAcceptable(Clothing clothing)
	{
		// Clothing of category Any fits any tray; other clothing must match this tray's category.
		if (clothing.GetCategory() != eClothCategory.Any)
		{
			return clothing.GetCategory() == mCategoryEnum;
		}
		return true;
	}

	private bool IsCanTouchCombination()
	{
		if (Player.Instance.IsHoldObj<Clothing>())
		{
			return IsClothingAcceptable(Player.Instance.GetHoldObj<Clothing>());
		}
		return false;
	}

	public override void DoTouchAction()
	{
		if (Player.Instance.IsHoldAny())
		{
			if (Player.Instance.IsHoldObj<Clothing>())
			{
				// IsCanTouchCombination repeats the Clothing check and adds the category match.
				if (IsCanTouchCombination())
				{
					HoldableObject holdableObject = Player.Instance.StealHoldObj();
					mTrayClothings.Add(holdableObject);
					Player.Instance.PlayAnimAction();
					// Items on the tray rise 3 units each and come 0.01 nearer in z; the second
					// sits at (0, 6, 0.48).
					holdableObject.OnStock(base.transform, new UnityEngine.Vector3(0f, 3f * mTrayClothings.Count, 0.5f + -0.01f * mTrayClothings.Count));
					(holdableObject as Clothing).FoldAndPutIn();
					NoCollectReaction();
					RefleshTween();
				}
				else
				{
					ShowTouchCaption("LaundrySortTray_DifferCategory");
				}
			}
			else
			{
				ShowTouchCaption("LaundrySortTray_NotCloth");
			}
		}
		else
		{
			NoCollectReaction();
		}
	}

	private void RefleshTween()
	{
		List<Renderer> renderers = new List<Renderer>();
		renderers.Add(mRenderer);
		foreach (HoldableObject clothing in mTrayClothings)
		{
			renderers.Add(clothing.GetRenderer());
		}
		ResetTween(renderers.ToArray());
	}
}
