/*
 * Acts as a draggable card entry in a deck builder list that stands for a stack of identical card
 * instances. It keeps a visible count and a list of the instances behind it. Pressing or dropping
 * the card builds a notification from one instance off the stack and asks the collection
 * controller to equip or unequip it. Dragging takes one copy off the count while the drag runs,
 * and the drop puts it back. CompareTo orders entries by cost, type, card ID, level and instance
 * ID.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CogDeckBuilderDetailsCard : CogDraggableCard
{
	/// <summary>
	/// The count shown on the card. It is changed separately from StackInstances, so the
	/// parameterless AddToStack/RemoveFromStack overloads move only the number.
	/// </summary>
	public int amountInStack = 1;
	public List<CogCardInstance> StackInstances;
	public bool PreferFakeInstances = true;
	public bool AllowClickEquip;
	public bool equipped;
	
	/// <summary>
	/// Set only by InitStack; until then, count changes are not pushed to the GUI.
	/// </summary>
	private bool showingStack;
	
	public void InitStack()
	{
		showingStack = true;
		cardGui.ShowStackCount(amountInStack);
		StackInstances = new List<CogCardInstance>();
		StackInstances.Add(cardInstance);
	}
	
	protected bool ChangeEquippedStatus(Vector3 position)
	{
		// Vector3 is a struct, so forcing z here does not change the caller's vector.
		position.z = -900f;
		
		Dictionary<string, object> notificationData = new Dictionary<string, object>();
		CogCardInstance cardInstance = GetInstanceOffStack();
		notificationData.Add("cardData", cardInstance);
		notificationData.Add("dragEntry", this);
		notificationData.Add("position", position);
		
		bool success = false;
		if(!equipped)
		{
			success = collectionController.EquipCard(notificationData);
		}
		else
		{
			success = collectionController.UnequipCard(notificationData);	
		}
		
		return success;
	}
	
	/// <summary>
	/// With PreferFakeInstances off and a first entry whose CardInstanceID is non-negative, the
	/// first entry is used; otherwise the last. An empty stack logs and returns null, and that null
	/// goes into the notification.
	/// </summary>
	private CogCardInstance GetInstanceOffStack()
	{
		if(StackInstances.Count == 0)
		{
			Debug.LogError("Stack is empty");
			return null;
		}
		
		if(!PreferFakeInstances && StackInstances[0].CardInstanceID >= 0)
		{
			return StackInstances[0];
		}
		
		return StackInstances[StackInstances.Count - 1];
	}
	
	/// <summary>
	/// Stacks only when the card IDs match, neither card has experience, and, if separateInDeck is
	/// set, both have the same InDeck flag; on success the count is bumped and the list re-sorted.
	/// </summary>
	public bool AddToStack(CogCardInstance instance, bool separateInDeck = false)
	{
		if(instance.CardID != cardInstance.CardID)
		{
			return false;
		}
		
		if(instance.TotalExp > 0 || cardInstance.TotalExp > 0)
		{
			// We don't support stacks that have card exp yet
			return false;
		}
		
		if(separateInDeck && cardInstance.InDeck != instance.InDeck)
		{
			return false;
		}
		
		AddToStack();
		StackInstances.Add(instance);
		StackInstances.Sort();
		return true;
	}
	
	public void AddToStack()
	{
		++amountInStack;
		if(showingStack)
		{
			cardGui.ShowStackCount(amountInStack);
		}
	}
	
	/// <summary>
	/// The count drops only if the instance is actually in the list; a different card ID or an
	/// unknown instance leaves everything unchanged.
	/// </summary>
	public bool RemoveFromStack(CogCardInstance instance)
	{
		if(instance.CardID != cardInstance.CardID)
		{
			return false;
		}
		
		if(!StackInstances.Contains(instance))
		{
			return false;
		}
		
		RemoveFromStack();
		StackInstances.Remove(instance);
		return true;
	}
	
	public void RemoveFromStack()
	{
		--amountInStack;
		if(showingStack)
		{
			cardGui.ShowStackCount(amountInStack);
		}
	}
	
	public void UpdateCount()
	{
		cardGui.ShowStackCount(amountInStack);
	}
	
	public bool AllInDeck()
	{
		foreach(CogCardInstance card in StackInstances)
		{
			if(!card.InDeck)
			{
				return false;
			}
		}
		
		return true;
	}
	
	protected override void OnSinglePressed(CogButton source)
	{
		if(AllowClickEquip)
		{
			ChangeEquippedStatus(scaleBehavior.GetTransformPosition());
		}
	}
	
	protected override void StartDragAndDrop()
	{
		// The dragged copy leaves the stack at once; if copies remain, the original stays visible
		// under the drag, otherwise it is hidden after the base drag starts.
		RemoveFromStack();
		if(amountInStack >= 1)
		{
			hideWhileInDragAndDrop = false;
		}
		
		base.StartDragAndDrop ();
		
		if(amountInStack < 1)
		{
			HideItem();
		}
	}
	
	protected override void CreateDragAndDropObject()
	{
		// The clone loses its draggable component so it cannot start drags itself, and loses its
		// Count child so the dragged copy shows no stack number.
		_dragAndDropObject = (GameObject) GameObject.Instantiate(base.gameObject);
		
		CogDraggableObject copyDraggableObject = _dragAndDropObject.GetComponent<CogDraggableObject>();
		copyDraggableObject.SetAsDragAndDropCopy();
		
		UnityEngine.Object.Destroy(_dragAndDropObject.GetComponent<CogDraggableObject>());
		UnityEngine.Object.Destroy(_dragAndDropObject.transform.FindChild("CardContent").FindChild("Bottom").FindChild("Count").gameObject);
	}
	
	protected override Vector3 GetPositionForDragAndDropObject(Vector3 position)
	{
		// Offset by 4 on z so the dragged copy draws apart from the card it was cloned from.
		return new Vector3(position.x, position.y, position.z - 4.0f);
	}
	
	protected override bool HandleDrop()
	{
		// Only allow overtop inventory area
		bool blockNeighbors = true;
		
		// Below the drag area's upper Y bound for unequipped cards (or above its lower bound for
		// equipped ones) counts as dropping back into the list, so no equip change is attempted.
		if(!equipped && Input.mousePosition.y/Screen.height <= myDragArea.touchBoundsY.y)
		{
			blockNeighbors = false;
		}
		
		if(equipped && Input.mousePosition.y/Screen.height >= myDragArea.touchBoundsY.x)
		{
			blockNeighbors = false;
		}
		
		bool success = false;
		// Undoes the decrement from StartDragAndDrop before any equip or unequip call reads the
		// count.
		++amountInStack;
		if(blockNeighbors)
		{
			Vector3 cardPosition = scaleBehavior.GetTransformPosition();
			if(dragAndDropScaleBehavior != null)
			{
				cardPosition = dragAndDropScaleBehavior.GetTransformPosition();
			}
			success = ChangeEquippedStatus(cardPosition);
			
			if(success)
			{
				DestroyDragAndDropObject();
			}
			else
			{
				blockNeighbors = false;
			}
		}
		
		if(!success && showingStack)
		{
			cardGui.ShowStackCount(amountInStack);
		}
		
		// Returns true when the drop fell back into the list or the equip change failed, letting
		// neighbors handle it.
		return !blockNeighbors;
	}
	
	protected override void DestroyDragAndDropObject()
	{
		// Only a live copy triggers the snap back and re-show; the references are cleared either
		// way.
		if(_dragAndDropObject != null)
		{
			GameObject.Destroy(_dragAndDropObject);
			ForceCurrentPosition();
			ShowItem();
		}
		_dragAndDropObject = null;
		dragAndDropScaleBehavior = null;
	}
	
	public override void StartDragAndDropAndReturnImmediately(Vector3 startPosition)
	{
		base.StartDragAndDropAndReturnImmediately(startPosition);
		
		// The count is not decremented here, so the card hides when one or fewer remain.
		if(amountInStack <= 1)
		{
			HideItem();
		}
	}
	
	public override int CompareTo(CogDraggableObject obj)
	{
		if(obj is CogDeckBuilderDetailsCard)
		{
			CogDeckBuilderDetailsCard other = obj as CogDeckBuilderDetailsCard;
			CogItemData otherData = other.cardInstance.ItemData;
			CogCardData otherCardData = otherData as CogCardData;
			int otherCost = 0;
			if(otherCardData != null)
			{
				otherCost = otherCardData.DeployCostGold + otherCardData.DeployCostEmerald + otherCardData.DeployCostAmethyst + otherCardData.DeployCostNeutral;
			}
			
			CogCardData cardData = cardInstance.CardData;
			int cost = 0;
			if(cardData != null)
			{
				cost = cardData.DeployCostGold + cardData.DeployCostEmerald + cardData.DeployCostAmethyst + cardData.DeployCostNeutral;
			}
			
			// Keys compare as strings, and (99 - cost) makes higher cost sort first: cost 5 gives
			// "94-…", cost 3 gives "96-…", so the cost 5 card comes first.
			string myString = string.Empty + (99 - cost) + "-" + GetSortedCardTypeNum(cardInstance.ItemData.CardType) + "-" + cardInstance.CardID + "-" + cardInstance.CardLevel + "-" + cardInstance.CardInstanceID;
			string otherString = string.Empty + (99 - otherCost) + "-" + GetSortedCardTypeNum(otherData.CardType) + "-" + otherData.CardID + "-" + other.cardInstance.CardLevel + "-" + other.cardInstance.CardInstanceID;
			return myString.CompareTo(otherString);
		}
		// Any other draggable type sorts after this one.
		return -1;
	}
}
