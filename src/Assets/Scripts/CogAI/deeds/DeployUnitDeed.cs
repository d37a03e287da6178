/*
 * Spawns the unit from a hand card onto a tile for a player. On success it moves that card
 * instance to InPlay and shows the deploy popup.
 */
using UnityEngine;

namespace CogAI
{
    public class DeployUnitDeed : Deed
    {
        private CogCombatPlayerController player;
        private CogCombatCardUnit card;
        private Vector2 location;

        public DeployUnitDeed(CogCombatPlayerController player, CogCombatCardUnit card, Vector2 location)
        {
            this.player = player;
            this.location = location;
            this.card = card;
        }

        public override float execute()
        {
            CogCardInstance cardInstance = player.deckController.GetCardInstanceForCardInstanceId(card.CardInstanceID);
            // The cast gives null when the spawn returns nothing or a unit that is not a soldier.
            // The card state and popup are then left alone, but the one-second delay is still
            // returned.
            CogSoldierController soldierController = CogCombatController.Instance.SpawnUnit(player, card.DraggingUnit, cardInstance, -1, location, CogConstants.SpawnType.Deployment, true) as CogSoldierController;
            if (soldierController != null)
            {
                cardInstance.State = CogCardInstance.CardState.InPlay;
                CogShowCardUsePopupAction showCardPopup = new CogShowCardUsePopupAction(CogShowCardUsePopupAction.CardUseType.Deploy, card.CardData.id);
                showCardPopup.Play();
            }
            return 1;
        }
    }
}
