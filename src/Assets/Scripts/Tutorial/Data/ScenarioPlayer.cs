/*
 * Holds one side's scenario setup: units, deck, mines, faction, shrine values and an optional
 * hero. It turns the deck into card instances for local play (CreateDeck, GetCardInstances) and
 * into network deck-card records (CreateDeckCards, CreateUnitCards). The visibility flags only
 * store state.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using CogScenario;

namespace CogScenario
{
	[Serializable]
	public class ScenarioPlayer {
		public List<ScenarioUnit> units;
		public List<ScenarioCard> deck;
		public List<ScenarioMine> mines;
		protected bool _deckVisible = false;
		protected bool _unitsVisible = false;
		protected bool _minesVisible = false;
		protected bool _heroVisible = false;
		public CogConstants.Faction Faction = CogConstants.Faction.Stonehold;
		public int Shrine1Health = 100;
		public int Shrine2Health = 100;
		public int ShrineId;
		/// <summary>
		/// GetHero returns Hero, and CreateDeckCards adds it to the network deck, only when this is
		/// true.
		/// </summary>
		public bool UseHero;
		public ScenarioHero Hero;

		public ScenarioPlayer() {
			units = new List<ScenarioUnit>();
			deck = new List<ScenarioCard>();
			mines = new List<ScenarioMine>();
		}
		
		public bool UnitsVisible {
			get {
				return _unitsVisible;
			}
			set {
				_unitsVisible = value;
			}
		}
		
		public bool DeckVisible {
			get {
				return _deckVisible;
			}
			set {
				_deckVisible = value;
			}
		}
		
		public bool MinesVisible {
			get {
				return _minesVisible;
			}
			set {
				_minesVisible = value;
			}
		}
		
		public bool HeroVisible {
			get {
				return _heroVisible;
			}
			set {
				_heroVisible = value;
			}
		}
		
		public void SetShrineId() {
			if (Faction == CogConstants.Faction.Stonehold) {
				// Each faction maps to a fixed shrine ID; any faction other than Stonehold or
				// Embercult falls through to the last value.
				ShrineId = 229;
			} else if (Faction == CogConstants.Faction.Embercult) {
				ShrineId = 226;
			} else {
				ShrineId = 225;
			}
		}
		
		public List<CogCardInstance> CreateDeck() {
			List<CogCardInstance> retVal = new List<CogCardInstance>();
			// Instances get ids counting down from -1000, so a three-card deck gets -1000, -1001
			// and -1002, all distinct within one call.
			int id = -1000;
			foreach(ScenarioCard card in deck) {
				// Looked up by the card's display name, whereas GetCardInstances looks cards up by
				// DBId and also sets level and experience.
				CogCardData cardData = card.GetCardData();
				UnityEngine.Debug.LogWarning("CREATING CARD DATA: " + cardData);
				CogCardInstance instance = CogDataManager.CreateUnrealizedCogCardInstance(cardData, id--);
				
				UnityEngine.Debug.LogWarning("CREATING CARD INSTANCE: " + instance);
				retVal.Add(instance);
			}
			return retVal;
		}
		
		public List<CogNetwork.DeckService.DeckCardGame> CreateDeckCards() {
			List<CogNetwork.DeckService.DeckCardGame> retVal = new List<CogNetwork.DeckService.DeckCardGame>();
			foreach(ScenarioCard card in deck) {
				CogNetwork.DeckService.DeckCardGame deckCardGame = new CogNetwork.DeckService.DeckCardGame();
				// Every record gets inventory ID -1 and revision 0; experience is the amount
				// needed for the card's level, so each card sits exactly at that level.
				deckCardGame.inventoryId = -1;
				deckCardGame.itemId = card.DBId;
				deckCardGame.level = card.Level;
				deckCardGame.experience = CogUtil.GetExpNeededForLevel(card.Level);
				deckCardGame.revision = 0;
				retVal.Add(deckCardGame);
			}
			// The hero record is appended after the deck cards at level 1 with zero experience,
			// and it needs Hero to be set whenever UseHero is true.
			if (UseHero) {
				CogNetwork.DeckService.DeckCardGame hero = new CogNetwork.DeckService.DeckCardGame();
				hero.inventoryId = -1;
				hero.itemId = Hero.DBId;
				hero.level = 1;
				hero.experience = 0;
				hero.revision = 0;
				retVal.Add(hero);
			}
			return retVal;
		}
		
		public List<CogNetwork.DeckService.DeckCardGame> CreateUnitCards() {
			List<CogNetwork.DeckService.DeckCardGame> retVal = new List<CogNetwork.DeckService.DeckCardGame>();
			// Same record shape as the deck records, built from the placed units, with no hero
			// entry.
			foreach(ScenarioUnit card in units) {
				CogNetwork.DeckService.DeckCardGame deckCardGame = new CogNetwork.DeckService.DeckCardGame();
				deckCardGame.inventoryId = -1;
				deckCardGame.itemId = card.DBId;
				deckCardGame.level = card.Level;
				deckCardGame.experience = CogUtil.GetExpNeededForLevel(card.Level);
				deckCardGame.revision = 0;
				retVal.Add(deckCardGame);
			}
			return retVal;
		}
		
		public List<CogCardInstance> GetCardInstances() {
			List<CogCardInstance> retVal = new List<CogCardInstance>();
			int id = -1000;
			foreach(ScenarioCard card in deck) {
				// Ids again start at -1000, so instances from this call and from CreateDeck can
				// share ids.
				CogCardInstance instance = CogDataManager.CreateUnrealizedCogCardInstance(CogDataManager.GetCardData(card.DBId, null), id--);
				instance.CardLevel = card.Level;
				instance.TotalExp = CogUtil.GetExpNeededForLevel(card.Level);
				retVal.Add(instance);
			}
			return retVal;
		}
		
		public ScenarioHero GetHero() {
			if (UseHero) {
				return Hero;
			} else {
				return null;
			}
		}
	}
}
