/*
 * Detects when the player can no longer win a tutorial assault and then shows a failure dialog
 * that offers a replay or a return to the tutorial screen. EventBegin only waits for the
 * assault-start notification. Setup then swaps that listener for listeners on phase updates,
 * attacks, unit movement into locations, ability use, spell casts and game over. Every check is
 * skipped once game over has been seen. Building the dialog first calls EventEnd, which removes
 * every listener, so these listeners cannot build a second dialog.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CogScenario
{
	[Serializable]
	public class TutorialFailEvent : TutorialEvent {
		/// <summary>
		/// Resources path of the failure dialog prefab, which must have children named ReplayButton
		/// and OKButton, each carrying a CogButton.
		/// </summary>
		public string ModalPath = string.Empty;
		/// <summary>
		/// Key passed to CogDataManager to find the level that the replay button loads.
		/// </summary>
		public string TutorialData = string.Empty;
		/// <summary>
		/// Set by the game-over notification; once it is true, no failure check builds the dialog.
		/// </summary>
		private bool _gameOver;
		
		public TutorialFailEvent() {
		}
		
		public override void EventBegin() {
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogAssaultStarted", Setup);
		}
		
		void Setup(Dictionary<string, System.Object> notificationData) {
			// Setup unhooks itself first so it runs once, and it is the only place the other
			// listeners are registered.
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAssaultStarted", Setup);
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogPhaseInfoUpdated", OnPhaseInfoUpdated);
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogAfterUnitReceiveAttack", UpdateActions);
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitEnteredLocation", UpdateActions);
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogActivatedAbilityUsed", UpdateActions);
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogSpellCast", UpdateActions);
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGameOver", OnGameOver);
		}
		
		void OnPhaseInfoUpdated(Dictionary<string, System.Object> notificationData) {
			// Fails when action points are at zero or below, the game is not over and at least one
			// essential enemy still has hit points; for example, 0 action points with one enemy at
			// 3 HP builds the dialog.
			if (CogGamePhaseController.Instance.actionPoints <= 0) {
				if (!_gameOver) {
					if (!AllUnitsDead()) {
						BuildFailedModal();
					}
				}
			}
		}
		
		void BuildFailedModal() {
			// Ending first removes every listener, so later notifications cannot stack a second
			// dialog on this one.
			EventEnd();
			GameObject dialog = (GameObject)GameObject.Instantiate(Resources.Load(ModalPath));
			dialog.transform.FindChild("ReplayButton").GetComponent<CogButton>().ButtonPressedEvent += OnReplay;
			dialog.transform.FindChild("OKButton").GetComponent<CogButton>().ButtonPressedEvent += OnMainMenu;
		}

		void UpdateActions(Dictionary<string, System.Object> notificationData) {
			if (!_gameOver) {
				// Runs after attacks, location entries, ability uses and spell casts, and fails
				// only when ActionsRemaining finds nothing left.
				bool actionsRemaining = ActionsRemaining();
				if (!actionsRemaining) {
					BuildFailedModal();
				}
			}
		}
		
		/// <summary>
		/// Returns true at the first sign that the player can still act: any card in hand, no
		/// living essential enemy, or a friendly that can still reach an attack. Friendlies are
		/// player one's units plus its hero when there is one.
		/// </summary>
		bool ActionsRemaining() {
			// if we are out of cards, i suppose we have totally failed
			CogCombatPlayerController playerOne = CogCombatController.Instance.playerOne;
			if (playerOne.deckController.GetHand().Count > 0) {
				return true;
			}

			List<CogUnitController> enemies = CogCombatController.Instance.EssentialUnits[CogCombatController.Instance.playerTwo.number];
			// With every essential enemy dead this reports that actions remain, so the fail dialog
			// is not shown in that case.
			if (AllUnitsDead()) {
				return true;
			}

			
			List<CogUnitController> friendlies = new List<CogUnitController>();
			friendlies.AddRange(playerOne.FriendlyUnitList);
			if (playerOne.hero != null) {
				friendlies.Add(playerOne.hero);
			}
			
			// Units with no attacks left are passed over, whatever their moves.
			foreach (CogUnitController friendly in friendlies) {
				// if they can't move they can only attack if they are in range.
				if (friendly.MovesThisTurn <= 0 && friendly.AttacksThisTurn > 0) {
					foreach(CogUnitController enemy in enemies) {
						// For example, Range 2 with a tile distance of 2 counts, but a distance of
						// 3 does not; only the essential enemies are checked.
						if (CogCombatUtil.DistanceBetweenTiles(enemy, friendly) <= friendly.GetAttribute(CogConstants.UnitAttribute.Range)) {
							return true;
						}
					}
					
				} else if (friendly.MovesThisTurn > 0 && friendly.AttacksThisTurn > 0) {
					// if we have both, they can move into position.
					return true;
				}
			}
			
			// since we can't sit a unit on an enemy...
			return false;
		}
		
		bool AllUnitsDead() {
			List<CogUnitController> enemies = CogCombatController.Instance.EssentialUnits[CogCombatController.Instance.playerTwo.number];
			foreach(CogUnitController enemy in enemies) {
				// A unit at 0 hit points or below counts as dead, and an empty essential list
				// counts as all dead.
				if (enemy.GetCurrentHitPoints() > 0) {
					return false;
				}
			}
			return true;
		}

		void OnGameOver(Dictionary<string, System.Object> notificationData) {
			_gameOver = true;
		}

		void OnReplay(CogButton source) {
			// If no level is found for TutorialData, only a warning is logged and the dialog stays
			// open.
			CogLevelData data = CogDataManager.GetSpecificTutorialData(TutorialData);
			if (data != null) {
				CogScenarioController.Instance.LoadScenario(data, false);				
			} else {
				UnityEngine.Debug.LogWarning("[dev] Could not find tutorial data: " + TutorialData);
			}
		}
		
		
		void OnMainMenu(CogButton source) {
			CogWindowController.ReturnToTutorialScreen();
		}
		
		/// <summary>
		/// Removes the assault-start listener as well as the ones Setup adds, so one call covers
		/// both the waiting state and the active state.
		/// </summary>
		public override void EventEnd() {
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAssaultStarted", Setup);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogPhaseInfoUpdated", OnPhaseInfoUpdated);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAfterUnitReceiveAttack", UpdateActions);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitEnteredLocation", UpdateActions);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogActivatedAbilityUsed", UpdateActions);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogSpellCast", UpdateActions);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGameOver", OnGameOver);
		}

	}
}
