/*
 * Drives the component crafting window for a faction-1 player holding chosen component items,
 * covering both a successful craft and the cases that block it. OpenCrafting creates the player,
 * opens the window and waits for the recipe list. It then runs briefly so the cards settle. Fade
 * reads the colour of a recipe's black overlay: its alpha is 0 for a craftable recipe and above
 * 0.5 for a blocked one.
 */
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;
using Player = UnityEngine.StandIn.Player;

namespace Game.Tests
{
	public class CraftingTests
	{
		/// <summary>
		/// Hierarchy paths of the recipe and component drag areas, used to scope the card lookups.
		/// </summary>
		const string Recipes = "Recipes/DragArea", Components = "CraftingComponents/DragArea";

		static Account OpenCrafting(params long[] components)
		{
			Account a = Collection.NewPlayer(1, components);
			CogWindowController.Instance.OpenWindow(CogWindowController.Menus.ComponentCrafting);
			Game.Until(() => Collection.Count(Recipes, "embercult_flame_totem") == 1, "the recipes");
			Game.Run(0.3f);
			return a;
		}

		static Color Fade(string recipe)
		{
			return Collection.Card(Recipes, recipe).transform.parent.FindChild("BlackFade").GetComponent<tk2dBaseSprite>().color;
		}

		[Fact]
		public void ARecipeIsCraftedFromOwnedComponents()
		{
			// The player gets two 901s, one 904 and one 902. After the craft only 902 is left
			// among item ids above 900, so the war totem used both 901s and the 904.
			Account a = OpenCrafting(901, 901, 904, 902);
			Assert.Equal(3, Player.Find(Recipes).GetComponentsInChildren<CogCardGUIController>().Length);
			Assert.Equal(0f, Fade("stonehold_war_totem").a);
			Collection.Click(Collection.Card(Recipes, "stonehold_war_totem"));
			Game.Run(0.5f);
			Assert.Equal(CogDataManager.GetCardData(14).DisplayName, Collection.Text("BigCardParent/HeroCard(Clone)/CardContent/UnitName/NameLabel"));
			Assert.Equal(new[] { "iron_ingot", "ancient_rune" }, Player.Find(Components).GetComponentsInChildren<CogComponentCardGUIController>().Select(c => c.CardData.CardID));
			Assert.Equal("Owned: 2", Collection.Text(Components + "/ComponentCard(Clone)/CardContent/Bottom/Count/CountLabel"));
			Assert.Null(Player.Find("EnoughLabel"));

			Player.Click("CraftButton");
			Game.Until(() => Player.Find("CraftingDialog(Clone)/DialogBox/CraftingContent/SuccessContent") != null, "the crafted card", 15f);
			Assert.Equal("Crafting Complete", Collection.Text("CraftingContent/Title"));
			// Server.State is shared with the server, so the account is read under its lock.
			lock (Game.Server.State)
			{
				// Three copies of card 14 after one craft means the account already held two.
				Assert.Equal(3, a.Cards.Count(c => c.ItemId == 14));
				Assert.Equal(new long[] { 902 }, a.Cards.Where(c => c.ItemId > 900).Select(c => c.ItemId));
			}
			Player.Click("SuccessContent/OkButton");
			Game.Run(0.2f);
			Assert.Null(Player.Find("CraftingDialog(Clone)"));
		}

		[Fact]
		public void MissingComponentsOrFactionLevelKeepTheCraftButtonOff()
		{
			// With a single 901 the war totem lacks a component. The healing totem is blocked by
			// faction level instead.
			OpenCrafting(901, 902, 902, 904);
			Assert.True(Fade("stonehold_war_totem").a > 0.5f);
			Assert.True(Fade("briarwood_healing_totem").a > 0.5f);
			Assert.Equal("Requires Briarwood level 2", Collection.Card(Recipes, "briarwood_healing_totem").transform.parent.FindChild("FactionLevelRequiredLabel").GetComponent<CogTextMesh>().text);
			Collection.Click(Collection.Card(Recipes, "stonehold_war_totem"));
			Game.Run(0.5f);
			Assert.NotNull(Player.Find("EnoughLabel"));
			Player.Click("CraftButton");
			// A click on the button while components are short opens no crafting dialog, even
			// after a second and a half.
			Game.Run(1.5f);
			Assert.Null(Player.Find("CraftingDialog(Clone)"));
		}
	}
}
