/*
 * Caches game content by numeric content id (or ability name) and then by revision number, filled
 * by Set from server responses and, for some kinds, from Resources asset files. Fetch and
 * FetchSpecificVersions build deduplicated request lists and send them through
 * CogNetworkController. The NotifyWhenComplete variants run a coroutine on a caller-supplied
 * MonoBehaviour that polls the Has/Get lookups every 0.1 seconds until each requested key
 * resolves, then sends the "cogContentFetched" notification. Lookups without a revision return the
 * highest stored revision. Animation data, card level data and tutorial levels are loaded lazily
 * from Resources into their own caches, and all state is static, so every caller shares it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using CogNetwork;
using CoreDataService = CogNetwork.CoreDataService;

public class CogDataManager
{
	/// <summary>
	/// Stores nothing; every member of the class is static, so instances carry no data of their
	/// own.
	/// </summary>
	public CogDataManager()
	{}

	/// <summary>
	/// Animation assets keyed by their resource name under Data/UnitAnimations; created on first
	/// use by GetUnitAnimationData and replaced by Clear.
	/// </summary>
	private static Dictionary<string, CogUnitAnimationData> _unitAnimationDataDict;
	/// <summary>
	/// Card level assets keyed by level 2 to 11; an entry is written even when the load returned
	/// null, so a missing asset is cached as null and not loaded again.
	/// </summary>
	private static Dictionary<int, CogCardLevelData> _cardLevelData;

    /// <summary>
    /// Outer key is the content id, inner key is the revision; entries loaded from local asset
    /// files are always stored under revision 0.
    /// </summary>
    private static Dictionary<long , Dictionary<int , CogUnitData>> _unitDataDict = new Dictionary<long, Dictionary<int, CogUnitData>>();
    private static Dictionary<long , Dictionary<int , CogSpellData>> _spellDataDict = new Dictionary<long, Dictionary<int, CogSpellData>>();
    private static Dictionary<long , Dictionary<int , CogComponentData>> _componentDataDict = new Dictionary<long, Dictionary<int, CogComponentData>>();
    private static Dictionary<long , Dictionary<int , CogAvatarData>> _avatarDataDict = new Dictionary<long, Dictionary<int, CogAvatarData>>();
    private static Dictionary<long , Dictionary<int, CogMapData>> _mapDataDict = new Dictionary<long, Dictionary<int, CogMapData>>();
    /// <summary>
    /// Abilities keyed by their CardID string, the key that name-based lookups and the "ABILITY:"
    /// prefix refer to.
    /// </summary>
    private static Dictionary<string , Dictionary<int , CogAbilityData>> _abilityDataDict = new Dictionary<string, Dictionary<int, CogAbilityData>>();
	/// <summary>
	/// Same ability objects as the string-keyed cache but keyed by numeric content id; only Set
	/// fills this one, the asset-file loader does not.
	/// </summary>
	private static Dictionary<long , Dictionary<int , CogAbilityData>> _abilityDataByIdDict = new Dictionary<long, Dictionary<int, CogAbilityData>>();

	/// <summary>
	/// Campaigns and their levels, filled only by Set from types 17 and 18 and read back by the
	/// campaign methods near the end of the class.
	/// </summary>
	private static Dictionary<long , Dictionary<int, CogCampaignData>> _campaigns = new Dictionary<long, Dictionary<int, CogCampaignData>>();
	private static Dictionary<long , Dictionary<int, CogLevelData>> _campaignLevels = new Dictionary<long, Dictionary<int, CogLevelData>>();
    /// <summary>
    /// Tutorial levels keyed by the path under Data/Tutorials; null until GetTutorialData or
    /// GetSpecificTutorialData first runs.
    /// </summary>
    private static Dictionary<string, CogLevelData> _tutorialData;

	/// <summary>
	/// Post-decremented per fake card, so instance ids run -1000, -1001, -1002 and so on.
	/// </summary>
	private static int unrealizedSeed = -1000;
	
	/// <summary>
	/// Resets only the animation and card level caches; the revisioned content dictionaries and the
	/// tutorial cache keep their entries.
	/// </summary>
	public static void Clear()
	{
		_unitAnimationDataDict = new Dictionary<string, CogUnitAnimationData>();
		_cardLevelData = new Dictionary<int, CogCardLevelData>();
	}

	/// <summary>
	/// Checks unit, spell, component and avatar caches in that order; the component check goes
	/// through GetComponentData, which with a revision needs that exact revision and without one
	/// needs any stored revision.
	/// </summary>
	public static bool HasCardData(long id, int? revision = null)
	{
		if (HasUnitData(id, revision))
			return true;

		if (HasSpellData(id, revision))
			return true;

		if (GetComponentData(id, revision) != null)
			return true;

		if (HasAvatarData(id, revision))
			return true;

		return false;
	}

	/// <summary>
	/// Returns the first non-null hit in the order unit, spell, component, avatar, so an id present
	/// in more than one cache resolves to the earlier kind; the result is null when none has it.
	/// </summary>
	public static CogItemData GetCardData(long id, int? revision = null)
	{
		CogItemData ret = GetUnitData(id, revision);
		if (ret == null)
			ret = GetSpellData(id, revision);
		if (ret == null)
			ret = GetComponentData(id, revision);
		if (ret == null)
			ret = GetAvatarData(id, revision);

		return ret;
	}


	/// <summary>
	/// Without a revision, true if any revision is stored for the id; with one, only an exact
	/// revision match counts.
	/// </summary>
	public static bool HasSpellData(long id, int? revision = null)
	{
		if (_spellDataDict != null && _spellDataDict.ContainsKey(id))
		{
			if (revision == null && _spellDataDict[id].Count > 0)
				return true;

			if (revision != null && _spellDataDict[id].ContainsKey(revision.Value))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Without a revision this returns the highest stored key; for stored revisions {0, 3, 7} the
	/// scan leaves requestedRevision at 7. An explicit revision gets no fallback to another
	/// revision.
	/// </summary>
	public static CogSpellData GetSpellData(long id, int? revision = null)
	{
		if (_spellDataDict != null && _spellDataDict.ContainsKey(id))
		{
			// Starting at -1 lets any revision of 0 or above win the scan; an empty inner
			// dictionary leaves -1, which finds nothing and returns null.
			int requestedRevision = (revision != null) ? revision.Value : -1;

			if (revision == null)
			{
				foreach (KeyValuePair<int, CogSpellData> kvp in _spellDataDict[id])
				{
					if (kvp.Key > requestedRevision)
						requestedRevision = kvp.Key;
				}
			}

			if (_spellDataDict[id].ContainsKey(requestedRevision))
				return _spellDataDict[id][requestedRevision];
		}

		return null;
	}

	public static bool HasUnitData(long id, int? revision = null)
	{
		if (_unitDataDict != null && _unitDataDict.ContainsKey(id))
		{
			if (revision == null && _unitDataDict[id].Count > 0)
				return true;

			if (revision != null && _unitDataDict[id].ContainsKey(revision.Value))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Same revision selection as GetSpellData, but it also logs a warning when the id is missing a
	/// matching revision or the dictionary is null.
	/// </summary>
	public static CogUnitData GetUnitData(long id, int? revision = null)
	{
		if (_unitDataDict != null)
		{
			if (_unitDataDict.ContainsKey(id))
			{
				int requestedRevision = (revision != null) ? revision.Value : -1;

				if (revision == null)
				{
					foreach (KeyValuePair<int, CogUnitData> kvp in _unitDataDict[id])
					{
						if (kvp.Key > requestedRevision)
							requestedRevision = kvp.Key;
					}
				}

				if (_unitDataDict[id].ContainsKey(requestedRevision))
					return _unitDataDict[id][requestedRevision];

				// Concatenating a null revision prints nothing after the hash, so a
				// latest-revision miss for id 42 logs "No unit data found for 42#".
				Debug.LogWarning("No unit data found for " + id + "#" + revision);
			}
		}
		else
		{
			Debug.LogWarning("_unitDataDict is null");
		}

		

		return null;
	}

	/// <summary>
	/// Same selection rule as GetSpellData, applied to component data; absent ids return null
	/// without logging.
	/// </summary>
	public static CogComponentData GetComponentData(long id, int? revision = null)
	{
		if (_componentDataDict != null && _componentDataDict.ContainsKey(id))
		{
			int requestedRevision = (revision != null) ? revision.Value : -1;

			if (revision == null)
			{
				foreach (KeyValuePair<int, CogComponentData> kvp in _componentDataDict[id])
				{
					if (kvp.Key > requestedRevision)
						requestedRevision = kvp.Key;
				}
			}

			if (_componentDataDict[id].ContainsKey(requestedRevision))
				return _componentDataDict[id][requestedRevision];
		}

		return null;
	}

	public static bool HasAvatarData(long id, int? revision = null)
	{
		if (_avatarDataDict != null && _avatarDataDict.ContainsKey(id))
		{
			if (revision == null && _avatarDataDict[id].Count > 0)
				return true;

			if ( revision != null && _avatarDataDict[id].ContainsKey(revision.Value))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Same selection rule as GetSpellData, applied to avatar data.
	/// </summary>
	public static CogAvatarData GetAvatarData(long id, int? revision = null)
	{
		if (_avatarDataDict != null && _avatarDataDict.ContainsKey(id))
		{
			int requestedRevision = (revision != null) ? revision.Value : -1;

			if (revision == null)
			{
				foreach (KeyValuePair<int, CogAvatarData> kvp in _avatarDataDict[id])
				{
					if (kvp.Key > requestedRevision)
						requestedRevision = kvp.Key;
				}
			}

			if (_avatarDataDict[id].ContainsKey(requestedRevision))
				return _avatarDataDict[id][requestedRevision];
		}

		return null;
	}
	
	/// <summary>
	/// Numeric-id variant: checks the id-keyed ability cache, which only Set fills.
	/// </summary>
	public static bool HasAbilityData(long id, int? revision = null)
	{
		if (_abilityDataByIdDict != null && _abilityDataByIdDict.ContainsKey(id))
		{
			if (revision == null && _abilityDataByIdDict[id].Count > 0)
				return true;
			
			if ( revision != null && _abilityDataByIdDict[id].ContainsKey(revision.Value))
				return true;
		}
		return false;
	}
	/// <summary>
	/// String variant: id must be non-null because StartsWith is called on it once the cache
	/// exists.
	/// </summary>
	public static bool HasAbilityData(string id, int? revision = null)
	{
		if (_abilityDataDict != null )
		{
			// Keeps the text after the first colon, so "ABILITY:Fireball" is looked up as
			// "Fireball".
			if (id.StartsWith("ABILITY:"))
				id = id.Substring(id.IndexOf(':') + 1);

			if(_abilityDataDict.ContainsKey(id))
			{
				if (revision == null && _abilityDataDict[id].Count > 0)
					return true;
				
				if ( revision != null && _abilityDataDict[id].ContainsKey(revision.Value))
					return true;
			}
		}
		
		return false;
	}


	/// <summary>
	/// Same highest-revision rule as the other getters, against the id-keyed ability cache.
	/// </summary>
	public static CogAbilityData GetAbilityData(long id, int? revision = null)
	{
		if (_abilityDataByIdDict != null && _abilityDataByIdDict.ContainsKey(id))
		{
			int requestedRevision = (revision != null) ? revision.Value : -1;
			
			if (revision == null)
			{
				foreach (KeyValuePair<int, CogAbilityData> kvp in _abilityDataByIdDict[id])
				{
					if (kvp.Key > requestedRevision)
						requestedRevision = kvp.Key;
				}
			}
			
			if (_abilityDataByIdDict[id].ContainsKey(requestedRevision))
				return _abilityDataByIdDict[id][requestedRevision];
		}
		
		return null;
	}

	/// <summary>
	/// "None" short-circuits to null before any lookup or asset load.
	/// </summary>
	public static CogAbilityData GetAbilityData(string id, int? revision = null)
	{
		if (id == "None")
			return null;
		
		// Eight is the length of "ABILITY:", so the prefix is removed and "ABILITY:Fireball"
		// becomes "Fireball".
		if (id.StartsWith("ABILITY:"))
			id = id.Substring(8);
		
		if(_abilityDataDict != null)
		{
			if(_abilityDataDict.ContainsKey(id))
			{
				int requestedRevision = (revision != null) ? revision.Value : -1;

				if (revision == null)
				{
					foreach (KeyValuePair<int, CogAbilityData> kvp in _abilityDataDict[id])
					{
						if (kvp.Key > requestedRevision)
							requestedRevision = kvp.Key;
					}
				}

				if (_abilityDataDict[id].ContainsKey(requestedRevision))
					return _abilityDataDict[id][requestedRevision];
			}
			else if(!CogGameManager.Instance.OnlineGame)
			{
				// The asset loader caches the result under revision 0, so the next lookup for this
				// name hits the dictionary instead.
				return GetAbilityDataFromAssetFile(id);
			}
		}

		return null;
	}

	/// <summary>
	/// Same highest-revision rule as the other getters, applied to map data.
	/// </summary>
	public static CogMapData GetMapData(long id, int? revision = null)
	{
		if (_mapDataDict != null && _mapDataDict.ContainsKey(id))
		{
			int requestedRevision = (revision != null) ? revision.Value : -1;

			if (revision == null)
			{
				foreach (KeyValuePair<int, CogMapData> kvp in _mapDataDict[id])
				{
					if (kvp.Key > requestedRevision)
						requestedRevision = kvp.Key;
				}
			}

			if (_mapDataDict[id].ContainsKey(requestedRevision))
				return _mapDataDict[id][requestedRevision];
		}

		return null;
	}

	public static void FetchAndNotifyWhenComplete(MonoBehaviour parent, List<long> ids)
	{
		// Ids equal to 0 are dropped here with an error log before the request is built.
		List<CoreDataService.KeyAndRevision> contentRevisions = ConvertListToContentRevisions(ids);
		FetchAndNotifyWhenComplete(parent, contentRevisions);
	}
	public static void FetchAndNotifyWhenComplete(MonoBehaviour parent, List<string> ids)
	{
		List<CoreDataService.KeyAndRevision> contentRevisions = ConvertListToContentRevisions(ids);
		FetchAndNotifyWhenComplete(parent, contentRevisions);
	}

	public static void FetchAndNotifyWhenComplete(MonoBehaviour parent, List<CoreDataService.KeyAndRevision> contentRevisions)
	{
		// The coroutine belongs to parent, so it stops if that MonoBehaviour's object is destroyed
		// before the data arrives.
		parent.StartCoroutine(FetchAndNotifyWhenCompleteCoroutine(contentRevisions));
	}

	/// <summary>
	/// Sends a sync request, waits 0.5 seconds once, then re-checks every entry every 0.1 seconds;
	/// there is no timeout, so an entry that never resolves keeps the coroutine polling.
	/// </summary>
	static IEnumerator FetchAndNotifyWhenCompleteCoroutine(List<CoreDataService.KeyAndRevision> contentRevisions)
	{
		Fetch(contentRevisions);
		yield return new WaitForSeconds(0.5f);
		while(true)
		{
			bool loadedData = true;
			foreach (CoreDataService.KeyAndRevision card in contentRevisions)
			{
				int contentId = -1;
				if (card.contentId.HasValue)
					contentId = (int)card.contentId.Value;

				// -1 marks an entry with no numeric id; such entries can only be satisfied through
				// the name check below.
				if (contentId != -1)
				{
					CogItemData cardData = GetCardData(contentId);
					if (cardData != null)
					{
						continue;
					}

					CogMapData mapData = GetMapData(contentId);
					if (mapData != null)
					{
						continue;
					}
				}

				// A numeric entry that failed both card and map lookups still falls through here
				// and passes if it also carries a resolvable ability name.
				string contentName = card.name;
				if (!string.IsNullOrEmpty(contentName))
				{
					// GetAbilityData can load from asset files when the game is offline, so
					// offline name entries may resolve without any server reply.
					CogAbilityData abilityData = GetAbilityData(contentName);
					if (abilityData != null)
						continue;
				}

				// Any one unresolved entry keeps the loop going; the list is rechecked from the
				// start on the next pass.
				loadedData = false;


			}
			if (loadedData)
				break;
			
			yield return new WaitForSeconds(0.1f);
		}
		
		CogNotificationController.Instance.SendNotification("cogContentFetched");
	}

	public static void Fetch(List<long> ids)
	{
		List<CoreDataService.KeyAndRevision> contentRevisions = ConvertListToContentRevisions(ids);
		Fetch(contentRevisions);
	}

	/// <summary>
	/// Deduplicates the request and sends it as a sync request; revisions in the input are dropped,
	/// since each rebuilt entry carries only an id or only a name.
	/// </summary>
	public static void Fetch(List<CoreDataService.KeyAndRevision> contentRevisions)
	{
		// An empty list logs a warning and sends nothing.
		if (contentRevisions.Count == 0)
		{
			Debug.LogWarning("Request to fetch core data sent with 0 ids");
			return;
		}


		List<long> intIds = new List<long>();
		List<string> nameIds = new List<string>();

		foreach (CoreDataService.KeyAndRevision id in contentRevisions)
		{
			// Entries with a numeric id go to the id list even if they also carry a name; only
			// id-less entries contribute their name, which may itself be null.
			if (id.contentId != null)
			{
				// List.Contains is a linear scan, so deduplication cost grows with the square of
				// the request size.
				if (!intIds.Contains(id.contentId.Value))
				{
					intIds.Add(id.contentId.Value);
				}
			}
			else if(!nameIds.Contains(id.name))
			{
				nameIds.Add(id.name);
			}
		}

		
		List<CoreDataService.KeyAndRevision> keyRevisionAndRevisions = new List<CoreDataService.KeyAndRevision>();
		foreach (long i in intIds)
		{
			keyRevisionAndRevisions.Add(new CoreDataService.KeyAndRevision{contentId = i});
		}
		foreach (string s in nameIds)
		{
			keyRevisionAndRevisions.Add(new CoreDataService.KeyAndRevision{name = s});
		}
		
		// The difference is exactly the number of duplicates removed; for inputs [5, 5, "Fire"]
		// the request becomes [5, "Fire"] and "Pruned 1" is logged.
		if (contentRevisions.Count - keyRevisionAndRevisions.Count > 0)
		{
			Debug.LogWarning("Pruned " + (contentRevisions.Count - keyRevisionAndRevisions.Count) + " from sync request");
		}

		CoreDataService.SyncCoreDataRequest syncRequest = new CoreDataService.SyncCoreDataRequest();
		syncRequest.versionId = "1.0";
		syncRequest.keysAndRevisions = keyRevisionAndRevisions;
		
		// With no network controller instance the request is built and then discarded without a
		// log.
		if (CogNetworkController.Instance != null)
		{
			CogNetworkController.Instance.Send(syncRequest);
		}
	}

	/// <summary>
	/// Copies every type entry into typesAndRevisions as given, with no deduplication.
	/// </summary>
	public static void Fetch(List<CoreDataService.TypeAndRevision> typeAndRevisions)
	{
		if (typeAndRevisions.Count == 0)
		{
			Debug.LogWarning("Request to fetch core data sent with 0 ids");
			return;
		}

		CoreDataService.SyncCoreDataRequest syncRequest = new CoreDataService.SyncCoreDataRequest();
		syncRequest.versionId = "1.0";
		syncRequest.typesAndRevisions = new List<CoreDataService.TypeAndRevision>();
		foreach (CoreDataService.TypeAndRevision type in typeAndRevisions)
		{
			syncRequest.typesAndRevisions.Add(type);
		}
		
		if (CogNetworkController.Instance != null)
		{
			CogNetworkController.Instance.Send(syncRequest);
		}
	}

	public static void FetchSpecificVersionsAndNotifyWhenComplete(MonoBehaviour parent, Dictionary<long, int> contentRevisionDictionary)
	{
		List<CoreDataService.KeyAndRevision> contentRevisions = ConvertDictionaryToContentRevisions(contentRevisionDictionary);
		FetchSpecificVersionsAndNotifyWhenComplete(parent, contentRevisions);
	}
	public static void FetchSpecificVersionsAndNotifyWhenComplete(MonoBehaviour parent, Dictionary<string, int> contentRevisionDictionary)
	{
		List<CoreDataService.KeyAndRevision> contentRevisions = ConvertDictionaryToContentRevisions(contentRevisionDictionary);
		FetchSpecificVersionsAndNotifyWhenComplete(parent, contentRevisions);
	}
	/// <summary>
	/// The numeric dictionary must be non-null; the name dictionary is optional and skipped when
	/// null or empty.
	/// </summary>
	public static void FetchSpecificVersionsAndNotifyWhenComplete(MonoBehaviour parent, Dictionary<long, int> contentRevisionDictionary, Dictionary<string, int> contentRevisionByNameDictionary)
	{
		List<CoreDataService.KeyAndRevision> contentRevisions = ConvertDictionaryToContentRevisions(contentRevisionDictionary);
		if (contentRevisionByNameDictionary != null && contentRevisionByNameDictionary.Count > 0)
		{
			contentRevisions.AddRange(ConvertDictionaryToContentRevisions(contentRevisionByNameDictionary));
		}
		FetchSpecificVersionsAndNotifyWhenComplete(parent, contentRevisions);
	}
	
	/// <summary>
	/// Starts the exact-revision polling coroutine on parent, which owns its lifetime.
	/// </summary>
	public static void FetchSpecificVersionsAndNotifyWhenComplete(MonoBehaviour parent, List<CoreDataService.KeyAndRevision> contentRevisions)
	{
		parent.StartCoroutine(FetchSpecificVersionsAndNotifyWhenCompleteCoroutine(contentRevisions));
	}
	
	/// <summary>
	/// Unlike the plain fetch coroutine, this one starts polling immediately and checks exact
	/// revisions via the Has methods rather than any revision.
	/// </summary>
	static IEnumerator FetchSpecificVersionsAndNotifyWhenCompleteCoroutine(List<CoreDataService.KeyAndRevision> contentRevisions)
	{
		FetchSpecificVersions(contentRevisions);
		while(true)
		{
			bool loadedData = true;
			foreach (CoreDataService.KeyAndRevision card in contentRevisions)
			{
				int contentId = -1;
				if (card.contentId != null)
					contentId = (int)card.contentId.Value;

				if (contentId != -1)
				{
					// card.revision is passed as a concrete value, so only that exact revision
					// counts as loaded.
					if (HasCardData(contentId, card.revision)) 
						continue;

					// Map data is accepted only at the exact requested revision as well.
					CogMapData mapData = GetMapData(contentId, card.revision);
					if (mapData != null)
						continue;
				}

				string contentName = card.name;
				if (!string.IsNullOrEmpty(contentName) && HasAbilityData(contentName, card.revision))
					continue;

				// Entries with revision 0 or below never hold the loop; a request containing only
				// {id 12, revision 0} completes on the first pass.
				if (card.revision > 0)
					loadedData = false;
			}
			if (loadedData)
				break;
			
			yield return new WaitForSeconds(0.1f);
		}
		
		CogNotificationController.Instance.SendNotification("cogContentFetched");
	}

	public static void FetchSpecificVersions(Dictionary<long, int> contentRevisionDictionary)
	{
		List<CoreDataService.KeyAndRevision> contentRevisions = ConvertDictionaryToContentRevisions(contentRevisionDictionary);
		FetchSpecificVersions(contentRevisions);
	}
	/// <summary>
	/// Only the dictionary values are sent; the long keys are ignored, so each value must carry its
	/// own id or name.
	/// </summary>
	public static void FetchSpecificVersions(Dictionary<long, CoreDataService.KeyAndRevision> contentRevisionDictionary)
	{
		List<CoreDataService.KeyAndRevision> contentRevisions = new List<CoreDataService.KeyAndRevision>(contentRevisionDictionary.Count);
		foreach (var kvp in contentRevisionDictionary)
		{
			contentRevisions.Add(kvp.Value);
		}
		FetchSpecificVersions(contentRevisions);
	}
	/// <summary>
	/// Groups by id or name and then by revision, so only exact duplicate pairs are dropped; input
	/// [(5,2),(5,2),(5,3),("Fire",1)] becomes three entries and logs "Pruned 1". Sends a get
	/// request rather than a sync request.
	/// </summary>
	public static void FetchSpecificVersions(List<CoreDataService.KeyAndRevision> contentRevisions)
	{
		Dictionary<long, List<int>> contentIntegerIdsWithRevisions = new Dictionary<long, List<int>>();
		Dictionary<string, List<int>> contentStringIdsWithRevisions = new Dictionary<string, List<int>>();
		
		foreach (CoreDataService.KeyAndRevision kar in contentRevisions)
		{
			// As in Fetch, a numeric id takes priority over the name for grouping.
			if (kar.contentId != null)
			{
				if (!contentIntegerIdsWithRevisions.ContainsKey(kar.contentId.Value))
					contentIntegerIdsWithRevisions[kar.contentId.Value] = new List<int>();
				
				if (!contentIntegerIdsWithRevisions[kar.contentId.Value].Contains(kar.revision))
					contentIntegerIdsWithRevisions[kar.contentId.Value].Add(kar.revision);
			}
			else
			{
				if (!contentStringIdsWithRevisions.ContainsKey(kar.name))
					contentStringIdsWithRevisions[kar.name] = new List<int>();
				
				if (!contentStringIdsWithRevisions[kar.name].Contains(kar.revision))
					contentStringIdsWithRevisions[kar.name].Add(kar.revision);
			}
		}
		
		List<CoreDataService.KeyAndRevision> contentRevisionList = new List<CoreDataService.KeyAndRevision>();
		foreach (KeyValuePair<long, List<int>> kvp in contentIntegerIdsWithRevisions)
		{
			foreach (int revision in kvp.Value)
			{
				contentRevisionList.Add(new CoreDataService.KeyAndRevision
				                        {
					contentId = kvp.Key,
					revision = revision
				});
			}
		}
		foreach (KeyValuePair<string, List<int>> kvp in contentStringIdsWithRevisions)
		{
			foreach (int revision in kvp.Value)
			{
				contentRevisionList.Add(new CoreDataService.KeyAndRevision
				                        {
					name = kvp.Key,
					revision = revision
				});
			}
		}

        if (contentRevisions.Count - contentRevisionList.Count > 0)
        {
            Debug.LogWarning("Pruned " + (contentRevisions.Count - contentRevisionList.Count) + " from request");
        }
		

		// Uses GetCoreDataRequest, where Fetch uses SyncCoreDataRequest; both carry versionId
		// "1.0".
		CoreDataService.GetCoreDataRequest getRequest = new CoreDataService.GetCoreDataRequest();
		getRequest.versionId = "1.0";
		getRequest.keysAndRevisions = contentRevisionList;
		
		if (CogNetworkController.Instance != null)
		{
			CogNetworkController.Instance.Send(getRequest);
		}
	}
	
	/// <summary>
	/// Decodes one server content item and stores it under its content id and revision in the cache
	/// chosen by its runtime data type; a null item logs an error and returns.
	/// </summary>
	public static void Set(CoreDataService.VersionedContent version)
	{
		if (version == null)
		{
			Debug.LogError("Bad version data from server");
			return;
		}
		
		CogData d = null;

        string contentTypeStr = string.Empty;
        foreach (long id in version.contentTypeIds)
        {
            contentTypeStr += (id + " ");
        }

		// Type ids are tried in order; the first one whose decoded value lands in a storage branch
		// below stores it and returns, ending the method.
		foreach(long i in version.contentTypeIds)
		{
			// Type ids map to decoders: 1 hero, 2 soldier, 4/5/16 spell, 6/9 unit, 7 component, 8
			// ability, 12 map, 13 avatar, 17 campaign, 18 level; any other id leaves d as it was.
			switch((int)i)
			{
			case 1:
				d = CogUtil.Decode<CogHeroData>(version.asset);
				break;
			case 2:
				d = CogUtil.Decode<CogSoldierData>(version.asset);
				break;
			case 4:
			case 5:
            case 16:
				d = CogUtil.Decode<CogSpellData>(version.asset);
				break;
			// Case 6 has no body and falls into case 9, so both decode as CogUnitData.
			case 6:

			case 9:
                d = CogUtil.Decode<CogUnitData>(version.asset);
				break;
			case 7:
				d = CogUtil.Decode<CogComponentData>(version.asset);
				break;
			case 8:
				d = CogUtil.Decode<CogAbilityData>(version.asset);
				break;
            case 12:
                d = CogUtil.Decode<CogMapData>(version.asset);
                break;
            case 13:
                d = CogUtil.Decode<CogAvatarData>(version.asset);
                break;
			case 17:
				d = CogUtil.Decode<CogCampaignData>(version.asset);
				break;
			case 18:
				d = CogUtil.Decode<CogLevelData>(version.asset);
				break;
			}
			
			if (d != null)
			{
				// Server id and revision overwrite whatever the decoded asset held, so the
				// object's Revision always matches the key it is stored under.
				d.id = (int)version.contentId;
				d.Revision = version.revision;
				
				// Card data is routed by its CardType field, not by the type id that chose the
				// decoder; the value is stored via an as cast into the dictionary for that
				// CardType.
				if (d is CogItemData)
				{
					switch ((d as CogItemData).CardType)
					{
					case CogConstants.CardType.Unit:
					case CogConstants.CardType.Hero:
					case CogConstants.CardType.Totem:
					case CogConstants.CardType.Soldier:
					case CogConstants.CardType.Shrine:
                        if (!_unitDataDict.ContainsKey(version.contentId))
                            _unitDataDict[version.contentId] = new Dictionary<int, CogUnitData>();
                        _unitDataDict[version.contentId][version.revision] = d as CogUnitData;
						break;

					case CogConstants.CardType.Spell:
					case CogConstants.CardType.Enhancement:
					case CogConstants.CardType.Mine:
						if (!_spellDataDict.ContainsKey(version.contentId))
							_spellDataDict[version.contentId] = new Dictionary<int, CogSpellData>();
						_spellDataDict[version.contentId][version.revision] = d as CogSpellData;
						break;
						
					case CogConstants.CardType.Component:
						if (!_componentDataDict.ContainsKey(version.contentId))
							_componentDataDict[version.contentId] = new Dictionary<int, CogComponentData>();
						_componentDataDict[version.contentId][version.revision] = d as CogComponentData;
						break;
						
					case CogConstants.CardType.Avatar:
                        if (!_avatarDataDict.ContainsKey(version.contentId))
                            _avatarDataDict[version.contentId] = new Dictionary<int, CogAvatarData>();
						_avatarDataDict[version.contentId][version.revision] = d as CogAvatarData;
						break;
						
					default:
						Debug.LogError("Invalid card type");
						break;
					}
					// Returns even after the invalid card type error, so remaining type ids are
					// not tried.
					return;
				}
				else if (d is CogAbilityData)
				{
					// Abilities are stored twice, by CardID string and by numeric id, both under
					// the same revision, so name and id lookups see the same object.
					CogAbilityData ability = d as CogAbilityData;
					if (!_abilityDataDict.ContainsKey(ability.CardID))
						_abilityDataDict[ability.CardID] = new Dictionary<int, CogAbilityData>();
					_abilityDataDict[ability.CardID][version.revision] = d as CogAbilityData;

					if (!_abilityDataByIdDict.ContainsKey(ability.id))
						_abilityDataByIdDict[ability.id] = new Dictionary<int, CogAbilityData>();
					_abilityDataByIdDict[ability.id][version.revision] = d as CogAbilityData;
					return;
				}
				else if (d is CogMapData)
				{
					if (!_mapDataDict.ContainsKey(version.contentId))
						_mapDataDict[version.contentId] = new Dictionary<int, CogMapData>();
					_mapDataDict[version.contentId][version.revision] = d as CogMapData;
					return;
				}
				else if (d is CogCampaignData)
				{
					if (!_campaigns.ContainsKey(version.contentId))
						_campaigns[version.contentId] = new Dictionary<int, CogCampaignData>();
					_campaigns[version.contentId][version.revision] = d as CogCampaignData;
					return;
				}
				else if (d is CogLevelData)
				{
					if (!_campaignLevels.ContainsKey(version.contentId))
						_campaignLevels[version.contentId] = new Dictionary<int, CogLevelData>();
					_campaignLevels[version.contentId][version.revision] = d as CogLevelData;
					return;
				}
			}
		}
		
		// Reached only when nothing was stored, including when contentTypeIds is empty.
		bool containsAbilityData = false;
		foreach (long id in version.contentTypeIds)
		{
			if (id == 8)
				containsAbilityData = true;
		}
		// Non ability data is OK
		if (!containsAbilityData)
		{
			Debug.LogError("Can not set data for item " + version.contentId + " because it doesn't have valid asset data [" + version.asset + "] or it has bad contentTypeIds (" + version.contentTypeIds.Count + " types)");
		}

	}
	
	/// <summary>
	/// Returns a cached asset, or loads it from Data/UnitAnimations and caches it; null or empty
	/// names return null.
	/// </summary>
	public static CogUnitAnimationData GetUnitAnimationData( string unitAnimationName )
	{
		if( _unitAnimationDataDict == null )
		{
			_unitAnimationDataDict = new Dictionary<string, CogUnitAnimationData>( 10 );
		}
		
		if ( unitAnimationName == null || unitAnimationName.Length ==  0)
		{
			return null;
		}
		
		CogUnitAnimationData unitAnimationData = null;
		
		if( _unitAnimationDataDict.ContainsKey(unitAnimationName) )
		{
			unitAnimationData = _unitAnimationDataDict[ unitAnimationName ];
		}
		
		if( null == unitAnimationData )
		{
			unitAnimationData = (CogUnitAnimationData)Resources.Load("Data/UnitAnimations/" + unitAnimationName, typeof(CogUnitAnimationData));
			
			if( unitAnimationData != null )
			{
				_unitAnimationDataDict[ unitAnimationName ] = unitAnimationData;
			}
			else
			{
				// Failed loads are not cached, so every later call for the same name retries the
				// load and logs again.
				Debug.LogWarning("Failed to load animation data for '" + unitAnimationName + "'");
			}
		}
		
		return unitAnimationData;
	}
	
	/// <summary>
	/// Loads the card level asset once and then serves it from the cache, with the experience
	/// threshold overridden from server properties.
	/// </summary>
	public static CogCardLevelData GetCardLevelData( int level )
	{
		// SpecificCheck is here to handle the card level up from 10 -> 11 on the fusion menu
		if (level < 2 || level > 11)
		{
			return null;
		}

		if( _cardLevelData == null )
		{
			_cardLevelData = new Dictionary<int, CogCardLevelData>();
		}
		
		CogCardLevelData levelData = null;
		
		if( _cardLevelData.ContainsKey(level) )
		{
			levelData = _cardLevelData[ level ];
		}
		else
		{
			string levelDataPath = "Data/CardLevels/level_" + level;
			if (level == 11)
			{
				// for whatever reason, the elite card is named level_elite unlike the rest of the levels
				levelDataPath = "Data/CardLevels/level_elite";
			}

			CogCardLevelData loadedLevel = Resources.Load(levelDataPath) as CogCardLevelData;
			// Caching the result even when null means a missing asset is never retried and
			// UpdateCardLevelData runs only after the first successful load.
			_cardLevelData[level] = loadedLevel;
			levelData = loadedLevel;
			
			if( levelData != null )
			{
				UpdateCardLevelData(level);
			}
		}
		
		return levelData;
	}

	// NOTE: This must be called after CogServerPropertiesController is loaded
	public static void UpdateCardLevelData(int level)
	{
		string propertyName = "fusion.level2Experience";
		switch (level)
		{
			case 3: propertyName = "fusion.level3Experience"; break;
			case 4: propertyName = "fusion.level4Experience"; break;
			case 5: propertyName = "fusion.level5Experience"; break;
			case 6: propertyName = "fusion.level6Experience"; break;
			case 7: propertyName = "fusion.level7Experience"; break;
			case 8: propertyName = "fusion.level8Experience"; break;
			case 9: propertyName = "fusion.level9Experience"; break;
			case 10: propertyName = "fusion.level10Experience"; break;
			case 11: propertyName = "fusion.maximumExperience"; break;
		}

		// The property value is cast to string; an empty or absent value leaves
		// cumulativeExpNeeded as the asset had it.
		string serverProperties = (string)CogServerPropertiesController.Instance.GetValueForKey(propertyName);

		// Not present, return none
		if (!string.IsNullOrEmpty(serverProperties))
		{
			// The data is stored in the next level bracket as min and max, need min
			// which is the next level up bracket is what it takes to get TO that level
			// which means level 2 needs 0 total experience (starting level for all cards)
			// level 3 needs min experience of the level 3 experience bracket
			// etc ...
			int min = int.Parse(serverProperties.Split('-')[0]);
			_cardLevelData[level].cumulativeExpNeeded = min;
		}
	}
	
	public static List<CogData> GetDataForRarity(CogConstants.CardRarity rarity)
	{
		return GetDataForRarity(rarity, false);
	}
	/// <summary>
	/// First loads every .asset file under the Units and Spells project folders into the caches at
	/// revision 0, then scans the latest revision of every cached unit and spell.
	/// </summary>
	public static List<CogData> GetDataForRarity(CogConstants.CardRarity rarity, bool includeHeroes)
	{
		// Each unit file name is resolved by GetUnitDataFromAssetFile, which searches several
		// Resources folders for it.
		List<string> fileNames = CogUtil.GetFileNamesInDirectory("Assets/Resources/Data/Units", ".asset");
		foreach (string fileName in fileNames)
		{
			GetUnitDataFromAssetFile(fileName);
		}
		
		List<string> fileNames2 = CogUtil.GetFileNamesInDirectory("Assets/Resources/Data/Spells", ".asset");
		foreach (string fileName in fileNames2)
		{
			GetSpellDataFromAssetFile(fileName);
		}
		
		List<CogData> ret = new List<CogData>();
		foreach (KeyValuePair<long, Dictionary<int, CogUnitData>> kvp in _unitDataDict)
		{
			// Locate the latest revision
			int latestRevision = -1;
			foreach (KeyValuePair<int, CogUnitData> kvp2 in kvp.Value)
			{
				if (kvp2.Key > latestRevision)
					latestRevision = kvp2.Key;
			}

			// -1 means the inner dictionary was empty, so the id is skipped.
			if (latestRevision == -1)
				continue;

			CogUnitData unit = kvp.Value[latestRevision];
			if (unit.Rarity == rarity)
			{
				// Heroes are included only when includeHeroes is true; shrines are excluded in
				// every case.
				if (unit.CardType != CogConstants.CardType.Hero || includeHeroes)
				{
					if (unit.CardType != CogConstants.CardType.Shrine)
					{
						ret.Add(unit);
					}
				}
			}
		}
		
		foreach (KeyValuePair<long, Dictionary<int, CogSpellData>> kvp in _spellDataDict)
		{
			// Locate the latest revision
			int latestRevision = -1;
			foreach (KeyValuePair<int, CogSpellData> kvp2 in kvp.Value)
			{
				if (kvp2.Key > latestRevision)
					latestRevision = kvp2.Key;
			}
			
			if (latestRevision == -1)
				continue;
			
			CogSpellData spell = kvp.Value[latestRevision];
			if (spell.Rarity == rarity)
			{
				if (spell.CardType != CogConstants.CardType.Hero || includeHeroes)
				{
					if (spell.CardType != CogConstants.CardType.Shrine)
					{
						ret.Add(spell);
					}
				}
			}
		}
		return ret;
	}
	
	// ALLOWS BREAKING OUT OF LRP ISOLATE DATA SYSTEM FOR GAMEPLAY TESTING,
	// BUT IT IS IN NO WAY MEANT FOR CORE SYSTEM USE.
	public static CogSpellData GetSpellDataFromAssetFile(string fileName, object cardObject = null)
	{
		CogSpellData d = null;
		
		foreach (CogConstants.SpellType spellType in System.Enum.GetValues(typeof (CogConstants.SpellType)))
		{
			// Spell types other than Spells and Enhancements leave the folder null, which
			// concatenates as empty, so the path begins at the release set name.
			string spellTypeFolder = null;
			switch (spellType)
			{
			case CogConstants.SpellType.Spells:
				spellTypeFolder = "Data/Spells/";
				break;
			case CogConstants.SpellType.Enhancements:
				spellTypeFolder = "Data/Enhancements/";
				break;
			}
			
			foreach (CogConstants.ReleaseSet releaseSet in System.Enum.GetValues(typeof(CogConstants.ReleaseSet)))
			{
				foreach (CogConstants.Faction faction in System.Enum.GetValues(typeof(CogConstants.Faction)))
				{
					// Once an asset is found, or one was passed in, no more loads happen, but the
					// loops still run to the end.
					if (cardObject == null)
						cardObject = Resources.Load(spellTypeFolder + releaseSet + "/" + faction + "/" + fileName, typeof(CogSpellData));
					d = cardObject as CogSpellData;
				}
			}
		}
		
		if (d != null)
		{
			if (d.id > 0)
			{
				if (!_spellDataDict.ContainsKey(d.id))
					_spellDataDict[d.id] = new Dictionary<int, CogSpellData>();
				_spellDataDict[d.id][0] = d as CogSpellData;
			}
		}
		else
		{
			Debug.LogWarning("Failed to load asset '" + fileName + "'");
		}
		
		return d;
	}
	
	// ALLOWS BREAKING OUT OF LRP ISOLATE DATA SYSTEM FOR GAMEPLAY TESTING,
	// BUT IT IS IN NO WAY MEANT FOR CORE SYSTEM USE.
	public static CogUnitData GetUnitDataFromAssetFile(string fileName, object cardObject = null)
	{
		CogUnitData d = null;
		
		if (cardObject == null)
		{
			// Heroes are loaded as CogHeroData but read back through an as cast to CogUnitData.
			cardObject = Resources.Load("Data/Heroes/" + fileName, typeof(CogHeroData));
			d = cardObject as CogUnitData;
		}

		if (cardObject == null)
		{
			cardObject = Resources.Load("Data/Shrines/" + fileName, typeof(CogUnitData));
			d = cardObject as CogUnitData;
		}
		
		foreach (CogConstants.UnitType unitType in System.Enum.GetValues(typeof (CogConstants.UnitType)))
		{
			string unitTypeFolder = null;
			switch (unitType)
			{
			case CogConstants.UnitType.Soldiers:
				unitTypeFolder = "Data/Soldiers/";
				break;
			case CogConstants.UnitType.Totems:
				unitTypeFolder = "Data/Totems/";
				break;
			}
			
			foreach (CogConstants.ReleaseSet releaseSet in System.Enum.GetValues(typeof(CogConstants.ReleaseSet)))
			{
				foreach (CogConstants.Faction faction in System.Enum.GetValues(typeof(CogConstants.Faction)))
				{
					if (cardObject == null)
						cardObject = Resources.Load(unitTypeFolder + releaseSet + "/" + faction + "/" + fileName, typeof(CogUnitData));
					d = cardObject as CogUnitData;
				}
			}
		}

		if (d != null)
		{
			if (d.id > 0)
			{
				if (!_unitDataDict.ContainsKey(d.id))
					_unitDataDict[d.id] = new Dictionary<int, CogUnitData>();
				_unitDataDict[d.id][0] = d as CogUnitData;
			}
		}
		else
		{
			Debug.LogWarning("Failed to load asset '" + fileName + "'");
		}
		
		return d;
	}
	
	// ALLOWS BREAKING OUT OF LRP ISOLATE DATA SYSTEM FOR GAMEPLAY TESTING,
	// BUT IT IS IN NO WAY MEANT FOR CORE SYSTEM USE.
	public static CogAbilityData GetAbilityDataFromAssetFile(string fileName, object cardObject = null)
	{
		// Searches Data/Abilities under each release set; a found asset with id above 0 is cached
		// by CardID at revision 0, but not in the numeric-id ability cache.
		CogAbilityData d = null;
		
		foreach (CogConstants.ReleaseSet releaseSet in System.Enum.GetValues(typeof(CogConstants.ReleaseSet)))
		{
			if (cardObject == null)
				cardObject = Resources.Load("Data/Abilities/" + releaseSet + "/" + fileName, typeof(CogAbilityData));
			// A direct cast is used here rather than as, so a passed-in object of another type
			// throws instead of yielding null.
			d = (CogAbilityData)cardObject;
		}
		
		if (d != null)
		{
			if (d.id > 0)
			{
				if (!_abilityDataDict.ContainsKey(d.CardID))
					_abilityDataDict[d.CardID] = new Dictionary<int, CogAbilityData>();
				_abilityDataDict[d.CardID][0] = d as CogAbilityData;
			}
		}
		else
		{
			Debug.LogWarning("Failed to load asset '" + fileName + "'");
		}
		
		return d;
	}

	/// <summary>
	/// Returns null rather than an empty list when no campaigns are cached; otherwise the latest
	/// revision of each campaign, sorted by the element type's default comparison.
	/// </summary>
	public static List<CogCampaignData> GetCampaigns()
	{
		List<CogCampaignData> campaignsForReturn = new List<CogCampaignData> ();

		// If no data just dump null
		if (_campaigns == null || _campaigns.Keys.Count == 0)
			return null;

		foreach (Dictionary<int , CogCampaignData> versionDictionary in _campaigns.Values)
		{
			// Locate the latest revision
			int latestRevision = -1;
			foreach (int i in versionDictionary.Keys)
			{
				if (i > latestRevision)
					latestRevision = i;
			}
			
			if (versionDictionary.ContainsKey(latestRevision))
			{
				campaignsForReturn.Add(versionDictionary[latestRevision]);
			}
		}

		campaignsForReturn.Sort();

		return campaignsForReturn;
	}

	/// <summary>
	/// Keeps the entry with the highest key by comparing keys to the stored object's Revision,
	/// which Set keeps equal to the key; returns null for an unknown id.
	/// </summary>
	public static CogCampaignData GetCampaign(long id)
	{
		CogCampaignData bestVersion = null;
		
		if (_campaigns.ContainsKey(id))
		{
			foreach (KeyValuePair<int, CogCampaignData> kvp in _campaigns[id])
			{
				if (bestVersion == null || kvp.Key > bestVersion.Revision)
				{
					bestVersion = kvp.Value;
				}
			}
		}
		
		return bestVersion;
	}

	/// <summary>
	/// Resolves each level id in the campaign to its highest-revision cached level; ids not in the
	/// cache are skipped without a log, then the result is sorted.
	/// </summary>
	public static List<CogLevelData> GetLevelsForCampaign(CogCampaignData campaign)
	{
		List<CogLevelData> levelsForReturn = new List<CogLevelData> ();
		foreach (long levelId in campaign.LevelIds)
		{
			if (_campaignLevels.ContainsKey(levelId))
			{
				Dictionary<int , CogLevelData> levelDictionary = _campaignLevels[levelId];
				CogLevelData bestVersion = null;
				
				foreach (CogLevelData level in levelDictionary.Values)
				{
					if (bestVersion == null || level.Revision > bestVersion.Revision)
					{
						bestVersion = level;
					}
				}
				
				levelsForReturn.Add(bestVersion);
			}
		}
		
		levelsForReturn.Sort();
		return levelsForReturn;
	}

	/// <summary>
	/// Same highest-revision selection as GetCampaign, applied to cached levels.
	/// </summary>
	public static CogLevelData GetLevel(long id)
	{
		CogLevelData bestVersion = null;
		
		if (_campaignLevels.ContainsKey(id))
		{
			foreach (KeyValuePair<int, CogLevelData> kvp in _campaignLevels[id])
			{
				if (bestVersion == null || kvp.Key > bestVersion.Revision)
				{
					bestVersion = kvp.Value;
				}
			}
		}
		
		return bestVersion;
	}
	
	/// <summary>
	/// The first call reads TutorialRegistry and loads every scenario it lists; once _tutorialData
	/// exists, including when GetSpecificTutorialData created it, the registry is not read again
	/// and only cached entries are returned.
	/// </summary>
	public static List<CogLevelData> GetTutorialData()
	{
		List<CogLevelData> result = new List<CogLevelData>();
		if (_tutorialData == null)
		{
			_tutorialData = new Dictionary<string, CogLevelData>();
			CogScenarioRegistry registry = Resources.Load("Data/Tutorials/TutorialRegistry") as CogScenarioRegistry;
			foreach (string path in registry.ScenarioData)
			{
				CogLevelData loadedData = Resources.Load("Data/Tutorials/" + path) as CogLevelData;
				// Null loads are added too, so the first result can contain nulls that also stay
				// in the cache.
				result.Add(loadedData);
				_tutorialData[path] = loadedData;
			}
		}
		else
		{
			result.AddRange(_tutorialData.Values);
		}
		result.Sort();
		return result;
	}

	/// <summary>
	/// A cached null entry is treated as a miss, so the load is attempted again on each call until
	/// it succeeds.
	/// </summary>
	public static CogLevelData GetSpecificTutorialData(string name)
	{
		if (_tutorialData != null && _tutorialData.ContainsKey(name) && _tutorialData[name] != null)
		{
			return _tutorialData[name];
		}

		if (_tutorialData == null)
		{
			_tutorialData = new Dictionary<string, CogLevelData>();
		}

		CogLevelData loadedData = Resources.Load("Data/Tutorials/" + name) as CogLevelData;
		_tutorialData[name] = loadedData;

		return loadedData;
	}
	
	
	public static bool CardIdIsUnit(int cardId)
	{
		// True only when the latest-revision card data for this id is a CogUnitData; unknown ids
		// return false.
		return GetCardData(cardId) is CogUnitData;
	}
	
	// OFFLINE TUTORIAL FAKE CARDS
	public static CogCardInstance CreateUnrealizedCogCardInstance(CogItemData data)
	{
		// Each call consumes the next negative id from unrealizedSeed, so fake instances never
		// reuse an id within a session.
		return CreateUnrealizedCogCardInstance(data, unrealizedSeed--);
	}
	
	public static CogCardInstance CreateUnrealizedCogCardInstance(CogItemData data, int instanceId)
	{
		// Only data.id is taken from the card data, and the instance always starts in the InDeck
		// state.
		return new CogCardInstance(data.id, instanceId, CogCardInstance.CardState.InDeck);
	}

	/// <summary>
	/// Wraps each non-zero id in a request entry without a revision; zero ids are logged as errors
	/// and skipped.
	/// </summary>
	private static List<CoreDataService.KeyAndRevision> ConvertListToContentRevisions(List<long> contentIds)
	{
		List<CoreDataService.KeyAndRevision> contentRevisions = new List<CoreDataService.KeyAndRevision>(contentIds.Count);
		foreach (long contentId in contentIds)
		{
			if (contentId != 0)
			{
				CoreDataService.KeyAndRevision kar = new CoreDataService.KeyAndRevision
					{
					contentId = contentId
				};
				contentRevisions.Add(kar);
			}
			else
			{
				Debug.LogError("Fetch attempting to fetch content id 0. Invalid.");
			}
		}
		return contentRevisions;
	}
	/// <summary>
	/// Names are wrapped as given, with no filtering of null or empty strings.
	/// </summary>
	private static List<CoreDataService.KeyAndRevision> ConvertListToContentRevisions(List<string> contentIds)
	{
		List<CoreDataService.KeyAndRevision> contentRevisions = new List<CoreDataService.KeyAndRevision>(contentIds.Count);
		foreach (string contentName in contentIds)
		{
			CoreDataService.KeyAndRevision kar = new CoreDataService.KeyAndRevision
			{
				name = contentName
			};
			contentRevisions.Add(kar);
		}
		return contentRevisions;
	}
	
	/// <summary>
	/// Carries each id and its revision into a request entry; FetchSpecificVersions later removes
	/// duplicate pairs.
	/// </summary>
	private static List<CoreDataService.KeyAndRevision> ConvertDictionaryToContentRevisions(Dictionary<long, int> contentRevisionDictionary)
	{
		List<CoreDataService.KeyAndRevision> contentRevisions = new List<CoreDataService.KeyAndRevision>(contentRevisionDictionary.Count);
		foreach (var kvp in contentRevisionDictionary)
		{
			CoreDataService.KeyAndRevision kar = new CoreDataService.KeyAndRevision
			{
				contentId = kvp.Key,
				revision = kvp.Value
			};
			contentRevisions.Add(kar);
		}
		
		return contentRevisions;
	}
	private static List<CoreDataService.KeyAndRevision> ConvertDictionaryToContentRevisions(Dictionary<string, int> contentRevisionDictionary)
	{
		List<CoreDataService.KeyAndRevision> contentRevisions = new List<CoreDataService.KeyAndRevision>(contentRevisionDictionary.Count);
		foreach (var kvp in contentRevisionDictionary)
		{
			CoreDataService.KeyAndRevision kar = new CoreDataService.KeyAndRevision
			{
				name = kvp.Key,
				revision = kvp.Value
			};
			contentRevisions.Add(kar);
		}
		
		return contentRevisions;
	}
}
