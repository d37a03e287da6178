/*
 * Sends the card behind a targeted unit back into its owner's deck at a random position, or deals
 * it back into the hand. It can optionally kill the unit afterwards. The card is looked up by the
 * unit's card instance id. If no card is found, nothing is moved, but the unit can still be
 * destroyed.
 */
using System.Collections.Generic;

public class CogReturnToDeckAbilityFunction : CogAbilityFunction
{
    public enum CollectionType
    {
        Deck,
        Hand
    }
    
    public CollectionType destination;
    /// <summary>
    /// Independent of destination: the unit dies whenever this is set, even if its card could not
    /// be found.
    /// </summary>
    public bool destroyUnit;
    
    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
		// First type must be unit controller
		if (!(target is CogUnitController))
			return false;
		
		CogUnitController unitController = (CogUnitController)target;
		
		// Second type must be card instance.
		CogCardInstance card = unitController.OwningPlayer.deckController.GetCardInstanceForCardInstanceId(unitController.CardInstanceId);

        if (destination == CollectionType.Deck)
        {
            // move the card back into the deck, then kill the unit.
            if (card != null)
            {
                unitController.OwningPlayer.deckController.InsertCardAtRandomPosition(card);
            }
        }
        else if (destination == CollectionType.Hand)
        {
            if (card != null)
            {
                // DealCard may return no behaviour, in which case no layout refresh is scheduled.
                CogCombatCardBehavior cardBehavior = unitController.OwningPlayer.deckController.DealCard(card);

                if(cardBehavior != null)
                {
                    // Unity's Invoke calls InvalidatePosition by name after a one second delay.
                    // The drag area's children are invalidated at once, so the other cards in hand
                    // re-lay out around the new one.
                    cardBehavior.Invoke("InvalidatePosition", 1f);
                    CogCombatGuiController.Instance.dragArea.InvalidateAllChildrenPositions();
                }
            }
        }
        
        if (destroyUnit)
        {
            // now kill the unit
            unitController.Die(false, false, true);
        }

        return true;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
		return target is CogUnitController;
    }
}
