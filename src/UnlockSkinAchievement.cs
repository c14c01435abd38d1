/*
 * Completes the achievement the first time a skin is bought, by subscribing to the skin shop's buy
 * event for as long as the manager keeps it registered.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "UnlockSkin", menuName = "ScriptableObjects/Achievements/UnlockSkinAchievement")]
public class UnlockSkinAchievement : CustomEventAchievement
{
	public override void RegisterEvents()
	{
		SkinShopTab.OnBuySkin += Complete;
	}

	public override void UnRegisterEvents()
	{
		SkinShopTab.OnBuySkin -= Complete;
	}

	private void Complete(SkinSet.Skin _)
	{
		CompleteAchievement();
	}
}
