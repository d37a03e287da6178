/*
 * Finds the unit whose card ID equals cardIdToDisable, searching player one's friendly list before
 * its enemy list, and adds the chosen move, attack and ability disables for as long as the event
 * runs. EventEnd removes the same disables from the same cached unit, and both methods refresh its
 * action tiles. OnDestroy is empty, so teardown alone does not lift the disables.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

namespace CogScenario
{
	[Serializable]
	public class UnitDisablingEvent : TutorialEvent {
		public string cardIdToDisable;
		public bool disableMovement;
		public bool disableAttack;
		public bool disableAbility;
		/// <summary>
		/// Cached by EventBegin so that EventEnd undoes the same unit. If no unit matches it stays
		/// null, and both methods then do nothing.
		/// </summary>
		CogUnitController _unit;

		public UnitDisablingEvent() {
		}

		public override void EventBegin() {
			foreach (CogUnitController unit in CogCombatController.Instance.playerOne.FriendlyUnitList) {
				if (unit.UnitData.CardID == cardIdToDisable) {
					_unit = unit;
					break;
				}
			}
			if (_unit == null) {
				foreach (CogUnitController unit in CogCombatController.Instance.playerOne.EnemeyUnitList) {
					if (unit.UnitData.CardID == cardIdToDisable) {
						_unit = unit;
						break;
					}
				}
			}
			
			if (_unit != null) {
				if (disableMovement) {
					_unit.AddDisableMove();
				}
				if (disableAttack) {
					_unit.AddDisableAttack();
				}
				if (disableAbility) {
					_unit.AddDisableAbility();
				}
				_unit.RefreshActionTiles();
			}
		}
		
		public override void EventEnd() {
			if (_unit != null) {
				if (disableMovement) {
					_unit.RemoveDisableMove();
				}
				if (disableAttack) {
					_unit.RemoveDisableAttack();
				}
				if (disableAbility) {
					_unit.RemoveDisableAbility();
				}
				_unit.RefreshActionTiles();
			}
		}
		
		public override void OnDestroy() {
			
		}
	}
}
