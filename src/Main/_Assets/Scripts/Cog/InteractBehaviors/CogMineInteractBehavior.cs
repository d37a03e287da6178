using System.Collections.Generic;

using UnityEngine;

using MireNo;

public class CogMineInteractBehavior : CogInteractBehavior
{
	protected override void Awake()
	{
		base.Awake();
	}

	public override void SetupTargets()
	{
		if(CogGamePhaseController.Instance.InPlayback || !CogGamePhaseController.Instance.IsLocalPlayersTurn()) {
			return;
		}
		var allowedTargets = CogCombatUtil.GetMinesInRangeOfUnit(unit, 1, CogCombatUtil.UnitListScope.All, true, false);
		targets = allowedTargets.allowedUnits;

		var tileEffectsToRemove = new List<CogUnitController>();
		foreach(CogUnitController targetUnit in targets) {
			var mine = (CogMineController) targetUnit;
			
			if(mine == null) {
				Debug.LogError("[ERROR] Target is not mine and should be. : " + targetUnit);
				tileEffectsToRemove.Add(targetUnit);
			}
			
			else {
				// Remove built mines that already belong to the unit's player.
				if(mine.Built && unit.ControllingPlayer == mine.ControllingPlayer) {
					tileEffectsToRemove.Add(targetUnit);
				}
			}
		}

		foreach (var tileEffectToRemove in tileEffectsToRemove) {
			targets.Remove(tileEffectToRemove);
		}

		foreach (CogUnitController unitController in targets) {
			var mine = (CogMineController) unitController;

			// Instantiate the new card and set it up with updated target position, attack values and attacker.
			var newTile = CogInteractionTile.FetchTile<CogMineInteractionTile>(mine.GetTile());

			// Cache the attach script for this new card
			newTile = CogInteractionTile.FetchTile<CogMineInteractionTile>(mine.GetTile());
			
			// Store this new card in the list of active cards
			tiles.Add(newTile);
			
			// Show the give target icon on the mine
			mine.ShowIcons();

			// Setup the new card with the correct data 
			newTile.SetupTile(mine.GetTile(), null, unit, unitController, 1);
		}
	}

	public override void RemoveTiles()
	{
		if(tiles != null) {
			foreach (var tile in tiles) {
				var mineTile = (CogMineInteractionTile) tile;
				if(mineTile != null && mineTile.mine != null) {
					mineTile.mine.HideIcons();	
				}
			}
			CogInteractionTile.RemoveAllTiles<CogMineInteractionTile>(ref tiles);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
}
