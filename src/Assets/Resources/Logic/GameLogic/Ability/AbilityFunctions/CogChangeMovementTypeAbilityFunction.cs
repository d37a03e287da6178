/*
 * Switches a unit target's movement type through its controller and passes along the effect path
 * in EffectToAdd; DoEffect and WillRunOnTarget both reject targets that are not units.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogChangeMovementTypeAbilityFunction : CogAbilityFunction {
    public CogConstants.MovementType movementType;
    /// <summary>
    /// Path string handed to ChangeToMovementType together with the new movement type.
    /// </summary>
    public string EffectToAdd = "Effects/Wings";

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
        if(!(target is CogUnitController)) {
            return false;
        }

        CogUnitController controller = target as CogUnitController;
        controller.ChangeToMovementType(movementType, true, EffectToAdd);

        return true;
    }

    public override string[] GetTextureAtlasPaths() {
        return null;
    }
    
    override protected bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
        return (target is CogUnitController);
    }
}
