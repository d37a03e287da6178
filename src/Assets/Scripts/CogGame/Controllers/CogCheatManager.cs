    /*
     * Polls keys every frame to change game state directly. D deals the active player's whole
     * deck, R adds 20 of the faction's main resource, and A adds 10 action points. Each of these
     * then sends cogPhaseInfoUpdated so the display refreshes. M, or more than three touches,
     * shows or hides the combat GUI.
     */
    using UnityEngine;
    using System.Collections.Generic;

    public class CogCheatManager : CogMonoBehaviour {

        private bool _isCheatDealing;

        protected override void Update() {
            if (Input.GetKeyUp("d")) {
                DealAllCards();
            }
            if (Input.GetKeyUp("r")) {
                GiveResources();
            }
            if (Input.GetKeyUp("a")) {
                GiveActionPoints();
            }

            // The key fires once on release, but the touch condition holds on every frame that
            // more than three touches are down.
            if (Input.GetKeyUp("m") || Input.touchCount > 3) {
				CogCombatGuiController.Instance.gameObject.SetActive(!CogCombatGuiController.Instance.gameObject.activeSelf);
            }
        }

        private void DealAllCards() {
            // The flag stops a second deal from starting while a deal is still running.
            if (!_isCheatDealing) {
                Debug.Log("Activated Deal Cheat");
                _isCheatDealing = true;
                // The loop runs over a copy, so it is unaffected if DealCard changes the Deck
                // collection.
                List<CogCardInstance> cards = new List<CogCardInstance>();
                cards.AddRange(CogGamePhaseController.Instance.activePlayer.deckController.Deck);
                foreach (CogCardInstance card in cards) {
                    CogGamePhaseController.Instance.activePlayer.deckController.DealCard(card);
                }
                _isCheatDealing = false;
                CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
            }
        }

        private void GiveResources() {
            Debug.Log("Activated Resource Cheat");
            // Which resource counts as main depends on the active player's faction.
            CogConstants.ResourceType mainResource = CogUtil.GetMainResourceType(CogGamePhaseController.Instance.activePlayer.Faction);

            CogGamePhaseController.Instance.AddResources(mainResource, 20);
            CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
        }

        private void GiveActionPoints() {
            Debug.Log("Actived Action Point Cheat");
            CogGamePhaseController.Instance.AddActionPoints(10);
            CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
        }
    }
