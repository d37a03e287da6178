/*
 * Base for timed conditions. Setup gives each condition an instance ID, stores its duration and
 * source unit, gathers the effect and ability-function components on the same GameObject, and
 * subscribes to three phase-start notifications and to units leaving play. Each phase start ages
 * the condition by one. Reaching the duration, or the source unit leaving play, calls Remove,
 * which does nothing here and is overridden by subclasses. OnEffectLeavesPlay unsubscribes from
 * all four notifications.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class CogCondition : CogMonoBehaviour
{
	/// <summary>
	/// Chooses which phase start a subclass reacts to; the base handlers below age on every phase
	/// start and do not read ageOnPhase.
	/// </summary>
	public enum Phase {
		Assault,
		Mine,
		HeroResources
	}
	
	public CogConstants.ConditionType conditionType;
	private string _conditionKey;
	public int ConditionInstanceID;
	/// <summary>
	/// -1 means the condition never ages out; see SetAge.
	/// </summary>
	protected int _duration = -1;
	protected bool _maintained = false;
	protected int _age = 0;
	protected List<CogConditionEffect> _conditionEffects;
	protected List<CogAbilityFunction> _abilityFunctions;
	public Phase ageOnPhase = Phase.Assault;
	/// <summary>
	/// -1 means no source unit, so OnUnitLeavePlay never removes the condition.
	/// </summary>
	public int BuffSourceId = -1;

	public bool Maintained
	{
		get
		{
			return _maintained;
		}
	}

	public string ConditionKey
	{
		get
		{
			return _conditionKey;
		}
	}

	public int Duration
	{
		get
		{
			return _duration;
		}
	}

	public int Age
	{
		get
		{
			return _age;
		}
		set
		{
			_age = value;
		}
	}

	public List<CogConditionEffect> ConditionEffects
	{
		get
		{
			return _conditionEffects;
		}
	}

	public List<CogAbilityFunction> AbilityFunctions
	{
		get
		{
			return _abilityFunctions;
		}
	}

	public void Setup(int duration, bool maintained, string key, CogUnitController source = null)
	{
		// A null source becomes -1, so the condition is not tied to any unit.
		Setup(duration, maintained, key, source == null ? -1 : source.UnitInstanceId);
	}

	public void Setup(int duration, bool maintained, string key, int sourceId)
	{
		int conditionInstanceID;
		// Maintained and ordinary conditions draw IDs from separate counters; the post-increment
		// hands out the current value, so a counter at 5 gives ID 5 and is left at 6.
		if(maintained) {
			conditionInstanceID = CogCombatController.Instance.NextMaintainedConditionInstanceID++;
		}
		else {
			conditionInstanceID = CogCombatController.Instance.NextConditionInstanceID++;
		}
		
		Setup(duration, maintained, key, conditionInstanceID, sourceId);
	}
	
	public virtual void Setup(int duration, bool maintained, string key, int conditionInstanceID, int sourceId)
	{
		Debug.Log("[MG] Setup Condition : " + conditionInstanceID + " this: " + this + " and owner: " + gameObject);
		ConditionInstanceID = conditionInstanceID;
		
		_duration = duration;
		_age = 0;
		_maintained = maintained;
		BuffSourceId = sourceId;
		
		_conditionKey = key;
		
		_conditionEffects = new List<CogConditionEffect>();
		_abilityFunctions = new List<CogAbilityFunction>();
		// Only components on this same GameObject are gathered, so effects must be added before
		// Setup runs.
		CogConditionEffect[] conditionEffects = gameObject.GetComponents<CogConditionEffect>();
		_conditionEffects.AddRange(conditionEffects);

		CogAbilityFunction[] abilityFunctions = gameObject.GetComponents<CogAbilityFunction>();
		_abilityFunctions.AddRange(abilityFunctions);
		
		//Ready for Phase Change Notifications
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogAssaultStarted", OnAssaultPhaseStarted);

		//Listen for units leaving play
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitLeavingPlay", OnUnitLeavePlay);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogHeroResourcesPhaseStarted", OnHeroResourcesStarted);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogMinePhaseStarted", OnMinePhaseStarted);
	}

	//When a Phase Started how should we age this condition
	#region Conditions Aging
	//AssaultPhaseStarted
	protected virtual void OnAssaultPhaseStarted(Dictionary<string, object> notificationData)
	{
		SetAge();
	}
	
	//HeroResourcesStarted
	protected virtual void OnHeroResourcesStarted(Dictionary<string, object> notificationData)
	{
		SetAge();
	}
	
	//MinePhaseStarted
	protected virtual void OnMinePhaseStarted(Dictionary<string, object> notificationData)
	{
		SetAge();
	}
	#endregion

	//When a unit leaves play should we remove this condition
	private void OnUnitLeavePlay(Dictionary<string, object> notificationData)
	{
		//If we have a condition from a unit and that unit leaves play, we need to remove this condition
		if(BuffSourceId != -1 && notificationData.ContainsKey("unit")) {
			CogUnitController unit = notificationData["unit"] as CogUnitController;

			// Matches on UnitInstanceId, the value Setup stored as BuffSourceId from the source
			// unit.
			if(unit.UnitInstanceId == BuffSourceId) {
				Remove();
			}
		}
	}

	//Age this condition
	protected void SetAge()
	{
		// With duration 2 the age becomes 1 on the first phase start, then 2 on the second, which
		// meets the duration and removes it; duration 0 is removed on the first phase start.
		if(_duration > -1) {
			_age++;
			
			if(_age >= _duration) {
				//Remove Condition
				Remove();
			}
		}
	}

	#region Remove Condition
	/// <summary>
	/// Subclasses that can be removed, such as CogCardCondition, override this; here reaching the
	/// duration or losing the source unit has no further effect.
	/// </summary>
	public virtual void Remove()
	{
		//Empty, only card conditions are removed
	}

	//But everyone needs to be able to gracefully destroy themself
	public virtual void OnEffectLeavesPlay()
	{
		//Unregister from phase changes.
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAssaultStarted", OnAssaultPhaseStarted);

		//Unregister from unit leaving play
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitLeavingPlay", OnUnitLeavePlay);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogHeroResourcesPhaseStarted", OnHeroResourcesStarted);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogMinePhaseStarted", OnMinePhaseStarted);
	}
	#endregion
}
