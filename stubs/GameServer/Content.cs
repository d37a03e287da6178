// Part of the stand-in for the game's server: the game's content read from its data files, and cds/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	// one served data file
	public sealed class Item
	{
		public long Id;
		public string Name, Path, Asset;
		public List<long> Types = new List<long>(), Factions = new List<long>();
		public long? Rarity;
		public int Revision = 1;
		public JsonObject Data;

		public bool Is(long type) { return Types.Contains(type); }
		// a card that decks and packs hold: soldier, spell, enhancement or totem
		public bool IsCard { get { return Is(2) || Is(4) || Is(5) || Is(6); } }
		public string Str(string key) { return Data[key] is JsonValue v && v.TryGetValue(out string s) ? s : null; }
	}

	public sealed class GoalDef
	{
		public const long Tutorial = 10, Campaign = 11, Level = 12;
		public long Id, TypeId;
		public string Name;
		public long? ContentId;

		public object Json() { return new { id = Id, name = Name, contentId = ContentId }; }
	}

	public sealed class Content
	{
		static readonly JsonDocumentOptions Lenient = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
		static readonly Dictionary<string, long> CardTypes = new Dictionary<string, long>
		{
			{ "Hero", 1 }, { "Soldier", 2 }, { "Spell", 4 }, { "Enhancement", 5 }, { "Totem", 6 }, { "Component", 7 }, { "Shrine", 9 }, { "Mine", 16 }
		};
		static readonly string[] Factions = { "None", "Stonehold", "Briarwood", "Embercult" };
		static readonly string[] Rarities = { "Common", "Uncommon", "Rare", "Exotic" };

		public readonly string Folder;
		public readonly List<Item> Items = new List<Item>();
		public readonly List<GoalDef> Goals = new List<GoalDef>();
		public readonly SortedDictionary<int, int> Levels = new SortedDictionary<int, int>();
		public readonly List<JsonObject> Recipes = new List<JsonObject>();

		// COG_CONTENT_DIR, else Assets/Resources/Data beside the program, else src/Assets/Resources/Data above the current folder
		public static string FindFolder()
		{
			string folder = Environment.GetEnvironmentVariable("COG_CONTENT_DIR");
			if (!string.IsNullOrEmpty(folder)) return folder;
			string beside = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "Data");
			if (Directory.Exists(beside)) return beside;
			for (DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
			{
				string data = System.IO.Path.Combine(dir.FullName, "src", "Assets", "Resources", "Data");
				if (Directory.Exists(data)) return data;
			}
			return beside;
		}

		public Content(string folder)
		{
			Folder = folder;
			if (!Directory.Exists(folder)) return;
			foreach (string file in Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
			{
				string path = System.IO.Path.GetRelativePath(folder, file).Replace('\\', '/');
				path = path.Substring(0, path.Length - 5);
				string top = path.Split('/')[0], text = File.ReadAllText(file);
				JsonObject data = JsonNode.Parse(text, null, Lenient) as JsonObject;
				if (data == null) continue;
				if (top == "CardLevels")
				{
					string level = System.IO.Path.GetFileName(path).Replace("level_", "");
					Levels[level == "elite" ? 11 : int.Parse(level)] = (int)(Call.Long(data["cumulativeExpNeeded"]) ?? 0);
					continue;
				}
				if (top == "Recipes") Recipes.Add(data);
				long? id = Call.Long(data["id"]);
				long type = TypeOf(top, data);
				if (id == null || type == 0) continue;
				Item item = new Item { Id = id.Value, Path = path, Asset = text, Data = data, Revision = (int)(Call.Long(data["Revision"]) ?? 1) };
				string cardId = item.Str("CardID") ?? System.IO.Path.GetFileName(path);
				item.Name = top == "Abilities" ? "ABILITY:" + cardId : top == "Avatars" ? "AVATAR:" + cardId : cardId;
				item.Types.Add(type);
				int faction = Array.IndexOf(Factions, item.Str("Faction"));
				if (faction == 0) item.Factions.AddRange(new long[] { 1, 2, 3 });
				else if (faction > 0) item.Factions.Add(faction);
				int rarity = Array.IndexOf(Rarities, item.Str("Rarity"));
				if (rarity >= 0) item.Rarity = rarity + 1;
				Items.Add(item);
			}
			ReadGoals();
		}

		static long TypeOf(string folder, JsonObject data)
		{
			if (data["CardType"] is JsonValue v && v.TryGetValue(out string cardType) && CardTypes.TryGetValue(cardType, out long type)) return type;
			switch (folder)
			{
				case "Abilities": return 8;
				case "Maps": return 12;
				case "Avatars": return 13;
				case "Campaigns": return data["CampaignId"] != null ? 18 : 17;
			}
			return 0;
		}

		// goals in order: the registered tutorials, then each campaign followed by its levels
		void ReadGoals()
		{
			JsonArray tutorials = Resource("Data/Tutorials/TutorialRegistry")?["ScenarioData"] as JsonArray ?? new JsonArray();
			foreach (JsonNode name in tutorials)
			{
				string key = Resource("Data/Tutorials/" + name)?["GoalKey"]?.ToString();
				if (key != null) Goals.Add(new GoalDef { Id = Goals.Count + 1, Name = key, TypeId = GoalDef.Tutorial });
			}
			foreach (Item campaign in Items.Where(i => i.Is(17)).OrderBy(i => Call.Long(i.Data["Number"]) ?? i.Id))
			{
				Goals.Add(new GoalDef { Id = Goals.Count + 1, Name = campaign.Str("GoalKey"), TypeId = GoalDef.Campaign, ContentId = campaign.Id });
				foreach (JsonNode levelId in campaign.Data["LevelIds"] as JsonArray ?? new JsonArray())
				{
					Item level = Get(Call.Long(levelId) ?? 0);
					if (level != null) Goals.Add(new GoalDef { Id = Goals.Count + 1, Name = level.Str("GoalKey"), TypeId = GoalDef.Level, ContentId = level.Id });
				}
			}
		}

		public Item Get(long id) { return Items.FirstOrDefault(i => i.Id == id); }

		// a JSON file of the Resources folder (the data folder's parent) by its resource path, or null
		public JsonObject Resource(string path)
		{
			string file = System.IO.Path.Combine(Folder, "..", path + ".json");
			return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file), null, Lenient) as JsonObject : null;
		}

		public static object Versioned(Item i)
		{
			return new { contentId = i.Id, name = i.Name, revision = i.Revision, versionId = "1.0", contentTypeIds = i.Types, asset = i.Asset };
		}
	}

	public sealed partial class Server
	{
		#region cds/
		[Path("cds/sync", true)]
		Reply Sync(Call c)
		{
			List<Item> found = new List<Item>();
			if (c["keysAndRevisions"] is JsonArray keys)
			{
				foreach (JsonNode key in keys)
				{
					long? id = Call.Long(key?["contentId"]);
					string name = key?["name"]?.ToString();
					found.AddRange(State.Content.Items.Where(i => (id != null ? i.Id == id : i.Name == name) && Revision(i, key)));
				}
			}
			if (c["typesAndRevisions"] is JsonArray types)
			{
				foreach (JsonNode type in types) found.AddRange(State.Content.Items.Where(i => i.Is(Call.Long(type?["contentTypeId"]) ?? 0) && Revision(i, type)));
			}
			return Ok(new { versionedContent = found.Distinct().Select(Content.Versioned) });
		}

		// a revision of 0 or less asks for the latest; every item has one revision
		static bool Revision(Item i, JsonNode key)
		{
			long revision = Call.Long(key?["revision"]) ?? 0;
			return revision <= 0 || revision == i.Revision;
		}

		[Path("cds/get", true)]
		Reply GetCoreData(Call c) { return Sync(c); }

		[Path("cds/get-goals", true)]
		Reply GetGoals(Call c)
		{
			List<long> types = c.Ls("goalTypeIds");
			return Ok(new { goals = State.Content.Goals.Where(g => types.Count == 0 || types.Contains(g.TypeId)).Select(g => g.Json()) });
		}

		[Path("cds/get-server-properties", true)]
		Reply GetServerProperties(Call c) { return Ok(new { keyValuePairs = State.Properties }); }
		#endregion
	}
}
