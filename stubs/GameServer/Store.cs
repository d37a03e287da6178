// Part of the stand-in for the game's server: the store's catalogue, purchases and entitlements (ss/).
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	public sealed class Product
	{
		public long Id;
		public int Group;          // EProductGroup; 0 = not listed (rewards)
		public long? ContentId;
		public string Name, Title, Description;
		public List<Currency> Costs = new List<Currency>();
		public int Cards, Coins, Crystals; // what it gives besides a hero deck or an avatar

		public object Json()
		{
			return new { id = Id, contentId = ContentId, name = Name, title = Title, description = Description, prefabMain = Group == Store.CrystalBundles || Group == Store.CoinBundles ? "CurrencyProduct" : null, prefabDescription = (string)null, costs = Costs };
		}
	}

	public static class Store
	{
		public const int Packs = 1, Crates = 2, HeroDecks = 3, CrystalBundles = 4, CoinBundles = 5, Avatars = 6, SpecialPacks = 8;
		public const long TurnReward = 4001, DiscountedPack = 61;
		public static readonly long[] GameRewards = { 4003, 4004, 50003 };

		static Product P(long id, int group, string name, string title, string description, int cards, int coins, int crystals, params Currency[] costs)
		{
			return new Product { Id = id, Group = group, Name = name, Title = title, Description = description, Cards = cards, Coins = coins, Crystals = crystals, Costs = costs.ToList() };
		}

		// a small catalogue; crystal and coin bundles cost real money (currency 3) and are never sold here
		public static List<Product> Catalogue(State state)
		{
			List<Product> products = new List<Product>
			{
				P(1, Packs, "pack_basic", "Basic Pack", "Three random cards.", 3, 0, 0, new Currency(State.Coins, 100), new Currency(State.Crystals, 10)),
				P(2, Packs, "pack_large", "Large Pack", "Six random cards.", 6, 0, 0, new Currency(State.Crystals, 25)),
				P(DiscountedPack, SpecialPacks, "pack_discounted", "Discounted Pack", "Six random cards at a discount.", 6, 0, 0, new Currency(State.Crystals, 15)),
				P(4003, Crates, "crate_reward", "Reward Crate", "Three random cards and 50 gold coins.", 3, 50, 0, new Currency(State.Coins, 250)),
				P(50003, Crates, "crate_deluxe", "Deluxe Reward Crate", "Five random cards and 100 gold coins.", 5, 100, 0, new Currency(State.Crystals, 30)),
				P(4004, 0, "crate_small", "Small Crate", "One random card and 20 gold coins.", 1, 20, 0),
				P(TurnReward, 0, "turn_reward", "Turn Reward", "Gold coins for a turn played.", 0, 10, 0),
				P(401, CrystalBundles, "crystals_100", "100 Crystals", "A pouch of crystals.", 0, 0, 100, new Currency(State.RealMoney, 499)),
				P(402, CrystalBundles, "crystals_550", "550 Crystals", "A chest of crystals.", 0, 0, 550, new Currency(State.RealMoney, 1999)),
				P(501, CoinBundles, "coins_1000", "1000 Gold Coins", "A purse of gold.", 0, 1000, 0, new Currency(State.RealMoney, 199)),
				P(502, CoinBundles, "coins_6000", "6000 Gold Coins", "A chest of gold.", 0, 6000, 0, new Currency(State.RealMoney, 999))
			};
			foreach (Item hero in state.Content.Items.Where(i => i.Is(1)))
			{
				Product deck = P(3000 + hero.Id, HeroDecks, hero.Name, hero.Name + " starter deck", "The hero and a deck of its faction's cards.", 0, 0, 0, new Currency(State.Coins, 1000), new Currency(State.Crystals, 100));
				deck.ContentId = hero.Id;
				products.Add(deck);
			}
			foreach (Item avatar in state.Content.Items.Where(i => i.Is(13)))
			{
				Product p = P(50000 + avatar.Id, Avatars, avatar.Name, avatar.Name.Replace("AVATAR:", "") + " avatar", avatar.Name.Replace("AVATAR:", ""), 0, 0, 0, new Currency(State.Coins, 100 * (int)(avatar.Rarity ?? 4)));
				p.ContentId = avatar.Id;
				products.Add(p);
			}
			return products;
		}

		static object Detail(long productId, long? contentId, int quantity, Currency currency = null, long? packId = null)
		{
			return new { productId, contentId, quantity, currency, packId, attribute = (string)null };
		}

		public static IEnumerable<object> Details(State state, Product p)
		{
			if (p.Group == HeroDecks)
			{
				yield return Detail(p.Id, p.ContentId, 1);
				foreach (IGrouping<long, long> card in state.StarterCards(State.FactionOf(state.Content.Get(p.ContentId.Value))).GroupBy(id => id)) yield return Detail(p.Id, card.Key, card.Count());
			}
			if (p.Group == Avatars) yield return Detail(p.Id, p.ContentId, 1);
			if (p.Cards > 0) yield return Detail(p.Id, null, p.Cards, null, p.Id);
			if (p.Coins > 0) yield return Detail(p.Id, null, p.Coins, new Currency(State.Coins, p.Coins));
			if (p.Crystals > 0) yield return Detail(p.Id, null, p.Crystals, new Currency(State.Crystals, p.Crystals));
		}
	}

	public sealed partial class Server
	{
		#region ss/
		[Path("ss/get-products")]
		Reply GetProducts(Call c)
		{
			long? group = c.NL("groupId");
			return Ok(new { products = State.Products.Where(p => p.Group != 0 && (group == null || p.Group == group)).Select(p => p.Json()).ToList() });
		}

		[Path("ss/get-product-detail")]
		Reply GetProductDetail(Call c)
		{
			return Ok(new { productDetails = c.Ls("productIds").Select(State.Product).Where(p => p != null).SelectMany(p => Store.Details(State, p)).ToList() });
		}

		[Path("ss/purchase-product")]
		Reply PurchaseProduct(Call c)
		{
			Product p = State.Product(c.L("productId"));
			long currency = c.L("currencyId");
			if (p == null || p.Group == 0) return Fail(400, "No such product");
			if (currency == State.RealMoney || p.Costs.All(x => x.currencyId == State.RealMoney))
			{
				Log?.Invoke("store: " + c.User.Name + " asked to buy real-money product " + p.Id + "; it is sold on the store's web page only");
				return Fail(400, "Real-money products are sold on the store's web page");
			}
			if (!p.Costs.Any(x => x.currencyId == currency)) return Fail(400, "That product is not sold for that currency");
			if (!State.Pay(c.User, p, currency)) return Fail(400, "Not enough funds");
			return Ok(new { fulfillment = State.Fulfill(c.User, p, 0) });
		}

		[Path("ss/get-entitlements")]
		Reply GetEntitlements(Call c)
		{
			return Ok(new { entitlements = c.User.Entitlements.Select(e => new { id = e.Id, product = State.Product(e.ProductId).Json() }).ToList() });
		}

		[Path("ss/fulfill-entitlement")]
		Reply FulfillEntitlement(Call c)
		{
			List<Entitlement> claimed = c.Ls("entitlementIds").Distinct().Select(id => c.User.Entitlements.FirstOrDefault(e => e.Id == id)).ToList();
			if (claimed.Count == 0 || claimed.Contains(null)) return Fail(400, "No such entitlement");
			c.User.Entitlements.RemoveAll(claimed.Contains);
			return Ok(new { fulfillments = claimed.Select(e => State.Fulfill(c.User, State.Product(e.ProductId), e.Id)).ToList() });
		}
		#endregion
	}
}
