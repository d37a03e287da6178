/*
 * Uses an ability that belongs to a unit. It checks that the request came from this ability's own
 * targeter, logs the use unless the ability is a helper, and runs the base use. It then starts the
 * cooldown and reports the use to the unit. It records unit-ability actions for serialization, and
 * on cancel it can destroy its own game object.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogUnitActivatedAbility : CogActivatedAbility
{
	public bool DestroyOnCancel;
    public bool IsHelper;
	
	public CogUnitActivatedAbility()
		: base()
	{}
	
	public override void UseAbility(Vector2 location, Dictionary<string,object> notificationData)
	{
		// Without a second target, the two-location overload gets CogConstants.NoLocationVector.
		UseAbility(location, CogConstants.NoLocationVector, notificationData);
	}
	
	public override void UseAbility(Vector2 targetLocation, Vector2 secondaryTargetLocation, Dictionary<string,object> notificationData)
	{
        if (notificationData != null && notificationData.ContainsKey("targeter"))
        {
            CogAbilityTargeter targeter = (CogAbilityTargeter)notificationData["targeter"];

            // A targeter owned by another ability means the request is not for this one, so
            // nothing is logged, used or cooled down.
            if (targeter.SourceAbility != this) return;
        }

        if (!this.IsHelper) CogBattleLogController.AddActivatedAbilityMessage(Unit, AbilityData);
		base.UseAbility(targetLocation, secondaryTargetLocation, notificationData);
		SetCooldown();
        
        // IsHelper is passed on, so the unit receives it along with the use.
        _unit.UsedActivatedAbility(IsHelper);
	}
	
	protected override void AddSerializationMessage(Vector2 targetLocation, Vector2 secondaryTargetLocation)
	{
		CogCombatSerializationController.Instance.AddAction(new CogSerializableUseUnitAbilityAction(_unit, AbilityData, targetLocation, secondaryTargetLocation));
	}
	
	public override void Cancel()
	{
		base.Cancel();
		if (DestroyOnCancel)
		{
			// Runs after the base cancel, so that cancel logic is finished before the object goes.
			CogUtil.DestroyWithNotification(gameObject);
		}
	}
}
