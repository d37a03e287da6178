/*
 * Uses a spell card's ability through UseAbilityDeed, then plays the card-use popup for that card.
 * Its delay of 2 replaces the delay the base returns.
 */
using UnityEngine;

namespace CogAI
{
    public class CastSpellDeed : UseAbilityDeed
    {
        private CogCombatCardSpell spell;

        public CastSpellDeed(CogCombatCardSpell spell, Vector2 primaryTarget, Vector2 secondaryTarget) : base(spell.ability, primaryTarget, secondaryTarget)
        {
            this.spell = spell;
        }

        public override float execute()
        {
            base.execute();

            CogShowCardUsePopupAction showCardPopup = new CogShowCardUsePopupAction(CogShowCardUsePopupAction.CardUseType.Use, spell.CardData.id);
            showCardPopup.Play();
            return 2;
        }
    }
}
