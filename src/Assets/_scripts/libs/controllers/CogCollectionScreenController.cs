using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the screens that show the player's card collection (deck builder, store, component crafting, card fusion).
/// The collection itself is the CogCollectionAreaController on the same object; cards dropped or clicked
/// on the screen equip and unequip through EquipCard/UnequipCard.
/// </summary>
public class CogCollectionScreenController : CogBalanceSensitiveMenuController
{
	private CogCollectionAreaController _collectionArea;

	public CogCollectionAreaController CollectionArea
	{
		get
		{
			if (_collectionArea == null)
				_collectionArea = GetComponent<CogCollectionAreaController>();

			return _collectionArea;
		}
	}

	public virtual bool EquipCard(Dictionary<string, object> notificationData)
	{
		return false;
	}

	public virtual bool UnequipCard(Dictionary<string, object> notificationData)
	{
		return false;
	}

	// a newly selected hero's collection opens with its faction's resource selected
	protected void UpdateFilter(CogConstants.Faction faction)
	{
		if (CollectionArea != null)
		{
			CollectionArea.SetResourceFilterSelected(CogCombatUtil.GetDefaultResourceType(faction), true, false);
		}
	}

	/// <summary>
	/// Every card instance in the drag area's stacks and in its list of cards hidden by the filters.
	/// </summary>
	protected List<CogCardInstance> GetCardsInDragArea(CogDragArea dragArea, List<CogDraggableObject> holdingList)
	{
		List<CogDraggableObject> entries = new List<CogDraggableObject>(dragArea.GetObjectsForGroup(CogDragArea.DEFAULT_GROUP));
		entries.AddRange(holdingList);

		List<CogCardInstance> cards = new List<CogCardInstance>();
		foreach (CogDraggableObject entry in entries)
		{
			CogDeckBuilderDetailsCard stack = entry as CogDeckBuilderDetailsCard;
			if (stack != null && stack.StackInstances != null)
			{
				cards.AddRange(stack.StackInstances);
			}
			else if (entry is CogDraggableCard)
			{
				cards.Add(((CogDraggableCard)entry).cardInstance);
			}
		}
		return cards;
	}

	protected int GetNumberOfCardInDragArea(CogDragArea dragArea, List<CogDraggableObject> holdingList, string cardID)
	{
		int count = 0;
		foreach (CogCardInstance card in GetCardsInDragArea(dragArea, holdingList))
		{
			if (card.CardID == cardID)
				count++;
		}
		return count;
	}
}
