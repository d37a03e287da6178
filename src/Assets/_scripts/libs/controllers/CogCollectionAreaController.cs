/*
 * Keeps a deck-building collection list filtered by card type and by deploy resource. Filter state
 * lives in two dictionaries that Awake sets to all-on. Tab presses arrive as "FilterTab"
 * notifications, flip one entry, restyle that tab's sprite, and call RefreshDragAreas. That call
 * moves cards between the drag area's default group (visible, active) and tempHoldingCards
 * (hidden, inactive). RefreshCollection rebuilds everything from a card list, sending each card
 * through AddCollectionCard, which uses IsCardVisible to pick a side and stacks duplicate cards
 * together. AllEntries returns both sides.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogCollectionAreaController : CogMonoBehaviour
{

	/// <summary>
	/// If not assigned, Awake finds it by name. Either way it must contain "CardTypes" and
	/// "Resources" children with the named tab objects, or Awake throws.
	/// </summary>
	public Transform Filters;
	public CogDragArea CollectionDragArea;
    /// <summary>
    /// When true, Component cards are filtered by the Mine tab, and Awake relabels that tab.
    /// </summary>
    public bool IncludeComponents;

    /// <summary>
    /// Holds the list last passed to RefreshCollection, kept even when that list is null or empty.
    /// </summary>
    protected List<CogCardInstance> _collectionCards;

    /// <summary>
    /// Cards hidden by the current filters. They are kept here inactive, outside the drag area's
    /// group, so a filter change can restore them without rebuilding.
    /// </summary>
    protected List<CogDraggableObject> tempHoldingCards;

    /// <summary>
    /// A type with no key counts as filtered out. The CogCardData resource check indexes all four
    /// resource keys directly, so each key must stay present.
    /// </summary>
    protected Dictionary<CogConstants.ResourceType, bool> _cardResourceFilters;
    protected Dictionary<CogConstants.CardType, bool> _cardTypeFilters;
    
    /// <summary>
    /// Tab backgrounds. Their sprite name and alpha show whether each filter is on or off.
    /// </summary>
    protected tk2dBaseSprite soldierBtnSprite;
    protected tk2dBaseSprite enhancementBtnSprite;
    protected tk2dBaseSprite spellBtnSprite;
    protected tk2dBaseSprite totemBtnSprite;
    protected tk2dBaseSprite mineBtnSprite;

    protected tk2dBaseSprite goldBtnSprite;
    protected tk2dBaseSprite emearldBtnSprite;
    protected tk2dBaseSprite amethystBtnSprite;
    protected tk2dBaseSprite neutralBtnSprite;

    /// <summary>
    /// Resource icons on the tabs, dimmed or restored only by SetResourceFilterEnabled.
    /// </summary>
    protected tk2dBaseSprite goldBtnSpriteChild;
    protected tk2dBaseSprite emeraldBtnSpriteChild;
    protected tk2dBaseSprite amethystBtnSpriteChild;

    public List<CogDraggableObject> AllEntries
    {
        get
        {
            // Builds a fresh list each call with hidden cards first, then the visible objects of
            // the area's active group. Editing the result does not change either source.
            List<CogDraggableObject> entries = new List<CogDraggableObject>(tempHoldingCards);
            entries.AddRange(CollectionDragArea.GetObjectsForActiveGroup());

            return entries;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        tempHoldingCards = new List<CogDraggableObject>();
        _cardResourceFilters = new Dictionary<CogConstants.ResourceType, bool>();
        _cardTypeFilters = new Dictionary<CogConstants.CardType, bool>();

        // Every filter starts on, so all cards show until a tab is toggled.
        _cardResourceFilters[CogConstants.ResourceType.Amethyst] = true;
        _cardResourceFilters[CogConstants.ResourceType.Emerald] = true;
        _cardResourceFilters[CogConstants.ResourceType.Gold] = true;
        _cardResourceFilters[CogConstants.ResourceType.None] = true;

        _cardTypeFilters[CogConstants.CardType.Soldier] = true;
        _cardTypeFilters[CogConstants.CardType.Spell] = true;
        _cardTypeFilters[CogConstants.CardType.Enhancement] = true;
        _cardTypeFilters[CogConstants.CardType.Totem] = true;
        _cardTypeFilters[CogConstants.CardType.Mine] = true;

        Transform builderDetailsContent = CogTransform.FindChild("BuilderDetailsContent");

        // When no Filters is assigned, the lookup prefers the copy nested under
        // "BuilderDetailsContent" and falls back to a direct child.
        if (Filters == null)
        {
            if (builderDetailsContent)
                Filters = builderDetailsContent.FindChild("FilterTabs");
            else
                Filters = CogTransform.FindChild("FilterTabs");
        }

        Transform typeFilter = Filters.FindChild("CardTypes");
        Transform resourceFilter = Filters.FindChild("Resources");
        soldierBtnSprite = typeFilter.FindChild("SoldierTab").GetComponent<tk2dBaseSprite>();
        enhancementBtnSprite = typeFilter.FindChild("EnhancementTab").GetComponent<tk2dBaseSprite>();
        spellBtnSprite = typeFilter.FindChild("SpellTab").GetComponent<tk2dBaseSprite>();
        totemBtnSprite = typeFilter.FindChild("TotemTab").GetComponent<tk2dBaseSprite>();
        mineBtnSprite = typeFilter.FindChild("MineTab").GetComponent<tk2dBaseSprite>();
        goldBtnSprite = resourceFilter.FindChild("GoldTab").GetComponent<tk2dBaseSprite>();
        emearldBtnSprite = resourceFilter.FindChild("EmeraldTab").GetComponent<tk2dBaseSprite>();
        amethystBtnSprite = resourceFilter.FindChild("AmethystTab").GetComponent<tk2dBaseSprite>();
        neutralBtnSprite = resourceFilter.FindChild("NeutralTab").GetComponent<tk2dBaseSprite>();

        goldBtnSpriteChild = resourceFilter.FindChild("GoldTab").FindChild("Sprite").GetComponent<tk2dBaseSprite>();
        emeraldBtnSpriteChild = resourceFilter.FindChild("EmeraldTab").FindChild("Sprite").GetComponent<tk2dBaseSprite>();
        amethystBtnSpriteChild = resourceFilter.FindChild("AmethystTab").FindChild("Sprite").GetComponent<tk2dBaseSprite>();

        // Components are counted under the Mine filter in CheckCardTypeFilterStatus, so the tab
        // gets a broader label.
        if (IncludeComponents)
        {
            typeFilter.FindChild("MineTab").FindChild("NameLabel").GetComponent<CogTextMesh>().SetText("deck.Manage.Misc", LocalizationSettings.LanguageFiles.Menus);
        }
    }

    // Use this for initialization
	protected override void Start () 
	{
		base.Start();

        // Registered here and removed in OnDestroy.
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "FilterTab", OnTabSelected);
	}
	
	public void RefreshCollection(List<CogCardInstance> cards, bool allowClickEquip = false, bool separateInDeck = false)
	{
		_collectionCards = cards;
		
		// Null or empty input returns before anything is cleared, so the existing visible and held
		// cards stay as they were.
		if (_collectionCards == null || _collectionCards.Count == 0)
		{
			Debug.LogWarning("No cards in collection.");
			return;
		}

        CollectionDragArea.RemoveAllEntries();
        // Replaced rather than cleared, so a list handed out earlier keeps its old contents.
        tempHoldingCards = new List<CogDraggableObject>();

        foreach (CogCardInstance card in _collectionCards)
		{
			// Avatar cards are never added, visible or held.
			if (card.ItemData.CardType != CogConstants.CardType.Avatar)
				AddCollectionCard(card, Vector3.zero, false, allowClickEquip, separateInDeck);
		}

        CollectionDragArea.Sort();
	}

    public void AddCollectionCard(CogCardInstance instance, Vector3 position, bool slideToLocation, bool allowClickEquip=false, bool separateInDeck=false)
	{
		// Visible cards go through CogDeckMenuUtil, which stacks them into the drag area. Hidden
		// cards first try to join a held stack and only build a new entry if none accepts them.
		bool viewFilter = IsCardVisible(instance.ItemData);

		if (viewFilter)
		{
			CogCollectionScreenController collectionScreenController = gameObject.GetComponent<CogCollectionScreenController>();

			if (collectionScreenController == null)
				Debug.LogError("collection screen controller not found");

            CogDeckBuilderDetailsCard card = CogDeckMenuUtil.AddStackedCardToDragArea(instance, collectionScreenController, CollectionDragArea, position, slideToLocation, false, false, -1, separateInDeck);
            card.AllowClickEquip = allowClickEquip;
		}
		else
		{
            // Each held entry is cast to CogDeckBuilderDetailsCard. When AddToStack returns true,
            // the instance has joined that stack and nothing new is built.
            foreach (CogDeckBuilderDetailsCard card in tempHoldingCards)
            {
                if (card.AddToStack(instance, separateInDeck))
                    return;
            }

            CogCollectionScreenController collectionScreenController = gameObject.GetComponent<CogCollectionScreenController>();

            GameObject entry = CogDeckMenuUtil.BuildCard<CogDeckBuilderDetailsCard>(collectionScreenController, instance.CardData, instance, CogDragArea.DEFAULT_GROUP, CollectionDragArea, true);
            CogDeckBuilderDetailsCard activeCard = entry.GetComponent<CogDeckBuilderDetailsCard>();

            activeCard.equipped = false;
            activeCard.AllowClickEquip = allowClickEquip;
            activeCard.InitStack();
            // Deactivated so it stays invisible while held.
            entry.gameObject.SetActive(false);

            tempHoldingCards.Add(activeCard);

            // Takes the new entry back out of the default group so it lives only in
            // tempHoldingCards, which matches how SwapVisible keeps hidden cards.
            CollectionDragArea.GetObjectsForGroup(CogDragArea.DEFAULT_GROUP).Remove(activeCard);
		}
	}

    public void RemoveCollectionCard(CogDeckBuilderDetailsCard entry, CogCardInstance instance)
    {
        // Calls RemoveFromStack on every visible card, not just entry. Held cards are not
        // searched. The entry leaves the area only once its stack count drops to zero or below.
        foreach (CogDeckBuilderDetailsCard card in CollectionDragArea.GetObjectsForGroup(CogDragArea.DEFAULT_GROUP))
        {
            card.RemoveFromStack(instance);
        }
        
        if (entry.amountInStack <= 0)
        {
            CollectionDragArea.RemoveEntry(entry);
        }
    }

	public void Sort()
	{
        CollectionDragArea.Sort(false);
	}

	protected void OnTabSelected(Dictionary<string, object> notificationData)
	{
		// The "message" value names the tab. Strings the switch does not recognise change nothing.
		string filterType = (string)notificationData["message"];

        RefreshCollectionByType(filterType);
	}



    public bool IsCardVisible(CogItemData cardData)
    {
        // Only CogCardData carries deploy costs, so other item data is filtered by card type
        // alone.
        if (cardData is CogCardData)
        {
            return CheckCardTypeFilterStatus(cardData.CardType) && CheckResourceTypeFilterStatus((CogCardData)cardData);
        }
        else
        {
            return CheckCardTypeFilterStatus(cardData.CardType);
        }
    }

    private bool CheckCardTypeFilterStatus(CogConstants.CardType cardType)
    {
        // Types with no key, such as Avatar, and Component when IncludeComponents is false, fall
        // through to false and are hidden.
        if (_cardTypeFilters.ContainsKey(cardType))
        {
            return _cardTypeFilters[cardType];
        }
        else if (IncludeComponents && cardType == CogConstants.CardType.Component && _cardTypeFilters.ContainsKey(CogConstants.CardType.Mine))
        {
            //components are just another filtered mine
            return _cardTypeFilters[CogConstants.CardType.Mine];
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// A resource with no key counts as off.
    /// </summary>
    private bool CheckResourceTypeFilterStatus(CogConstants.ResourceType resourceType)
    {
        if (_cardResourceFilters.ContainsKey(resourceType))
        {
            return _cardResourceFilters[resourceType];
        }
        else
        {
            return false;
        }
    }

    private bool CheckResourceTypeFilterStatus(CogCardData cardData)
    {
        // A card that costs only neutral resources follows the Neutral ("None") filter alone. Any
        // other card is hidden if any coloured resource it costs is off. For example, a card
        // costing gold 2 and emerald 1 is hidden when Emerald is off, even with Gold on. A card
        // with every cost at zero passes every check and is visible.
        if (cardData.DeployCostNeutral > 0 && cardData.DeployCostGold == 0 && cardData.DeployCostEmerald == 0 && cardData.DeployCostAmethyst == 0)
        {
            return _cardResourceFilters[CogConstants.ResourceType.None];
        }
        
        if (cardData.DeployCostAmethyst > 0 && !_cardResourceFilters[CogConstants.ResourceType.Amethyst])
        {
            return false;
        }
        
        if (cardData.DeployCostEmerald > 0 && !_cardResourceFilters[CogConstants.ResourceType.Emerald])
        {
            return false;
        }
        
        if (cardData.DeployCostGold > 0 && !_cardResourceFilters[CogConstants.ResourceType.Gold])
        {
            return false;
        }
        
        return true;
    }

    protected void ChangeSpriteAndAlpha(tk2dBaseSprite sprite, string newTextureID, float alpha)
    {
        // A negative alpha keeps the current colour and only swaps the sprite.
        if (alpha >= 0)
        {
            Color mColor = new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
            sprite.color = mColor;
        }

        // The name is looked up in the sprite's own collection, so each name passed in must exist
        // there.
        sprite.spriteId = sprite.GetSpriteIdByName(newTextureID);
    }

    protected void RefreshCollectionByType(string filterType)
    {
        // Type tabs toggle their dictionary entry and restyle here, then always refresh. Resource
        // tabs pass the negated current value to SetResourceFilterSelected. On means the
        // "_selected" sprite at alpha 1.0; off means the plain sprite at 0.3.
        switch (filterType)
        {
            case "Soldier":
                _cardTypeFilters[CogConstants.CardType.Soldier] = !_cardTypeFilters[CogConstants.CardType.Soldier];
                if (_cardTypeFilters[CogConstants.CardType.Soldier])
                {
                    ChangeSpriteAndAlpha(soldierBtnSprite, "filter_btn_left_selected", 1.0f);
                }
                else
                {
                    ChangeSpriteAndAlpha(soldierBtnSprite, "filter_btn_left", 0.3f);
                }

                RefreshDragAreas();
                break;
            case "Enhancement":
                _cardTypeFilters[CogConstants.CardType.Enhancement] = !_cardTypeFilters[CogConstants.CardType.Enhancement];
                if (_cardTypeFilters[CogConstants.CardType.Enhancement])
                {
                    ChangeSpriteAndAlpha(enhancementBtnSprite, "filter_btn_middle_selected", 1.0f);
                }
                else
                {
                    ChangeSpriteAndAlpha(enhancementBtnSprite, "filter_btn_middle", 0.3f);
                }

                RefreshDragAreas();
                break;
            case "Spell":
                _cardTypeFilters[CogConstants.CardType.Spell] = !_cardTypeFilters[CogConstants.CardType.Spell];
                if (_cardTypeFilters[CogConstants.CardType.Spell])
                {
                    ChangeSpriteAndAlpha(spellBtnSprite, "filter_btn_middle_selected", 1.0f);
                }
                else
                {
                    ChangeSpriteAndAlpha(spellBtnSprite, "filter_btn_middle", 0.3f);

                }

                RefreshDragAreas();
                break;
            case "Totem":
                _cardTypeFilters[CogConstants.CardType.Totem] = !_cardTypeFilters[CogConstants.CardType.Totem];
                if (_cardTypeFilters[CogConstants.CardType.Totem])
                {
                    ChangeSpriteAndAlpha(totemBtnSprite, "filter_btn_middle_selected", 1.0f);
                }
                else
                {
                    ChangeSpriteAndAlpha(totemBtnSprite, "filter_btn_middle", 0.3f);

                }

                RefreshDragAreas();
                break;
            case "Mine":
                _cardTypeFilters[CogConstants.CardType.Mine] = !_cardTypeFilters[CogConstants.CardType.Mine];
                if (_cardTypeFilters[CogConstants.CardType.Mine])
                {
                    ChangeSpriteAndAlpha(mineBtnSprite, "filter_btn_right_selected", 1.0f);
                }
                else
                {
                    ChangeSpriteAndAlpha(mineBtnSprite, "filter_btn_right", 0.3f);

                }

                RefreshDragAreas();
                break;

            case "Emerald":
                SetResourceFilterSelected(CogConstants.ResourceType.Emerald, !_cardResourceFilters[CogConstants.ResourceType.Emerald]);
                break;
            case "Gold":
                SetResourceFilterSelected(CogConstants.ResourceType.Gold, !_cardResourceFilters[CogConstants.ResourceType.Gold]);
                break;
            case "Neutral":
                SetResourceFilterSelected(CogConstants.ResourceType.None, !_cardResourceFilters[CogConstants.ResourceType.None]);
                break;
            case "Amethyst":
                SetResourceFilterSelected(CogConstants.ResourceType.Amethyst, !_cardResourceFilters[CogConstants.ResourceType.Amethyst]);
                break;
        }
    }
    
    /// <summary>
    /// With refreshDrag false, only the flag and sprite change. Cards stay where they are until a
    /// later RefreshDragAreas call.
    /// </summary>
    public void SetResourceFilterSelected(CogConstants.ResourceType resourceType, bool selected, bool refreshDrag = true)
    {
        switch (resourceType)
        {
            case CogConstants.ResourceType.Gold:
                _cardResourceFilters[CogConstants.ResourceType.Gold] = selected;
                
                if (_cardResourceFilters[CogConstants.ResourceType.Gold])
                    ChangeSpriteAndAlpha(goldBtnSprite, "filter_btn_middle_selected", 1.0f);
                else
                    ChangeSpriteAndAlpha(goldBtnSprite, "filter_btn_middle", 0.3f);
                
                if (refreshDrag)
                    RefreshDragAreas();
                break;
            case CogConstants.ResourceType.Emerald:
                _cardResourceFilters[CogConstants.ResourceType.Emerald] = selected;
                
                if (_cardResourceFilters[CogConstants.ResourceType.Emerald])
                    ChangeSpriteAndAlpha(emearldBtnSprite, "filter_btn_left_selected", 1.0f);
                else
                    ChangeSpriteAndAlpha(emearldBtnSprite, "filter_btn_left", 0.3f);
                
                if (refreshDrag)
                    RefreshDragAreas();
                break;
            case CogConstants.ResourceType.Amethyst:
                _cardResourceFilters[CogConstants.ResourceType.Amethyst] = selected;
                
                if (_cardResourceFilters[CogConstants.ResourceType.Amethyst])
                    ChangeSpriteAndAlpha(amethystBtnSprite, "filter_btn_middle_selected", 1.0f);
                else
                    ChangeSpriteAndAlpha(amethystBtnSprite, "filter_btn_middle", 0.3f);
                
                if (refreshDrag)
                    RefreshDragAreas();
                break;
            case CogConstants.ResourceType.None:
                _cardResourceFilters[CogConstants.ResourceType.None] = selected;
                
                if (_cardResourceFilters[CogConstants.ResourceType.None])
                    ChangeSpriteAndAlpha(neutralBtnSprite, "filter_btn_right_selected", 1.0f);
                else
                    ChangeSpriteAndAlpha(neutralBtnSprite, "filter_btn_right", 0.3f);
                
                if (refreshDrag)
                    RefreshDragAreas();
                break;
        }

        // Sent whenever selected is true, even if the filter was already on and even for a
        // resource the switch does not handle.
        if (selected)
        {
            CogNotificationController.Instance.SendNotification("cogResourceFilterSelected", "resource", resourceType);
        }
    }
    
    public void SetResourceFilterEnabled(CogConstants.ResourceType resourceType, bool enabled)
    {
        switch (resourceType)
        {
            case CogConstants.ResourceType.Gold:
       
                // if it is an option to disable, shut off the button
                if(!enabled)
                    _cardResourceFilters[CogConstants.ResourceType.Gold] = false;
                

                // Disabled tabs drop to alpha 0.25, just below the 0.3 used for a deselected
                // filter.
                ChangeSpriteAndAlpha(goldBtnSprite, "filter_btn_middle" + (enabled ? "_selected" : string.Empty), enabled ? 1.0f : .25f);
                ChangeSpriteAndAlpha(goldBtnSpriteChild, "gold_resource", enabled ? 1.0f : .25f);
				
				goldBtnSprite.gameObject.GetComponent<CogButton>().SetEnabled(enabled, false);
                break;
            case CogConstants.ResourceType.Emerald:   
                
                // if it is an option to disable, shut off the button
                if(!enabled)
                    _cardResourceFilters[CogConstants.ResourceType.Emerald] = false;
                
                ChangeSpriteAndAlpha(emearldBtnSprite, "filter_btn_left" + (enabled ? "_selected" : string.Empty), enabled ? 1.0f : .25f);
                ChangeSpriteAndAlpha(emeraldBtnSpriteChild, "emerald_resource", enabled ? 1.0f : .25f);
				
				emearldBtnSprite.gameObject.GetComponent<CogButton>().SetEnabled(enabled, false);
                break;
            case CogConstants.ResourceType.Amethyst:   

                // if it is an option to disable, shut off the button
                if(!enabled)
                    _cardResourceFilters[CogConstants.ResourceType.Amethyst] = false;
                
                ChangeSpriteAndAlpha(amethystBtnSprite, "filter_btn_middle" + (enabled ? "_selected" : string.Empty), enabled ? 1.0f : .25f);
                ChangeSpriteAndAlpha(amethystBtnSpriteChild, "amithist_resource", enabled ? 1.0f : .25f);
				
				amethystBtnSprite.gameObject.GetComponent<CogButton>().SetEnabled(enabled, false);
                break;
        }
        
    }

    protected void RefreshDragAreas()
    {
        RefreshDragAreaByType(CollectionDragArea, tempHoldingCards);
    }

    public void RefreshDragAreaByType(CogDragArea dragArea, List<CogDraggableObject> holdingList)
    {
        // Both passes below edit this list and holdingList in place, so the drag area's group is
        // changed directly.
        List<CogDraggableObject> sourceList = dragArea.GetObjectsForGroup(CogDragArea.DEFAULT_GROUP);

        //move cards
        SwapVisible(sourceList, holdingList, false);
        SwapVisible(holdingList, sourceList, true);
        
        // Entries are re-indexed after the in-place removals, before sorting.
        dragArea.ReIndexEntries(CogDragArea.DEFAULT_GROUP);
        dragArea.Sort(true);

        Dictionary<string, object> notificationData = new Dictionary<string, object>();
        notificationData.Add("dragArea", dragArea);
        notificationData.Add("holdingList", holdingList);
        // Listeners receive both the area and the holding list, so they can inspect what moved.
        CogNotificationController.Instance.SendNotification("cogDragAreaRefreshed", notificationData);
    }

    private void SwapVisible(List<CogDraggableObject> source, List<CogDraggableObject> destination, bool positive)
    {
        int count = source.Count;
        // Walks backwards so RemoveAt(i) shifts only items already visited. With 3 items, removing
        // index 2 leaves indices 0 and 1 where they were.
        for (int i = (count - 1); i > -1; i--)
        {
            // Every object in either list must carry a CogCardGUIController with its card data.
            CogItemData subCard = source[i].gameObject.GetComponent<CogCardGUIController>().CardData;

            // The test is the same whatever the direction. positive is the visibility a card must
            // have to move, and it becomes its new active state.
            if (IsCardVisible(subCard) == positive)
            {
                source[i].gameObject.SetActive(positive);
                destination.Add(source[i]);
                source.RemoveAt(i);
            }
        }
    }
    
    /// <summary>
    /// Only cards in the visible group get the new preference. Held cards keep their previous
    /// setting, even after a later filter change shows them.
    /// </summary>
    public void SetStackInstancePreference(bool preferFake)
    {
        foreach (CogDeckBuilderDetailsCard card in CollectionDragArea.GetObjectsForGroup(CogDragArea.DEFAULT_GROUP))
        {
            card.PreferFakeInstances = preferFake;
        }
    }

    protected override void OnDestroy()
    {
		base.OnDestroy();
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "FilterTab", OnTabSelected);
    }
}
