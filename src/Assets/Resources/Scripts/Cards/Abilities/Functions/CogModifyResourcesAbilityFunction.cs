/*
 * Adds to, subtracts from, or multiplies the global pool of spendable resources held by the game
 * phase controller. The targeted unit only gates the effect and is never changed. A notification
 * is sent afterwards so phase displays refresh.
 */
using System.Collections.Generic;

public class CogModifyResourcesAbilityFunction : CogAbilityFunction
{
	public CogAttributeModifier.ModifierType modifierType;
	
	public CogConstants.ResourceType resource = CogConstants.ResourceType.Gold;
	public int amount = 1;
	
	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
		// A None resource, or a target that is not a unit, rejects the effect before any resource
		// changes.
		if (!(target is CogUnitController) || resource == CogConstants.ResourceType.None)
		{
			return false;
		}
		
		switch (modifierType)
		{
		case global::CogAttributeModifier.ModifierType.Additive:
			CogGamePhaseController.Instance.AddResources(resource, amount);
			break;
			
		case global::CogAttributeModifier.ModifierType.Subtractive:
			CogGamePhaseController.Instance.SpendResources(resource, amount);
			break;
			
		// Multiplies by adding the starting amount amount - 1 times. For example, 3 gold with
		// amount 3 adds 3 twice, giving 9. An amount of 1 or less adds nothing, so the pool is
		// unchanged.
		case global::CogAttributeModifier.ModifierType.Multiplicative:
			// The value is read once before the loop, so each pass adds the original amount and
			// not the growing total.
			int currentResources = CogGamePhaseController.Instance.resourcesToSpend[resource];
			for (int i = 0; i < amount - 1; i++)
			{
				CogGamePhaseController.Instance.AddResources(resource, currentResources);
			}
			break;
		}
		
        // Sent whenever the effect is accepted, including when modifierType matches none of the
        // cases.
        CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
		
        return true;
    }

    public override string[] GetTextureAtlasPaths() { return null; }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
		return (target is CogUnitController) && (resource != CogConstants.ResourceType.None);
    }
}
