// Part of the stand-in for the game's server: decks (ds/), inventory and checklist (is/), crafting and fusion (ccs/).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public sealed partial class Server
	{
		#region ds/
		object DeckJson(Account a, Deck d)
		{
			return new
			{
				deckId = d.Id, heroId = d.HeroId, name = d.Name,
				deckCards = d.Cards.Select(id => a.Cards.FirstOrDefault(x => x.InventoryId == id)).Where(x => x != null)
					.Select(x => new { itemId = x.ItemId, inventoryId = x.InventoryId, experience = x.Experience, level = x.Level, revision = State.Content.Get(x.ItemId)?.Revision ?? 1, versionId = "1.0" }).ToList()
			};
		}

		// the first faction pick: its hero, its starting cards and their deck
		[Path("ds/choose-deck")]
		Reply ChooseDeck(Call c)
		{
			Item hero = State.Hero(c.L("factionId"));
			if (hero == null) return Fail(400, "No such faction");
			if (c.User.Decks.Count > 0) return Fail(400, "A starting faction was already chosen");
			Deck deck = State.GrantDeck(c.User, hero);
			c.User.FactionId = c.L("factionId");
			c.User.HeroId = hero.Id;
			c.User.AvatarId = c.User.AvatarId ?? State.Content.Items.FirstOrDefault(i => i.Name == "AVATAR:" + hero.Name)?.Id;
			return Ok(new { deckId = deck.Id });
		}

		[Path("ds/get-decks")]
		Reply GetDecks(Call c)
		{
			return Ok(new { decks = c.User.Decks.Select(d => new { deckId = d.Id, heroId = d.HeroId, name = d.Name }).ToList() });
		}

		[Path("ds/get-deck")]
		Reply GetDeck(Call c)
		{
			Deck deck = c.User.Decks.FirstOrDefault(d => d.Id == c.L("deckId"));
			return deck == null ? Fail(400, "No such deck") : Ok(DeckJson(c.User, deck));
		}

		[Path("ds/save")]
		Reply SaveDeck(Call c)
		{
			Deck deck = c.User.Decks.FirstOrDefault(d => d.Id == c.L("deckId"));
			return deck == null ? Fail(400, "No such deck") : Save(c, deck);
		}

		// inventoryIds name owned copies, itemIds cards by content id (any other owned copy)
		Reply Save(Call c, Deck deck)
		{
			List<long> cards = new List<long>();
			foreach (long id in c.Ls("inventoryIds"))
			{
				if (!c.User.Cards.Any(x => x.InventoryId == id) || cards.Contains(id)) return Fail(400, "Card " + id + " is not in the collection");
				cards.Add(id);
			}
			foreach (long itemId in c.Ls("itemIds"))
			{
				Card card = c.User.Cards.FirstOrDefault(x => x.ItemId == itemId && !cards.Contains(x.InventoryId) && !c.Ls("inventoryIds").Contains(x.InventoryId));
				if (card == null) return Fail(400, "Not enough copies of card " + itemId);
				cards.Add(card.InventoryId);
			}
			deck.Cards = cards;
			return Ok(DeckJson(c.User, deck));
		}
		#endregion

		#region is/
		[Path("is/get")]
		Reply GetInventory(Call c)
		{
			List<long> types = c.Ls("types");
			if (c.NL("type") is long type) types.Add(type);
			long? faction = c.NL("factionId");
			var stacks = c.L("page") > 0 ? null : c.User.Cards.GroupBy(x => x.ItemId)
				.Select(g => (item: State.Content.Get(g.Key), cards: g))
				.Where(s => s.item != null && (types.Count == 0 || types.Any(s.item.Is)) && (faction == null || s.item.Factions.Contains(faction.Value)))
				.Select(s => new
				{
					itemId = s.item.Id, unleveledAmount = (long?)0,
					leveledItems = s.cards.Select(x => new { inventoryId = x.InventoryId, level = x.Level, experience = x.Experience, deckIds = c.User.Decks.Where(d => d.Cards.Contains(x.InventoryId)).Select(d => d.Id).ToList() }).ToList()
				}).ToList();
			return Ok(new { inventory = (object)stacks ?? new object[0] });
		}

		// every card of the asked types and factions, with how many the player owns
		[Path("is/get-checklist")]
		Reply GetChecklist(Call c)
		{
			List<long> types = c.Ls("contentTypeIds"), factions = c.Ls("factionIds");
			if (c.NL("contentTypeId") is long type) types.Add(type);
			if (c.NL("factionId") is long faction) factions.Add(faction);
			if (types.Count == 0) types = new List<long> { 1, 2, 4, 5, 6, 7, 13, 16 };
			return Ok(new
			{
				checklist = State.Content.Items.Where(i => types.Any(i.Is) && (factions.Count == 0 || i.Factions.Any(factions.Contains))).Select(i =>
				{
					List<Card> owned = c.User.Cards.Where(x => x.ItemId == i.Id).ToList();
					return new
					{
						content = new { contentId = i.Id, name = i.Name, contentTypeIds = i.Types, factionIds = i.Factions, rarityId = i.Rarity },
						count = i.Is(13) ? (c.User.Avatars.Contains(i.Id) ? 1L : 0L) : owned.Count,
						maxLevel = owned.Count == 0 ? 0L : owned.Max(x => x.Level),
						newItem = (bool?)null
					};
				}).ToList()
			});
		}
		#endregion

		#region ccs/
		// recipes come from the data folder's Recipes/*.json (the Recipe shape); none = no recipes
		[Path("ccs/get-recipes")]
		Reply GetRecipes(Call c)
		{
			long? contentId = c.NL("contentId");
			return Ok(new { recipes = State.Content.Recipes.Where(r => contentId == null || Call.Long(r["contentId"]) == contentId).ToList() });
		}

		[Path("ccs/craft-recipe")]
		Reply CraftRecipe(Call c)
		{
			JsonObject recipe = State.Content.Recipes.FirstOrDefault(r => Call.Long(r["id"]) == c.L("recipeId"));
			if (recipe == null) return Fail(400, "No such recipe");
			List<Card> used = new List<Card>();
			foreach (JsonNode ingredient in recipe["ingredients"] as JsonArray ?? new JsonArray())
			{
				long id = Call.Long(ingredient?["contentId"]) ?? 0, quantity = Call.Long(ingredient?["quantity"]) ?? 1;
				List<Card> copies = c.User.Cards.Where(x => x.ItemId == id && !InDeck(c.User, x)).Take((int)quantity).ToList();
				if (copies.Count < quantity) return Fail(400, "Missing ingredients");
				used.AddRange(copies);
			}
			c.User.Cards.RemoveAll(used.Contains);
			Card made = State.AddCard(c.User, Call.Long(recipe["contentId"]) ?? 0);
			return Ok(new { contentId = made.ItemId, inventoryId = made.InventoryId });
		}

		static bool InDeck(Account a, Card card)
		{
			return a.Decks.Any(d => d.Cards.Contains(card.InventoryId));
		}

		// the sources are used up; the target gains experience by their rarity, twice as much for copies of itself
		[Path("ccs/fuse-card")]
		Reply FuseCard(Call c)
		{
			Card target = c.NL("targetInventoryId") is long targetId ? c.User.Cards.FirstOrDefault(x => x.InventoryId == targetId)
				: c.User.Cards.FirstOrDefault(x => x.ItemId == c.L("targetContentId") && x.Experience == 0);
			if (target == null) return Fail(400, "The target card is not in the collection");
			List<Card> sources = new List<Card>();
			foreach (long id in c.Ls("sourceInventoryIds")) sources.Add(c.User.Cards.FirstOrDefault(x => x.InventoryId == id));
			foreach (long itemId in c.Ls("sourceContentIds"))
			{
				sources.Add(c.User.Cards.Where(x => x.ItemId == itemId && x != target && !sources.Contains(x)).OrderBy(x => InDeck(c.User, x)).FirstOrDefault());
			}
			if (sources.Count == 0 || sources.Contains(null)) return Fail(400, "A source card is not in the collection");
			if (sources.Contains(target)) return Fail(400, "A card cannot be fused into itself");
			if (sources.Any(x => InDeck(c.User, x))) return Fail(400, "A source card is in a deck", "-7");
			int gained = sources.Sum(x => (x.ItemId == target.ItemId ? 2 : 1) * 25 * (1 << (int)((State.Content.Get(x.ItemId)?.Rarity ?? 4) - 1)));
			int max = State.Content.Levels.Count > 0 ? State.Content.Levels.Values.Max() : int.MaxValue;
			target.Experience = System.Math.Min(max, target.Experience + gained);
			target.Level = State.Level(target.Experience);
			c.User.Cards.RemoveAll(sources.Contains);
			return Ok(new { targetInventoryId = target.InventoryId, level = target.Level, experience = target.Experience });
		}
		#endregion
	}
}
