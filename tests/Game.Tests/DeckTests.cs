/*
 * Exercises the deck builder for a faction-1 player holding extra cards. The tests move cards
 * between the collection and deck areas, hit the two-copy limit, try to save a short deck and
 * check a save the server rejects. EditDeck opens deck management and waits for the starter hero
 * deck. It then clicks the purchase button and waits until the total reads 30 before the tests
 * drag cards. Saved results are checked against the account's first deck on the server.
 */
using System.Collections.Generic;
using System.Linq;
using GameServerStandIn;
using Xunit;
using Player = UnityEngine.StandIn.Player;

namespace Game.Tests
{
	public class DeckTests
	{
		const string Deck = "BuilderDetailsContent/Deck/DragArea", Owned = "BuilderDetailsContent/Collection/DragArea";

		static Account EditDeck(params long[] extraCards)
		{
			Account a = Collection.NewPlayer(1, extraCards);
			CogWindowController.Instance.OpenWindow(CogWindowController.Menus.DeckManagement);
			Game.Until(() => Player.Find("Starters/DragArea/HeroCardSmall(Clone)") != null, "the hero's deck");
			Player.Click("PurchaseDeckButton");
			Game.Until(() => Collection.Text("TotalCardsAmount") == "30", "the deck to edit");
			Game.Run(1f);
			return a;
		}

		[Fact]
		public void CardsMovedBetweenCollectionAndDeckAreSaved()
		{
			Account a = EditDeck(40);
			Assert.Equal("Daggan Hammerhold", Collection.Text("HeroCard/DragArea/HeroCardSmall(Clone)/CardContent/UnitName/NameLabel"));
			// Swapping one axeman out for one mine keeps the total at 30, with the soldier and
			// mine counts shifting to 3 and 23.
			Collection.Drag(Collection.Card(Deck, "stonehold_axeman"), Player.Find(Owned));
			Collection.Drag(Collection.Card(Owned, "upgrade_mine"), Player.Find(Deck));
			Assert.Equal(new[] { "30", "3", "23" }, new[] { Collection.Text("TotalCardsAmount"), Collection.Text("TotalSoldiersAmount"), Collection.Text("TotalMinesAmount") });

			Player.Click("BackButton");
			Player.Click("SaveAllowed/SaveButton");
			Game.Until(() => Player.Find("SavingSuccessful") != null, "the deck to be saved");
			lock (Game.Server.State)
			{
				// Deck entries are inventory ids, so each one is mapped to its card's item id
				// before counting. One remaining item 11 and 23 of item 40 reflect the single
				// axeman moved out and the mine moved in.
				List<long> items = a.Decks[0].Cards.Select(id => a.Cards.First(c => c.InventoryId == id).ItemId).ToList();
				Assert.Equal(30, items.Count);
				Assert.Equal(1, items.Count(i => i == 11));
				Assert.Equal(23, items.Count(i => i == 40));
			}
			Player.Click("SavingSuccessful/OkButton");
			Game.Run(0.5f);
			Assert.NotNull(Player.Find("BuilderContent/Heroes"));
		}

		[Fact]
		public void ThirdCopyIsRefusedAndShortDeckCannotBeSaved()
		{
			// The extra item 11 puts an axeman in the collection while the deck already holds two.
			// Dragging it in is refused, and LimitHelp is shown instead.
			Account a = EditDeck(11);
			Collection.Drag(Collection.Card(Owned, "stonehold_axeman"), Player.Find(Deck));
			Assert.NotNull(Player.Find("LimitHelp"));
			Assert.Equal(2, Collection.Count(Deck, "stonehold_axeman"));
			Assert.Equal("30", Collection.Text("TotalCardsAmount"));
			Player.Click("HintClose");

			Collection.Drag(Collection.Card(Deck, "stonehold_boulder"), Player.Find(Owned));
			Assert.Equal("29", Collection.Text("TotalCardsAmount"));
			// Listening before the back click records any cogDeckSaved notification. Discarding
			// must leave the list empty and the server deck at 30 cards.
			List<Dictionary<string, object>> saved = Collection.Listen("cogDeckSaved");
			Player.Click("BackButton");
			Assert.NotNull(Player.Find("SaveNotAllowed"));
			Assert.Null(Player.Find("SaveAllowed"));
			Player.Click("SaveNotAllowed/DiscardButton");
			Game.Run(0.5f);
			Assert.Empty(saved);
			lock (Game.Server.State) Assert.Equal(30, a.Decks[0].Cards.Count);
		}

		[Fact]
		public void ServerRefusalOfTheSaveIsShown()
		{
			Account a = EditDeck(40);
			Collection.Drag(Collection.Card(Owned, "upgrade_mine"), Player.Find(Deck));
			// Every item-13 card is removed on the server after the edit, so the save names cards
			// the account no longer has. The server answers with status 400.
			lock (Game.Server.State) a.Cards.RemoveAll(c => c.ItemId == 13);
			Player.Click("BackButton");
			Player.Click("SaveAllowed/SaveButton");
			Game.Until(() => Player.Find("OkDialog(Clone)") != null && Collection.Text("OkDialog(Clone)/DialogBox/MessageLabel") == "Unable to save your deck (status 400).", "the error");
			Assert.Null(Player.Find("SaveDeckDetailsModal(Clone)"));
		}
	}
}
