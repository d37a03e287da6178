/*
 * Marks cards in player one's hand that pass a type and name filter by attaching a highlight
 * prefab to each, and can force every other card in the hand disabled. EventBegin fills the list
 * of spawned highlights, and EventEnd destroys them and then clears ForceDisable across the hand.
 * The list stays null until EventBegin has run, so EventEnd does nothing before that.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace CogScenario {
	[Serializable]
	public class HighlightCardEvent : TutorialEvent {
		/// <summary>
		/// Null skips the name check; otherwise the card's display name must contain this text,
		/// compared case-sensitively by string.Contains.
		/// </summary>
		public string nameContains;
		/// <summary>
		/// Any lets every card type through; any other value must equal the card's type exactly.
		/// </summary>
		public CogConstants.CardType type = CogConstants.CardType.Any;
		public Vector3 Offset = Vector3.zero;
		public bool DisableAllOtherCards;
		List<GameObject> instances;

		public HighlightCardEvent() {
		}
		
		public override void EventBegin() {
			instances = new List<GameObject>();
			CogCombatDeckController deckController = CogCombatController.Instance.playerOne.deckController;
			foreach (CogCombatCardBehavior card in deckController.GetHand()) {
				if (passesFilter(card)) {
					HighlightCard(card);
					continue;
				}
				if (DisableAllOtherCards) {
					card.ForceDisable = true;
					// The card's phase handler is called directly, with no notification data,
					// right after the flag changes.
					card.OnPhaseUpdated(null);
				}
			}
		}
		
		bool passesFilter(CogCombatCardBehavior card) {
			// check card type
			CogConstants.CardType cardType = card.CardData.CardType;
			if (cardType != type && type != CogConstants.CardType.Any) {
				return false;
			}
			// check name
			if(nameContains != null && !card.CardData.DisplayName.Contains(nameContains)) {
				return false;
			}
			return true;
		}
		
	    void HighlightCard(CogCombatCardBehavior card) {
			GameObject padding = (CogAssetController.LoadResource("Scenarios/GUI/Highlight", string.Empty, true) as GameObject);
			GameObject paddingInstance = (GameObject.Instantiate(padding) as GameObject);
			card.highlightObject = paddingInstance;
			Vector3 scale = paddingInstance.transform.lossyScale;
			CogScaleTransformBehavior scaleTransform = paddingInstance.GetComponent<CogScaleTransformBehavior>();
			// The highlight is parented to the card first, so Offset shifts it relative to that
			// card.
			scaleTransform.SetParent(card.transform);
			scaleTransform.AddToLocalPosition(Offset);
			instances.Add(paddingInstance);
		}
		
		public override void EventEnd() {
			if (instances == null) {
				return;
			}
			
			foreach(GameObject gObject in instances) {
				GameObject.Destroy(gObject);
			}
			instances.Clear();
			
			// Every card now in hand is re-enabled, not only the ones disabled in EventBegin, so
			// cards dealt in between are cleared too.
			if (DisableAllOtherCards) {
				CogCombatDeckController deckController = CogCombatController.Instance.playerOne.deckController;
				foreach(CogCombatCardBehavior card in deckController.GetHand()) {
					card.ForceDisable = false;
					card.OnPhaseUpdated(null);
				}
			}
		}
		
		/// <summary>
		/// Left empty so that tearing the event down does not run EventEnd, as the base OnDestroy
		/// would.
		/// </summary>
		public override void OnDestroy() {
		}
	}
}
