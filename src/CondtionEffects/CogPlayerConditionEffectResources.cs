/*
 * Changes the phase controller's resource pool when the condition comes into play, leaves play, or
 * both, as two flags choose. ApplyResources adds, spends or multiplies amount of the chosen
 * resource, optionally switching to the faction's main resource first, then sends
 * cogPhaseInfoUpdated. StateData saves and restores resource, amount and UseOwnersResourceType.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CogPlayerConditionEffectResources:CogPlayerConditionEffect
{
	public CogConstants.ResourceType resource = CogConstants.ResourceType.Gold;
	public int amount = 1;
	public CogAttributeModifier.ModifierType modifierType;
	/// <summary>
	/// By default resources are applied when the condition ends, not when it starts.
	/// </summary>
	public bool ApplyOnEffectLeavesPlay = true;
	public bool UseOwnersResourceType;
	public bool ApplyOnEffectComesIntoPlay;

	#region implemented abstract members of CogPlayerConditionEffect
	public override void Setup ()
	{

	}

	public override void OnEffectComesIntoPlay (CogCombatPlayerController player)
	{
		Debug.Log ("!******! Player #" + player.number + " got +"+ amount + " resource condition: "+resource);
		Debug.LogWarning ("!******! Player #" + player.number + " got +"+ amount + " resource condition: "+resource);
		if (ApplyOnEffectComesIntoPlay) {
			ApplyResources (player);
		}
	}

	public override void DoEffect ()
	{

	}

	public override void OnEffectLeavesPlay (CogCombatPlayerController player)
	{
		if (ApplyOnEffectLeavesPlay) {
			ApplyResources(player);
		}
	}
	public void ApplyResources(CogCombatPlayerController player){
		if (UseOwnersResourceType) {
			// Overwrites the resource field, so the switch persists and is also saved in
			// StateData.
			resource = CogUtil.GetMainResourceType (player.Faction);
		}
		switch(modifierType){
		case CogAttributeModifier.ModifierType.Additive:
			CogGamePhaseController.Instance.AddResources(resource, amount);
			break;
		case CogAttributeModifier.ModifierType.Subtractive:
			CogGamePhaseController.Instance.SpendResources(resource,amount);
			break;
		case CogAttributeModifier.ModifierType.Multiplicative:
			// Adds the current pool amount-1 more times: with 3 gold and amount 3, two additions
			// of 3 give 9. An amount of 1 or less changes nothing.
			int resourceInc = CogGamePhaseController.Instance.resourcesToSpend[resource];
			for(int i=0;i<amount-1;i++)
				CogGamePhaseController.Instance.AddResources(resource,resourceInc);
			break;
		}
		CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
	}
	public override CogConstants.ConditionEffectType GetConditionEffectType ()
	{
		return CogConstants.ConditionEffectType.None;
	}


	public override List<object> StateData {
		get {
			List<object> retval = new List<object>();
			retval.Add(resource);
			retval.Add(amount);
			retval.Add(UseOwnersResourceType);

			return retval;
		}
		set {
			if (value != null){
				List<object> data = value as List<object>;
				// Each entry is read by position and is optional; resource is parsed from its text
				// form, so a stored enum value or its name both restore.
				if (data.Count > 0)
					resource = (CogConstants.ResourceType)Enum.Parse(typeof(CogConstants.ResourceType), data[0].ToString());
				if (data.Count > 1)
					amount = (int)data[1];
				if (data.Count > 2)
					UseOwnersResourceType = (bool)data [2];
			}
		}
	}

	#endregion
}
