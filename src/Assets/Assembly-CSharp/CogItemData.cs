/*
 * Shared serialized fields for faction, card type, release set, rarity and extra requirements,
 * used by card and component data.
 */
using System;
using UnityEngine;

[Serializable]
public class CogItemData : CogData
{
	[HideInInspector]
	public CogConstants.Faction Faction;
	public CogConstants.CardType CardType;
	public int ReleaseSet;
    public CogConstants.CardRarity Rarity;
	public CogConstants.AdditionalCardRequirements AdditionalRequirements;

	public CogItemData()
	{
	}
}
