/*
 * Wraps a checklist entry from the inventory service and copies its id, count, new flag, max
 * level, content, and first faction. cardData is assigned from outside. DisplayName and CardType
 * fall back to empty and Any while it is unset. SetAsAvatar fills avatarData from a linked item.
 * The unlock level comes from this item's rarity and from whether the linked item is a hero or a
 * soldier, and it is read from server properties with built-in defaults.
 */
using CogNetwork;
using System;
using UnityEngine;

public class CogChecklistItem
{
	private const string AVATAR_PREFIX = "AVATAR:";
	public long contentId;
	public long count;
	public bool newItem;
	public long maxLevel;
	protected CogNetwork.InventoryService.Content content;
	public CogNetwork.EFactionId faction;
	public CogChecklistItem.AvatarData avatarData;
	public CogItemData cardData;
	public CogChecklistItem(CogNetwork.InventoryService.ChecklistItem networkChecklistItem)
	{
		this.contentId = networkChecklistItem.content.contentId;
		this.count = networkChecklistItem.count;
		CogChecklistItem item = this;
		bool? isNew = networkChecklistItem.newItem;
		// A missing newItem flag counts as not new.
		item.newItem = (isNew.HasValue ? networkChecklistItem.newItem.Value : false);
		this.maxLevel = networkChecklistItem.maxLevel;
		this.content = networkChecklistItem.content;
		// Only the first faction id is kept. An empty list leaves faction at the enum's default
		// value.
		if (networkChecklistItem.content.factionIds.Count > 0)
		{
			this.faction = (CogNetwork.EFactionId)networkChecklistItem.content.factionIds[0];
		}
	}

	public string Name
	{
		get
		{
			return this.content.name;
		}
	}

	public string AvatarName
	{
		get
		{
			// Removes every occurrence of the "AVATAR:" prefix text from the content name.
			return this.content.name.Replace("AVATAR:", string.Empty);
		}
	}

	public string DisplayName
	{
		get
		{
			string result;
			if (this.cardData != null)
			{
				result = this.cardData.DisplayName;
			}
			else
			{
				result = string.Empty;
			}
			return result;
		}
	}

	public CogConstants.CardType CardType
	{
		get
		{
			CogConstants.CardType result;
			if (this.cardData != null)
			{
				result = this.cardData.CardType;
			}
			else
			{
				result = CogConstants.CardType.Any;
			}
			return result;
		}
	}

	public void SetAsAvatar(CogChecklistItem linkedItem)
	{
		this.avatarData.contentId = this.contentId;
		this.avatarData.owned = (this.count > 0L);
		// Counts as in the collection if this avatar is owned or if the linked item has a positive
		// count.
		this.avatarData.inCollection = (this.avatarData.owned || linkedItem.count > 0L);
		this.avatarData.unlockLevel = this.DetermineUnlockLevel(this.content.rarityId, linkedItem);
		// Locked while the linked item's maxLevel is below the unlock level. A linked soldier at
		// maxLevel 5 with a rare avatar and the default of 9 is locked.
		this.avatarData.locked = (linkedItem.maxLevel < (long)this.avatarData.unlockLevel);
		this.avatarData.faction = (int)this.faction;
	}

	protected int DetermineUnlockLevel(long? rarityId, CogChecklistItem linkedItem)
	{
		// A null rarity does not throw; it is replaced by a fixed fallback value before the
		// comparisons.
		CogNetwork.ERarity eRarity = (CogNetwork.ERarity)((!rarityId.HasValue) ? 4 : rarityId.Value);
		// Hero is checked first, so an item tagged both hero and soldier gets the hero thresholds.
		// Any rarity other than common, uncommon, or rare takes the exotic key.
		if (linkedItem.IsContentType(CogNetwork.EContentType.HERO))
		{
			if (eRarity == CogNetwork.ERarity.COMMON)
			{
				return CogServerPropertiesController.Instance.GetIntForkey("avatar.hero.unlockLevelCommon", 15);
			}
			if (eRarity == CogNetwork.ERarity.UNCOMMON)
			{
				return CogServerPropertiesController.Instance.GetIntForkey("avatar.hero.unlockLevelUncommon", 25);
			}
			if (eRarity == CogNetwork.ERarity.RARE)
			{
				return CogServerPropertiesController.Instance.GetIntForkey("avatar.hero.unlockLevelRare", 35);
			}
			return CogServerPropertiesController.Instance.GetIntForkey("avatar.hero.unlockLevelExotic", 50);
		}
		else
		{
			if (!linkedItem.IsContentType(CogNetwork.EContentType.SOLIDER))
			{
				// Neither hero nor soldier gives 0, so the avatar stays unlocked unless the linked
				// maxLevel is negative.
				return 0;
			}
			if (eRarity == CogNetwork.ERarity.COMMON)
			{
				return CogServerPropertiesController.Instance.GetIntForkey("avatar.unlockLevelCommon", 3);
			}
			if (eRarity == CogNetwork.ERarity.UNCOMMON)
			{
				return CogServerPropertiesController.Instance.GetIntForkey("avatar.unlockLevelUncommon", 6);
			}
			if (eRarity == CogNetwork.ERarity.RARE)
			{
				return CogServerPropertiesController.Instance.GetIntForkey("avatar.unlockLevelRare", 9);
			}
			return CogServerPropertiesController.Instance.GetIntForkey("avatar.unlockLevelExotic", 10);
		}
	}

	public bool IsContentType(CogNetwork.EContentType validType)
	{
		bool result;
		// Without content, no type matches.
		if (this.content == null)
		{
			result = false;
		}
		else
		{
			foreach (long current in this.content.contentTypeIds)
			{
				// Both ids are compared after casting to int, and the first match returns true.
				if ((int)current == (int)validType)
				{
					result = true;
					return result;
				}
			}
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Value type: SetAsAvatar writes into the avatarData field directly, and callers reading it
	/// get a copy.
	/// </summary>
	public struct AvatarData
	{
		public long contentId;
		public bool owned;
		public bool inCollection;
		public bool locked;
		public int unlockLevel;
		public int faction;
	}
}
