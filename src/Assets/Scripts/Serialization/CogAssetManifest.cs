/*
 * Keeps a record of asset files per asset type. Each record is a map from a lowercased file path
 * to its stored path, file name, MD5 hash and version counter. The manifest is saved to and loaded
 * from a line-based text file chosen by environment and platform. IsAssetUpdated compares a new
 * hash with the stored one, and UpdateAsset replaces the entry and raises its version. The seven
 * types must appear in the same order in the constructor, CorrectKeyCasing,
 * LoadAssetManifestFromDisk, SaveToDisk and GetAssetVersionsByType. Adding a type means changing
 * all of them together with the enum.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.ComponentModel;
using UnityEngine;

public class CogAssetManifest {
	public enum AssetType {
		[Description("weapons")]
		Weapons,
		[Description("units")]
		Units,
		[Description("unitanimations")]
		UnitAnimations,
		[Description("deckicons")]
		DeckIcons,
		[Description("deckicons")]
		DeckIconsLarge,
        [Description("music")]
        Music,
        [Description("avatars")]
        Avatars,
    }

    /// <summary>
    /// One manifest entry. FilePath keeps the caller's casing; only the dictionary key is
    /// lowercased.
    /// </summary>
    public class AssetVersion {
		public string			FilePath;
		public string			FileName;
		public string			md5Hash;
		public int				Version;
	}

	
	public Dictionary<string, AssetVersion> Weapons;
    public Dictionary<string, AssetVersion> Units;
	public Dictionary<string, AssetVersion> UnitAnimations;
	public Dictionary<string, AssetVersion> DeckIcons;
	public Dictionary<string, AssetVersion> DeckIconsLarge;
	public Dictionary<string, AssetVersion> Music;
    public Dictionary<string, AssetVersion> Avatars;
	
	public CogAssetManifest() {
		Weapons = new Dictionary<string, AssetVersion>();
        Units = new Dictionary<string, AssetVersion>();
		UnitAnimations = new Dictionary<string, AssetVersion>();
		DeckIcons = new Dictionary<string, AssetVersion>();
		DeckIconsLarge = new Dictionary<string, AssetVersion>();
		Music = new Dictionary<string, AssetVersion>();
        Avatars = new Dictionary<string, AssetVersion>();
    }
	
	/// <summary>
	/// Rebuilds each map with lowercased keys. ReadEntries and UpdateAsset already lowercase their
	/// keys, so this only matters for entries put into the public maps by other means. Keys that
	/// differ only in case collapse into one, and whichever is enumerated later wins.
	/// </summary>
	public void CorrectKeyCasing() {
        Dictionary<string, AssetVersion> newDictionary = new Dictionary<string, AssetVersion>();

        foreach (var assetVersionKeyPair in Units) {
            newDictionary[assetVersionKeyPair.Key.ToLower()] = assetVersionKeyPair.Value;
        }

        Units = newDictionary;

		newDictionary = new Dictionary<string, AssetVersion>();
		
		foreach (var assetVersionKeyPair in Weapons) {
			newDictionary[assetVersionKeyPair.Key.ToLower()] = assetVersionKeyPair.Value;
		}
		
		Weapons = newDictionary;

		newDictionary = new Dictionary<string, AssetVersion>();
		
		foreach (var assetVersionKeyPair in UnitAnimations) {
			newDictionary[assetVersionKeyPair.Key.ToLower()] = assetVersionKeyPair.Value;
		}
		
		UnitAnimations = newDictionary;
		
		newDictionary = new Dictionary<string, AssetVersion>();
		
		foreach (var assetVersionKeyPair in DeckIcons) {
			newDictionary[assetVersionKeyPair.Key.ToLower()] = assetVersionKeyPair.Value;
		}
		
		DeckIcons = newDictionary;
		
		newDictionary = new Dictionary<string, AssetVersion>();
		
		foreach (var assetVersionKeyPair in DeckIconsLarge) {
			newDictionary[assetVersionKeyPair.Key.ToLower()] = assetVersionKeyPair.Value;
		}
		
		DeckIconsLarge = newDictionary;

        newDictionary = new Dictionary<string, AssetVersion>();

        foreach (var assetVersionKeyPair in Music) {
            newDictionary[assetVersionKeyPair.Key.ToLower()] = assetVersionKeyPair.Value;
        }

        Music = newDictionary;

        newDictionary = new Dictionary<string, AssetVersion>();

        foreach (var assetVersionKeyPair in Avatars) {
            newDictionary[assetVersionKeyPair.Key.ToLower()] = assetVersionKeyPair.Value;
        }

        Avatars = newDictionary;
    }
	
	/// <summary>
	/// Never throws. Any failure, such as a missing file, or a missing or non-numeric line making
	/// int.Parse throw, is logged. The manifest is then returned with the groups read so far and
	/// empty maps for the rest.
	/// </summary>
	public static CogAssetManifest LoadAssetManifestFromDisk(CogConstants.Platform platform, CogConstants.Environment environment) {
		CogAssetManifest assetManifest = new CogAssetManifest();
		
		try {
			// The path is relative to the working directory and is built from the enum names, for
			// example "Assets/AssetBundles/<environment>/CogAssets-<platform>.manifest".
			using (StreamReader streamReader = new StreamReader("Assets/AssetBundles/" + environment + "/CogAssets-" + platform + ".manifest")) {
				int weaponsCount = int.Parse(streamReader.ReadLine());
				ReadEntries(streamReader, weaponsCount, assetManifest.Weapons);

	            int unitCount = int.Parse(streamReader.ReadLine());
	            ReadEntries(streamReader, unitCount, assetManifest.Units);
				
				int unitAnimationCount = int.Parse(streamReader.ReadLine());
				ReadEntries(streamReader, unitAnimationCount, assetManifest.UnitAnimations);
				
				int deckIconsCount = int.Parse(streamReader.ReadLine());
				ReadEntries(streamReader, deckIconsCount, assetManifest.DeckIcons);
				
				int deckIconsLargeCount = int.Parse(streamReader.ReadLine());
				ReadEntries(streamReader, deckIconsLargeCount, assetManifest.DeckIconsLarge);
				
				int musicCount = int.Parse(streamReader.ReadLine());
				ReadEntries(streamReader, musicCount, assetManifest.Music);

	            int avatarsCount = int.Parse(streamReader.ReadLine());
	            ReadEntries(streamReader, avatarsCount, assetManifest.Avatars);
			}
		} catch (Exception e) {
			Debug.Log("Error while loading asset bundle manifest: " + e.Message);
		}
		
		return assetManifest;
	}
	
	public void SaveToDisk(CogConstants.Platform platform, CogConstants.Environment environment) {
		// Overwrites the file. Unlike loading, errors here reach the caller.
		using (StreamWriter streamWriter = new StreamWriter("Assets/AssetBundles/" + environment + "/CogAssets-" + platform + ".manifest")) {
			// Cool, line constrained, but faster than a text-serialized xml document
			streamWriter.WriteLine(Weapons.Count);
			WriteAllEntries(streamWriter, Weapons);

	        streamWriter.WriteLine(Units.Count);
	        WriteAllEntries(streamWriter, Units);

			streamWriter.WriteLine(UnitAnimations.Count);
			WriteAllEntries(streamWriter, UnitAnimations);
			
			streamWriter.WriteLine(DeckIcons.Count);
			WriteAllEntries(streamWriter, DeckIcons);
			
			streamWriter.WriteLine(DeckIconsLarge.Count);
			WriteAllEntries(streamWriter, DeckIconsLarge);
			
			streamWriter.WriteLine(Music.Count);
			WriteAllEntries(streamWriter, Music);

	        streamWriter.WriteLine(Avatars.Count);
	        WriteAllEntries(streamWriter, Avatars);

	        streamWriter.Flush();
		}
	}
	
	/// <summary>
	/// Returns true for a path that has no entry yet, or whose stored hash differs by exact,
	/// case-sensitive comparison.
	/// </summary>
	public bool IsAssetUpdated(AssetType assetType, string filePath, string md5Hash) {
		filePath = filePath.ToLower();
		
		Dictionary<string, AssetVersion> assetBundleManifest = GetAssetVersionsByType(assetType);
		
		if (!assetBundleManifest.ContainsKey(filePath)) {
			return true;
		}
		
		if (assetBundleManifest[filePath].md5Hash != md5Hash) {
			return true;
		}
		
		return false;
	}
	
	public AssetVersion GetAsset(AssetType assetType, string filePath) {
		filePath = filePath.ToLower();
		
		Dictionary<string, AssetVersion> assetBundleManifest = GetAssetVersionsByType(assetType);
		
		if (!assetBundleManifest.ContainsKey(filePath)) {
			return null;
		}
		
		return assetBundleManifest[filePath];
	}
	
	/// <summary>
	/// A new path starts at version 1, and an existing entry gets its version plus one (3 becomes
	/// 4). The version rises even when the hash is unchanged, so callers check IsAssetUpdated first
	/// if that matters.
	/// </summary>
	public void UpdateAsset(AssetType assetType, string filePath, string fileName, string fileMD5Hash) {
		Dictionary<string, AssetVersion> assetBundleManifest = GetAssetVersionsByType(assetType);
		
        AssetVersion newAssetBundle = new AssetVersion{
            FilePath = filePath, 
            FileName = fileName, 
            md5Hash = fileMD5Hash, 
            Version = 1
        };
		
		if (assetBundleManifest.ContainsKey(filePath.ToLower())) {
			newAssetBundle.Version = assetBundleManifest[filePath.ToLower()].Version + 1 ;
		}
		
		assetBundleManifest[filePath.ToLower()] = newAssetBundle;
	}

    /// <summary>
    /// Writes four lines per entry: path, name, hash, version. ReadEntries reads them back in the
    /// same order. A value that contains a line break would shift every later read.
    /// </summary>
    private void WriteAllEntries(StreamWriter streamWriter, Dictionary<string, AssetVersion> assetBundleManifest) {
		foreach (var assetBundleEntry in assetBundleManifest) {
			streamWriter.WriteLine(assetBundleEntry.Value.FilePath);
			streamWriter.WriteLine(assetBundleEntry.Value.FileName);
			streamWriter.WriteLine(assetBundleEntry.Value.md5Hash);
			streamWriter.WriteLine(assetBundleEntry.Value.Version);
		}
	}
	
	/// <summary>
	/// Reads count groups of four lines each.
	/// </summary>
	private static void ReadEntries(StreamReader streamReader, int count, Dictionary<string, AssetVersion> assetManifest) {
		for (int i = 0; i < count; i++) {
			string filePath = streamReader.ReadLine();
			string fileName = streamReader.ReadLine();
			string md5Hash = streamReader.ReadLine();
			int version = int.Parse(streamReader.ReadLine());
			
			AssetVersion newAsset = new AssetVersion();
			newAsset.FileName = fileName;
			newAsset.FilePath = filePath;
			newAsset.md5Hash = md5Hash;
			newAsset.Version = version;
			
			// Paths that repeat after lowercasing overwrite each other, so a map can end up with
			// fewer than count entries.
			assetManifest[filePath.ToLower()] = newAsset;
		}
	}

	/// <summary>
	/// Maps an AssetType to its dictionary; a value not covered by the switch gives null.
	/// </summary>
	public Dictionary<string, AssetVersion> GetAssetVersionsByType(AssetType assetType) {
		Dictionary<string, AssetVersion> assetBundleManifest = null;

        switch (assetType) {
            case AssetType.Units:
                assetBundleManifest = Units;
                break;
            case AssetType.Weapons:
                assetBundleManifest = Weapons;
                break;
            case AssetType.UnitAnimations:
                assetBundleManifest = UnitAnimations;
                break;
            case AssetType.DeckIcons:
                assetBundleManifest = DeckIcons;
                break;
            case AssetType.DeckIconsLarge:
                assetBundleManifest = DeckIconsLarge;
                break;
            case AssetType.Music:
                assetBundleManifest = Music;
                break;
            case AssetType.Avatars:
                assetBundleManifest = Avatars;
                break;
        }

        return assetBundleManifest;
    }
}
