/*
 * Builds card GameObjects from resource prefabs for the deck and collection screens and registers
 * them with a drag area. BuildCard picks a prefab by card type, instantiates it, attaches the
 * requested draggable component, initializes its GUI controller and removes its "Blocker" child
 * through PrepareLargeCardAsSmall. The other builders wrap BuildCard: one places a card at a
 * screen point, one joins an existing stack or starts a new one, and one adds numbered empty
 * slots.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using CogNetwork.EventService;

public class CogDeckMenuUtil : CogMonoBehaviour
{

    /// <summary>
    /// Drops the card at the current mouse position.
    /// </summary>
    public static GameObject BuildCardAtPosition<T>(CogCollectionScreenController newCollection, CogCardData data, CogCardInstance instance, string groupName, CogDragArea dragArea) where T : CogDraggableCard
    {
        return  BuildCardAtPosition<T>(newCollection, data, instance, groupName, dragArea, Input.mousePosition);
    }

    /// <summary>
    /// Builds the card without adding it to the drag area, then inserts it at the given position
    /// instead. With a null drag area the card is only built and returned.
    /// </summary>
    public static GameObject BuildCardAtPosition<T>(CogCollectionScreenController newCollection, CogCardData data, CogCardInstance instance, string groupName, CogDragArea dragArea, Vector3 position) where T : CogDraggableCard
    {
        GameObject newCard = BuildCard<T>(newCollection, data, instance, groupName, dragArea, false);

        if (dragArea != null)
        {
            dragArea.AddEntryAtPosition(newCard, position, groupName);
        }
        
        return newCard;
    }

    /// <summary>
    /// When data is null, it falls back to the instance's item data. It returns null when no data
    /// is found or when the card type has no prefab. An index of -1 is passed straight through to
    /// the drag area's AddEntry.
    /// </summary>
    public static GameObject BuildCard<T>(CogCollectionScreenController newCollection, CogItemData data, CogCardInstance instance, string groupName, CogDragArea dragArea, bool addToDragArea = true, int index = -1) where T : CogDraggableCard
    {
        if (data == null)
        {
            data = instance.ItemData;
        }

        if (data == null)
        {
            Debug.LogError("Failed to build card. Data not loaded. Card ID=" + instance.CardID);
            return null;
        }

        // Unit-like types share the small hero card prefab and spell-like types share the spell
        // card prefab. Any other type leaves this null, which returns null below.
        string cardPrefab = null;
        switch (data.CardType)
        {
            case CogConstants.CardType.Unit:
            case CogConstants.CardType.Hero:
            case CogConstants.CardType.Totem:
            case CogConstants.CardType.Soldier:
            case CogConstants.CardType.Shrine:
                cardPrefab = "Gui/HeroCardSmall";
                break;
            case CogConstants.CardType.Spell:
            case CogConstants.CardType.Enhancement:
            case CogConstants.CardType.Mine:
                cardPrefab = "Gui/SpellCard";
                break;
            case CogConstants.CardType.Component:
                cardPrefab = "Gui/ComponentCard";
                break;
        }

        if (cardPrefab == null)
        {
            return null;
        }

        UnityEngine.Object cardTemplate = Resources.Load(cardPrefab);
        GameObject newCard = (GameObject)Instantiate(cardTemplate);

        // AddComponent<T> attaches the caller's draggable subtype. Its card instance, and its
        // collection controller when one is given, are set before the GUI is initialized.
        CogDraggableCard draggableCard = (CogDraggableCard) newCard.AddComponent<T>();
        draggableCard.cardInstance = instance;
        if (newCollection != null)
        {
            draggableCard.collectionController = newCollection;
        }

        //Update Card
        newCard.GetComponent<CogCardGUIController>().CardInstance = instance;
        newCard.GetComponent<CogCardGUIController>().Initialize(data, false);

        //replace blocker.
        PrepareLargeCardAsSmall(newCard);
        
        // BuildCardAtPosition passes false here because it adds the card at a position itself.
        if (addToDragArea && dragArea != null)
        {
            dragArea.AddEntry(newCard, groupName, index);
        }

        return newCard;
    }

    /// <summary>
    /// Labels the slot with its number and inserts it at index slotNumber - 1, so slot 1 goes to
    /// index 0.
    /// </summary>
    public static GameObject AddEmptySlotToDragArea(string groupName, CogDragArea dragArea, int slotNumber)
    {
        UnityEngine.Object cardTemplate = Resources.Load("Menus/CardFusion/EmptySlot");
        GameObject emptyslot = (GameObject)Instantiate(cardTemplate);
        emptyslot.transform.FindChild("Slot").FindChild("Label").GetComponent<CogTextMesh>().SetText("deck.slotNumber", LocalizationSettings.LanguageFiles.Menus, slotNumber);

        if (dragArea != null)
        {
            dragArea.AddEntry(emptyslot, groupName, slotNumber - 1);
        }
        return emptyslot;
    }

    /// <summary>
    /// Unless forceNew is set, the instance joins the first card in the default group whose
    /// AddToStack accepts it. Otherwise a new stack card is built at index. The foreach casts each
    /// object in the group, so every entry there must be a CogDeckBuilderDetailsCard.
    /// </summary>
    public static CogDeckBuilderDetailsCard AddStackedCardToDragArea(CogCardInstance instance, CogCollectionScreenController collectionScreenController,
        CogDragArea dragArea, Vector3 position, bool slideToLocation, bool equipped, bool forceNew = false, int index = -1, bool separateInDeck = false) 
    {

        CogDeckBuilderDetailsCard draggableCard = null;
        bool addedToStack = false;
        if (!forceNew)
        {
            //Try to add to existing stack.
            List<CogDraggableObject> currents = dragArea.GetObjectsForGroup(CogDragArea.DEFAULT_GROUP);
            foreach (CogDeckBuilderDetailsCard card in currents)
            {
                addedToStack = card.AddToStack(instance, separateInDeck);
                if (addedToStack)
                {
                    draggableCard = card;
                    break;
                }
            }
        }
       
        // equipped and InitStack apply only to newly built cards. A card that joined an existing
        // stack keeps that stack's settings.
        if (!addedToStack)
        {
            //Make a new card for the stack.
            GameObject newCard = BuildCard<CogDeckBuilderDetailsCard>(collectionScreenController, instance.CardData, instance,
                CogDragArea.DEFAULT_GROUP, dragArea, true, index);
            draggableCard = newCard.GetComponent<CogDeckBuilderDetailsCard>();
            draggableCard.equipped = equipped;
            draggableCard.InitStack();
        }
        if(slideToLocation)
        {
            // Applies to both reused and new stack cards, using the given position.
            draggableCard.StartDragAndDropAndReturnImmediately(position);
        }
        return draggableCard;

    }

    /// <summary>
    /// Resets the card's GUI position to zero and, when a parent is given, reparents it with device
    /// scaling turned off. DestroyImmediate removes the "Blocker" child at once, so it is gone
    /// before BuildCard adds the card to a drag area.
    /// </summary>
    public static void PrepareLargeCardAsSmall(GameObject card, Transform parentTransform = null)
    {
        //set position
        CogScaleTransformBehavior behavior = card.GetComponent<CogScaleTransformBehavior>();
        behavior.SetGuiPosition(Vector2.zero);

        if (parentTransform != null)
        {
            //place inside mask
            behavior.SetParent(parentTransform);
            behavior.scaleWithDevice = false;
        }

        //remove highlightButton
        Transform highlightButton = card.transform.FindChild("Blocker");
        if (highlightButton != null)
        {
            DestroyImmediate(highlightButton.gameObject);
        }

    }

}
