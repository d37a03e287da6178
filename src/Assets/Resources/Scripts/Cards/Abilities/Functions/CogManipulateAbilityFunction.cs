/*
 * Moves a unit through the air to an empty tile. The ability's target is the empty space. The unit
 * to move must arrive in notificationData under "initialTarget". DoEffect and WillRunOnTarget
 * apply the same two conditions.
 */
using System.Collections.Generic;

public class CogManipulateAbilityFunction : CogAbilityFunction
{
    public float upDownDuration = 0.5f;

    public float moveDuration = 1.5f;

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        if (!(target is CogEmptySpaceTargetable))
            return false;

        CogEmptySpaceTargetable emptySpaceTargetable = (CogEmptySpaceTargetable)target;
        // Both a missing key and a non-unit value under "initialTarget" reject the effect. This
        // means only a unit picked in an earlier targeting step can be moved.
        if (!notificationData.ContainsKey("initialTarget") || !(notificationData["initialTarget"] is CogUnitController))
            return false;

        CogUnitController targetUnit = (CogUnitController)notificationData["initialTarget"];
        // upDownDuration and moveDuration are passed straight through. With the defaults the unit
        // takes 0.5 for the vertical part and 1.5 for the move.
        targetUnit.FloatToTile(emptySpaceTargetable.GetTile(), upDownDuration, moveDuration);
        return true;
    }

    public override string[] GetTextureAtlasPaths() { return null; }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
		return target is CogEmptySpaceTargetable && notificationData.ContainsKey("initialTarget") && notificationData["initialTarget"] is CogUnitController;
    }
}
