using UnityEngine;
using System.Collections.Generic;

public class CogClonedEffect : CogUnitConditionEffect
{
	private long _clonedUnitID;
	private List<CogAttributeModifier> _attributeModifiers;

	//From which version of clone card data is this clone from
	public int ClonedUnitRevision { get; set; }

	//Should we reapply the weapon (load new weapon sprites for new unit)
	public bool ReapplyWeapon { get; set; }

	public long ClonedUnitID
	{
		get
		{
			return _clonedUnitID;
		}
		set
		{
			_clonedUnitID = value;
		}
	}

	public override void Setup()
	{
		//Do nothing, wait for OnEffectComesIntoPlay
		if(_attributeModifiers == null) {
			_attributeModifiers = new List<CogAttributeModifier>();
		}
	}

	public override void OnEffectComesIntoPlay(ICogUnitConditionAffectable unit)
	{
		CogUnitData clonedUnitData = null;

		if(!CogGameManager.Instance.TestGame && ClonedUnitRevision > 0) {
			clonedUnitData = CogDataManager.GetUnitData(ClonedUnitID, ClonedUnitRevision);
		} else {
			clonedUnitData = CogDataManager.GetUnitData(_clonedUnitID);
		}

		if(clonedUnitData == null) {
			Debug.LogError("Failed to load unit that unit is cloning! id is " + _clonedUnitID + " with revision " + ClonedUnitRevision);
			return;
		}

		if(unit is CogUnitController) {

			CogUnitData originalUnitData = ((CogUnitController)unit).UnitData;

			if(ClonedUnitRevision <= 0) {
				ClonedUnitRevision = clonedUnitData.Revision;
			}

			Debug.Log("OnEffectComesIntoPlay for " + ((CogUnitController)unit).OriginalUnitData.CardID + " turning into " + _clonedUnitID);

			//Change CurrentHitPoints by the difference in the max hitpoints
			int differenceInHitPoints = clonedUnitData.MaxHitPoints - originalUnitData.MaxHitPoints;
			((CogUnitController)unit).OverridingUnitData = clonedUnitData;
			((CogUnitController)unit).SetCurrentHitPoints(((CogUnitController)unit).GetCurrentHitPoints() + differenceInHitPoints);

			//If the current movement type is the same as the OriginalUnitData, change it to the new Clone Type
			if(((CogUnitController)unit).CurrentMovementType == ((CogUnitController)unit).OriginalUnitData.MovementType) {
				((CogUnitController)unit).ChangeToMovementType(clonedUnitData.MovementType);
			}

			//Remove All Abilities From Original unit that are not on the clone and not already applied
			foreach(string abilityCardID in ((CogUnitController)unit).OriginalUnitData.Abilities) {

				if(clonedUnitData.Abilities.Contains(abilityCardID)) {
					//Keep the ability
				} else {
					foreach(GameObject potentialAbility in ((CogUnitController)unit).CurrentAbilities) {
						CogAbility ability = potentialAbility.GetComponent<CogAbility>();
						if(ability != null && ability.AbilityData.CardID == abilityCardID) {
							((CogUnitController)unit).RemoveAbility(ability);
							break;
						}
					}
				}
			}

			//Apply Abilities From Clone that are not already applied
			foreach(string abilityCardID in clonedUnitData.Abilities) {

				bool hasAbilityApplied = false;
				foreach(GameObject potentialAbility in ((CogUnitController)unit).CurrentAbilities) {
					CogAbility ability = potentialAbility.GetComponent<CogAbility>();
					if(ability != null && ability.AbilityData.CardID == abilityCardID) {
						hasAbilityApplied = true;
					}
				}

				if(hasAbilityApplied == false) {

					//Find Ability from Ability CardID
					CogAbilityData abilityData = CogDataManager.GetAbilityData(abilityCardID);

					if(abilityData == null) {
						//If the ability card is none, dont throw error
						if(abilityCardID != "None") {
							Debug.LogError("[ERROR] Could not Find Ability: " + abilityCardID + " During Clone.");
						}
					} else {

						//Apply ability
						((CogUnitController)unit).ApplyAbility(abilityData, (CogUnitController)unit);
					}
				}
			}
		}

		//If the unit to be cloned is a soldier, we need to apply unit data and animation data
		if(unit is CogSoldierController) {

			//Change Animation Sprites
			CogUnitAnimationData clonedUnitAnimationData = CogDataManager.GetUnitAnimationData(clonedUnitData.AnimationName);
			string prefabName = clonedUnitData.MovementType == CogConstants.MovementType.Fly ? clonedUnitAnimationData.FlyingAnimationPrefabName : clonedUnitAnimationData.AnimationPrefabName;
			((CogSoldierController)unit).ChangeAnimationAtlases(prefabName, clonedUnitData.Faction.ToString(), clonedUnitData.UnitAtlas, 
			                                                    clonedUnitData.ShowCape, clonedUnitData.ShowHelmet, clonedUnitData.ShowShoulderArmor, clonedUnitData.Gender == CogConstants.Gender.Female, clonedUnitData.ShowSkirt);

			//Apply Weapon
			((CogSoldierController)unit).ApplyWeapon(clonedUnitData.WeaponAtlas, clonedUnitData.WeaponName, clonedUnitData.WeaponType, clonedUnitData.OffhandItemAtlas, 
			                                         clonedUnitData.OffhandItemName, clonedUnitData.OffhandItemType);

			if(clonedUnitData.MovementType == CogConstants.MovementType.Fly && clonedUnitData.ShowWings) {
				((CogSoldierController)unit).ShowWingBones();
				((CogSoldierController)unit).AddWingsFromData(clonedUnitData);
			}

			//Apply Card Entrance & Idle Animation
			((CogSoldierController)unit).Invoke("AnimateDrop", 0.1f);
			((CogSoldierController)unit).Invoke("AnimateStandStill", 1.1f);

			//Reapply the weapon so that the attack information can be updated (OnHitFrames)
			if(this.ReapplyWeapon) {
				CogCombatController.Instance.ReapplyWeapon(((CogSoldierController)unit));
			}
		}

		//Remove Clone Helper Ability If It Exists
		foreach(GameObject potentialAbility in ((CogUnitController)unit).CurrentAbilities) {
			CogAbility ability = potentialAbility.GetComponent<CogAbility>();
			if(ability != null && ability.AbilityData.CardID == "clone_helper") {
				((CogUnitController)unit).RemoveAbility(ability);
				break;
			}
		}
	}

	public override void DoEffect()
	{

	}

	public override void OnEffectLeavesPlay(ICogUnitConditionAffectable unit)
	{
		//Remove Attribute Modifiers
		if(unit is CogUnitController && _attributeModifiers != null) {
			
			foreach(CogAttributeModifier attributeModifier in _attributeModifiers) {
				((CogUnitController)unit).RemoveUnitAttributeModifier(attributeModifier);
			}
		}
	}

	public override CogConstants.ConditionEffectType GetConditionEffectType()
	{
		return CogConstants.ConditionEffectType.UnitAttributeChangingEffect;
	}

	public override long GetIntData()
	{
		return _clonedUnitID;
	}

	//Only stores the id, this effect has to be applied later on when the serialization controller is done
	public override void SetIntData(long intData)
	{
		_clonedUnitID = intData;
	}

	public override List<object> StateData
	{
		get {
			List<object> data = new List<object>();
			data.Add(_clonedUnitID);
			data.Add(ClonedUnitRevision);
			return data;
		}

		set {
			if(value != null) {
				List<object> data = value;

				if(data.Count > 0) {
					ClonedUnitID = System.Convert.ToInt64(data[0]);
				}

				if(data.Count > 1) {
					ClonedUnitRevision = (int)data[1];
				}
			}
		}
	}
}
