/*
 * Asset that sets up and starts a scripted match. Play shows the loading modal, requests a new
 * game and copies each side's faction. It then deploys units, deals cards, optionally starts the
 * shrines, and starts the first turn and phase. Only after that does it clone and start any
 * attached tutorial. Deployment and dealing use player1 for playerOne and player2 for playerTwo.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using CogScenario;

public class ScenarioAsset : ScriptableObject {
	public string name;
	public Tutorial tutorial;
	public ScenarioPlayer player1;
	public ScenarioPlayer player2;
	public ScenarioPlayer neutral;
	public bool defaultShrines = true;
	public string Map = "Data/Maps/briarwood";
	public int TutorialNumber = -1;

	public ScenarioAsset() {
	}

	public void Play() {
		CogCombatController.Instance.ShowLoadingGameModal(false);
		CogCombatController.Instance.ChangeLoadingModalMessage("loadingInit");
		CogNotificationController.Instance.SendNotification("cogNewGameRequested");
		CogCombatController.Instance.playerOne.Faction = player1.Faction;
		CogCombatController.Instance.playerTwo.Faction = player2.Faction;
		DeployAllUnits();
		DealAllCards();
		if(defaultShrines) {
			CogMapController.Instance.InitiateShrines();
		}
		// The turn starts before the phase, both with false flags, and both come after units and
		// cards are in place.
		CogGamePhaseController.Instance.StartNextTurn(false, false);
		CogGamePhaseController.Instance.StartNextPhase(false, false);
		if (tutorial != null) {
			// A clone is set up and started, so the asset's own Tutorial is not changed at run
			// time.
			Tutorial newTutorial = GameObject.Instantiate(tutorial) as Tutorial;
			newTutorial.SetupTutorial();
			newTutorial.StartTutorial();
		}
		CogCombatController.Instance.CloseLoadingModal();
	}
	
	void DealAllCards() {
		DealCards(player1, CogCombatController.Instance.playerOne);
		DealCards(player2, CogCombatController.Instance.playerTwo);
		// Runs after both hands are dealt, so the drag area recomputes child positions once.
		CogCombatGuiController.Instance.dragArea.InvalidateAllChildrenPositions();
	}

	void DealCards(CogScenario.ScenarioPlayer player, CogCombatPlayerController controller) {
		// The hand is cleared, the new deck assigned, then each card in it dealt in turn, so the
		// hand holds the scenario deck rather than leftovers from before.
		controller.deckController.ClearHand();
		List<CogCardInstance> cogCardInstances = player.CreateDeck();
		controller.deckController.AssignDeck(cogCardInstances, false);
		foreach (CogCardInstance cardInstance in cogCardInstances) {
			controller.deckController.DealCard(cardInstance);
		}
	}
	
	
	void DeployAllUnits() {
		CogCombatPlayerController player = CogCombatController.Instance.playerOne;
		foreach(ScenarioUnit unit in player1.units) {
			DeployUnit(player, unit);
		}
		player = CogCombatController.Instance.playerTwo;
		foreach (ScenarioUnit unit in player2.units) {
			DeployUnit(player, unit);
		}
	}

	public void DeployUnit(CogCombatPlayerController player, ScenarioUnit unit) {
		// Looks up by display name, the text after the last slash of the unit's card ID. Heroes
		// are built through BuildHeroAtLocation and read back from player.hero; other units are
		// spawned after their assets are registered.
		CogCardData card = CogDataManager.GetUnitDataFromAssetFile(unit.GetDisplayName());
		CogUnitController deployedUnit = null;
		// Column becomes x and row becomes y; for example, row 2 and col 5 give tile (5, 2).
		Vector2 startingTile = new Vector2(unit.col, unit.row);
		if (card is CogHeroData) {
			player.BuildHeroAtLocation(card.id, startingTile);
			deployedUnit = player.hero;
		} else if (card is CogUnitData) {
			CogUnitData unitData = CogDataManager.GetUnitDataFromAssetFile(unit.GetDisplayName());
			CogAssetController.Instance.RegisterAssetsForUnit(unitData.id);
			deployedUnit = CogCombatController.Instance.SpawnUnit(player, null, unitData.id, startingTile, CogConstants.SpawnType.Deployment, 0, 1);
		}
		// If the data is neither hero nor unit data, nothing is deployed and the modifiers are
		// skipped.
		if (deployedUnit != null) {
			foreach(ScenarioUnitAttributeModifier modifier in unit.modifiers) {
				deployedUnit.AddUnitAttributeModifier(modifier.CreateCogAttributeModifier());
			}
		}
	}
}
