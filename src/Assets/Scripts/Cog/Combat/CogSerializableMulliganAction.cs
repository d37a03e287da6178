/// <summary>
/// Replays a mulligan for the active player. Play clears that player's hand, then appends null
/// entries to the deck, seven for player one and eight for any other player, so the deck grows by
/// that many entries without card data.
/// </summary>
public class CogSerializableMulliganAction : CogSerializableAction
{
    public CogSerializableMulliganAction()
    {
        this.ActionType = CogSerializableAction.CogActionType.Mulligan.ToString();
    }

    public override bool IsPlayerInitiatedAction()
    {
        return true;
    }

    public override void Play()
    {
        CogGamePhaseController.Instance.activePlayer.deckController.GetHand().Clear();

        int cardCount = CogGamePhaseController.Instance.activePlayer == CogCombatController.Instance.playerOne ? 7 : 8;
        for (int i = 0; i < cardCount; ++i)
        {
            CogGamePhaseController.Instance.activePlayer.deckController.Deck.Add(null);
        }
    }

    public override string ToString()
    {
        return base.ToString() + "Playback Player Took A Mulligan";
    }
}
