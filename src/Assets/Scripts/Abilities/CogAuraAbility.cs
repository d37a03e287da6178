/*
 * Keeps a set of units within range of a source unit and removes the aura's conditions from units
 * that leave. On each listened event, ApplyAura compares the units now in range with the tracked
 * dictionary, announces newcomers with "cogUnitEnteredAura", and strips the condition from units
 * no longer in range. Units are only recorded when a "cogUnitConditionApplied" notification names
 * this aura as parentAbility, so the dictionary fills in through that reply and not in ApplyAura
 * itself. SetSource must run before ApplyAura does anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CogAuraAbility : CogAbility
{
	CogUnitController source;
	/// <summary>
	/// Maps each tracked unit to the condition this aura put on it, so that exact condition can be
	/// removed later.
	/// </summary>
	Dictionary<CogUnitController, CogUnitCondition> affectedUnits;
	public int range = 3;
	
	public CogAuraAbility() : base()
	{
		type = AbilityType.Aura;
	}
	
	protected override void Awake () 
	{
		base.Awake();
		
		// Created before the listeners are registered, so no handler sees a null dictionary.
		affectedUnits = new Dictionary<CogUnitController, CogUnitCondition>();
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitConditionApplied", AddAffectedUnit);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitEnteredLocation", ApplyAura);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogAfterRetry", ApplyAura);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogPlaybackReady", ApplyAura);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitEnteringPlay", ApplyAura);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitChangedControl", OnUnitChangedControl);
	}
	
	public override void SetSource(CogUnitController source)
	{
		this.source = source;
		base.SetSource(source);
	}

	public void OnUnitChangedControl(Dictionary<string, object> notificationData) 
	{
		CogUnitController noLongerAffectedUnit = null;
		if (notificationData.ContainsKey("unit"))
		{
			noLongerAffectedUnit = (CogUnitController)notificationData["unit"];
		}
		
		// A unit that changes control loses its current condition first, so the ApplyAura call
		// below sees it as new if it is still in range.
		if (noLongerAffectedUnit != null && affectedUnits.ContainsKey(noLongerAffectedUnit) && affectedUnits[noLongerAffectedUnit] != null)
		{
			noLongerAffectedUnit.RemoveUnitCondition(affectedUnits[noLongerAffectedUnit]);
			affectedUnits.Remove(noLongerAffectedUnit);
		}
		
		ApplyAura(notificationData);
	}
	
	public void ApplyAura(Dictionary<string, object> notificationData)
	{
		if (source == null)
		{
			Debug.Log("[dev] Aura source is null. Ignoring ApplyAura");
			return;
		}

		// Find currently affected units
		List<ICogTargetable> affectedUnitsNow = CogCombatUtil.GetUnitsInRangeOfUnit(source, range, CogCombatUtil.UnitListScope.All, false, true, false).allowedUnits;

		// Send notification for units who are newly affected
		List<ICogTargetable> newlyAffectedUnits = new List<ICogTargetable>();

		// A unit stays in the newcomer list until its condition is recorded, so it is announced
		// again on every ApplyAura until that happens.
		foreach (CogUnitController affectedUnit in affectedUnitsNow)
		{
			if (!affectedUnits.ContainsKey(affectedUnit))
			{
				newlyAffectedUnits.Add(affectedUnit);
			}
		}

		if(newlyAffectedUnits.Count > 0)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["targets"] = newlyAffectedUnits;
			data["aura"] = this;

			CogNotificationController.Instance.SendNotification("cogUnitEnteredAura", data);
		}
		
		// Remove old units
		List<CogUnitController> units = new List<CogUnitController>();
		
		// Departed units are collected into a separate list because the dictionary cannot be
		// changed while its keys are being enumerated.
		foreach (CogUnitController currentUnit in affectedUnits.Keys)
		{
			if (!affectedUnitsNow.Contains(currentUnit))
			{
				if (affectedUnits.ContainsKey(currentUnit) && affectedUnits[currentUnit] != null)
				{
					currentUnit.RemoveUnitCondition(affectedUnits[currentUnit]);
				}
				units.Add(currentUnit);
			}
		}
		
		foreach (CogUnitController unit in units)
		{
			affectedUnits.Remove(unit);
		}

		units.Clear();
	}
	
	void AddAffectedUnit(Dictionary<string, object> notificationData)
	{
		CogAbility ability = (CogAbility)notificationData["parentAbility"];
		CogUnitController affectedUnit = notificationData["unit"] is CogUnitController ? (CogUnitController)notificationData["unit"] : null;
		CogUnitCondition affectedCondition = (CogUnitCondition)notificationData["condition"];
		
		// Conditions belonging to other abilities are ignored; a second condition for a unit
		// already tracked is logged and not stored.
		if (ability != null && affectedUnit != null && affectedCondition != null && ability == this)
		{
			if (!affectedUnits.ContainsKey(affectedUnit))
			{
				affectedUnits.Add(affectedUnit, affectedCondition);
			}
			else
			{
				Debug.Log("Affected Units already contains unit #" + affectedUnit.UnitInstanceId + " " + affectedUnit.UnitData.CardID);
			}
		}
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Removes the same six listeners registered in Awake.
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitConditionApplied", AddAffectedUnit);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitEnteredLocation", ApplyAura);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitEnteringPlay", ApplyAura);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAfterRetry", ApplyAura);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogPlaybackReady", ApplyAura);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitChangedControl", OnUnitChangedControl);
	}
}
