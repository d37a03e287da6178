/*
 * Brings a soldier back onto the battlefield at the closest free spawn tile of the targeted unit's
 * controlling player. The soldier is either the targeted unit itself or a soldier card pulled from
 * that player's graveyard. WillRunOnTarget checks the same two preconditions as DoEffect: a free
 * spawn tile exists, and a non-empty graveyard when not redeploying this unit. DoEffect
 * additionally does nothing during playback or outside the local player's turn.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogRedeployAbilityFunction : CogAbilityFunction
{
    /// <summary>
    /// When true, the graveyard is not consulted. A fresh card instance is built from the target
    /// unit's own data.
    /// </summary>
    public bool redeployThisUnit;
    public CogConstants.MovementType movementType;
    /// <summary>
    /// When true, the spawned unit keeps whatever movement type SpawnUnit gives it, and
    /// movementType is ignored.
    /// </summary>
    public bool IgnoreMovementType;

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        // Returns true without spawning, so playback and the other player's client report success
        // without repeating the spawn.
        if (CogGamePhaseController.Instance.InPlayback || !CogGamePhaseController.Instance.IsLocalPlayersTurn())
            return true;

        //Determine the player
		CogCombatPlayerController player = ((CogUnitController)target).ControllingPlayer == CogCombatController.Instance.playerOne? CogCombatController.Instance.playerOne : CogCombatController.Instance.playerTwo;

        //Check for an empty space and a dead soldier to redeploy
        if (!CogCombatUtil.IsThereAnEmptySpawnTile(player))
        {
            return false;
        }
        if (!redeployThisUnit && player.deckController.Graveyard.Count <= 0)
        {
            return false;
        }

        // Stays -1 on both paths and is handed to SpawnUnit as is.
        int graveyardIndex = -1;
        CogCardInstance card = null;

        if (!redeployThisUnit)
        {
            //Remove the card and place on the battlefield
            card = player.deckController.RemoveCardFromGraveyard(CogConstants.CardType.Soldier, CogCardInstance.CardState.InPlay);
        }
        else
        {
            CogUnitController unitController = target as CogUnitController;
            // Reuses the unit's data id, card instance id and card level. The card is marked
            // InPlay.
            card = new CogCardInstance(unitController.UnitData.id, unitController.CardInstanceId, CogCardInstance.CardState.InPlay, 0, unitController.CardLevel);
        }

        // Null here means the graveyard removal found no soldier card to take, even though the
        // graveyard was not empty.
        if (card != null)
        {
            Vector2 pos = CogCombatUtil.GetClosestEmptySpawnTile(player);
            CogUnitController unitController = CogCombatController.Instance.SpawnUnit(player, null, card, graveyardIndex, pos, CogConstants.SpawnType.Deployment);
            if (!IgnoreMovementType)
                unitController.ChangeToMovementType(movementType, true);
        }
        else
        {
            return false;
        }

        return true;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        if (!(target is CogUnitController))
            return false;

		CogCombatPlayerController player = ((CogUnitController)target).ControllingPlayer == CogCombatController.Instance.playerOne? CogCombatController.Instance.playerOne : CogCombatController.Instance.playerTwo;
		
        if (!CogCombatUtil.IsThereAnEmptySpawnTile(player))
            return false;
        //Check for an empty space and a dead soldier to redeploy
        if (!redeployThisUnit && player.deckController.Graveyard.Count <= 0)
            return false;

        return true;
    }
}
