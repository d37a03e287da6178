/*
 * Records a spell card being played and replays it for the active player. The record holds the
 * card's instance ID, item ID and revision, two target tiles and the three resource amounts spent.
 * Play looks the card up in the active player's deck by instance ID. If it is not there, the card
 * is rebuilt from the card data for the item ID and revision and given a new in-hand card instance
 * with the recorded IDs. The card is then enabled and its ability used on the targets. After that
 * the resources are spent, a phase-info notification is sent and the card instance goes to the
 * graveyard.
 */
using UnityEngine;

public class CogSerializableUseCardAction : CogSerializableAction
{
    private long _cardInstanceID;
    private long _itemId;
    private int _cardRevision;
    private Vector2 _targetLocation;
    private Vector2 _secondaryTargetLocation;
    private int _spentAmethyst;
    private int _spentEmerald;
    private int _spentGold;

    public CogSerializableUseCardAction()
    {
        this.ActionType = CogSerializableAction.CogActionType.UseCard.ToString();
    }
    public CogSerializableUseCardAction(long cardInstanceID, long itemId, int cardRevision, Vector2 targetLocation, Vector2 secondaryTargetLocation,
                                        int spentAmethyst, int spentEmerald, int spentGold) : this()
    {
        this._cardInstanceID = cardInstanceID;
        this._itemId = itemId;
        this._cardRevision = cardRevision;
        this._targetLocation = targetLocation;
        this._secondaryTargetLocation = secondaryTargetLocation;
        this._spentAmethyst = spentAmethyst;
        this._spentEmerald = spentEmerald;
        this._spentGold = spentGold;
    }

    public long CardInstanceID
    {
        get { return this._cardInstanceID; }
        set { this._cardInstanceID = value; }
    }

    public long ItemId
    {
        get { return this._itemId; }
        set { this._itemId = value; }
    }

    public int CardRevision
    {
        get { return this._cardRevision; }
        set { this._cardRevision = value; }
    }

    public Vector2 TargetLocation
    {
        get { return this._targetLocation; }
        set { this._targetLocation = value; }
    }

    public Vector2 SecondaryTargetLocation
    {
        get { return this._secondaryTargetLocation; }
        set { this._secondaryTargetLocation = value; }
    }

    public int SpentAmethyst
    {
        get { return this._spentAmethyst; }
        set { this._spentAmethyst = value; }
    }

    public int SpentEmerald
    {
        get { return this._spentEmerald; }
        set { this._spentEmerald = value; }
    }

    public int SpentGold
    {
        get { return this._spentGold; }
        set { this._spentGold = value; }
    }

    public override bool IsPlayerInitiatedAction()
    {
        return true;
    }

    public override float ActionLength
    {
        get
        {
            return 0.5f;
        }
    }

    public override void Play()
    {
        base.Play();
        CogCombatPlayerController player = CogGamePhaseController.Instance.activePlayer;

        // The as cast gives null both when no card has this ID and when the card found is not a
        // CogCombatCardSpell, so both cases take the rebuild path.
        CogCombatCardSpell card = player.deckController.GetCardByInstanceId(this._cardInstanceID) as CogCombatCardSpell;

        if (card == null)
        {
           CogItemData cardData = CogDataManager.GetCardData(this._itemId, this._cardRevision);
            // Missing card data is only logged; execution goes on and CreateSpellCard receives the
            // null.
            if(cardData == null)
            {
                Debug.LogError("Failed to get card data for card being used " + this._itemId + "r" + this._cardRevision);
            }
            card = player.deckController.CreateSpellCard(cardData) as CogCombatCardSpell;
            // The rebuilt instance carries the recorded item ID, instance ID and revision in the
            // InHand state, so the card reports the same instance ID as when it was recorded.
            CogCardInstance cardInstane = new CogCardInstance(this._itemId, this._cardInstanceID, CogCardInstance.CardState.InHand, this._cardRevision, 1, null);
            card.CardInstance = cardInstane;
        }

        // Set to true whatever state the card was in, before the ability is used.
        card.isEnabled = true;
        CogCombatController.Instance.UseAbility(card, this._targetLocation, this._secondaryTargetLocation);
        // Spends the recorded amethyst, emerald and gold amounts rather than working the cost out
        // again from the card.
        CogGamePhaseController.Instance.SpendResources(this._spentAmethyst, this._spentEmerald, this._spentGold);
        CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
        // The card instance is looked up again by instance ID through the deck controller, rather
        // than taken from card.CardInstance, and false is passed as the second argument.
        player.deckController.AddCardToGraveyard(player.deckController.GetCardInstanceForCardInstanceId(this._cardInstanceID), false);
    }

    public override string ToString()
    {
        // Revision, secondary target and spent amounts are left out of this text.
        return base.ToString() + " ItemID: " + this._itemId + " TargetLocation" + this._targetLocation + " CardID: " + this._cardInstanceID;
    }
}
