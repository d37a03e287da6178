// Part of the stand-in for the game's server: its in-memory state (lock it to read it) and the awards it makes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServerStandIn
{
	#region Records
	public sealed class Account
	{
		public long Id;
		public string Name, Password, Email;
		public List<string> Tokens = new List<string>();
		public Dictionary<long, int> Balances = new Dictionary<long, int> { { State.Crystals, 0 }, { State.Coins, 0 } };
		public List<Card> Cards = new List<Card>();
		public List<Deck> Decks = new List<Deck>();
		public long? FactionId, HeroId, AvatarId;
		public HashSet<long> Avatars = new HashSet<long>();
		public Dictionary<long, int> Experience = new Dictionary<long, int>();
		public int Rating = 1000;
		public Dictionary<string, string> Values = new Dictionary<string, string>();
		public List<UserGoal> Goals = new List<UserGoal>();
		public List<Entitlement> Entitlements = new List<Entitlement>();
		public List<Notification> Notifications = new List<Notification>();
		public readonly SemaphoreSlim Signal = new SemaphoreSlim(0);

		public int Balance(long currencyId) { return Balances.TryGetValue(currencyId, out int amount) ? amount : 0; }
	}

	// an owned card: every copy has an inventory id of its own
	public sealed class Card
	{
		public long InventoryId, ItemId;
		public int Level = 1, Experience;
	}

	public sealed class Deck
	{
		public long Id, HeroId;
		public string Name;
		public List<long> Cards = new List<long>();
	}

	public sealed class Game
	{
		public long Id, Created, Modified;
		public int TypeId, Current;
		public List<Player> Players = new List<Player>();
		public List<Turn> Turns = new List<Turn>();
		public List<string> Activity = new List<string>();
		public List<ChatLine> Chat = new List<ChatLine>();
		public List<long> ProductIdsLoser = new List<long>();
		public long? MapId, GoalId, WinnerId, ForfeitedBy;
		public bool Ended;

		public Player Of(long userId) { return Players.FirstOrDefault(p => p.UserId == userId); }
		public Player Other(long userId) { return Players.FirstOrDefault(p => p.UserId != userId); }
	}

	// a side of a game; the bot is user -1
	public sealed class Player
	{
		public long UserId, DeckId, HeroId;
		public bool Acknowledged;
		public int TurnRewards;
	}

	public sealed class Turn
	{
		public long UserId, Date;
		public string State, Delta;
	}

	public sealed class ChatLine
	{
		public string message;
		public long userId, date;
		public int gameTurn;
	}

	public sealed class QueueEntry
	{
		public long Id, UserId, Created;
		public int TypeId;
		public Player Player;
	}

	public sealed class Challenge
	{
		public long Id, FromUserId, ToUserId, Created;
		public int TypeId;
		public Player Player;
	}

	public sealed class Friendship
	{
		public long SourceId, TargetId;
		public long? Acknowledged;
	}

	public sealed class Notification
	{
		public string Type, Content;
		public bool Delivered;
	}

	public sealed class Entitlement
	{
		public long Id, ProductId;
	}

	public sealed class UserGoal
	{
		public long Id, GoalId;
		public int Count;
		public long? DateCompleted;
		public float Progress;
	}

	public sealed class Event
	{
		public long UserId;
		public string Name;
		public JsonObject Data;
	}

	public sealed class ChatRoom
	{
		public long Id;
		public string Name;
		public bool Advertised;
		public List<long> Members = new List<long>();
		public List<string> Log = new List<string>();
	}

	// the JSON shapes of Fulfillment, Pack, Item, Currency and Attribute
	public sealed class Fulfillment
	{
		public long entitlementId;
		public List<Grant> items = new List<Grant>();
		public List<Pack> packs = new List<Pack>();
		public List<Currency> currencies = new List<Currency>();
		public List<Attr> attributes = new List<Attr>();
	}

	public sealed class Pack
	{
		public List<Grant> items = new List<Grant>();
		public List<Currency> currencies = new List<Currency>();
		public List<Attr> attributes = new List<Attr>();
	}

	public sealed class Grant
	{
		public long id;
		public int quantity;
		public int? notifyType;
	}

	public sealed class Currency
	{
		public long currencyId;
		public int amount;
		public string currencyName;

		public Currency(long id, int amount)
		{
			currencyId = id;
			this.amount = amount;
			currencyName = id == State.Crystals ? "Crystals" : id == State.Coins ? "Gold Coins" : "US Cents";
		}
	}

	public sealed class Attr
	{
		public string name;
		public int amount;
		public long contextLong;
	}
	#endregion

	public sealed class State
	{
		public const long Crystals = 1, Coins = 2, RealMoney = 3;
		public const int DeckSize = 30;
		static readonly string[] FactionNames = { "", "stonehold", "briarwood", "embercult" };

		public readonly Content Content;
		public readonly List<Product> Products;
		public readonly List<Account> Accounts = new List<Account>();
		public readonly List<Game> Games = new List<Game>();
		public readonly List<QueueEntry> Queue = new List<QueueEntry>();
		public readonly List<Challenge> Challenges = new List<Challenge>();
		public readonly List<Friendship> Friendships = new List<Friendship>();
		public readonly List<Event> Events = new List<Event>();
		public readonly List<ChatRoom> ChatRooms = new List<ChatRoom>
		{
			new ChatRoom { Id = 1, Name = "Lobby", Advertised = true },
			new ChatRoom { Id = 2, Name = "Strategy", Advertised = true }
		};
		public readonly Dictionary<string, string> Properties = new Dictionary<string, string>
		{
			{ "game.minimumGameTurnsForReward", "3" },
			{ "game.discountedPackLabel", "Half price!" },
			{ "game.maximumTurnRewardsBot", "5" },
			{ "game.maximumTurnRewardsPvP", "10" }
		};
		// the client version that the game services require (COG_REQUIRED_CLIENT_VERSION), and the one that signing in requires
		public string RequiredClientVersion = Environment.GetEnvironmentVariable("COG_REQUIRED_CLIENT_VERSION") ?? "1.0.10", RequiredLoginVersion = "1.0.10";
		public int TimedTurnSeconds = 300, MaxActiveGames = 10;
		long _nextId = 100;
		readonly Random _random = new Random(7);

		public State(Content content)
		{
			Content = content;
			Products = Store.Catalogue(this);
			// card level brackets as the client reads them: fusion.levelNExperience = "min-max"
			foreach (KeyValuePair<int, int> level in content.Levels)
			{
				int next = content.Levels.TryGetValue(level.Key + 1, out int n) ? n - 1 : level.Value;
				Properties[level.Key > 10 ? "fusion.maximumExperience" : "fusion.level" + level.Key + "Experience"] = level.Value + "-" + next;
			}
		}

		public static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }
		public long NewId() { return ++_nextId; }
		public Account User(long id) { return Accounts.FirstOrDefault(a => a.Id == id); }
		public Account FindUser(string name) { return Accounts.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)); }
		public Product Product(long id) { return Products.FirstOrDefault(p => p.Id == id); }

		public void Notify(long userId, string type, object payload)
		{
			Account a = User(userId);
			if (a == null) return;
			a.Notifications.Add(new Notification { Type = type, Content = Server.ToJson(payload) });
			if (a.Signal.CurrentCount == 0) a.Signal.Release();
		}

		#region Collection
		public Card AddCard(Account a, long itemId)
		{
			Card card = new Card { InventoryId = NewId(), ItemId = itemId };
			a.Cards.Add(card);
			return card;
		}

		public Item Hero(long factionId)
		{
			return Content.Items.FirstOrDefault(i => i.Is(1) && i.Factions.Contains(factionId));
		}

		public static long FactionOf(Item item)
		{
			return item != null && item.Factions.Count > 0 ? item.Factions[0] : 0;
		}

		// a faction's starting deck: two of each of its cards, filled up with the mine card
		public List<long> StarterCards(long factionId)
		{
			List<long> cards = Content.Items.Where(i => i.IsCard && i.Factions.Count == 1 && i.Factions[0] == factionId)
				.SelectMany(i => new[] { i.Id, i.Id }).ToList();
			Item mine = Content.Items.FirstOrDefault(i => i.Is(16));
			while (mine != null && cards.Count < DeckSize) cards.Add(mine.Id);
			return cards;
		}

		// grants a hero and its starting cards; makes its deck unless the player has one for that hero
		public Deck GrantDeck(Account a, Item hero)
		{
			AddCard(a, hero.Id);
			List<long> cards = StarterCards(FactionOf(hero)).Select(id => AddCard(a, id).InventoryId).ToList();
			Deck deck = a.Decks.FirstOrDefault(d => d.HeroId == hero.Id);
			if (deck == null)
			{
				deck = new Deck { Id = NewId(), HeroId = hero.Id, Name = "Starter Deck", Cards = cards };
				a.Decks.Add(deck);
			}
			return deck;
		}

		public long? MapFor(long heroId)
		{
			long faction = FactionOf(Content.Get(heroId));
			Item map = Content.Items.FirstOrDefault(i => i.Is(12) && faction > 0 && faction < FactionNames.Length && i.Name == FactionNames[faction]);
			return map != null ? map.Id : (long?)null;
		}

		public int Level(int experience)
		{
			return 1 + Content.Levels.Count(l => experience >= l.Value);
		}
		#endregion

		#region Profile
		public int Rank(Account a)
		{
			return 1 + Accounts.Count(o => o.Rating > a.Rating || (o.Rating == a.Rating && o.Id < a.Id));
		}

		public static int FactionLevel(int experience) { return 1 + experience / 500; }
		public static int PlayerLevel(Account a) { return 1 + a.Experience.Values.Sum() / 500; }

		// (played, won, forfeited) over the ended games of the given types
		public (int, int, int) Stats(Account a, params int[] types)
		{
			List<Game> games = Games.Where(g => g.Ended && types.Contains(g.TypeId) && g.Of(a.Id) != null).ToList();
			return (games.Count, games.Count(g => g.WinnerId == a.Id), games.Count(g => g.ForfeitedBy == a.Id));
		}
		#endregion

		#region Awards
		public Currency Credit(Account a, long currencyId, int amount)
		{
			a.Balances[currencyId] = a.Balance(currencyId) + amount;
			return new Currency(currencyId, amount);
		}

		// charges a product's price in one currency; false if it has no such price or the balance is short
		public bool Pay(Account a, Product p, long currencyId)
		{
			Currency cost = p.Costs.FirstOrDefault(c => c.currencyId == currencyId);
			if (cost == null || a.Balance(currencyId) < cost.amount) return false;
			a.Balances[currencyId] -= cost.amount;
			return true;
		}

		public Attr AddExperience(Account a, long factionId, int amount)
		{
			a.Experience[factionId] = (a.Experience.TryGetValue(factionId, out int xp) ? xp : 0) + amount;
			return new Attr { name = "Experience", amount = amount, contextLong = factionId };
		}

		// gives a product's contents: cards and components drawn from the content, currencies, a hero deck or an avatar
		public Fulfillment Fulfill(Account a, Product p, long entitlementId)
		{
			Fulfillment f = new Fulfillment { entitlementId = entitlementId };
			if (p.Group == Store.HeroDecks)
			{
				Item hero = Content.Get(p.ContentId.Value);
				f.items.Add(new Grant { id = hero.Id, quantity = 1 });
				foreach (IGrouping<long, long> card in StarterCards(FactionOf(hero)).GroupBy(id => id)) f.items.Add(new Grant { id = card.Key, quantity = card.Count() });
				GrantDeck(a, hero);
			}
			else if (p.Group == Store.Avatars)
			{
				a.Avatars.Add(p.ContentId.Value);
				f.items.Add(new Grant { id = p.ContentId.Value, quantity = 1 });
			}
			Pack pack = new Pack();
			List<Item> pool = Content.Items.Where(i => i.IsCard || i.Is(7)).ToList(); // packs and crates hold components too
			for (int i = 0; i < p.Cards && pool.Count > 0; i++)
			{
				Item card = pool[_random.Next(pool.Count)];
				AddCard(a, card.Id);
				pack.items.Add(new Grant { id = card.Id, quantity = 1 });
			}
			if (p.Coins > 0) pack.currencies.Add(Credit(a, Coins, p.Coins));
			if (p.Crystals > 0) pack.currencies.Add(Credit(a, Crystals, p.Crystals));
			if (p.Cards > 0) f.packs.Add(pack);
			else f.currencies.AddRange(pack.currencies);
			return f;
		}

		// counts a goal; the first time pays its reward (tutorial: coins and a pack to claim, level: coins and a crate to claim)
		public Fulfillment CompleteGoal(Account a, GoalDef goal)
		{
			UserGoal done = a.Goals.FirstOrDefault(g => g.GoalId == goal.Id);
			if (done == null) a.Goals.Add(done = new UserGoal { Id = NewId(), GoalId = goal.Id });
			done.Count++;
			done.DateCompleted = Now;
			done.Progress = 1;
			if (done.Count > 1) return null;
			Fulfillment f = new Fulfillment();
			f.currencies.Add(Credit(a, Coins, goal.TypeId == GoalDef.Tutorial ? 100 : goal.TypeId == GoalDef.Campaign ? 250 : 50));
			if (goal.TypeId != GoalDef.Campaign) a.Entitlements.Add(new Entitlement { Id = NewId(), ProductId = goal.TypeId == GoalDef.Tutorial ? 1 : 4003 });
			// the campaign is complete once all its levels are
			GoalDef campaign = goal.TypeId != GoalDef.Level ? null : Content.Goals.FirstOrDefault(g => g.TypeId == GoalDef.Campaign && g.ContentId == Call.Long(Content.Get(goal.ContentId.Value).Data["CampaignId"]));
			List<long> levels = campaign == null ? new List<long>() : (Content.Get(campaign.ContentId.Value).Data["LevelIds"] as JsonArray ?? new JsonArray()).Select(n => Call.Long(n) ?? 0).ToList();
			if (campaign != null && levels.All(l => a.Goals.Any(g => g.Count > 0 && Content.Goals.Any(d => d.Id == g.GoalId && d.ContentId == l))) && !a.Goals.Any(g => g.GoalId == campaign.Id))
			{
				f.currencies.AddRange(CompleteGoal(a, campaign).currencies);
			}
			return f;
		}
		#endregion
	}
}
