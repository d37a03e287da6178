/*
 * Kills totem targets outright and strips the enhancement from any other unit.
 */
using System.Collections.Generic;

public class CogShatterAbilityFunction : CogAbilityFunction
{
    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        if (!(target is CogUnitController))
            return false;

        // Only totems that also passed the unit check reach this branch. The four flags are handed
        // to Die unchanged.
        if (target is CogTotemController)
        {
            ((CogUnitController)target).Die(false, true, false, true);
        }
        else
        {
            CogCombatController.Instance.RemoveEnhancement((CogUnitController)target);
        }
        
		return true;
    }

    public override string[] GetTextureAtlasPaths() { return null; }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return target is CogUnitController;
    }
}
