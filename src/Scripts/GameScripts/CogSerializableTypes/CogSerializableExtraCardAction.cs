/*
 * Replays spending a gem to draw an extra card. The action carries no data of its own, and beyond
 * the base playback Play only adds a battle-log line, addressed to the local player as "you" or
 * naming the active player's username.
 */
using UnityEngine;

public class CogSerializableExtraCardAction : CogSerializableAction
{
	public CogSerializableExtraCardAction() {
		ActionType = CogActionType.ExtraCard.ToString();
	}
	
	public override bool IsPlayerInitiatedAction() {
		return true;
	}
	
	
	public override void Play ()
	{
		base.Play ();

		bool ifYours = CogGamePhaseController.Instance.activePlayer == CogCombatController.Instance.LocalPlayer;

		CogCombatGuiController.Instance.AddBattleLogAction(Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Game, ifYours ? "combatSpendGem" : "combatSpendsGem", ifYours ? Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Game, "combatYou") :
		                                                                       CogGamePhaseController.Instance.activePlayer.Username, Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Game, "combatDrawExtraCard")));
	}
}
