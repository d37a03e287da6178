using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CogNetwork;
using CogNetwork.DeckService;
using CogNetwork.Shared;
using Account = GameServerStandIn.Account;
using State = GameServerStandIn.State;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	// The store menu opened from the main menu, purchases, gifts, unwrapping and avatars.
	public class StoreTests
	{
		/// <summary>
		/// These helpers lock the shared server state; Balance and Cards take the lock again inside
		/// Account, which C#'s lock allows on the same thread.
		/// </summary>
		static Account Account(string name) { lock (Game.Server.State) return Game.Server.State.FindUser(name); }
		static int Balance(string name, long currency) { lock (Game.Server.State) return Account(name).Balance(currency); }
		static int Cards(string name) { lock (Game.Server.State) return Account(name).Cards.Count; }

		// a signed-in player who picked a faction and was granted coins, with the store opened from the main menu
		static string OpenStore(int coins = 0, int crystals = 0)
		{
			string name = SignIn(coins, crystals);
			Player.Click("Buttons/Store");
			Game.Until(() => Child("Heroes/DragArea", 0) != null, "the store's heroes");
			return name;
		}

		// the server's rewards for the first tutorial (coins and a Basic Pack to claim) and a campaign level (a Reward Crate to claim)
		static void CompleteGoals(string name, params long[] goalIds)
		{
			// Goals are completed for faction 1. The wait ends once the account holds one
			// entitlement per goal, e.g. goals 1 and 3 give two gifts.
			CogNetworkController.Instance.Send(new CogNetwork.AccountService.CompleteGoalsRequest { goalIds = goalIds.ToList(), factionId = 1 });
			Game.Until(() => Account(name).Entitlements.Count == goalIds.Length, "the gifts");
		}

		static string SignIn(int coins = 0, int crystals = 0)
		{
			Game.Start();
			string name = Game.NewPlayer();
			// Only positive amounts are granted, so the defaults give nothing.
			if (coins > 0) Game.Server.Grant(name, State.Coins, coins);
			if (crystals > 0) Game.Server.Grant(name, State.Crystals, crystals);
			Game.Run(1);
			return name;
		}

		// the index-th child of an object (same-named entries of a drag area cannot be told apart by path)
		static GameObject Child(string path, int index)
		{
			GameObject g = Player.Find(path);
			// Returns null while the object is missing or has too few children, so waits can poll
			// until the entry appears.
			return g != null && g.transform.childCount > index ? g.transform.GetChild(index).gameObject : null;
		}

		static void Click(GameObject g, string below = null)
		{
			// below is a path under g, such as a blocker inside a card.
			Player.Click(below != null ? g.transform.FindChild(below).gameObject : g);
		}

		/// <summary>
		/// Returns null when the label does not exist, so callers can wait for it.
		/// </summary>
		static string Text(string path) { GameObject g = Player.Find(path); return g != null ? g.GetComponent<CogTextMesh>().text : null; }

		// the label shows that text (texts fade in, so wait a little)
		static void Shows(string path, string text)
		{
			// Waits up to 3 for the text, then asserts it, so a failure reports the text actually
			// shown.
			Player.RunUntil(() => Text(path) == text, 3);
			Assert.Equal(text, Text(path));
		}

		// what the game logs while doing it
		internal static string Logged(Action action)
		{
			TextWriter old = Console.Out;
			StringWriter log = new StringWriter();
			// Console output is redirected to a string writer; finally restores the old writer
			// even when the action throws.
			Console.SetOut(log);
			try { action(); }
			finally { Console.SetOut(old); }
			return log.ToString();
		}

		static void Tab(string tab)
		{
			Player.Click("Tabs/" + tab + "Tab");
			// Half a second lets the tab's content switch in before it is read.
			Game.Run(0.5f);
		}

		[Fact]
		public void TheTabsListEachGroupsProductsAndTheSelectedOnesDetails()
		{
			OpenStore();
			Tab("ExpansionPacks");
			Game.Until(() => Child("TopDragAreaFar", 1) != null, "the packs");
			Shows("ProductDetails/Details/TitleLabel", "Basic Pack");
			// The Basic Pack is selected first and costs 100.
			Shows("StoreMenu(Clone)/PurchaseButton/SERVER_OFFSET_COST", "100");
			Click(Child("TopDragAreaFar", 1));
			Game.Run(0.5f);
			Shows("ProductDetails/Details/TitleLabel", "Large Pack");
			Shows("ProductDetails/Details/DescriptionLabel", "Six random cards.");
			// After the switch to the Large Pack, only one description remains.
			Assert.Equal(1, Player.Find("ProductDetails/Details/DescriptionPrefab").transform.childCount); // the old description faded out and went
			Shows("StoreMenu(Clone)/PurchaseButton/SERVER_OFFSET_COST", "25");
			// The Large Pack's price of 25 shows a crystal image.
			Assert.NotNull(Player.Find("StoreMenu(Clone)/PurchaseButton/SERVER_CRYSTAL_IMAGE"));

			Tab("Currency");
			Game.Until(() => Child("BottomDragAreaFar", 1) != null, "the crystal bundles");
			Assert.Equal("550 Crystals", Child("BottomDragAreaFar", 1).transform.FindChild("SERVER_TITLE").GetComponent<CogTextMesh>().text);
			Assert.Equal("$19.99", Child("BottomDragAreaFar", 1).transform.FindChild("SERVER_PURCHASE_BUTTON/SERVER_COST").GetComponent<CogTextMesh>().text);
			// The first group of the currency tab lists the coin bundles.
			Click(Child("CurrencyContent/Groups", 0));
			Game.Until(() => Player.Show().Contains("6000 Gold Coins"), "the coin bundles");
		}

		[Fact]
		public void CoinsOrCrystalsBuyAPackWhoseCardsAreUnwrapped()
		{
			// 100 coins buy exactly one Basic Pack and 25 crystals one Large Pack, so both
			// balances end at 0.
			string name = OpenStore(coins: 100, crystals: 25);
			int cards = Cards(name);
			Tab("ExpansionPacks");
			Game.Until(() => Child("TopDragAreaFar", 1) != null, "the packs");
			Player.Click("StoreMenu(Clone)/PurchaseButton");
			// A child at index 2 means three wrapped cards.
			Game.Until(() => Child("BottomDragAreaClose", 2) != null, "three wrapped cards");
			Assert.Equal(0, Balance(name, State.Coins));
			Assert.Equal(25, Balance(name, State.Crystals));
			Assert.Equal(cards + 3, Cards(name));
			// The game's own coin count catches up with the server's.
			Game.Until(() => CogPlayerController.Instance.GetTotalCoins() == 0, "the refreshed balance");
			Assert.Null(Player.Find("PurchaseDialog(Clone)"));
			Player.Click("UnwrapAllButton/Button");
			// A card counts as unwrapped once it has a draggable card component.
			Game.Until(() => Child("BottomDragAreaClose", 0).GetComponent<CogDraggableSelectableCard>() != null, "the unwrapped cards");
			Assert.Equal(3, Player.Find("BottomDragAreaClose").transform.childCount);

			// the large pack's first price is in crystals
			Click(Child("TopDragAreaFar", 1));
			Shows("StoreMenu(Clone)/PurchaseButton/SERVER_OFFSET_COST", "25");
			Player.Click("StoreMenu(Clone)/PurchaseButton");
			// Index 5 means six cards; 3 plus 6 gives the nine new cards asserted next.
			Game.Until(() => Child("BottomDragAreaClose", 5) != null, "six wrapped cards");
			Assert.Equal(0, Balance(name, State.Crystals));
			Assert.Equal(cards + 9, Cards(name));
			Game.Run(1);
			Click(Child("BottomDragAreaClose", 0));
			// The outcome label for an unwrapped card starts with "+1 ".
			Game.Until(() => (Text("IndividualContent/OutcomeLabel") ?? "").StartsWith("+1 "), "the unwrapped card's name");
		}

		[Fact]
		public void APurchaseTheServerRefusesShowsTheFailure()
		{
			string name = OpenStore(coins: 100);
			Tab("ExpansionPacks");
			Game.Until(() => Player.Find("StoreMenu(Clone)/PurchaseButton") != null, "the packs");
			// spent meanwhile elsewhere: the game still counts 100 coins, the server has none
			Game.Server.Grant(name, State.Coins, -100);
			int cards = Cards(name);
			Player.Click("StoreMenu(Clone)/PurchaseButton");
			Game.Until(() => Player.Find("PurchaseDialog(Clone)/DialogBox/FailContent") != null, "the failure");
			Shows("PurchaseDialog(Clone)/DialogBox/MessageLabel", "Your purchase could not be completed.");
			// No cards were added, and no wrapped card is shown.
			Assert.Equal(cards, Cards(name));
			Assert.Null(Player.Find("BottomDragAreaClose/WrappedCard(Clone)"));
		}

		[Fact]
		public void TooFewCoinsSuggestAWebStoreBundleAndTheWalletRefreshesOnReturn()
		{
			// 60 coins against a price of 100 leaves 40 missing.
			string name = OpenStore(coins: 60);
			Tab("ExpansionPacks");
			Game.Until(() => Child("TopDragAreaFar", 1) != null, "the packs");
			Player.Click("StoreMenu(Clone)/PurchaseButton");
			Game.Until(() => Player.Find("PurchaseDialog(Clone)/DialogBox/FundsContent") != null, "the purchase dialog's funds content");
			// the smallest coin bundle that covers the 40 missing coins
			Shows("SuggestedProduct/CurrencyProduct(Clone)/SERVER_TITLE", "1000 Gold Coins");
			Shows("SuggestedProduct/CurrencyProduct(Clone)/SERVER_PURCHASE_BUTTON/SERVER_COST", "$1.99");
			Assert.Equal(60, Balance(name, State.Coins));

			// real money: the game only opens the store's web page
			string log = Logged(() => Player.Click("SuggestedProduct/CurrencyProduct(Clone)/SERVER_PURCHASE_BUTTON"));
			// The click only logs the call that opens the web store's page for the bundle; no
			// purchase request goes to the game server, and the balance stays at 60.
			Assert.Contains("window.open('http://www.store.example/store/checkout?id=501')", log);
			Assert.DoesNotContain("ss/purchase-product", log);
			Assert.Equal(60, Balance(name, State.Coins));

			// the web store credits the coins (here the test's grant); back in the game (the next command) the wallet is refreshed
			Game.Server.Grant(name, State.Coins, 1000);
			// Running any command counts as coming back to the game, which refreshes the wallet.
			Player.Execute("wait 0.1", System.IO.TextWriter.Null);
			Game.Until(() => Player.Find("WalletUpdatedDialog(Clone)/DialogBox/UpdatedContent") != null, "the wallet update");
			Shows("UpdatedContent/Coins/Label", "+ 1000");
			Shows("UpdatedContent/Crystals/Label", "+ 0");
			Assert.Null(Player.Find("PurchaseDialog(Clone)"));
			// 60 coins plus the 1000 granted makes 1060.
			Assert.Equal(1060, CogPlayerController.Instance.GetTotalCoins());
		}

		[Fact]
		public void AHeroStarterDeckIsBoughtForCoins()
		{
			string name = OpenStore(coins: 1000);
			Game.Until(() => Player.Show().Contains("Vex Emberbrand"), "the three heroes");
			Assert.Null(Player.Find("HeroDecksContent/PurchaseDeckButton"));
			// The click goes through the blocker of the second hero's card, which selects that
			// hero.
			Click(Child("Heroes/DragArea", 1), "CardContent/CardBlocker");
			Shows("HeroDecksContent/PurchaseDeckButton/SERVER_OFFSET_COST", "1000");
			Player.Click("HeroDecksContent/PurchaseDeckButton");
			Game.Until(() => Account(name).Decks.Count == 2, "the bought deck");
			// The bought deck is the account's second, for hero id 2, and it took all 1000 coins.
			Assert.Equal(2, Account(name).Decks[1].HeroId);
			Assert.Equal(0, Balance(name, State.Coins));
			// the store shows the hero as owned, still selected with its deck
			Game.Until(() => Child("Heroes/DragArea", 1) != null && Child("Heroes/DragArea", 1).transform.FindChild("Owned").gameObject.activeSelf, "the hero marked owned");
			Assert.Contains("Archer", Player.Show());
			Assert.Null(Player.Find("HeroDecksContent/PurchaseDeckButton"));
			Assert.Null(Player.Find("LoadingDialog(Clone)"));
		}

		[Fact]
		public void AnOwnedHerosDeckButtonOpensTheDeckEditor()
		{
			SignIn();
			Player.Click("Buttons/Decks");
			Game.Until(() => Player.Find("BuilderContent/PurchaseDeckButton") != null, "the deck builder's edit button");
			// A hero the player already owns shows Edit in place of a price.
			Shows("BuilderContent/PurchaseDeckButton/SERVER_COST", "Edit");
			Player.Click("BuilderContent/PurchaseDeckButton");
			Game.Until(() => Player.Find("BuilderDetailsContent") != null, "the deck editor");
		}

		[Fact]
		public void GiftsAreClaimedAndTheirRewardsUnwrapped()
		{
			string name = SignIn();
			CompleteGoals(name, 1, 3);
			Player.Click("Buttons/Store");
			Game.Until(() => Child("Heroes/DragArea", 0) != null, "the store");
			Tab("Gifts");
			// Goals 1 and 3 give two gifts, and the Basic Pack is selected first.
			Game.Until(() => Child("TopDragAreaFar", 1) != null, "the two gifts");
			Shows("ProductDetails/Details/TitleLabel", "Basic Pack");
			int cards = Cards(name);
			Player.Click("StoreMenu(Clone)/FulfillmentButton");
			Game.Until(() => Child("BottomDragAreaClose", 2) != null, "the pack's three wrapped cards");
			Assert.Equal(cards + 3, Cards(name));
			// Claiming the pack adds its three cards and leaves one entitlement and one gift.
			Assert.Single(Account(name).Entitlements);
			Assert.Equal(1, Player.Find("TopDragAreaFar").transform.childCount);
			Assert.Null(Player.Find("PurchaseDialog(Clone)"));

			// the crate: three cards and 50 coins
			int coins = Balance(name, State.Coins);
			Click(Child("TopDragAreaFar", 0));
			Shows("ProductDetails/Details/TitleLabel", "Reward Crate");
			Player.Click("StoreMenu(Clone)/FulfillmentButton");
			// Index 3 means four wrapped rewards: three cards and the coins.
			Game.Until(() => Child("BottomDragAreaClose", 3) != null, "the crate's four wrapped rewards");
			Assert.Equal(coins + 50, Balance(name, State.Coins));
			Assert.Empty(Account(name).Entitlements);
			Assert.NotNull(Player.Find("GiftsContent/NoGiftsContentTop"));
			Game.Run(1);
			// The fourth reward is the coins, whose label reads "+50 Gold Coins".
			Click(Child("BottomDragAreaClose", 3));
			Shows("IndividualContent/OutcomeLabel", "+50 Gold Coins");
			Shows("GeneralRewards/Currency/Label", "+50");
		}

		[Fact]
		public void AGiftAlreadyClaimedElsewhereShowsTheFailure()
		{
			string name = SignIn();
			CompleteGoals(name, 1);
			Player.Click("Buttons/Store");
			Game.Until(() => Child("Heroes/DragArea", 0) != null, "the store");
			Tab("Gifts");
			Game.Until(() => Player.Find("StoreMenu(Clone)/FulfillmentButton") != null, "the gift");
			// claimed meanwhile from another device
			CogNetworkController.Instance.Send(new FulfillEntitlementRequest { entitlementIds = Account(name).Entitlements.Select(e => e.Id).ToList() });
			Game.Until(() => Account(name).Entitlements.Count == 0, "the other claim");
			Game.Run(0.5f);
			Player.Click("StoreMenu(Clone)/FulfillmentButton");
			Game.Until(() => Player.Find("PurchaseDialog(Clone)/DialogBox/FailContent") != null, "the failure");
			Shows("PurchaseDialog(Clone)/DialogBox/MessageLabel", "Your reward could not be claimed.");
			Player.Click("FailContent/OkButton");
			Game.Until(() => Player.Find("PurchaseDialog(Clone)") == null, "the closed dialog");
		}

		[Fact]
		public void AnAvatarUnlockedByItsCardsLevelIsBoughtThenSelected()
		{
			string name = SignIn(coins: 100);
			// the axeman avatar unlocks at card level 3 (a fused card); the hero's at level 35
			lock (Game.Server.State) Account(name).Cards.First(c => c.ItemId == 11).Level = 3;
			CogChecklistController.Refresh();
			Game.Run(1);
			Player.Click("Buttons/Store");
			Game.Until(() => Child("Heroes/DragArea", 0) != null, "the store");
			Tab("Avatars");
			Game.Until(() => Child("BottomDragAreaFar", 1) != null, "the two avatars for sale");
			Assert.NotNull(Player.Find("NoOwnedLabel"));
			// The hero's avatar stays locked behind its level, while the axeman's is offered for
			// 100 coins.
			Shows("LockedContent/Label", "Level 35 daggan_hammerhold Required");
			Shows("UnlockedContent/PurchaseButton/SERVER_OFFSET_COST", "100");
			Player.Click("UnlockedContent/PurchaseButton");
			Game.Until(() => Child("TopDragAreaClose", 0) != null, "the owned avatar");
			// The bought avatar's id, 704, is now among the account's avatars and all 100 coins
			// are spent; one avatar is left for sale.
			Assert.Contains(704L, Account(name).Avatars);
			Assert.Equal(0, Balance(name, State.Coins));
			Assert.Equal(1, Player.Find("BottomDragAreaFar").transform.childCount);
			Assert.Null(Player.Find("NoOwnedLabel"));

			Assert.Null(Player.Find("OwnedAvatar(Clone)/Offset/SelectedContent"));
			Player.Click("UnselectedContent/SelectButton");
			Game.Until(() => Player.Find("OwnedAvatar(Clone)/Offset/SelectedContent") != null, "the selected avatar");
			Shows("SelectedContent/Label", "Current Avatar");
			// Selecting it sets it as the avatar on both the server and the game.
			Assert.Equal(704L, Account(name).AvatarId);
			Assert.Equal(704L, CogPlayerController.Instance.AvatarId);
		}

		[Fact]
		public void TheLootTrayUnwrapsAClaimedCratesRewards()
		{
			string name = SignIn();
			CompleteGoals(name, 3);
			List<Fulfillment> claimed = null;
			// The listener is registered under this test object and stores the fulfillments from
			// the notification; RemoveAll(this) removes it afterwards.
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyFulfillmentReceived", data => claimed = (List<Fulfillment>)data["fulfillments"]);
			CogNetworkController.Instance.Send(new FulfillEntitlementRequest { entitlementIds = Account(name).Entitlements.Select(e => e.Id).ToList() });
			Game.Until(() => claimed != null, "the crate's fulfillment");
			CogNotificationController.Instance.RemoveAll(this);

			// the game-over modal shows them as it shows an ended game's rewards
			CogWindowController.Instance.OpenWindow("Menus/EndGame/GameOverModal", true);
			Game.Run(0.2f);
			// The notification gives the modal a successful end with the crate's fulfillments as
			// its loot.
			CogNotificationController.Instance.SendNotification("cogGameEnded", new Dictionary<string, object> { { "success", true }, { "fulfillments", claimed } });
			Game.Until(() => Child("Loot/SlotContent", 3) != null && Child("Loot/SlotContent", 3).activeSelf, "four wrapped rewards");
			// Clicks each wrapped card in turn, running half a second after each, until none is
			// left.
			for (GameObject wrapped; (wrapped = Player.Find("SlotContent/WrappedCard(Clone)")) != null; Game.Run(0.5f))
			{
				Player.Click(wrapped);
			}
			Game.Until(() => (Text("Loot/OutcomeLabel") ?? "").StartsWith("+50 "), "the coins' label");
			Shows("SuccessContent/GeneralRewards/Currency/Label", "+50");
		}

		[Fact]
		public void TheLootSpinnerClaimsACrateAndStopsOnItsPrize()
		{
			string name = SignIn();
			CompleteGoals(name, 3);
			int cards = Cards(name), coins = Balance(name, State.Coins);
			GameObject view = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Menus/Store/Fulfillments/LootSpinner"));
			Game.Run(0.2f);
			// Starting the spin with the first entitlement claims it. The server already shows the
			// entitlement gone, three more cards and 50 more coins before the card is clicked.
			view.GetComponentInChildren<CogLootSpinner>().StartSpin(Account(name).Entitlements[0].Id);
			Shows("LootSpinner(Clone)/OutcomeLabel", "Unwrap");
			Assert.Empty(Account(name).Entitlements);
			Assert.Equal(cards + 3, Cards(name));
			Assert.Equal(coins + 50, Balance(name, State.Coins));
			Player.Click("Spinner/Card");
			Game.Until(() => view.transform.FindChild("Spinner").GetComponentInChildren<CogCardGUIController>() != null, "the card won");
			Assert.NotEqual("Unwrap", Text("LootSpinner(Clone)/OutcomeLabel"));
			// Once the won card is shown, the outcome label no longer reads Unwrap and the spin
			// button is gone.
			Assert.Null(Player.Find("LootSpinner(Clone)/SpinButton"));
		}
	}
}
