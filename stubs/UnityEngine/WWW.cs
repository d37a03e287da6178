// Stands in for UnityEngine.WWW, WWWForm, AssetBundle and Caching: real HTTP through HttpClient; a bundle is a zip of Resources-format files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		StringBuilder _body = new StringBuilder();
		public Dictionary<string, string> headers { get; private set; }
		public WWWForm() { headers = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		public void AddField(string fieldName, string value) { _body.Append(_body.Length > 0 ? "&" : "").Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value)); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(_body.ToString()); } }
	}

	public sealed class WWW
	{
		static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };
		volatile bool _done;
		byte[] _bytes = new byte[0];
		string _error;
		AssetBundle _bundle;

		public string url { get; private set; }
		public bool isDone { get { return _done; } }
		public string error { get { return _done ? _error : null; } }
		public byte[] bytes { get { return _done ? _bytes : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public AssetBundle assetBundle { get { return _bundle ?? (_done && _error == null ? _bundle = AssetBundle.FromZip(_bytes) : null); } }

		public WWW(string url) : this(url, null) { }

		WWW(string url, string cacheFile)
		{
			this.url = url;
			if (cacheFile != null && File.Exists(cacheFile)) { _bytes = File.ReadAllBytes(cacheFile); _done = true; return; }
			Task.Run(() => Fetch(cacheFile));
		}

		async Task Fetch(string cacheFile)
		{
			try
			{
				HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, url);
				using (HttpResponseMessage res = await Http.SendAsync(req))
				{
					_bytes = await res.Content.ReadAsByteArrayAsync();
					if (!res.IsSuccessStatusCode) _error = (int)res.StatusCode + " " + res.ReasonPhrase;
					else if (cacheFile != null) { Directory.CreateDirectory(Path.GetDirectoryName(cacheFile)); File.WriteAllBytes(cacheFile, _bytes); }
				}
			}
			catch (Exception e) { _error = e.Message; }
			_done = true;
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url, Caching.File(url, version)); }
	}

	public static class Caching
	{
		internal static string File(string url, int version)
		{
			string hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url)));
			return Path.Combine(Application.persistentDataPath, "Cache", hash + "_" + version);
		}
		public static bool IsVersionCached(string url, int version) { return System.IO.File.Exists(File(url, version)); }
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public sealed class AssetBundle : Object
	{
		Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
		Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

		internal static AssetBundle FromZip(byte[] data)
		{
			try
			{
				AssetBundle b = new AssetBundle();
				using (ZipArchive zip = new ZipArchive(new MemoryStream(data)))
					foreach (ZipArchiveEntry e in zip.Entries)
					{
						if (e.FullName.EndsWith("/")) continue;
						MemoryStream ms = new MemoryStream();
						using (Stream s = e.Open()) s.CopyTo(ms);
						b._files[e.FullName] = ms.ToArray();
					}
				return b;
			}
			catch (InvalidDataException) { Debug.LogError("The AssetBundle can't be loaded because it is not a valid bundle."); return null; }
		}

		// An entry by its path or its file name, without extension.
		string Entry(string name)
		{
			foreach (string f in _files.Keys)
			{
				string p = f.Substring(0, f.Length - Path.GetExtension(f).Length);
				if (string.Equals(p, name, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileName(p), name, StringComparison.OrdinalIgnoreCase)) return f;
			}
			return null;
		}

		public Object Load(string name, Type type)
		{
			string f = Entry(name);
			if (f == null) return null;
			string ext = Path.GetExtension(f).ToLowerInvariant();
			if (Array.IndexOf(Assets.Extensions(type), ext) < 0) return Assets.Placeholder(name, type, _loaded);
			string key = f + "|" + (ext == ".json" ? type.FullName : "");
			Object o;
			if (!_loaded.TryGetValue(key, out o)) _loaded[key] = o = Assets.Read(ext, () => _files[f], Path.GetFileName(name), type, url + "!" + f);
			return Assets.As(o, type);
		}
		/// <summary>
		/// The request is already done when it is returned, because this stub loads at once. In
		/// Unity, LoadAsync finishes over later frames.
		/// </summary>
		public AssetBundleRequest LoadAsync(string name, Type type) { return new AssetBundleRequest { asset = Load(name, type), isDone = true }; }
		/// <summary>
		/// This stub ignores the argument: it drops the entries and the cache, but objects already
		/// handed out stay alive. Unity's Unload(true) also destroys every object loaded from the
		/// bundle.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { _files.Clear(); _loaded.Clear(); }
		string url { get { return "AssetBundle"; } }
	}
}
