/*
 * Holds one campaign's serialized settings, including its number, text keys, avatar and level IDs,
 * and sorts campaigns by ascending Number.
 */
using System;
using UnityEngine;

[Serializable]
public class CogCampaignData : CogData, IComparable<CogCampaignData>
{
	public int Number;
	public string TitleKey;
	public string DescriptionKey;
	public string GoalKey;
	public string AvatarId;
	public bool DevOnly;
	public int[] LevelIds;
	public LocalizationSettings.LanguageFiles TextFile = LocalizationSettings.LanguageFiles.Campaigns;

	public CogCampaignData()
	{
	}

	public virtual int CompareTo(CogCampaignData data)
	{
		// Campaigns with the same Number compare as equal, so their relative order after a sort is
		// not defined.
		return this.Number.CompareTo(data.Number);
	}
}
