/*
 * Uses any ability on a primary and a secondary target with a two-second delay; unlike
 * ActivateAbilityDeed, it leaves the unit's ability flag unchanged.
 */
using UnityEngine;

namespace CogAI
{
    public class UseAbilityDeed : Deed
    {
        private CogAbility ability;
        private Vector2 primaryTarget;
        private Vector2 secondaryTarget;

        public UseAbilityDeed(CogAbility ability, Vector2 primaryTarget, Vector2 secondaryTarget)
        {
            this.ability = ability;
            this.primaryTarget = primaryTarget;
            this.secondaryTarget = secondaryTarget;
        }

        public override float execute()
        {
            CogCombatController.Instance.UseAbility(ability, primaryTarget, secondaryTarget);
            return 2f;
        }
    }
}
