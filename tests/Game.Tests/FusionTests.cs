/*
 * Covers the card fusion window. Spare copies of a card fuse into another copy and add experience,
 * while a copy held in a deck is refused as a source. OpenFusion creates a faction-1 player with
 * extra cards, opens the window and waits until the collection shows upgrade_mine. Bottom reads
 * the text of labels under a collection card's Bottom child, named by paths relative to it.
 */
using System.Linq;
using GameServerStandIn;
using Xunit;
using Player = UnityEngine.StandIn.Player;

namespace Game.Tests
{
	public class FusionTests
	{
		const string Owned = "Collection/DragArea";

		static Account OpenFusion(params long[] extraCards)
		{
			Account a = Collection.NewPlayer(1, extraCards);
			CogWindowController.Instance.OpenWindow(CogWindowController.Menus.CardFusion);
			Game.Until(() => Collection.Count(Owned, "upgrade_mine") == 1, "the collection");
			Game.Run(0.3f);
			return a;
		}

		static string[] Bottom(string cardId, params string[] labels)
		{
			UnityEngine.Transform bottom = Collection.Card(Owned, cardId).transform.parent.FindChild("Bottom");
			return labels.Select(l => bottom.FindChild(l).GetComponent<CogTextMesh>().text).ToArray();
		}

		[Fact]
		public void SpareCopiesAreFusedIntoTheTarget()
		{
			// Two extra item-11 cards bring the axeman to four owned. Of two clicks on it, one
			// fills the target and the other a source.
			Account a = OpenFusion(11, 11);
			Assert.Equal(new[] { "4 of 4", "Low" }, Bottom("stonehold_axeman", "Count/CountLabel", "ExpGranted/AmountLabel"));
			Assert.Equal(new[] { "Medium" }, Bottom("stonehold_war_totem", "ExpGranted/AmountLabel"));
			Collection.Click(Collection.Card(Owned, "stonehold_axeman"));
			Collection.Click(Collection.Card(Owned, "stonehold_axeman"));
			Assert.Equal(1, Collection.Count("Target/DragArea", "stonehold_axeman"));
			Assert.Equal(1, Collection.Count("Sources/DragArea", "stonehold_axeman"));
			Player.Click("FuseButton");
			// The wait ends when the source area is empty.
			Game.Until(() => Collection.Count("Sources/DragArea", "stonehold_axeman") == 0, "the fusion", 5f);
			CogCardGUIController target = Player.Find("Target/DragArea").GetComponentInChildren<CogCardGUIController>();
			// One fused copy gives the target 50 experience, and the server's record matches.
			// Three of the four copies remain, and the fused one is not in the first deck.
			Assert.Equal(50, target.CardInstance.TotalExp);
			lock (Game.Server.State)
			{
				Assert.Equal(3, a.Cards.Count(c => c.ItemId == 11));
				Card fused = a.Cards.Single(c => c.InventoryId == target.CardInstance.CardInstanceID);
				Assert.Equal(50, fused.Experience);
				Assert.DoesNotContain(a.Decks[0].Cards, id => id == fused.InventoryId);
			}
		}

		[Fact]
		public void ACardInADeckIsRefusedAsASource()
		{
			Account a = OpenFusion();
			// The source chosen here is a copy in a deck, so the server refuses the fusion and the
			// account still holds both item-13 cards.
			Collection.Click(Collection.Card(Owned, "stonehold_boulder"));
			Collection.Click(Collection.Card(Owned, "stonehold_boulder"));
			Player.Click("FuseButton");
			Game.Until(() => Player.Find("OkDialog(Clone)") != null && Collection.Text("OkDialog(Clone)/DialogBox/MessageLabel").StartsWith("Fuse Failed: You can not fuse a card that is currently in one of your decks"), "the refusal");
			lock (Game.Server.State) Assert.Equal(2, a.Cards.Count(c => c.ItemId == 13));
		}
	}
}
