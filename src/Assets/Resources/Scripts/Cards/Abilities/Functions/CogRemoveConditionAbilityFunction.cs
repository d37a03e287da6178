/*
 * Removes the first unit condition whose key matches conditionKeyToRemove. The search runs to
 * completion before removal, so the condition list is not changed while being enumerated. Success
 * is reported whether or not a match existed.
 */
using System.Collections.Generic;

public class CogRemoveConditionAbilityFunction : CogAbilityFunction
{
    public string conditionKeyToRemove;

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        if (!(target is CogUnitController))
            return false;
        CogUnitCondition condition = null;
        foreach (CogUnitCondition c in ((CogUnitController)target).UnitConditions)
        {
            if (c.ConditionKey == conditionKeyToRemove)
            {
                condition = c;
                break;
            }
        }
        if (condition != null)
        {
        	((CogUnitController)target).RemoveUnitCondition(condition);
		}
        return true;
    }

    public override string[] GetTextureAtlasPaths() { return null; }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return target is CogUnitController;
    }
}
