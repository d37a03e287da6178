/*
 * Changes a soldier's visible gear by switching main or off-hand weapons, adding an amulet or hand
 * item, or hiding hands. RegisterRequiredAssets requests the asset bundle for each enabled item
 * and sums the callback counts it gets back. Each bundle's directory comes from the faction found
 * in the atlas path plus "Weapons", and its asset name is the last path segment. With
 * revertWeaponOnAbilityRemoval set, DoEffect records each target's instance id, and OnDestroy
 * finds those units again to revert their weapons and hide the amulet and hand item.
 */
using UnityEngine;

using System.Collections.Generic;

public class CogApplyEquipmentAbilityFunction : CogAbilityFunction {
	public bool					hideMainHand = false;
	public bool					switchMainHand = false;
	[HideInInspector]
	public string				weaponAtlasPath;
	[HideInInspector]
	public string				weaponName;
	public CogConstants.WeaponType 	weaponType;

	public bool					hideOffHand = false;
	public bool					switchOffHand = false;
	[HideInInspector]
	public string				offhandItemAtlasPath;
	[HideInInspector]
	public string				offhandItemName;
	public CogConstants.OffhandItemType	offhandItemType;

	public bool					addAmulet = false;
	[HideInInspector]
	public string				amuletAtlasPath;
	[HideInInspector]
	public string				amuletName;

	public bool					addHandItem = false;
	public bool 				handItemIsFrontHand = true;
	[HideInInspector]
	public string				handItemAtlasPath;
	[HideInInspector]
	public string				handItemName;

	public bool					revertWeaponOnAbilityRemoval = false;
	
	/// <summary>
	/// Stores ids rather than units, so OnDestroy skips any unit no longer found; the same unit hit
	/// twice is listed, and reverted, twice.
	/// </summary>
	private List<int>			_unitIds;

	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
		if(!(target is CogSoldierController)) {
			return false;
		}

		Debug.Log("ApplyEquipmentAbilityFunction. switchMainHand="+switchMainHand+" switchOffhand="+switchOffHand+" addAmulet="+addAmulet);

		// Store the unit instance id
		if(revertWeaponOnAbilityRemoval) {
			if(_unitIds == null)
				_unitIds = new List<int>();
			// A soldier passed the check above, so the cast to CogUnitController holds.
			_unitIds.Add(((CogUnitController)target).UnitInstanceId);
		}

		// If we aren't switching hands make sure that we don't try and load new weapons into memory.
		if(!switchMainHand && weaponType != CogConstants.WeaponType.None) {
			weaponType = CogConstants.WeaponType.None;
		}
		if(!switchOffHand && offhandItemType != CogConstants.OffhandItemType.None) {
			offhandItemType = CogConstants.OffhandItemType.None;
		}
		// Both hands' arguments go in one call; a hand that is not switching has its type set to
		// None above.
		if(switchMainHand || switchOffHand) {
			((CogSoldierController)target).ApplyWeapon(weaponAtlasPath, weaponName, weaponType, offhandItemAtlasPath, offhandItemName, offhandItemType);
		}
		if(addAmulet) {
			((CogSoldierController)target).ApplyAmulet(amuletAtlasPath, amuletName);
		} 
		if(addHandItem)
		{
			((CogSoldierController)target).ApplyHandItem(handItemIsFrontHand,handItemAtlasPath,handItemName);
		}
		// Hiding runs after any switch or addition in the same call.
		if(hideMainHand || hideOffHand) {
			((CogSoldierController)target).HideWeapon(hideMainHand, hideOffHand);
		}

		return true;
	}

	public override int RegisterRequiredAssets() {
		int callbacksRequired = 0;

		if(switchMainHand) {
			// Only the literal "None" counts as an unset path.
			if(weaponAtlasPath != "None") {
				// For example, if a Faction member is named Foo and the path is "x/foo/Bar", the
				// directory is "FooWeapons" and the asset name is "Bar".
				string factionDirectory = GetFactionFromPath(weaponAtlasPath) + "Weapons";
				string[] parts = weaponAtlasPath.Split('/');
				string assetName = parts[parts.Length-1];
				callbacksRequired += CogAssetController.Instance.RetrieveAssetBundleIfNeeded(factionDirectory, weaponAtlasPath, assetName, CogAssetManifest.AssetType.Weapons);
			} else {
				Debug.LogWarning("Set to switch main hand but no atlas path is set for " + CogTransform.name);
			}
		}
		if(switchOffHand) {
			if(offhandItemAtlasPath != "None") {
				string factionDirectory = GetFactionFromPath(offhandItemAtlasPath) + "Weapons";
				string[] parts = offhandItemAtlasPath.Split('/');
				string assetName = parts[parts.Length-1];
				callbacksRequired += CogAssetController.Instance.RetrieveAssetBundleIfNeeded(factionDirectory, offhandItemAtlasPath, assetName, CogAssetManifest.AssetType.Weapons);
			} else {
				Debug.LogWarning("Set to switch off hand but no atlas path is set");
			}
		}
		if(addAmulet) {
			if(amuletAtlasPath != "None") {
				string factionDirectory = GetFactionFromPath(amuletAtlasPath) + "Weapons";
				string[] parts = amuletAtlasPath.Split('/');
				string assetName = parts[parts.Length-1];
				// Amulets are fetched from the same "Weapons" directory and with the same asset
				// type as weapons.
				callbacksRequired += CogAssetController.Instance.RetrieveAssetBundleIfNeeded(factionDirectory, amuletAtlasPath, assetName, CogAssetManifest.AssetType.Weapons);
			} else {
				Debug.LogWarning("Set to switch amulet but no atlas path is set");
			}
		}
		if(addHandItem)
		{
			if(handItemAtlasPath != "None") {
				string factionDirectory = GetFactionFromPath(handItemAtlasPath) + "Weapons";
				string[] parts = handItemAtlasPath.Split('/');
				string assetName = parts[parts.Length-1];
				callbacksRequired += CogAssetController.Instance.RetrieveAssetBundleIfNeeded(factionDirectory, handItemAtlasPath, assetName, CogAssetManifest.AssetType.Weapons);
			} else {
				Debug.LogWarning("Set to switch hand item but no atlas path is set");
			}
		}
		return callbacksRequired;
	}

	private string GetFactionFromPath(string path) {
		// Enum.GetValues returns members in order of underlying value, and the first member whose
		// lowercased name appears in the path wins; the match is case-sensitive, so the path must
		// hold the name in lowercase.
		foreach(CogConstants.Faction faction in System.Enum.GetValues(typeof(CogConstants.Faction))) {
			if(path.Contains(faction.ToString().ToLower())) {
				return faction.ToString();
			}
		}

		Debug.LogError("Failed to figure out faction from path '" + path + "'");
		// On failure the directory becomes "noneWeapons".
		return "none";
	}

	public override string[] GetTextureAtlasPaths() {
		string[] ret = null;

		// Only weapon atlases are reported, never amulet or hand-item atlases; when no hand
		// switches, the result is an empty array, not null.
		if(switchMainHand && switchOffHand) {
			ret = new string[2];
			ret[0] = weaponAtlasPath;
			ret[1] = offhandItemAtlasPath;
		} else if(switchMainHand) {
			ret = new string[1];
			ret[0] = weaponAtlasPath;
		} else if(switchOffHand) {
			ret = new string[1];
			ret[0] = offhandItemAtlasPath;
		} else {
			ret = new string[0];
		}

		return ret;
	}

	protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
		return target is CogSoldierController;
	}

	protected override void OnDestroy()
	{
		try
		{
		base.OnDestroy ();
		// Base teardown runs first; the revert then uses the switch flags, so only hands this
		// component switched are reverted.
		if(revertWeaponOnAbilityRemoval && _unitIds != null) {
			foreach(int unitInstanceId in _unitIds) {
				CogUnitController unit = CogCombatUtil.GetUnitByUnitInstanceID(unitInstanceId);
				if(unit != null && unit is CogSoldierController) {
					((CogSoldierController)unit).RevertWeapon(switchMainHand, switchOffHand);
					if(addAmulet)
						((CogSoldierController)unit).HideAmulet();
					if(addHandItem)
						((CogSoldierController)unit).HideHandItem(true);
				}
			}
		}
		}
		catch(System.Exception e)
		{
			Debug.LogError("Error while removing equipment ability function: "+e.Message);
			Debug.LogException(e);
		}
	}
}
