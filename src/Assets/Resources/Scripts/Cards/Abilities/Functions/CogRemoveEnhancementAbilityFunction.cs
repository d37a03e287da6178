/*
 * Asks the combat controller to strip the enhancement from a targeted unit. Any non-unit target is
 * rejected.
 */
using System.Collections.Generic;

public class CogRemoveEnhancementAbilityFunction : CogAbilityFunction
{
    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        if (!(target is CogUnitController))
            return false;

        CogCombatController.Instance.RemoveEnhancement((CogUnitController)target);
		
        return true;
    }

    public override string[] GetTextureAtlasPaths() { return null; }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
     	return target is CogUnitController;
    }
}
