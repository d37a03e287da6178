/*
 * Builds attack tiles over the enemy units within range of the unit on the same GameObject.
 * SetupTargets gathers enemies within the unit's base Range attribute and sends
 * "cogBeforeAttackTilesBuilt" with the unit and the target list. Listeners can answer with
 * "cogAttackTilesModified", whose handler swaps in a new list. Only during live play on the local
 * player's turn does it then place one tile per occupied cell of each eligible target. RemoveTiles
 * hands those tiles back to the shared tile helper. The listener is added in Awake and removed in
 * OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogAttackBehavior : CogInteractBehavior
{
	/*
	 * Methods
	 */
	protected override void Awake()
	{
		base.Awake();
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogAttackTilesModified", OnAttackTilesModified);
	}

	public override void SetupTargets()
	{
		CogCombatUtil.unitRangeInfo unitRange = CogCombatUtil.GetUnitsInRangeOfUnit(unit, unit.GetBaseAttribute(CogConstants.UnitAttribute.Range), CogCombatUtil.UnitListScope.Enemy, true, false, true, false);
		targets = unitRange.allowedUnits;
		
		//Allow targets to be modified before building attack tiles
		Dictionary<string, object> atkData = new Dictionary<string, object>();
		atkData["unit"] = unit;
		// This is the same list instance as targets, so a listener that edits it in place changes
		// what the loop below walks.
		atkData["attackTargets"] = targets;
		CogNotificationController.Instance.SendNotification("cogBeforeAttackTilesBuilt", atkData);
		
		// During playback or another player's turn, targets are still refreshed but no tiles are
		// built.
		if (CogGamePhaseController.Instance.InPlayback || !CogGamePhaseController.Instance.IsLocalPlayersTurn())
		{
            return;
        }
		
		foreach(CogUnitController asaUnit in targets)
		{
			// Units flagged by StealthTargetingCheck, units still moving and dead units get no
			// tile.
			if(asaUnit.StealthTargetingCheck == true || asaUnit.Moving == true || asaUnit.IsDead())
			{
				continue;
			}
			
			asaUnit.EnableSelectionTiles(false);
			
			// A unit covering several cells, such as a hero, gets one tile per cell.
			foreach(Vector2 asaUnitTile in asaUnit.GetOccupiedTiles())
			{
				CogAttackTile tile = null;
				
				//If there are abilities, check with them for a preferred target tile
				if(unit.CurrentAbilities.Count > 0)
				{
					foreach(GameObject tAbilityObj in unit.CurrentAbilities)
					{
						CogAbility tAbility = tAbilityObj.GetComponent<CogAbility>();

						// The first ability that prefers this target supplies the tile and ends
						// the search, so later abilities are not asked.
						if(tAbility.IsPreferredTarget(asaUnit))
						{
							GameObject attackTileObj = tAbility.GetPreferredTargetTile(asaUnitTile, null, unit, asaUnit, 0);
							tile = attackTileObj.GetComponent<CogAttackTile>();
							tiles.Add(tile);
							break;
						}
					}
				}
				
				//No preferred target, build regular attack tile
				if(tile == null)
				{
					// Falls back to a plain attack tile when no ability claimed this cell.
					tile = CogInteractionTile.FetchTile<CogAttackTile>(asaUnitTile);
					tiles.Add(tile);
					tile.SetupTile(asaUnitTile, null, unit, asaUnit, 0);
				}
			}
		}
	}
	
	private void OnAttackTilesModified(Dictionary<string, object> notificationData)
	{
		if(!notificationData.ContainsKey("unit") || !notificationData.ContainsKey("attackTargets"))
		{
			return;
		}
		
		CogUnitController tUnit = (CogUnitController)notificationData["unit"];
		List<ICogTargetable> tList = (List<ICogTargetable>)notificationData["attackTargets"];
		
		// Every attack behavior hears this notification, so lists meant for other units are
		// ignored.
		if(tUnit != unit)
		{
			return;
		}
		
		targets = tList;
	}
	
	public override void RemoveTiles()
	{
		if(tiles != null)
		{
			CogInteractionTile.RemoveAllTiles<CogAttackTile>(ref tiles);
		}
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAttackTilesModified", OnAttackTilesModified);
	}
}
