/*
 * Two drag-and-drop targeters place new units on the board. The soldier targeter marks each empty
 * spawn tile of the caster's owner with the unit id and card to spawn, then links an interaction
 * tile to it. On selection it asks that spawn tile to make the spawn request. The totem targeter
 * spawns the unit asset itself and hands it to the combat controller at the chosen tile.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogSpawnSoldierTargeter : CogAbilityTargeter
{
    CogUnitData _spawnData;
    CogCombatCardUnit _unitCard;

    /// <summary>
    /// The fields are set before SetupTargets because it reads _spawnData and _unitCard.
    /// </summary>
    public void SetupAsSpawner(CogCombatPlayerController player, CogUnitData newData, CogCombatCardUnit unitCard)
    {
        dragAndDropOnly = true;
        sourceUnit = player.CastingSource;
        _spawnData = newData;
        _unitCard = unitCard;
        SetupTargets();
    }

    public override List<ICogTargetable> GetAllTargets()
    {
        List<ICogTargetable> spawnTiles = new List<ICogTargetable>();
        List<CogSpawnTile> emptyTiles = sourceUnit.OwningPlayer.GetEmptySpawnTiles();
        foreach (CogSpawnTile s in emptyTiles)
        {
            // Each empty spawn tile becomes an empty-space target at its current board position.
            spawnTiles.Add(new CogEmptySpaceTargetable(s.CurrentTile));
        }

        return spawnTiles;
    }

    protected override void SetupTargets()
    {
        List<ICogTargetable> spawnTiles = GetAllTargets();
        foreach (ICogTargetable s in spawnTiles)
        {
            // The spawn tile is looked up again from the target's position to reach the object
            // that stores what to spawn.
            CogSpawnTile baseTile = sourceUnit.OwningPlayer.GetSpawnTile(s.GetTile());
            CogTargetSpawnSoldierTile targetTile = FetchTile<CogTargetSpawnSoldierTile>(baseTile.CurrentTile);
            baseTile.unitToSpawn = (long)_spawnData.id;
            baseTile.unitCardToSpawn = _unitCard;
            targetTile.spawnTile = baseTile;
            CogEmptySpaceTargetable target = new CogEmptySpaceTargetable(baseTile.CurrentTile);
            targetTile.SetupTile(target.GetTile(), this, sourceUnit, target, 0);
        }
    }

    protected override bool TargetSelected(CogTargeterTile selectedTile)
    {
        // The cast throws InvalidCastException for any other tile type; the method returns false
        // only when the tile has no linked spawn tile.
        CogTargetSpawnSoldierTile spawnTile = (CogTargetSpawnSoldierTile)selectedTile;
        if (spawnTile.spawnTile != null)
        {
            spawnTile.spawnTile.SpawnRequest(spawnTile.UnitToSpawn);
            return true;
        }
        return false;
    }
}

public class CogSpawnTotemTargeter : CogAbilityEmptySpaceTargeter
{
    public CogUnitData spawnData;
    CogCombatCardBehavior _totemCard = null;
    public CogCombatCardBehavior Card
    {
        get
        {
            return _totemCard;
        }
        set
        {
           _totemCard = value; 
        }
    }

    public void SetupAsSpawner(CogCombatPlayerController player, CogUnitData newData)
    {
        dragAndDropOnly = true;
        sourceUnit = player.CastingSource;
        spawnData = newData;
        range = 1;
        trapsAreOccupied = false;
        SetupTargets();
    }

    protected override void CreateTile(ICogTargetable space)
    {
        CogTargeterTile spawnTile = FetchTile<CogTargeterTile>(space.GetTile());
        spawnTile.SetupTile(space.GetTile(), this, sourceUnit, space, 0);
    }

    protected override bool TargetSelected(CogTargeterTile selectedTile)
    {
       
        GameObject spawnedObject = CogAssetController.Instance.Spawn(spawnData, false, true, null);
        CogUnitController totem= spawnedObject.GetComponent<CogUnitController>();
        // Without a card the error is only logged, and the totem still spawns with no card
        // instance id set.
        if(Card!=null)
        {
          totem.CardInstanceId = Card.CardInstanceID;  
        }
        else
        {
           Debug.LogError("[Error] No Card Found on Totem " +this);
        }
        // The totem goes to the active player as a Deployment spawn on the selected tile;
        // selection always reports success.
        CogCombatController.Instance.SpawnUnit(CogGamePhaseController.Instance.activePlayer, totem, (long)spawnData.id, selectedTile.currentTile, CogConstants.SpawnType.Deployment, 0, 1);
        return true;
    }
}
