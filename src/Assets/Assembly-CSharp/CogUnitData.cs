/*
 * Unit card data holding combat stats, ability lists, visual and animation settings, weapon
 * effects and starting mine counts. Names come from the unit-name file, and hero and soldier data
 * inherit this. The constructor makes every list non-null and sets BaseScale to 1. ToString
 * appends unit fields to the card text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CogUnitData : CogCardData
{
	public string CustomPrefab;
	public int Damage;
	public int Defense;
	public int Move;
	public int MaxHitPoints;
	public int Range;
	public float headOffset;
	[HideInInspector]
	public List<string> Abilities;
	[HideInInspector]
	public List<long> AbilityIds;
	public float BaseScale;
	public float SelectedScale;
	public float SelectedScaleDuration;
	[HideInInspector]
	public string AnimationName;
	[HideInInspector]
	public string UnitAtlas;
	[HideInInspector]
	public string WingAtlas;
	[HideInInspector]
	public string WeaponAtlas;
	[HideInInspector]
	public string WeaponName;
	[HideInInspector]
	public string OffhandItemAtlas;
	[HideInInspector]
	public string OffhandItemName;
	public bool ShowCape;
	public bool ShowHelmet;
	public bool ShowShoulderArmor;
	public bool ShowSkirt;
	public bool ShowWings;
	public string WingEffect;
	public bool AnimateWingsWithUnit;
	public float RunSpeed;
	public List<string> EffectsPrefabs;
	public CogConstants.Gender Gender;
	public CogConstants.Race Race;
	public CogConstants.ArmorType ArmorType;
	public CogConstants.AttackType AttackType;
	public CogConstants.DamageType DamageType;
	[HideInInspector]
	public CogConstants.WeaponType WeaponType;
	public CogConstants.MovementType MovementType;
	public List<CogConstants.WeaponProjectileInfo> WeaponProjectiles;
	public string WeaponEffectPath;
	public Vector3 WeaponEffectOffset;
	public float PercentageForWeaponEffects;
	public CogConstants.DamageHitEffect WeaponHitEffect;
	public CogConstants.OffhandItemType OffhandItemType;
	public CogConstants.SpecialAnimationType SpecialAnimationType;
	public int StartingGoldMines;
	public int StartingAmethystMines;
	public int StartingEmeraldMines;

	public CogUnitData()
	{
		// New instances get empty lists, so ToString can read AbilityIds.Count without a null
		// check.
		this.Abilities = new List<string>();
		this.AbilityIds = new List<long>();
		this.EffectsPrefabs = new List<string>();
		this.WeaponProjectiles = new List<CogConstants.WeaponProjectileInfo>();
        
		// BaseScale starts at 1, meaning no scaling. SelectedScale and SelectedScaleDuration stay
		// 0 unless set.
		this.BaseScale = 1f;
	}

	public override string ToString()
	{
		string firstAbility = "none";
		string secondAbility = "none";
		// Only the first two ability ids are shown, with "none" for each missing one. With ids
		// [7], ability1 is 7 and ability2 is none.
		if (this.AbilityIds.Count > 0)
		{
			firstAbility = this.AbilityIds[0].ToString();
		}
		if (this.AbilityIds.Count > 1)
		{
			secondAbility = this.AbilityIds[1].ToString();
		}
		// The card text ends with the back story and no newline, so "damage :" continues that
		// line.
		string baseText = base.ToString();
		// EffectsPrefabs is passed as a List, and List's ToString prints the type name rather than
		// the prefab names.
		return string.Concat(new object[]
		{
			baseText,
			"damage :",
			this.Damage,
			"\ndefense :",
			this.Defense,
			"\nmove :",
			this.Move,
			"\nmaxHitPoints :",
			this.MaxHitPoints,
			"\nability1 :",
			firstAbility,
			"\nability2 :",
			secondAbility,
			"\nbaseScale :",
			this.BaseScale,
			"\nselectedScale :",
			this.SelectedScale,
			"\nselectedScaleDuration :",
			this.SelectedScaleDuration,
			"\nunitAtlas :",
			this.UnitAtlas,
			"\nwingAtlas :",
			this.WingAtlas,
			"\nweaponAtlas :",
			this.WeaponAtlas,
			"\nweaponName :",
			this.WeaponName,
			"\noffhandItemAtlas :",
			this.OffhandItemAtlas,
			"\noffhandItemName :",
			this.OffhandItemName,
			"\nshowCape  :",
			this.ShowCape,
			"\nshowShoulderArmor :",
			this.ShowShoulderArmor,
			"\nshowSkirt :",
			this.ShowSkirt,
			"\nrunSpeed :",
			this.RunSpeed,
			"\neffectsPrefabs :",
			this.EffectsPrefabs,
			"\ngender :",
			this.Gender.ToString(),
			"\nrace :",
			this.Race.ToString(),
			"\narmorType :",
			this.ArmorType.ToString(),
			"\nweaponType :",
			this.WeaponType.ToString(),
			"\noffhandItemType :",
			this.OffhandItemType.ToString(),
			"\nspecialAnimationType :",
			this.SpecialAnimationType.ToString(),
			"\nstartingGoldMines :",
			this.StartingGoldMines,
			"\nstartingAmethystMines :",
			this.StartingAmethystMines,
			"\nstartingEmeraldMines :",
			this.StartingEmeraldMines,
			"\n"
		});
	}

	/// <summary>
	/// Replaces the card-name file with the unit-name file for DisplayName lookups.
	/// </summary>
	public override LocalizationSettings.LanguageFiles NameLocalizationFilePath
	{
		get
		{
			return LocalizationSettings.LanguageFiles.UnitNames;
		}
	}
}
