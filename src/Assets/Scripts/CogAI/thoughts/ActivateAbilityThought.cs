/*
 * Proposes one activated ability at a fixed tile for a brain. It counts as complete once the
 * unit's ability flag for this turn is cleared, which ActivateAbilityDeed does after use.
 */
using UnityEngine;

namespace CogAI
{
    public class ActivateAbilityThought : Thought
    {
        private CogActivatedAbility ability;
        private CogUnitController target;
        private Vector2 targetLocation;

        public ActivateAbilityThought(UnitBrain brain, CogActivatedAbility ability, Vector2 targetLocation) : base(brain)
        {
            this.ability = ability;
            this.targetLocation = targetLocation;
        }

        public override Deed GetNextDeed()
        {
            // Returns null while the ability is inactive or already used, so this thought then
            // offers no deed.
            if(ability.IsActive && ability.Unit.CanActivateAbilityThisTurn)
            {
                return new ActivateAbilityDeed(ability, targetLocation);
            }
            return null;
        }

        public override bool IsComplete()
        {
            return !ability.Unit.CanActivateAbilityThisTurn;
        }

        public override string GetDebugDescription()
        {
            // Debug text is the concrete type name followed by the ability in brackets.
            return GetType().Name + "[" + ability + "]";
        }
    }
}
