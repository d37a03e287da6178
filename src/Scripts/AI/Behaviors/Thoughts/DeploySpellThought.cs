/*
 * Plans the casting of one spell card: each call selects the spell, asks for a target tile and an
 * extra tile, and wraps them in a cast deed, or gives up when no target tile is found.
 */
namespace CogAI {
  using UnityEngine;

  public partial class DeploySpellThought : Thought {
    private CogCombatCardSpell spell;

    public DeploySpellThought(UnitBrain brain, CogCombatCardSpell spell) : base(brain) {
      this.spell = spell;
    }

    public override Deed GetNextDeed() {
      Vector2 targetTile = CogConstants.NoLocationVector;
      Vector2 extraTile = CogConstants.NoLocationVector;
      spell.Select(true);
      var ability = spell.ability;
      GetSpellTargets(ability, out targetTile, out extraTile);
      // A target tile equal to NoLocationVector means no usable target, so no deed is made; the
      // extra tile is passed on as it is, even when it still holds NoLocationVector.
      if(targetTile == CogConstants.NoLocationVector) {
        return null;
      }
      return new CastSpellDeed(spell, targetTile, extraTile);
    }

    public override bool IsComplete() {
      // Done when the card can no longer be used, has left the hand, or the phase controller
      // reports no action points left.
      return !CogGamePhaseController.Instance.CanUseCard(spell) || spell.CardInstance.State != CogCardInstance.CardState.InHand || !CogGamePhaseController.Instance.HasAp;
    }

    public override string GetDebugDescription() {
      return GetType().Name + "[" + spell.name + "]";
    }
  }
}
