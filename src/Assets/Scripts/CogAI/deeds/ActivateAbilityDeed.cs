/*
 * Fires a unit's activated ability at a target tile, then marks the unit's ability as used this
 * turn, so later CanActivateAbilityThisTurn checks fail.
 */
using UnityEngine;

namespace CogAI
{
    public class ActivateAbilityDeed : Deed
    {
        private CogActivatedAbility ability;
        private Vector2 targetLocation;
        private Vector2 secondaryTargetLocation;

        public ActivateAbilityDeed(CogActivatedAbility ability, Vector2 targetLocation, Vector2 secondaryTargetLocation)
        {
            this.ability = ability;
            this.targetLocation = targetLocation;
            this.secondaryTargetLocation = secondaryTargetLocation;
        }

        /// <summary>
        /// Single-target form; the secondary target is CogConstants.NoLocationVector.
        /// </summary>
        public ActivateAbilityDeed(CogActivatedAbility ability, Vector2 targetLocation) : this(ability, targetLocation, CogConstants.NoLocationVector)
        {   
        }
        public override float execute()
        {
            CogCombatController.Instance.UseAbility(ability, targetLocation, secondaryTargetLocation);
            ability.Unit.CanActivateAbilityThisTurn = false;
            // The sequencer waits this long plus one more second before the next deed.
            return 1.5f;
        }
    }
}
