/*
 * Records a purchase of extra action points with gems so it can be replayed. The two-argument
 * constructor captures the amount and the gem cost. Play writes a battle-log line that names
 * either the local player or the active player's username, then grants the points through the
 * phase controller.
 */
using UnityEngine;

public class CogSerializableAPAction : CogSerializableAction
{
	private int _apAmount;
	private int _gemCost;

	/// <summary>
	/// The parameterless constructor sets ActionType, so an instance built empty and filled through
	/// the properties still carries the APAction tag.
	/// </summary>
	public CogSerializableAPAction() {
		ActionType = CogActionType.APAction.ToString();
	}

	public CogSerializableAPAction(int amount, int gemCost)
		: this()
	{
		_apAmount = amount;
		_gemCost = gemCost;
	}

	public int APAmount { get { return _apAmount; } set { _apAmount = value; } }
	public int GemCost  { get { return _gemCost; }  set { _gemCost = value; } }

	public override bool IsPlayerInitiatedAction() {
		return true;
	}

	
	public override void Play ()
	{
		base.Play ();

		// Second-person log keys are used when the active player is the local player.
		bool isLocalPlayer = CogGamePhaseController.Instance.activePlayer == CogCombatController.Instance.LocalPlayer;

		CogCombatGuiController.Instance.AddBattleLogAction(Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Game, isLocalPlayer ? "combatSpendGems" : "combatSpendsGems", isLocalPlayer ? Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Game, "combatYou") : CogGamePhaseController.Instance.activePlayer.Username,  _gemCost.ToString(), Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Game, "combatGetExtraAp")));
		CogGamePhaseController.Instance.AddActionPoints(_apAmount);
	}
	
	public override string ToString ()
	{
		return base.ToString() + "Playback Player Given " + _apAmount + " ap";
	}
}
