/*
 * Gives a unit target a new ability found by AbilityID, after optionally removing one existing
 * ability from the unit's CurrentAbilities list. The ability removed is either the parent ability
 * (when AbilityToReplace is "SELF") or the first whose card ID matches AbilityToReplace. When
 * activateImmediately is set and the new ability is an activated one with a primary targeter, the
 * unit can be selected, the UI is notified, and targeting starts at once. The asset overrides each
 * look up the same ability data to report texture atlases, register assets, or list card IDs.
 */
using System.Collections.Generic;
using UnityEngine;

using CogNetwork;
using CoreDataService = CogNetwork.CoreDataService;

public class CogApplyAbilityAbilityFunction : CogAbilityFunction {
	public string AbilityID;
	public string AbilityToReplace;
	public bool activateImmediately = false;
	public bool selectUnitOnActivation = true;

	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
		if(!(target is CogUnitController) || string.IsNullOrEmpty(AbilityID)) {
			return false;
		}

		CogUnitController unitTarget = target as CogUnitController;
		
		Debug.Log("ApplyAbility  " + AbilityID + " onto " + unitTarget);

		// Remove replaceable ability
		if(!string.IsNullOrEmpty(AbilityToReplace)) {
			GameObject abilityToReplace = null;
			// The "SELF" test ignores case, but it only applies when ParentAbility is set;
			// otherwise the text is matched against card IDs as written.
			if(AbilityToReplace.ToUpper() == "SELF" && ParentAbility != null) {
				abilityToReplace = ParentAbility.gameObject;
			} else {
				// Only the first ability with a matching CardID is chosen; if none match, nothing
				// is removed.
				foreach(GameObject existingAbiObj in unitTarget.CurrentAbilities) {
					CogAbility existingAbi = existingAbiObj.GetComponent<CogAbility>();
					if(existingAbi != null && existingAbi.AbilityData != null && existingAbi.AbilityData.CardID == AbilityToReplace) {
						abilityToReplace = existingAbiObj;
						break;
					}
				}
			}
			// Only the list entry is dropped here; this method does not destroy the GameObject.
			if(abilityToReplace != null)
				unitTarget.CurrentAbilities.Remove(abilityToReplace);
		}
		
		
		// Apply new ability
		CogAbilityData newAbilityData = CogDataManager.GetAbilityData(AbilityID);
		// The lookup result is passed on even if it is null; a null CogAbility back from
		// ApplyAbility counts as failure both for the error log below and for the return value.
		CogAbility newAbi = unitTarget.ApplyAbility(newAbilityData, unit);

		if(activateImmediately && newAbi != null) {
			// Non-activated abilities get a null targeter, so they are applied but never set up
			// for targeting, and no error is logged.
			CogAbilityTargeter targeter = newAbi is CogActivatedAbility ? (newAbi as CogActivatedAbility).GetPrimaryTargeter() : null;
			if(targeter != null) {
				CogActivatedAbility aa = newAbi as CogActivatedAbility;
				
				if(selectUnitOnActivation)
					unitTarget.Select(true);

				// Send a signal to the rest of the UI.
				Dictionary<string, object> aaData = new Dictionary<string, object>();
				aaData.Add("ability", newAbi);
				aaData.Add("unit", target);
				// The notification goes out before SetupAsAbility, so listeners see the ability
				// and unit before targeting begins.
				CogNotificationController.Instance.SendNotification("cogActivatedAbilitySetup", aaData);
				
				targeter.SetupAsAbility(unitTarget, newAbi, true);
			}
		} else if (newAbi == null) {
			Debug.LogError("[ERROR] Could not apply ability to unit: " + AbilityID + " " + unit + " from " + this.gameObject + " " + this);
		}

		return newAbi != null;
	}

	public override string[] GetTextureAtlasPaths() {
		CogAbilityData proxiedJsonData = CogDataManager.GetAbilityData(AbilityID);
		// A missing ID or missing data yields null rather than an empty array.
		if(proxiedJsonData == null) {
			Debug.LogError("AbilityData not found for ability '" + AbilityID + "'");
			return null;
		}
		return CogAssetController.Instance.GetTextureAtlasesForAbilityPrefab(proxiedJsonData);
	}

	public override int RegisterRequiredAssets() {
		if(!string.IsNullOrEmpty(AbilityID)) {
			CogAbilityData proxiedJsonData = CogDataManager.GetAbilityData(AbilityID);
			if(proxiedJsonData != null)
				return CogAssetController.Instance.RegisterAssetsForAbility(proxiedJsonData);
		}

		// Zero is returned when there is no ID or no data, meaning no asset callbacks are
		// expected.
		return 0;
	}

	public override CoreDataService.KeyAndRevision[] GetCardIds() {
		if(!string.IsNullOrEmpty(AbilityID)) {
			bool dataDidExist = CogDataManager.HasAbilityData(AbilityID);
			// When the data isn't loaded yet, a single key with only its name set is returned, so
			// the data is queried again.
			if(!dataDidExist) {
				// This return a place holder id with version 0, which will force a re-query for the data
				List<CoreDataService.KeyAndRevision> ret = new List<CoreDataService.KeyAndRevision>();

				ret.Add(new CoreDataService.KeyAndRevision() {
					name = AbilityID
				});
				return ret.ToArray();
			}

			CogAbilityData abilityData = CogDataManager.GetAbilityData(AbilityID);
			// Data without a FilePath falls through to the final null.
			if(abilityData != null && abilityData.FilePath != null) {
				return CogAssetController.Instance.GetCardIdsForAbilityPrefab(abilityData);
			}
		} else if(_parentAbility != null && _parentAbility.AbilityData != null) {
			Debug.LogWarning("ApplyAbility Ability function on " + _parentAbility.AbilityData.CardID + " does not have ability ID set");
		} else if(!(this is CogGhostlyRespawnAbilityFunction)) {
			Debug.LogWarning("ApplyAbility function does not have Ability ID set on " + CogTransform.name);
		}

		return null;
	}

	/*
	 * Needs:
	 * 
	 * AbilityID
	 * AbilityToReplace (if any)
	 */

	protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
		// This mirrors the guard at the top of DoEffect.
		if(!(target is CogUnitController) || string.IsNullOrEmpty(AbilityID)) {
			return false;
		}

		return true;
	}
}
