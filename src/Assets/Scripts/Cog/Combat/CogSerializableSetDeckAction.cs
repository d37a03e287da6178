/*
 * Records a player's whole deck so that playback can rebuild it. The player constructor stores the
 * player number and a serialized copy of the deck state. Play picks player one when the number is
 * 1 and player two for any other value, then passes the stored cards to AssignDeck with an empty
 * second list. This action is not counted as player-initiated.
 */
using System.Collections.Generic;
using System.Linq;

public class CogSerializableSetDeckAction : CogSerializableAction
{
    private int _playerNumber;
    private CogSerializableCard[] _playerDeck;

    public CogSerializableSetDeckAction()
    {
        this.ActionType = CogSerializableAction.CogActionType.SetDeck.ToString();
    }

    public CogSerializableSetDeckAction(CogCombatPlayerController player):this()
    {
        _playerNumber = player.number;
        
        // ToArray makes a separate array, so later changes to the returned list do not reach the
        // stored deck.
        _playerDeck = CogCombatSerializationController.GetListOfSerializedCards(player.deckController.DeckState).ToArray();
    }

    public override bool IsPlayerInitiatedAction()
    {
        return false;
    }

    public int PlayerNumber
    {
        get { return this._playerNumber; }
        set { this._playerNumber = value; }
    }

    public CogSerializableCard[] PlayerDeck
    {
        get { return this._playerDeck; }
        set { this._playerDeck = value; }
    }

    public override float ActionLength
    {
        get
        {
            return 1.0f;
        }
    }

    public override void Play()
    {
        CogCombatPlayerController player = _playerNumber == 1 ? CogCombatController.Instance.playerOne : CogCombatController.Instance.playerTwo;
        player.deckController.AssignDeck(_playerDeck, new List<CogCardInstance>());
    }
}
