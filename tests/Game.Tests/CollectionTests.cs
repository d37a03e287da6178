using System.Collections.Generic;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;
using Player = UnityEngine.StandIn.Player;

namespace Game.Tests
{
	public class CollectionTests
	{
		const string Selected = "Selected/SelectedContent/";

		static string Name(long id) { return CogDataManager.GetCardData(id).DisplayName; }

		// the first entry of the list shows that card
		static bool Lists(string list, long id, string count = "")
		{
			// count is a suffix on the name, e.g. " [2]" as shown for the Stonehold soldier, spell
			// and totem. HasCardData is checked first so that a poll returns false until the
			// card's data is loaded, rather than calling Name too early.
			return CogDataManager.HasCardData(id) && Collection.Text(list + "/List/CardListEntry(Clone)/ScaledObject/Label") == Name(id) + count;
		}

		[Fact]
		public void CardListShowsEachFactionsCardsWithDetailsAndProTip()
		{
			Collection.NewPlayer(1);
			CogWindowController.Instance.OpenWindow(CogWindowController.Menus.CardList);
			// Waits for the hero card object and then its name label, since the label can only be
			// read once the card exists.
			Game.Until(() => Player.Find(Selected + "SelectedCard/HeroCard(Clone)") != null && Collection.Text(Selected + "SelectedCard/HeroCard(Clone)/CardContent/UnitName/NameLabel") == Name(1), "the favourite hero's card");
			Game.Until(() => Lists("Heroes", 1) && Lists("Soldiers", 11, " [2]") && Lists("Spells", 13, " [2]") && Lists("Totems", 14, " [2]"), "the Stonehold cards");
			Assert.Equal("No cards", Collection.Text("Enhancements/List/CardListEntry(Clone)/ScaledObject/Label"));
			Assert.Equal("Save 4 hero resources for Hammer Strike to finish a wounded enemy.", Collection.Text(Selected + "Description"));
			Assert.Equal("Edit Deck", Collection.Text(Selected + "Buttons/PurchaseDeckButton/SERVER_COST"));

			Player.Click("Soldiers/List/CardListEntry(Clone)");
			Game.Run(0.5f);
			Assert.Equal(Name(11), Collection.Text(Selected + "SelectedCard/HeroCard(Clone)/CardContent/UnitName/NameLabel"));
			// A selected soldier has no purchase or edit button; its link label says how it is
			// obtained.
			Assert.Null(Player.Find(Selected + "Buttons/PurchaseDeckButton"));
			Assert.Equal("Obtained through card fusion.", Collection.Text(Selected + "Buttons/LinkButton/Scaler/Label"));

			// The Briarwood banner switches each list's first entry to that faction's cards, shown
			// without a count.
			Player.Click("Tabs/Banners/Briarwood");
			Game.Until(() => Lists("Heroes", 2) && Lists("Soldiers", 21) && Lists("Spells", 23) && Lists("Totems", 24), "the Briarwood cards");
			Player.Click("Spells/List/CardListEntry(Clone)");
			Game.Run(0.5f);
			Assert.Equal(Name(23), Collection.Text(Selected + "SelectedCard/SpellCard(Clone)/CardContent/SpellName/NameLabel"));
			Assert.Equal("Obtained in the store.", Collection.Text(Selected + "Buttons/LinkButton/Scaler/Label"));
			Player.Click(Selected + "Buttons/LinkButton");
			Game.Until(() => Player.Find("StoreMenu(Clone)") != null, "the store");
		}
	}

	// Shared by the collection, deck, crafting, fusion and card view tests.
	internal static class Collection
	{
		/// <summary>A player who picked a faction (its hero, cards and deck granted as ds/choose-deck does) and owns the extra cards, then logs in; the main menu fetches the checklist.</summary>
		public static Account NewPlayer(long faction = 1, params long[] extraCards)
		{
			Game.Start();
			string name = Game.NewName();
			CogNetwork.Shared.CreateUserRequest create = new CogNetwork.Shared.CreateUserRequest();
			create.name = name;
			create.password = Game.Password;
			create.email = name + "@example.com";
			create.version = "1.0.10";
			CogNetwork.CogNetworkController.Instance.Send(create);
			// The account is created through the client's own network controller, and the server's
			// state is polled under its lock until the user exists.
			Game.Until(() => { lock (Game.Server.State) return Game.Server.State.FindUser(name) != null; }, "account " + name);
			Account a;
			// Hero, faction, deck and extra cards are written straight into server state under the
			// same lock, before login, so the login already sees them.
			lock (Game.Server.State)
			{
				a = Game.Server.State.FindUser(name);
				a.HeroId = Game.Server.State.Hero(faction).Id;
				a.FactionId = faction;
				Game.Server.State.GrantDeck(a, Game.Server.State.Hero(faction));
				foreach (long id in extraCards) Game.Server.State.AddCard(a, id);
			}
			CogNetwork.CogSession.Instance.RequestLogin(name, Game.Password, true);
			// Done when the client's checklist marks the hero as owned; HeroId was set just above,
			// so Value is present.
			Game.Until(() => CogChecklistController.Instance.IsCardOwned(a.HeroId.Value), "the checklist of " + name);
			return a;
		}

		/// <summary>The clickable part of the card with that CardID among the active cards under the area.</summary>
		public static GameObject Card(string area, string cardId)
		{
			CogCardGUIController card = Player.Find(area).GetComponentsInChildren<CogCardGUIController>().FirstOrDefault(c => c.CardData != null && c.CardData.CardID == cardId);
			// Assert.True fails with this message when no card matches, so the FindChild below is
			// never reached on null.
			Assert.True(card != null, "no " + cardId + " in " + area);
			return card.transform.FindChild("CardContent").FindChild("CardBlocker").gameObject;
		}

		public static int Count(string area, string cardId)
		{
			return Player.Find(area).GetComponentsInChildren<CogCardGUIController>().Count(c => c.CardData != null && c.CardData.CardID == cardId);
		}

		public static void Drag(GameObject from, GameObject to)
		{
			Player.Drag(from, to);
			Game.Run(0.5f);
		}

		/// <summary>
		/// A click is a drag that starts and ends on the same object, followed by the same half
		/// second.
		/// </summary>
		public static void Click(GameObject g) { Drag(g, g); }

		public static string Text(string path) { return Player.Find(path).GetComponent<CogTextMesh>().text; }

		/// <summary>Collects the data of each notification with that name.</summary>
		public static List<Dictionary<string, object>> Listen(string notification)
		{
			List<Dictionary<string, object>> heard = new List<Dictionary<string, object>>();
			// The list is also the listener key, and the caller holds that same list, so every
			// later notification is appended to what it holds.
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(heard, notification, d => heard.Add(d));
			return heard;
		}
	}
}
