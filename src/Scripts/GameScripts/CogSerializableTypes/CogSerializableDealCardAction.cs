/*
 * Replays dealing one card to a player. The constructor stores the card's instance ID and encodes
 * the player as 1 for playerOne, 2 for any other player and -1 when none is given. Play decodes
 * that number, finds the card instance in that player's deck, and writes a draw message to the
 * battle log only during the Assault phase. It then deals the card and has the drag area recompute
 * its child positions.
 */
using UnityEngine;

public class CogSerializableDealCardAction : CogSerializableAction
{
	private long _cardInstanceID;
	private int _playerID;
	
	public CogSerializableDealCardAction()
		: base () 
	{
		ActionType = CogActionType.DealCard.ToString();
	}
	
	public CogSerializableDealCardAction(CogCombatCardBehavior card, CogCombatPlayerController player)
		: this()
	{
		_cardInstanceID = card.CardInstanceID;

		_playerID = (player == null) ? -1 : (player == CogCombatController.Instance.playerOne) ? 1 : 2;
	}

	public long CardInstanceID { get { return _cardInstanceID; } set { _cardInstanceID = value; } }
	public int PlayerID { get { return _playerID; } set { _playerID = value; } }
	
	public override float ActionLength {
		get {
			return 0.35f;
		}
	}
	
	public override void Play ()
	{
		base.Play ();
		
		// Decoding treats every value except 1 as playerTwo, so a stored -1 plays back against
		// playerTwo.
		CogCombatPlayerController player = _playerID == 1 ? CogCombatController.Instance.playerOne : CogCombatController.Instance.playerTwo;

		CogCardInstance cardInstance = player.deckController.GetCardInstanceForCardInstanceId(CardInstanceID);
		if(cardInstance == null) {
			Debug.LogError("Unable to find card #" + CardInstanceID);
		}

		if(CogGamePhaseController.Instance.currentPhase == CogGamePhaseController.Phase.Assault) {
			bool isLocalPlayer = player == CogCombatController.Instance.LocalPlayer;

			// The log wording depends on whether the card instance was in the graveyard when it
			// was dealt.
			if(cardInstance.State == CogCardInstance.CardState.InGraveyard) {
				CogCombatGuiController.Instance.AddBattleLogAction(Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Game, isLocalPlayer ? "combatYouDrawCardFromGraveyard" : "combatDrawsCardFromGraveyard", player.Username));
			} else {
				CogCombatGuiController.Instance.AddBattleLogAction(Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Game, isLocalPlayer ? "combatYouDrawCardFromDeck" : "combatDrawsCardFromDeck", player.Username));
			}
		}
		
		CogCombatCardBehavior card = player.deckController.DealCard(cardInstance, true, true);
		// The recorded ID is reapplied to the dealt card behaviour, so lookups such as
		// GetCardByInstanceId match the serialized ID.
		card.CardInstanceID = CardInstanceID;

		CogCombatGuiController.Instance.dragArea.InvalidateAllChildrenPositions();
	}

	public override bool IgnoreStandardDelay ()
	{
		return true;
	}
	
	public override string ToString ()
	{
		return base.ToString() + " PlayerID: " + PlayerID + " CardID: " + _cardInstanceID;
	}
}
