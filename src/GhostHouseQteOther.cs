/// <summary>
/// Ghost in a house QTE that only fades, follows lamp visibility and self-talks.
/// </summary>
public class GhostHouseQteOther : GhostBase
{
	public HouseQte mHost;

	protected virtual void Update()
	{
		CtrlNoiseAlpha();
		CtrlAlpha();
		if (!IsExistAndNotCleared())
		{
			return;
		}
		CtrlVisibleWithLamp();
		if (!IsCanAction())
		{
			return;
		}
		CtrlSelfTalk();
	}
}
