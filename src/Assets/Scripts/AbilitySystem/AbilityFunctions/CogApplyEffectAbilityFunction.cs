/*
 * Spawns a visual effect on the target, choosing how by target type: units go through the
 * overridable ApplyEffectHelper, other CogMonoBehaviours and card targets use BuildEffectOnTarget,
 * and empty tiles use BuildEffectAtTile. Each created effect is kept in a list so that
 * ClearEffects can detach it from the unit and destroy it. OnDestroy calls ClearEffects only when
 * removeEffectsOnAbilityRemoval is set.
 */
using UnityEngine;

using System.Collections.Generic;

public class CogApplyEffectAbilityFunction : CogAbilityFunction {
	public string 	EffectStringPath;
	public bool		MatchUnitOpacity = true;
	public bool		playEffectIfDead = true;
	public bool 	MatchTargetScale = false;

	public bool 	ParseForFactionAndAlt;

	public bool removeEffectsOnAbilityRemoval;

	/// <summary>
	/// This list is created on first use and grows with every successful DoEffect until
	/// ClearEffects empties it.
	/// </summary>
	private List<GameObject> _effects;

	public float EffectRotation = 0f;
	/// <summary>
	/// Holds only the latest unit target; ClearEffects detaches every stored effect from this one
	/// unit.
	/// </summary>
	protected CogUnitController _targetUnit;

	/// <summary>
	/// The default passes the inherited unit and no projectile info; subclasses override this to
	/// choose another source.
	/// </summary>
	virtual protected GameObject ApplyEffectHelper(CogUnitController targetUnit, string effectPath, Dictionary<string, object> notificationData) {
		return CogCombatUtil.ApplyEffect(targetUnit, effectPath, unit, null, MatchUnitOpacity);
	}

	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
		string effectPath = EffectStringPath;
		GameObject effect = null;
		CogMonoBehaviour targetBase = null;

		// Units are tested first because a unit is also a CogMonoBehaviour (see the cast below),
		// so swapping the order would send units to the generic branch.
		if(target is CogUnitController) {
			// This is assigned before the dead check, so even a rejected call replaces the stored
			// target.
			_targetUnit = (CogUnitController)target;
			if(!playEffectIfDead && ((CogUnitController)target).IsDead())
				return false;

			if(ParseForFactionAndAlt) {
				effectPath = CogUtil.ParseEffectPath(effectPath, _targetUnit.ControllingPlayer);
				Debug.Log("Parsed Effect path: " + effectPath);
			}

			targetBase = (CogMonoBehaviour)target;
			effect = ApplyEffectHelper(_targetUnit, effectPath, notificationData);
		} else if (target is CogMonoBehaviour) {
			targetBase = (CogMonoBehaviour)target;
			effect = CogCombatUtil.BuildEffectOnTarget(effectPath, targetBase, false);
		} else if (target is CogCardTargetable) {
			// Card targets get an effect only during the local player's live turn, never during
			// playback.
			if(CogGamePhaseController.Instance.InPlayback || !CogGamePhaseController.Instance.IsLocalPlayersTurn()) {
				return false;
			}
			CogCardTargetable ct = (CogCardTargetable)target;
			targetBase = ct.CardBehavior;
			
			// If CardBehavior is null, effect stays null and the error below returns false.
			if(targetBase != null) {
				effect = CogCombatUtil.BuildEffectOnTarget(effectPath, targetBase, false);
			}
		} else if(target is CogEmptySpaceTargetable) {
			CogEmptySpaceTargetable emptySpace = target as CogEmptySpaceTargetable;
			
			effect = CogCombatUtil.BuildEffectAtTile(effectPath, emptySpace.GetTile());
		} else {
			Debug.LogError("Could not apply effect on a target that was not a unit nor a monobehavior. "+ effectPath + " to target:" + target + " on " + ParentAbility + " from Ability Source: " + AbilitySource);
			return false;
		}

		if(effect == null) {
			Debug.LogError("[ERROR] Effect not created: " + effectPath + " on target:" + target + " on " + ParentAbility + " from Ability Source: " + AbilitySource);
			return false;
		}

		if(_effects == null)
			_effects = new List<GameObject>();
		_effects.Add(effect);

		if(EffectRotation != 0) {
			CogAutoRotateEffect autoRotateEffect = effect.AddComponent<CogAutoRotateEffect>();
			autoRotateEffect.RotationSpeed = new Vector3(0, 0, EffectRotation);
		}

		if(MatchTargetScale) {
			// Set effect transform
			CogScaleTransformBehavior scaleBe = effect.GetComponent<CogScaleTransformBehavior>();
			// Empty-space targets leave targetBase null, so they only log here.
			if(scaleBe != null && targetBase != null) {
				scaleBe.SetLocalScale(targetBase.scaleBehavior.GetLocalScale());
			} else {
				Debug.Log("No Scale Behavior found while applying effect to " + effect);
			}
		}

		return true;
	}
	
	public override void ClearEffects() {
		try
		{
		// Any exception from base clearing or from destroying effects is caught, and only its
		// message is logged.
		base.ClearEffects();

		if(_effects != null) {
			foreach(GameObject effect in _effects) {
				if(_targetUnit != null) {
					_targetUnit.RemoveEffect(effect);
				}
				CogUtil.DestroyWithNotification(effect, true);
			}
			_effects.Clear();
		}

		}

		catch(System.Exception ex)
		{
			Debug.LogError("Error clearing effects: " + ex.Message);
		}

	}

	public override string[] GetTextureAtlasPaths() {
		return null;
	}

	/// <summary>
	/// DoEffect also has branches for card and empty-space targets; those pass this check only if
	/// they are CogMonoBehaviours.
	/// </summary>
	protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
		return target is CogUnitController || target is CogMonoBehaviour;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy ();

		if(removeEffectsOnAbilityRemoval)
		{
			ClearEffects();
		}
	}
}
