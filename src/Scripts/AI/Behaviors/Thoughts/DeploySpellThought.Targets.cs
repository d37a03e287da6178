/*
 * GetSpellTargets gives the primary tile and, for spells with a secondary targeter, the extra
 * tile. Both stay NoLocationVector when a required target is missing. PickTarget returns null when
 * a targeter offers nothing, or nothing is left after filtering.
 */
namespace CogAI {
  using System.Collections.Generic;
  using UnityEngine;

  public partial class DeploySpellThought {
    // The bot casts at the first target each targeter offers once its AI hints have filtered them.
    private void GetSpellTargets(CogSpellAbility ability, out Vector2 targetTile, out Vector2 extraTile) {
      targetTile = CogConstants.NoLocationVector;
      extraTile = CogConstants.NoLocationVector;
      CogAbilityTargeter primary = ability.GetPrimaryTargeter();
      ICogTargetable target = PickTarget(primary);
      if(target == null) {
        return;
      }

      CogAbilityTargeter secondary = ability.GetSecondaryTargeter();
      if(secondary != null) {
        // The secondary targeter's source is either the primary's source unit or the chosen
        // target. The target counts only if it is a unit; otherwise the source is null. Its tiles
        // are cleared after the pick.
        secondary.SetupAsAbility(secondary.useOriginalSourceForSecondary ? primary.sourceUnit : target as CogUnitController, ability, true);
        ICogTargetable extra = PickTarget(secondary);
        secondary.RemoveAllTiles();
        if(extra == null) {
          return;
        }
        extraTile = extra.GetTile();
      }
      // Set last, so a failed secondary pick also leaves targetTile unset.
      targetTile = target.GetTile();
    }

    private static ICogTargetable PickTarget(CogAbilityTargeter targeter) {
      List<ICogTargetable> targets = targeter.GetAllTargets();
      if(targets == null || targets.Count == 0) {
        return null;
      }
      targets = targeter.GetAIPreferredTargetsFromList(new List<ICogTargetable>(targets), targeter.sourceUnit);
      return targets.Count > 0 ? targets[0] : null;
    }
  }
}
