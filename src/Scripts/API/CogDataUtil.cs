using System;
using System.Collections.Generic;
using UnityEngine;

public class CogDataUtil 
{
	/// <summary>
	/// Collects the required card content keys into the "to fetch" array; ignores any ids already in that collection
	/// </summary>
	/// <param name="deck">Deck.</param>
	/// <param name="cardsToFetch">Cards to fetch.</param>
	public static void AddRequiredCardIdsFromDeck(List<CogCardInstance> deck, List<CogNetwork.CoreDataService.KeyAndRevision> cardsToFetch)
	{
		foreach( CogCardInstance card in deck )
		{
			if( card.ItemData == null )
			{
				continue;
			}
			
			CogNetwork.CoreDataService.KeyAndRevision[] requiredKeys = CogAssetController.Instance.GetContentIdsRequiredByCard(card.CardData );
			if( requiredKeys != null )
			{
				foreach( CogNetwork.CoreDataService.KeyAndRevision key in requiredKeys )
				{
					if( !cardsToFetch.Contains(key) && key != null )
					{
						cardsToFetch.Add(key);
					}
				}
			}
		}
	}

	public static void AddRequiredCardIdsFromDeck(List<Int64> cards, List<CogNetwork.CoreDataService.KeyAndRevision> cardsToFetch)
	{
		List<CogNetwork.CoreDataService.KeyAndRevision> idsToFetch = new List<CogNetwork.CoreDataService.KeyAndRevision>();
		foreach (var id in cards)
		{
			idsToFetch.Add(new CogNetwork.CoreDataService.KeyAndRevision { contentId = id });
		}
		AddRequiredCardIdsFromDeck(idsToFetch, cardsToFetch);
	}

	public static void AddRequiredCardIdsFromDeck(Dictionary<Int64, int> cards, List<CogNetwork.CoreDataService.KeyAndRevision> cardsToFetch)
	{
		List<CogNetwork.CoreDataService.KeyAndRevision> idsToFetch = new List<CogNetwork.CoreDataService.KeyAndRevision>();
		foreach (var card in cards)
		{
			idsToFetch.Add(new CogNetwork.CoreDataService.KeyAndRevision { contentId = card.Key, revision = card.Value });
		}
		AddRequiredCardIdsFromDeck(idsToFetch, cardsToFetch);
	}

	public static void AddRequiredCardIdsFromDeck(List<CogNetwork.CoreDataService.KeyAndRevision> cardKeys, List<CogNetwork.CoreDataService.KeyAndRevision> cardsToFetch)
	{
		foreach (var key in cardKeys)
		{
			CogCardData cardData = CogDataManager.GetCardData(key.contentId.Value, key.revision > 0 ? key.revision : (int?)null) as CogCardData;

			CogNetwork.CoreDataService.KeyAndRevision[] requiredKeys = CogAssetController.Instance.GetContentIdsRequiredByCard(cardData);
			if (requiredKeys != null)
			{
				foreach (var requiredKey in requiredKeys)
				{
					if (requiredKey == null)
						continue;
					
					if (requiredKey != null && !cardsToFetch.Contains(requiredKey))
					{
						cardsToFetch.Add(requiredKey);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Collects the required knight ids (ability ids) required for a list of units; ignores any ids already in the "to fetch" list
	/// </summary>
	public static void AddRequiredContentIdsFromUnits(CogSerializableUnit[] units, List<CogNetwork.CoreDataService.KeyAndRevision> contentToFetch)
	{
		foreach( CogSerializableUnit unit in units )
		{
			// handles regular abilities
			foreach( CogSerializableAbility ability in unit.Abilities )
			{
				CogNetwork.CoreDataService.KeyAndRevision[] requiredKeys = CogAssetController.Instance.GetContentIdsRequiredByAbility( ability.AbilityID, ability.Revision );
				if( requiredKeys != null )
				{
					foreach( CogNetwork.CoreDataService.KeyAndRevision reqKey in requiredKeys )
					{
						if (reqKey != null && !contentToFetch.Contains(reqKey))
						{
							contentToFetch.Add(reqKey);
						}
					}
				}
			}

			// handles condition abilities
			AddRequiredContentIdsFromConditions(unit, null, contentToFetch);
		}
	}
	
	public static void AddRequiredContentIdsFromConditions( CogSerializableUnit unit, Dictionary<Int64, int> contentToFetch, List<CogNetwork.CoreDataService.KeyAndRevision> contentToSync, bool sync = true )
	{
		// handles condition abilities
		foreach( CogSerializableCondition condition in unit.Conditions )
		{
			GameObject prefab = CogAssetController.LoadGameLogicPrefab(condition.ConditionKey, CogConstants.GameLogicType.Conditions);
			if( prefab == null )
			{
				continue;
			}
			
			int i = 0;
			foreach( CogUnitConditionEffect effect in prefab.GetComponents<CogUnitConditionEffect>() )
			{
				if( effect is CogClonedEffect )
				{
					if( sync && condition.IntData != null && condition.IntData[i] > 0 )
					{
						// if it exists, no need to sync
						if (!CogDataManager.HasUnitData(condition.IntData[i]))
						{
							contentToSync.Add(new CogNetwork.CoreDataService.KeyAndRevision() { contentId = condition.IntData[i] });
						}
					}
					
					if( condition.StateData != null && condition.StateData[i] != null )
					{
						if( sync && condition.StateData[i].Count > 0 )
						{
							// if it exists, no need to sync
							if (!CogDataManager.HasUnitData((int)(condition.StateData[i])[0]))
							{
								contentToSync.Add(new CogNetwork.CoreDataService.KeyAndRevision() { contentId = (long)(int)(condition.StateData[i])[0] });
							}
						}
						else if( !sync && condition.StateData[i].Count > 1 )
						{
							long id = (int)((condition.StateData[i] as List<System.Object>)[0]);
							int rev = (int)((condition.StateData[i] as List<System.Object>)[1]);
							if (!CogDataManager.HasUnitData(id, rev) && !contentToFetch.ContainsKey(id))
							{
								contentToFetch[(long) (int) (condition.StateData[i])[0]] = (int) (condition.StateData[i])[1];
							}
						}
					}
				}
				
				i++;
			}
			CogUtil.Destroy(prefab);
		}
	}
	
	/// <summary>
	/// Gets any ability ids we don't have, ignoring anything in the "to fetch" or "to sync" lists.
	/// </summary>
	public static void GetRequiredAbilitiesFromUnitList(CogSerializableUnit[] units, Dictionary<string, int> abilityIdsToFetch, List<string> abilityIdsToSync)
	{
		foreach( CogSerializableUnit unit in units )
		{
			foreach( CogSerializableAbility ability in unit.Abilities )
			{
				bool hasIt = false;
				if( ability.Revision > 0 )
				{
					hasIt = CogDataManager.HasAbilityData( ability.AbilityID, ability.Revision );
				}
				else
				{
					hasIt = CogDataManager.HasAbilityData( ability.AbilityID );
				}
				if( !hasIt )
				{
					string dataKey = "ABILITY:" + ability.AbilityID;
					if( ability.Revision > 0 && !abilityIdsToFetch.ContainsKey(dataKey) )
					{
						abilityIdsToFetch[dataKey] = ability.Revision;
					}
					else if( ability.Revision < 1 && !abilityIdsToSync.Contains(dataKey) )
					{
						abilityIdsToSync.Add(dataKey);
					}
				}
			}
		}
	}

	/// <summary>
	/// Registers any assets required by a unit's abilities. NOTE that the ability data *must* be loaded before calling this.
	/// We can load depending on ability definitions -- we don't currently have the ability to cross-reference and sync two tables.
	/// If you want to load the required data for a deck, use AddRequiredContentIdsFromX methods in this class.
	/// </summary>
	public static void RegisterAssetsRequiredByUnitAbilities(CogSerializableUnit[] units)
	{
		foreach( CogSerializableUnit unit in units )
		{
			foreach( CogSerializableAbility ability in unit.Abilities )
			{
				CogAbilityData abilityData = null;
				if( ability.Revision > 0 )
				{
					abilityData = CogDataManager.GetAbilityData( ability.AbilityID, ability.Revision );
				}
				else
				{
					abilityData = CogDataManager.GetAbilityData( ability.AbilityID );
				}
				
				if( abilityData != null )
				{
					CogAssetController.Instance.RegisterAssetsForAbility( abilityData );
				}
				else
				{
					Debug.LogError("Could not register assets for ability "+ability.AbilityID+" r"+ability.Revision+" since no data was loaded.");
				}
			}
			
			foreach( CogSerializableCondition condition in unit.Conditions )
			{
				GameObject prefab = CogAssetController.LoadGameLogicPrefab(condition.ConditionKey, CogConstants.GameLogicType.Conditions);
				if( prefab == null )
				{
					continue;
				}
				int i = 0;
				foreach( CogUnitConditionEffect effect in prefab.GetComponents<CogUnitConditionEffect>() )
				{
					if( effect is CogClonedEffect )
					{
						if( condition.IntData != null && condition.IntData[i] > 0 )
						{
							if (CogDataManager.HasUnitData(condition.IntData[i]))
							{
								CogUnitData unitData = CogDataManager.GetUnitData(condition.IntData[i]);
								if (unitData != null)
								{
									CogAssetController.Instance.RegisterAssetsForUnit(unitData.id);
								}
							}
						}
						
						if( condition.StateData != null && condition.StateData[i] != null && condition.StateData[i].Count > 0 )
						{
							long id = (int)((condition.StateData[i] as List<System.Object>)[0]);
							CogUnitData unitData = CogDataManager.GetUnitData(id);
							if (unitData != null)
							{
								CogAssetController.Instance.RegisterAssetsForUnit(unitData.id);
							}
						}
					}

					i++;
				}

				CogUtil.Destroy(prefab);
			}
		}
	}
	
	/// <summary>
	/// Returns false if data for a card isn't loaded yet
	/// </summary>
	public static bool HasAllRequiredContent(CogCardData cardData)
	{
		CogNetwork.CoreDataService.KeyAndRevision[] requiredKeys = CogAssetController.Instance.GetContentIdsRequiredByCard(cardData );
		
		if( requiredKeys != null )
		{
			foreach( CogNetwork.CoreDataService.KeyAndRevision key in requiredKeys )
			{
				if (key == null)
					continue;

				CogItemData itemDataRequired = null;
				CogAbilityData abilityDataRequired = null;
				if (key.contentId != null)
				{
					itemDataRequired = CogDataManager.GetCardData(key.contentId.Value);
				}
				else
				{
					abilityDataRequired = CogDataManager.GetAbilityData(key.name);
				}

				if( itemDataRequired == null && abilityDataRequired == null )
				{
					return false;
				}
			}
		}

		return true;
	}

	public static bool FetchRequiredContent(List<CogDeck> decks)
	{
		List<long> heroIdsToFetch = new List<long>();

		foreach( CogDeck deck in decks )
		{	
			if( !heroIdsToFetch.Contains(deck.heroId) )
			{
				heroIdsToFetch.Add(deck.heroId);
			}
		}

		return FetchRequiredContent(heroIdsToFetch);
	}
	
	public static bool FetchRequiredContent(List<CogInventoryItem> inventoryItems, bool specificVersions = false)
	{
		List<CogNetwork.CoreDataService.KeyAndRevision> itemsToFetch = new List<CogNetwork.CoreDataService.KeyAndRevision>();
		
		foreach( CogInventoryItem item in inventoryItems )
		{
			var keyToFetch = new CogNetwork.CoreDataService.KeyAndRevision() { contentId = item.itemId };
			if (specificVersions)
				keyToFetch.revision = item.revision.Value;
			
			if( !itemsToFetch.Contains(keyToFetch) )
			{
				itemsToFetch.Add(keyToFetch);
			}
		}
		
		return FetchRequiredContent(itemsToFetch, specificVersions);
	}
	
	public static bool FetchRequiredContent(List<long> itemIds)
	{
		List<CogNetwork.CoreDataService.KeyAndRevision> itemsToFetch = new List<CogNetwork.CoreDataService.KeyAndRevision>();
		foreach (var itemId in itemIds)
		{
			itemsToFetch.Add(new CogNetwork.CoreDataService.KeyAndRevision() { contentId = itemId });
		}
		return FetchRequiredContent(itemsToFetch);
	}
	
	public static bool FetchRequiredContent(List<CogNetwork.CoreDataService.KeyAndRevision> contentKeys, bool specificVersions = false)
	{
		List<CogNetwork.CoreDataService.KeyAndRevision> toFetch = new List<CogNetwork.CoreDataService.KeyAndRevision>();
		foreach (var itemKey in contentKeys)
		{
			toFetch.AddRange(GetRequiredContent(itemKey.contentId, itemKey.revision));
		}
		
		if( toFetch.Count > 0 )
		{
			if (specificVersions)
			{
				CogDataManager.FetchSpecificVersions(toFetch);
			}
			else 
			{
				CogDataManager.Fetch(toFetch);
			}
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Gets content not yet loaded that is required by this item.
	/// Note that the item itself is not included in the result.
	/// </summary>
	public static List<CogNetwork.CoreDataService.KeyAndRevision> GetRequiredContent(long? id, int rev)
	{
		List<CogNetwork.CoreDataService.KeyAndRevision> contentToFetch = new List<CogNetwork.CoreDataService.KeyAndRevision>();
		
		CogItemData itemData;
		if (rev > 0)
			itemData = CogDataManager.GetCardData(id.Value, rev);
		else
			itemData = CogDataManager.GetCardData(id.Value);
		
		if( itemData == null )
		{
			var keyToFetch = new CogNetwork.CoreDataService.KeyAndRevision() { contentId = id, revision = rev };
			if( !contentToFetch.Contains(keyToFetch) )
			{
				contentToFetch.Add(keyToFetch);
			}
		}
		else
		{
			if( itemData is CogCardData )
			{
				CogNetwork.CoreDataService.KeyAndRevision[] dependsIds = CogAssetController.Instance.GetContentIdsRequiredByCard(itemData as CogCardData );
				if( dependsIds != null )
				{
					foreach( CogNetwork.CoreDataService.KeyAndRevision key in dependsIds )
					{
						if (key == null)
							continue;

						CogItemData itemDataRequired = null;
						bool hasAbilityDataRequired = false;

						if (key.contentId != null)
						{
							itemDataRequired = CogDataManager.GetCardData(key.contentId.Value);
						}
						else
						{
							hasAbilityDataRequired = CogDataManager.HasAbilityData(key.name);
						}
						
						if (itemDataRequired == null && !hasAbilityDataRequired)
						{
							contentToFetch.Add(key);
						}
					}
				}
				else
				{
					Debug.LogWarning("No required content keys for "+itemData.CardID);
				}
			}
		}
		
		return contentToFetch;
	}
	
	/// <summary>
	/// We need this because enums don't support inheritance and we're bad.
	/// </summary>
	public static bool IsTypeAnyCard( CogConstants.CardType actualType )
	{
		if( actualType == CogConstants.CardType.Soldier )
		{
			return true;
		}
		if( actualType == CogConstants.CardType.Spell )
		{
			return true;
		}
		if( actualType == CogConstants.CardType.Enhancement )
		{
			return true;
		}
		if( actualType == CogConstants.CardType.Totem )
		{
			return true;
		}
		if( actualType == CogConstants.CardType.Mine )
		{
			return true;
		}
		return false;
	}
}
