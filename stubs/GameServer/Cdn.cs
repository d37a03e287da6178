// Part of the stand-in for the game's server: the asset-bundle CDN under /cdn/ (the manifest and the bundles, zips of Resources files).
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServerStandIn
{
	public sealed partial class Server
	{
		static readonly string[] AssetTypes = { "Weapons", "Units", "UnitAnimations", "DeckIcons", "DeckIconsLarge", "Music", "Avatars" };

		// The bundles built from the game's Resources, by name: each unit animation prefab that the animation data names.
		// Art (atlases, icons, avatars, music) is not on the CDN: the client falls back to Resources for it.
		Dictionary<string, string> Animations()
		{
			string resources = Path.Combine(State.Content.Folder, "..");
			string data = Path.Combine(resources, "Data", "UnitAnimations");
			Dictionary<string, string> bundles = new Dictionary<string, string>();
			foreach (string file in Directory.Exists(data) ? Directory.GetFiles(data, "*.json") : new string[0])
			{
				foreach (KeyValuePair<string, JsonNode> field in JsonNode.Parse(File.ReadAllText(file)) as JsonObject ?? new JsonObject())
				{
					string name = field.Key.EndsWith("PrefabName") ? field.Value?.ToString() : null, prefab = Path.Combine(resources, "Units", "Prefabs", name + ".prefab");
					if (name != null && File.Exists(prefab)) bundles[name] = prefab;
				}
			}
			return bundles;
		}

		async Task Cdn(HttpListenerContext context, string path)
		{
			int status = 200;
			byte[] bytes;
			Dictionary<string, string> animations = Animations();
			string prefix = "webplayer/unitanimations/1.0/";
			if (path == "CogAssetManifestWebPlayer")
			{
				Dictionary<string, Dictionary<string, object>> manifest = AssetTypes.ToDictionary(t => t, t => new Dictionary<string, object>());
				foreach (string name in animations.Keys)
				{
					manifest["UnitAnimations"][("Units/Prefabs/" + name + ".prefab").ToLowerInvariant()] = new { FilePath = "Units/Prefabs/" + name + ".prefab", FileName = name, Version = 1 };
				}
				bytes = Encoding.UTF8.GetBytes(ToJson(manifest));
			}
			else if (path.StartsWith(prefix) && animations.TryGetValue(path.Substring(prefix.Length), out string file))
			{
				using (MemoryStream zip = new MemoryStream())
				{
					using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create))
					{
						archive.CreateEntryFromFile(file, Path.GetFileName(file));
					}
					bytes = zip.ToArray();
				}
			}
			else
			{
				(status, bytes) = (404, Encoding.UTF8.GetBytes("Not on the CDN: " + path));
			}
			Log?.Invoke("GET /cdn/" + path + " " + status);
			context.Response.StatusCode = status;
			context.Response.ContentLength64 = bytes.Length;
			await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}
}
