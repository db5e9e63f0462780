/*
 * Hands out the old staff-roll canvas's credit panel, finish panel, the page texture nested under
 * that finish panel, and its fade overlay, all bound from child objects by path.
 */
using UnityEngine;

public class CanvasStaffRollOld : CacheBehaviour
{
    [SerializeField] [Child("StaffCreditPanel")] private StaffCreditPanelOld mStaffCreditPanel;
    [SerializeField] [Child("FinPanel")] private KuiComponent mFinPanel;
    [SerializeField] [Child("FinPanel/PageTexture")] private KuiComponent mFinPageTexture;
    [SerializeField] [Child("FadeEffect")] private FadeEffect mFadeEffect;

    public StaffCreditPanelOld GetStaffCreditPanel()
    {
        return mStaffCreditPanel;
    }

    public KuiComponent GetFinPanel()
    {
        return mFinPanel;
    }

	public KuiComponent GetFinPageTexture()
	{
		return mFinPageTexture;
	}

    public FadeEffect GetFadeEffect()
    {
        return mFadeEffect;
    }
}
