/*
 * Collects cards from the deck of the player who controls the ability's unit and uses the ability
 * on them at once, with no tile for the player to pick. The card list comes from
 * CogCombatUtil.GetDeckTargets, driven by the three public settings.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogAbilityDeckTargeter : CogAbilityTargeter {
    public CogCombatUtil.CogCardSelectionProperties cardSelectionProperties;
    public CogCombatUtil.CardSource cardSource;
    /// <summary>
    /// Passed through to GetDeckTargets as the state for graveyard cards; defaults to InHand.
    /// </summary>
    public CogCardInstance.CardState StateForCardsFromGraveyard = CogCardInstance.CardState.InHand;

    public override List<ICogTargetable> GetAllTargets() {
        return CogCombatUtil.GetDeckTargets(_sourceAbility.Unit.ControllingPlayer, cardSelectionProperties, cardSource, StateForCardsFromGraveyard);
    }
    /// <summary>
    /// Targets are stored first because UseAbility runs straight after, in the same call.
    /// </summary>
    protected override void SetupTargets() {
        _targets = GetAllTargets();
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary["targeter"] = this;
        dictionary["source"] = _sourceAbility.AbilitySource;
        dictionary["owningPlayer"] = _sourceAbility.Unit.ControllingPlayer;
        this.UseAbility(dictionary);
    }
    /// <summary>
    /// Ignores location and source and returns the list already built.
    /// </summary>
    public override List<ICogTargetable> GetTargets(Vector2 location, CogUnitController source) {
        return targets;
    }
}
