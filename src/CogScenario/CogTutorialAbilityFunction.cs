/*
 * An ability function that runs one tutorial step. Its events are kept in one list per event type.
 * Events merges these lists and sorts them by order, while AddEvent and the Events setter send
 * events back to their lists by runtime type. SetupAbilityFunction can lock every friendly unit
 * except the one with a matching card id, sets ForceDisable on the cards in hand, runs base setup
 * and then begins every event. The first DoEffect call ends all events, sends
 * "cogObjectiveComplete" and marks the step complete; OnDestroy passes destruction on to each
 * event.
 */
using System;
using System.Collections.Generic;

namespace CogScenario
{
	public class CogTutorialAbilityFunction : CogAbilityFunction
	{
		public string name;

		public string description;

		public string currentUnitCardId;

		public bool disableAllOtherUnits;

		public List<HighlightCardEvent> highlightEvents = new List<HighlightCardEvent>();

		public List<TutorialTextEvent> textEvents = new List<TutorialTextEvent>();

		public List<UnselectEvent> unselectEvents = new List<UnselectEvent>();

		public List<ArrowToGuiEvent> arrowToGuiEvents = new List<ArrowToGuiEvent>();

		public List<ArrowToMapEvent> arrowToMapEvents = new List<ArrowToMapEvent>();

		public List<UnitDisablingEvent> unitDisablingEvents = new List<UnitDisablingEvent>();

		public List<CollectHeroResourcesEvent> heroResourceEvents = new List<CollectHeroResourcesEvent>();

		public List<TranscendHeroEvent> transcendHeroEvents = new List<TranscendHeroEvent>();

		public List<TutorialFailEvent> failEvents = new List<TutorialFailEvent>();

		public List<StartNextPhaseEvent> phaseEvents = new List<StartNextPhaseEvent>();

		public List<RestrictTargetsEvent> restrictTargetsEvents = new List<RestrictTargetsEvent>();

		public List<RestrictMovementEvent> restrictMovementEvents = new List<RestrictMovementEvent>();

		public List<RestrictSelectionEvent> restrictSelectionEvents = new List<RestrictSelectionEvent>();

		public List<TryAgainEvent> retryEvents = new List<TryAgainEvent>();

		public bool DisableCards;

		/// <summary>
		/// Once set, DoEffect returns false without ending events or notifying again.
		/// </summary>
		private bool complete;

		/// <summary>
		/// Static and writable, so a change affects every ArrowEvent's fades, its first bounce
		/// delay and its destroy delay.
		/// </summary>
		public static float FADE_TIME = 0.25f;

		public List<TutorialEvent> Events
		{
			get
			{
				// A new list is built on every read, so adding to or removing from the result does
				// not change the stored lists; use AddEvent or the setter for that.
				List<TutorialEvent> list = new List<TutorialEvent>();
				list.AddRange(this.highlightEvents.ToArray());
				list.AddRange(this.textEvents.ToArray());
				list.AddRange(this.unselectEvents.ToArray());
				list.AddRange(this.arrowToGuiEvents.ToArray());
				list.AddRange(this.arrowToMapEvents.ToArray());
				list.AddRange(this.unitDisablingEvents.ToArray());
				list.AddRange(this.heroResourceEvents.ToArray());
				list.AddRange(this.transcendHeroEvents.ToArray());
				list.AddRange(this.failEvents.ToArray());
				list.AddRange(this.phaseEvents.ToArray());
				list.AddRange(this.restrictTargetsEvents.ToArray());
				list.AddRange(this.restrictMovementEvents.ToArray());
				list.AddRange(this.restrictSelectionEvents.ToArray());
				list.AddRange(this.retryEvents.ToArray());
				// Ascending order. List.Sort is not stable, so events with equal order may start
				// and end in any relative order.
				list.Sort((TutorialEvent ev1, TutorialEvent ev2) => ev1.order - ev2.order);
				return list;
			}
			set
			{
				// All lists are cleared first, so assigning replaces the whole event set instead
				// of appending to it.
				this.highlightEvents.Clear();
				this.textEvents.Clear();
				this.unselectEvents.Clear();
				this.arrowToGuiEvents.Clear();
				this.arrowToMapEvents.Clear();
				this.unitDisablingEvents.Clear();
				this.heroResourceEvents.Clear();
				this.transcendHeroEvents.Clear();
				this.failEvents.Clear();
				this.phaseEvents.Clear();
				this.restrictTargetsEvents.Clear();
				this.restrictMovementEvents.Clear();
				this.restrictSelectionEvents.Clear();
				this.retryEvents.Clear();
				foreach (TutorialEvent ev in value)
				{
					this.AddEvent(ev);
				}
			}
		}

		public void AddEvent(TutorialEvent ev)
		{
			// Checks run top to bottom, so any event type that derives from one tested here must
			// be tested before its base. Any type not matched falls through to the
			// TutorialTextEvent cast, which throws InvalidCastException for any other type, a
			// plain ArrowEvent included.
			if (ev is HighlightCardEvent)
			{
				this.highlightEvents.Add((HighlightCardEvent)ev);
			}
			else if (ev is ArrowToGuiEvent)
			{
				this.arrowToGuiEvents.Add((ArrowToGuiEvent)ev);
			}
			else if (ev is ArrowToMapEvent)
			{
				this.arrowToMapEvents.Add((ArrowToMapEvent)ev);
			}
			else if (ev is UnitDisablingEvent)
			{
				this.unitDisablingEvents.Add((UnitDisablingEvent)ev);
			}
			else if (ev is CollectHeroResourcesEvent)
			{
				this.heroResourceEvents.Add((CollectHeroResourcesEvent)ev);
			}
			else if (ev is TranscendHeroEvent)
			{
				this.transcendHeroEvents.Add((TranscendHeroEvent)ev);
			}
			else if (ev is TutorialFailEvent)
			{
				this.failEvents.Add((TutorialFailEvent)ev);
			}
			else if (ev is StartNextPhaseEvent)
			{
				this.phaseEvents.Add((StartNextPhaseEvent)ev);
			}
			else if (ev is RestrictTargetsEvent)
			{
				this.restrictTargetsEvents.Add((RestrictTargetsEvent)ev);
			}
			else if (ev is RestrictMovementEvent)
			{
				this.restrictMovementEvents.Add((RestrictMovementEvent)ev);
			}
			else if (ev is RestrictSelectionEvent)
			{
				this.restrictSelectionEvents.Add((RestrictSelectionEvent)ev);
			}
			else if (ev is TryAgainEvent)
			{
				this.retryEvents.Add((TryAgainEvent)ev);
			}
			else if (ev is UnselectEvent)
			{
				this.unselectEvents.Add((UnselectEvent)ev);
			}
			else
			{
				this.textEvents.Add((TutorialTextEvent)ev);
			}
		}

		public override void SetupAbilityFunction(CogUnitController unit)
		{
			this.affectedType = CogAbility.AbilityFunctionAffectedType.Self;
			this.affectedUnitType = CogAbility.AbilityFunctionAffectedUnitType.All;
			if (unit == null)
			{
				// With no unit given, player one's current casting source is used.
				unit = CogCombatController.Instance.playerOne.CastingSource;
			}
			CogUnitController castingSource = unit;
			// Example: with disableAllOtherUnits true, the matching unit gets all three overrides
			// set to false and every other friendly unit gets true; with it false, every unit gets
			// false. If several units match, the last one in the list becomes castingSource; if
			// none match, castingSource stays as above.
			if (this.currentUnitCardId != null)
			{
				foreach (CogUnitController cogUnitController in CogCombatController.Instance.playerOne.FriendlyUnitList)
				{
					bool disableActions;
					if (cogUnitController.UnitData.CardID == this.currentUnitCardId)
					{
						castingSource = cogUnitController;
						disableActions = false;
					}
					else
					{
						disableActions = this.disableAllOtherUnits;
					}
					cogUnitController.DisableMoveOverride(disableActions);
					cogUnitController.DisableAttackOverride(disableActions);
					cogUnitController.DisableAbilityOverride(disableActions);
					// Action tiles are refreshed after the overrides change so the displayed tiles
					// match the new restrictions.
					cogUnitController.RefreshActionTiles();
				}
			}
			CogCombatDeckController deckController = CogCombatController.Instance.playerOne.deckController;
			foreach (CogCombatCardBehavior cogCombatCardBehavior in deckController.GetHand())
			{
				// ForceDisable is written on every card either way, so a disable left by an
				// earlier step is cleared when this step leaves DisableCards false; OnPhaseUpdated
				// then re-evaluates the card.
				if (this.DisableCards)
				{
					cogCombatCardBehavior.ForceDisable = true;
				}
				else
				{
					cogCombatCardBehavior.ForceDisable = false;
				}
				cogCombatCardBehavior.OnPhaseUpdated(null);
			}
			// Base setup receives the unit chosen above, and the events begin only afterwards, in
			// order.
			base.SetupAbilityFunction(castingSource);
			this.ActivateTutorialEvents();
		}

		private void ActivateTutorialEvents()
		{
			foreach (TutorialEvent tutorialEvent in this.Events)
			{
				tutorialEvent.EventBegin();
			}
		}

		public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
		{
			// The target and notification data are not used by this step; a repeat call reports
			// false.
			if (this.complete)
			{
				return false;
			}
			foreach (TutorialEvent tutorialEvent in this.Events)
			{
				tutorialEvent.EventEnd();
			}
			CogNotificationController.Instance.SendNotification("cogObjectiveComplete");
			this.complete = true;
			return true;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Runs after base cleanup; for arrow events this destroys the arrow at once, without a
			// fade.
			foreach (TutorialEvent tutorialEvent in this.Events)
			{
				tutorialEvent.OnDestroy();
			}
		}
	}
}
