/*
 * Ability functions for non-damage combat effects: clearing conditions from detected units,
 * putting the parent ability on cooldown after an attack, moving cards between deck, hand and
 * graveyard, filtering attack targets, ghostly transformation and respawn, and granting action
 * points, extra draws and resources. Most follow the same pattern: WillRunOnTarget filters the
 * target type, and DoEffect re-checks it before acting. Several depend on notificationData keys
 * such as "owningPlayer", "unit", "attackTargets" and "attacker". The card-drawing functions
 * return true without drawing during playback or outside the local player's turn.
 * CogDisableParentAbilityOnAttack does its work in a notification listener that it registers in
 * SetupAbilityFunction and removes in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogDetectAbilityFunction : CogAbilityFunction
{
    /// <summary>
    /// Conditions are removed only when their ConditionKey equals this value exactly.
    /// </summary>
    public string conditionKey;
    public int range = 5;
    public CogCombatUtil.UnitListScope scope = CogCombatUtil.UnitListScope.Enemy;

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        if (!(target is CogUnitController))
        {
            return false;
        }

        CogUnitController targetController = target as CogUnitController;

        // Range is measured from the owning unit, not from the target, over the units that the
        // scope allows.
        List<ICogTargetable> unitsInRange = CogCombatUtil.GetUnitsInRangeOfUnit(unit, range, scope, false, false).allowedUnits;
        // A target outside the range is left alone, yet the method still returns true.
        if (unitsInRange.Contains(targetController))
        {
            // Clear all conditions with the matching key
            List<CogUnitCondition> conditionsCopy = new List<CogUnitCondition>();
            // The conditions are iterated over a copy because RemoveUnitCondition is called during
            // the loop. Every matching condition is removed, not just the first.
            conditionsCopy.AddRange(targetController.UnitConditions);
            foreach (CogUnitCondition existingCheck in conditionsCopy)
            {
                if (existingCheck.ConditionKey == conditionKey)
                {
                    targetController.RemoveUnitCondition(existingCheck);
                }
            }
        }

        return true;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return target is CogUnitController;
    }
}


/// <summary>
/// Internal functionality on abilities.
/// </summary>
public class CogDisableParentAbilityOnAttack : CogAbilityFunction
{
    public override void SetupAbilityFunction(CogUnitController unit)
    {
        base.SetupAbilityFunction(unit);
        // Registers the attack listener once the base setup has assigned the owning unit.
        // OnDestroy removes the same responder, key and handler.
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogAfterUnitGiveAttack", OnAfterUnitAttacks);
    }

    private void OnAfterUnitAttacks(Dictionary<string, object> notificationData)
    {
        if (unit == null)
        {
            Debug.LogError("[ERROR] Could not find unitController on " + gameObject + " " + this);
            return;
        }

        // Reacts only while the owning unit's player is the active player.
        if (notificationData == null || unit.ControllingPlayer != CogGamePhaseController.Instance.activePlayer)
        {
            return;
        }

        // The notification must contain an "attacker" key. Attacks by any other unit are ignored.
        if (!notificationData["attacker"].Equals(unit))
        {
            return;
        }

        if (ParentAbility == null)
        {
            Debug.LogError("[ERROR] Could not find Parent Ability on " + gameObject + " " + this);
            return;
        }

        // The cooldown is set even during playback and on the opponent's turn. Only the GUI
        // refresh below is skipped in those cases.
        ParentAbility.SetCooldown();

        if (CogGamePhaseController.Instance.InPlayback)
            return;

        if (!CogGamePhaseController.Instance.IsLocalPlayersTurn())
            return;

        CogCombatGuiController.Instance.UpdateAbilityPanelWithAbilityInfo(true);
    }

    /// <summary>
    /// All the behaviour lives in OnAfterUnitAttacks, so the effect itself does nothing and always
    /// reports success.
    /// </summary>
    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return true;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAfterUnitGiveAttack", OnAfterUnitAttacks);
    }
}


/// <summary>
/// Removes a card from the owning player's hand into the graveyard
/// </summary>
public class CogDiscardCardAbilityFunction : CogAbilityFunction
{
    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        if (!(target is CogCardTargetable))
            return false;

        // Discards are allowed only when the notification's owning player is the one controlling
        // this ability's unit.
        if (!notificationData.ContainsKey("owningPlayer") || (CogCombatPlayerController)notificationData["owningPlayer"] != unit.ControllingPlayer)
        {
			Debug.LogError("[MG] Don't Discard: " + unit.ControllingPlayer);
            return false;
        }

        CogCardTargetable targetCard = (CogCardTargetable)target;
        if (targetCard.CardBehavior == null)
        {
            return false;
        }
        
		// The card is deselected before being sent to the graveyard.
		targetCard.CardBehavior.Deselect();
        unit.ControllingPlayer.deckController.AddCardToGraveyard(targetCard.Card, true);
		
        return true;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return target is CogCardTargetable && notificationData.ContainsKey("owningPlayer") && (CogCombatPlayerController)notificationData["owningPlayer"] == unit.ControllingPlayer;
    }
}


/// <summary>
/// Internal use ability used to draw a card
/// </summary>
public class CogDrawCardAbilityFunction : CogAbilityFunction
{
	public bool cardFromGraveyard;

	/// <summary>
	/// Shared by DoEffect and CogFindAndDrawCardAbilityFunction. It performs no owning-player check
	/// of its own.
	/// </summary>
	public bool DrawCard(ICogTargetable target)
	{
		Debug.LogWarning ("draw card");
		if (!(target is CogCardTargetable))
        {
			Debug.LogWarning("Target passed to DrawCardAbilityFunction is not a card");
            return false;
        }

        CogCardTargetable targetCardTargetable = (target as CogCardTargetable);
        if (targetCardTargetable == null)
        {
            Debug.LogError("[MG] Card is null");
            return false;
        }

        // Deals the card through the controlling player's deck controller. When DealCard returns
        // no behaviour, the position updates are skipped but the deck removal and battle log below
        // still happen.
        CogCombatCardBehavior behavior = _parentAbility.Unit.ControllingPlayer.deckController.DealCard(targetCardTargetable.Card);
        if (behavior != null)
        {
            // MonoBehaviour.Invoke calls InvalidatePosition by name after a one-second delay,
            // letting the newly dealt card settle before its position is recalculated.
            behavior.Invoke("InvalidatePosition", 1);
            behavior.OnPhaseUpdated(null);
            CogCombatGuiController.Instance.dragArea.InvalidateAllChildrenPositions();
			targetCardTargetable.CardBehavior = behavior;
        }

        // Only deck draws remove the card from Deck. A graveyard draw leaves the graveyard
        // untouched here.
        if (!cardFromGraveyard)
            _parentAbility.Unit.ControllingPlayer.deckController.Deck.Remove(targetCardTargetable.Card);
		
		// isLocal picks the second-person or third-person log string. The player's username fills
		// the string in both cases.
		bool isLocal = _parentAbility.Unit.ControllingPlayer == CogCombatController.Instance.LocalPlayer;
        if (cardFromGraveyard)
        {
            CogCombatGuiController.Instance.AddBattleLogAction(Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Game, 
                isLocal ? "combatYouDrawCardFromGraveyard" : "combatDrawsCardFromGraveyard", 
                new object[] { _parentAbility.Unit.ControllingPlayer.Username }));
        }
        else
        {
            CogCombatGuiController.Instance.AddBattleLogAction(Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Game, 
                isLocal ? "combatYouDrawCardFromDeck" : "combatDrawsCardFromDeck", 
                new object[] { _parentAbility.Unit.ControllingPlayer.Username }));
        }
		return true;
	}

    /// <summary>
    /// During playback, or on the opponent's turn in a non-bot game, this returns true without
    /// drawing. So true does not always mean a card was drawn.
    /// </summary>
    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
		if (CogGamePhaseController.Instance.InPlayback)
			return true;
		if (!CogGameManager.Instance.BotGame && !CogGamePhaseController.Instance.IsLocalPlayersTurn())
			return true;
		
        // A missing "owningPlayer" key and a different player take the same path: a warning and
        // false.
        if (notificationData.ContainsKey("owningPlayer") && (CogCombatPlayerController)notificationData["owningPlayer"] == unit.ControllingPlayer)
        {
			return DrawCard(target);
		}
		else
		{
			Debug.LogWarning("Can not draw cards for opposing player");
		}
		
		return false;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return target is CogCardTargetable && notificationData.ContainsKey("owningPlayer") && (CogCombatPlayerController)notificationData["owningPlayer"] == unit.ControllingPlayer;
	}
}


/// <summary>
/// Used for filtering allowed attack tiles during combat
/// </summary>
public class CogFilterAttackTargetsAbilityFunction : CogAbilityFunction
{
    /// <summary>
    /// Filters applied in list order through CogAbilityTargetFilter.ApplyFilters, with
    /// AbilitySource as the source.
    /// </summary>
    public List<CogAbilityTargetFilter.CogFilter> AttackFilterList = new List<CogAbilityTargetFilter.CogFilter>();

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        if (!(target is CogUnitController))
        {
            return false;
        }

        CogUnitController targetController = (CogUnitController)target;
        if (!notificationData.ContainsKey("unit") || !notificationData.ContainsKey("attackTargets"))
        {
            return false;
        }

        // Acts only when the notification is about this same unit's attack targets.
        if ((CogUnitController)notificationData["unit"] != targetController)
        {
            return false;
        }

        // Remove targets based on AttackFilterList
        List<ICogTargetable> attackTargets = (List<ICogTargetable>)notificationData["attackTargets"];
        // ApplyFilters takes the list by ref and may replace it, so the result is written back
        // into notificationData for later readers.
        CogAbilityTargetFilter.ApplyFilters(ref attackTargets, AttackFilterList, AbilitySource, notificationData);
        notificationData["attackTargets"] = attackTargets;

        // Re-sends the same dictionary so listeners receive the filtered attack targets.
        CogNotificationController.Instance.SendNotification("cogAttackTilesModified", notificationData);
        return true;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return target is CogUnitController && notificationData.ContainsKey("unit") && notificationData.ContainsKey("attackTargets");
    }
}


/// <summary>
/// Draws cards from a filtered deck
/// </summary>
public class CogFindAndDrawCardAbilityFunction : CogDrawCardAbilityFunction
{
    public CogCombatUtil.CogCardSelectionProperties cardSelectionProperties;
	public CogCombatUtil.CardSource cardSource;
    public CogCardInstance.CardState StateForCardsFromGraveyard = CogCardInstance.CardState.InHand;

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
		// Unlike the base DoEffect, there is no bot-game exception: nothing is drawn outside the
		// local player's turn.
		if (CogGamePhaseController.Instance.InPlayback)
			return true;
		if (!CogGamePhaseController.Instance.IsLocalPlayersTurn())
			return true;
        
		// The target argument is ignored. The cards come from the selection properties and card
		// source against the owning unit's player.
		List<ICogTargetable> cards = CogCombatUtil.GetDeckTargets(unit.ControllingPlayer, cardSelectionProperties, cardSource, StateForCardsFromGraveyard);
		bool drew = false;
		// Calls DrawCard directly, which skips the owning-player check in the base DoEffect. The
		// inherited cardFromGraveyard flag, not cardSource, still decides deck removal and the log
		// text.
		foreach (ICogTargetable targetCard in cards)
		{
			bool draw = DrawCard(targetCard);
			if (draw)
			{
				// drew becomes true if any single draw succeeds: drawing three cards where only
				// the second fails still returns true.
				drew = draw;
			}
		}
		
		return drew;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return true;
    }
}

/// <summary>
/// Ghostly ability function.
/// </summary>
public class CogGhostlyAbilityFunction : CogChangeMovementTypeAbilityFunction
{
    public string[] RemoveAbilities;
    public float opacity = 0.7f;
	
    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        CogUnitController unitTarget = target as CogUnitController;
		if (unitTarget == null)
		{
			return false; 
		}
        // The inherited movement-type change must succeed first. Otherwise opacity and ability
        // removal are skipped.
        if (!base.DoEffect(target, notificationData))
        {
            return false;
        }

		unitTarget.SetUnitOpacity(opacity);
		
        // For each listed card ID, at most one matching ability is removed, because the inner loop
        // breaks after the first match.
        foreach (string abilityId in RemoveAbilities)
        {
            foreach (GameObject ability in unitTarget.CurrentAbilities)
            {
                CogAbility currentAbility = ability.GetComponent<CogAbility>();
                
                if (currentAbility.AbilityData.CardID == abilityId)
                {
                    unitTarget.RemoveAbility(currentAbility);
                    break;
                }
            }
        }
		
        return true;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return target is CogUnitController;
    }
}


/// <summary>
/// Ghostly respawn ability function.
/// </summary>
public class CogGhostlyRespawnAbilityFunction : CogApplyAbilityAbilityFunction
{
    /// <summary>
    /// A value below 1 means the target unit's own ID is respawned, together with its revision.
    /// </summary>
    public int unitID;
    public bool spawnAroundSource;
    public bool TransferCardToNewUnit;
    
    /// <summary>
    /// Kept between calls. If the search below finds no free tile, the previous value is used.
    /// </summary>
    private Vector2 spawnLocation;

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
		if (!(target is CogUnitController))
		{
			return false;
		}
		
		// Resolves to whichever of the two match players controls the owning unit.
		CogCombatPlayerController spawnPlayer = unit.ControllingPlayer == CogCombatController.Instance.playerOne ? CogCombatController.Instance.playerOne : CogCombatController.Instance.playerTwo;

        int? unitRevision = null;
        var targetUnitController = (CogUnitController)target;
        int spawnUnitID = unitID;

        if (spawnUnitID < 1)
        {
            spawnUnitID = targetUnitController.UnitData.id;
            unitRevision = targetUnitController.UnitData.Revision;
        }

        // A missing ID is only logged, and the spawn still goes ahead.
        if (spawnUnitID < 1)
        {
            Debug.LogError("Failed to get unit id. Target is " + targetUnitController.UnitData.id);
        }

        // Searches rings of growing distance from the owning unit's tiles, from 1 up to 24, and
        // stops at the first tile that is not an occupied ground tile or one of the owner's own
        // tiles.
        if (spawnAroundSource)
        {
            bool foundTile = false;
            int tilesAway = 1;
            int maxRange = 25;
            List<Vector2> occupiedTiles = CogCombatUtil.OccupiedGroundTiles(unit);
            while (!foundTile && tilesAway < maxRange)
            {
                List<Vector2> possibleTiles = CogCombatUtil.GetTilesInRange(unit.GetOccupiedTiles(), tilesAway);
                // Reversing the candidate list for player one flips which end of each ring is
                // tried first.
                if (spawnPlayer == CogCombatController.Instance.playerOne)
                {
                    possibleTiles.Reverse();
                }

                foreach (Vector2 tile in possibleTiles)
                {
                    if (!occupiedTiles.Contains(tile) && !unit.GetOccupiedTiles().Contains(tile))
                    {
                        spawnLocation = tile;
                        foundTile = true;
                        break;
                    }
                }

                ++tilesAway;
            }
        }
        else
        {
            spawnLocation = ((CogUnitController)target).GetTile();
        }

        CogCardInstance defaultCardInstance = new CogCardInstance(spawnUnitID, -1, CogCardInstance.CardState.InPlay, 0, targetUnitController.CardLevel, unitRevision);
		CogUnitController spawnedUnit = CogCombatController.Instance.SpawnUnit(spawnPlayer, null, defaultCardInstance, -1, spawnLocation, CogConstants.SpawnType.Deployment, false);
        // Moves the dead unit's card to the new unit. The target is marked to skip the graveyard,
        // its card instance is taken out of the graveyard as InPlay, and the spawned unit records
        // the card instance ID.
        if (TransferCardToNewUnit)
        {
            CogCardInstance cardToTransfer = targetUnitController.OwningPlayer.deckController.GetCardInstanceForCardInstanceId(targetUnitController.CardInstanceId);
            targetUnitController.SkipGraveYardOnDeath = true;
            targetUnitController.OwningPlayer.deckController.RemoveCardInstanceFromGraveyard(cardToTransfer, CogCardInstance.CardState.InPlay);

            spawnedUnit.TransferredCardInstanceId = targetUnitController.CardInstanceId;
        }
		// The inherited apply-ability effect runs on the spawned unit, not on the original target.
		base.DoEffect (spawnedUnit, notificationData);

        Dictionary<string, object> data = new Dictionary<string, object>();
        data["summon"] = spawnedUnit;

        CogNotificationController.Instance.SendNotification("cogUnitSummoned", data);
		
		return true;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

	/// <summary>
	/// Asset registration is needed only when a fixed unit is configured. A copied target unit uses
	/// the assets it already has.
	/// </summary>
	public override int RegisterRequiredAssets ()
	{
        // Register unit assets
        if (unitID != 0)
		{
			return CogAssetController.Instance.RegisterAssetsForUnit(unitID);
		}

        return 0;
	}

    public override CogNetwork.CoreDataService.KeyAndRevision[] GetCardIds()
    {
        CogNetwork.CoreDataService.KeyAndRevision[] existingCardIds = base.GetCardIds();
        // Appends one entry for the configured unit to the base IDs. A base result of two IDs
        // yields three, and a null base result yields an array of one.
        if (unitID == 0)
        {
            return existingCardIds;
        }

        if (existingCardIds == null)
        {
            existingCardIds = new CogNetwork.CoreDataService.KeyAndRevision[0];
        }

        CogNetwork.CoreDataService.KeyAndRevision[] retArray = new CogNetwork.CoreDataService.KeyAndRevision[1 + existingCardIds.Length];
        System.Array.Copy(existingCardIds, retArray, existingCardIds.Length);
        retArray[existingCardIds.Length] = new CogNetwork.CoreDataService.KeyAndRevision(){
            contentId = unitID
        };

        return retArray;
    }

    public override int CreateRequiredPooledAssets ()
	{
		// Pools animations for the configured unit or, failing that, for the ability source's
		// unit.
		if (unitID > 0)
			return CogAssetController.Instance.CreatePooledUnitAnimations(new List<long>(){unitID});
        if (AbilitySource != null)
            return CogAssetController.Instance.CreatePooledUnitAnimations(new List<long>(){AbilitySource.UnitData.id});
        return 0;
	}

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return target is CogUnitController;
    }

}


/// <summary>
/// Cog grant ap ability function.
/// </summary>
public class CogGrantActionPointsFunction : CogAbilityFunction
{
    public int amountToAdd;

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        if (!(target is CogUnitController))
        {
            return false;
        }

        // The points go to the game phase controller, not to the target. The target is only
        // type-checked.
        CogGamePhaseController.Instance.AddActionPoints(amountToAdd);
        return true;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return target is CogUnitController;
    }
}


/// <summary>
/// Grants extra card draws to one or both players
/// </summary>
public class CogGrantExtraDrawCardsAbilityFunction : CogAbilityFunction
{
    public bool ForBothPlayers;
    public int HowManyExtraCards = 1;

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        // With ForBothPlayers, both players receive an entry keyed by this instance. Otherwise the
        // target is cast to CogUnitController, which that branch requires even though
        // WillRunOnTarget accepts any target.
        if (ForBothPlayers)
        {
			CogCombatController.Instance.playerOne.deckController.ExtraCardsSource.Add(new KeyValuePair<CogGrantExtraDrawCardsAbilityFunction, int>(this, HowManyExtraCards));
			CogCombatController.Instance.playerTwo.deckController.ExtraCardsSource.Add(new KeyValuePair<CogGrantExtraDrawCardsAbilityFunction, int>(this, HowManyExtraCards));
        }
        else
        {
            ((CogUnitController)target).ControllingPlayer.deckController.ExtraCardsSource.Add(new KeyValuePair<CogGrantExtraDrawCardsAbilityFunction, int>(this, HowManyExtraCards));
        }
		
        return true;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }
	
	/// <summary>
	/// Announces that this ability left play, passing this instance under "abilityType". The try
	/// block ensures a failing listener is only logged and base.OnDestroy still runs.
	/// </summary>
	protected override void OnDestroy () {
		try
		{
			Dictionary<string, object> notificationData = new Dictionary<string, object>();
	        notificationData.Add("abilityType", this);
	        CogNotificationController.Instance.SendNotification("cogAbilityLeftPlay", notificationData);
		}
        catch (System.Exception error)
        {
            Debug.LogError("Error while destroying ability function: " + error.Message);
        }

		base.OnDestroy ();
	}

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
		return true;
    }
}


/// <summary>
/// Ability function that grants resources (basic mine ability)
/// </summary>
public class CogGrantResourcesFunction : CogAbilityFunction
{
    public int amountToAdd;
    
    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        if (!(target is CogMineController) && !(target is CogUnitController))
        {
            return false;
        }

        // This local variable hides the inherited unit field. The resource type comes from the
        // target's controller, not the owner's.
        var unit = target as CogUnitController;
        CogGamePhaseController.Instance.AddResources(GetResourceType(unit), amountToAdd);
        return true;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

    /// <summary>
    /// Maps the controlling player's faction to a resource: Stonehold to Gold, Embercult to
    /// Amethyst, Briarwood to Emerald, and any other faction to Gold.
    /// </summary>
    private CogConstants.ResourceType GetResourceType(CogUnitController target)
    {
            CogConstants.Faction faction = target.ControllingPlayer.Faction;
            switch (faction)
            {
                case CogConstants.Faction.Stonehold:
                    return CogConstants.ResourceType.Gold;
                case CogConstants.Faction.Embercult:
                    return CogConstants.ResourceType.Amethyst;
                case CogConstants.Faction.Briarwood:
                    return CogConstants.ResourceType.Emerald;
                default:
                    return CogConstants.ResourceType.Gold;
            }
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return target is CogUnitController || target is CogMineController;
    }
}
