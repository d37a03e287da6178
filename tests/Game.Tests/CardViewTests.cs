/*
 * Checks what cards show in deck management, and that the expand button opens large versions that
 * close through their blocker. The test makes a new player, opens deck management, buys the
 * starting deck and waits until it has 30 cards. Texts reads the text meshes at paths under each
 * card's CardContent, so a whole card can be compared in one assert.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Player = UnityEngine.StandIn.Player;

namespace Game.Tests
{
	public class CardViewTests
	{
		static string[] Texts(GameObject card, params string[] paths)
		{
			// A path that does not exist makes FindChild return null, and the GetComponent call
			// then throws.
			return paths.Select(p => card.transform.FindChild("CardContent/" + p).GetComponent<CogTextMesh>().text).ToArray();
		}

		[Fact]
		public void CardsShowTheirDataAndExpandToTheLargeCard()
		{
			Collection.NewPlayer(1);
			CogWindowController.Instance.OpenWindow(CogWindowController.Menus.DeckManagement);
			Game.Until(() => Player.Find("Starters/DragArea/SpellCard(Clone)") != null, "the hero's deck");
			Player.Click("PurchaseDeckButton");
			Game.Until(() => Collection.Text("TotalCardsAmount") == "30", "the deck to edit");
			Game.Run(1f);
			const string Deck = "BuilderDetailsContent/Deck/DragArea";

			// The card is taken two parents up from Collection.Card's result to reach the object
			// that holds CardContent.
			GameObject axeman = Collection.Card(Deck, "stonehold_axeman").transform.parent.parent.gameObject;
			Assert.Equal(new[] { "Axeman", "DWARF", "1", "Common", "2", "3", "1", "6", "2", "1" },
				Texts(axeman, "UnitName/NameLabel", "CardType", "CardLevel/CardLevelLabel", "CardRarity", "Cost/Cost1/Cost1Label", "Attributes/Attack/AttackLabel", "Attributes/Defense/DefenseLabel", "Attributes/HP/HPLabel", "Attributes/Movement/MovementLabel", "Attributes/Range/RangeLabel"));
			// A cost-1 unit shows only its first cost.
			Assert.False(axeman.transform.FindChild("CardContent/Cost/Cost2").gameObject.activeSelf);

			GameObject boulder = Collection.Card(Deck, "stonehold_boulder").transform.parent.parent.gameObject;
			// The spell's name and description come from card data 13.
			Assert.Equal(new[] { CogDataManager.GetCardData(13).DisplayName, "SPELL", "Common", "2", ((CogSpellData)CogDataManager.GetCardData(13)).Description },
				Texts(boulder, "SpellName/NameLabel", "CardType", "CardRarity", "Cost/Cost1/Cost1Label", "Bottom/Description"));

			GameObject hero = Player.Find("BuilderDetailsContent/HeroCard/DragArea/HeroCardSmall(Clone)");
			// The hero card shows the player's level and the hammer_strike ability, but no rarity.
			Assert.Equal(new[] { "HERO", CogNetwork.CogSession.GetPlayer().PlayerLevel.ToString(), CogDataManager.GetAbilityData("hammer_strike").DisplayName },
				Texts(hero, "CardType", "CardLevel/CardLevelLabel", "Bottom/ActivatedAbility1/AbilityButton/ButtonLabel"));
			Assert.False(hero.transform.FindChild("CardContent/CardRarity").gameObject.activeSelf);

			// Expanding the axeman opens the large card with card 11's name, attack and hit
			// points; clicking its blocker closes it.
			Collection.Click(axeman.transform.FindChild("CardContent/ExpandButton").gameObject);
			Game.Run(0.3f);
			Assert.Equal(new[] { CogDataManager.GetCardData(11).DisplayName, "3", "6" }, Texts(Player.Find("HeroCard(Clone)"), "UnitName/NameLabel", "Attributes/Attack/AttackLabel", "Attributes/HP/HPLabel"));
			Player.Click("HeroCard(Clone)/Blocker");
			Game.Run(0.2f);
			Assert.Null(Player.Find("HeroCard(Clone)"));

			// the large spell card closes as the hero card does; the small ones keep no blocker
			Collection.Click(boulder.transform.FindChild("CardContent/ExpandButton").gameObject);
			Game.Run(0.3f);
			Player.Click("SpellCard(Clone)/Blocker");
			Game.Run(0.2f);
			Assert.Null(Player.Find("SpellCard(Clone)/Blocker"));
			Assert.NotNull(Player.Find(Deck));
		}
	}
}
