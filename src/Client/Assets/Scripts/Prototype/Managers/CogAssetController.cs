/*
 * Loads, caches and pools the client's art and game-logic assets for cards and units. One
 * MonoBehaviour instance, reached through Instance, keeps a dictionary per asset type: texture
 * atlases, animation prefabs, deck icons, music and avatars. These are filled from Resources.Load
 * or by AddAsset, which receives objects loaded elsewhere. AssetRequiresAssetBundle checks those
 * dictionaries, so the RegisterAssetsFor* methods request only missing bundles through
 * CogAssetBundleController and raise AssetsBeingLoaded for each request; AddAsset lowers it again.
 * Unit objects are pooled per unit id through Spawn and Despawn, animation instances per prefab
 * name, and runtime sprite collections are reference-counted per path. Awake creates every
 * collection, so it must run before any instance member is used.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Object = UnityEngine.Object;

public class CogAssetController : CogMonoBehaviour {

	/// <summary>
	/// Read only in Awake: when playing inside the editor with UseAssetBundles still true,
	/// UseAssetBundles is replaced by this value. Left false, editor play loads everything through
	/// Resources.
	/// </summary>
	public static bool UseAssetBundlesInEditor = false;
	/// <summary>
	/// When true, LoadGameLogicPrefab(CogAbilityData) decodes an ability's SerializedAbility string
	/// instead of searching the GameLogic resource folders. The decode happens only when that
	/// string is non-empty.
	/// </summary>
	public static bool UseSerializedAbilityFromData = false;
	/// <summary>
	/// Editor counterpart of UseSerializedAbilityFromData, copied over it in Awake under the same
	/// condition as UseAssetBundlesInEditor.
	/// </summary>
	public static bool UseSerializedAbilityFromDataInEditor = false;
	
	/// <summary>
	/// Set in Awake, so it is null before the first instance wakes, and a later instance replaces
	/// an earlier one.
	/// </summary>
	private static CogAssetController _instance;
	
	/// <summary>
	/// Keyed by atlas name only, the last path segment, not by full path. So "Units/A/atlas/x" and
	/// "Units/B/atlas/x" share one entry, and whichever loads first is returned for both.
	/// </summary>
	private Dictionary<string, SmoothMoves.TextureAtlas> _atlasDictionary; //stores unity resources that get loaded from the local project with Resources.Load
	/// <summary>
	/// Holds prefabs, not instances, keyed by prefab name; CreateAnimationsForPool polls this
	/// dictionary while waiting for a bundle to deliver a prefab.
	/// </summary>
	private Dictionary<string, UnityEngine.Object> _animationDictionary;
	/// <summary>
	/// Both deck-icon dictionaries are keyed by the full item path built in the Register methods,
	/// such as "deck_icons/unit_deck_icons/&lt;faction lower-case&gt;/&lt;CardID&gt;". HasDeckIcon
	/// and LoadDeckIconSpriteFromAssetBundle must be given that same string.
	/// </summary>
	private Dictionary<string, Texture2D> _deckIconDictionary;
	private Dictionary<string, Texture2D> _largeDeckIconDictionary;
	/// <summary>
	/// Keyed by the bare clip name, not its path, matching the item name RegisterMusicAsset passes
	/// and the last segment GetMusicAsset extracts.
	/// </summary>
	private Dictionary<string, AudioClip> _musicDictionary;
	/// <summary>
	/// Keyed by "Avatars/&lt;name&gt;", the item path RegisterAvatarAsset requests and
	/// LoadAvatarSpriteFromAssetBundle looks up.
	/// </summary>
	private Dictionary<string, Texture2D> _avatarDictionary;
	
	//prefab cache
	Object _heroPrefab;
	/// <summary>
	/// These cached prefabs and _heroPrefab stay null until PreloadUnitPrefabs runs. Until then
	/// Spawn returns null for any unit without a CustomPrefab.
	/// </summary>
	Object _soldierPrefab;
	Object _totemPrefab;
	Object _shrinePrefab;
	
	//pooling
	private Dictionary<long, List<GameObject>> _prefabPool;
	/// <summary>
	/// Idle animation instances, keyed by animation prefab name, with their renderers disabled.
	/// Fetching takes from the front of a list and returning appends to the end. _prefabPool above
	/// holds unit objects keyed by unit data id.
	/// </summary>
	private Dictionary<string, List<GameObject>> _unitAnimationPool;
	/// <summary>
	/// Consulted only by AssetRequiresAssetBundle when no item name is given: a bundle name found
	/// here is treated as already requested.
	/// </summary>
	private List<string> _loadingAssetBundles;
	private int _assetBundlesDownloading;
	
	/// <summary>
	/// Maps a GameObject's Unity instance id to the unit data id it was spawned for. Spawn writes
	/// it and Despawn reads it to choose the pool. The entry stays after the object is pooled and
	/// is overwritten when the object is spawned again.
	/// </summary>
	Dictionary<int, long> _objectMap;
	
	
	/// <summary>
	/// A dictionary of currently loaded sprite collections.
	/// The key is the path of the texture that was loaded.
	/// </summary>
	Dictionary<string, tk2dSpriteCollectionData> _spriteCollections;

	/// <summary>
	/// Reference counts of currently loaded sprite collections.
	/// The key is the path of the texture that was loaded.
	/// </summary>
	Dictionary<string, int> _spriteCollectionReferenceCounts;

	#region Singleton
	/// <summary>
	/// Beyond allocating the caches, Awake applies the editor overrides. Each override runs only
	/// while playing in the editor and only if the runtime flag is still true. Example:
	/// UseAssetBundles true and UseAssetBundlesInEditor false gives false after Awake. Because the
	/// flags are static, a second Awake in the same run sees the already overridden value.
	/// </summary>
	protected override void Awake () {
		base.Awake();
		_instance = this;

		_atlasDictionary = new Dictionary<string, SmoothMoves.TextureAtlas>();
		_animationDictionary = new Dictionary<string, Object>();
		_deckIconDictionary = new Dictionary<string, Texture2D>();
		_largeDeckIconDictionary = new Dictionary<string, Texture2D>();
		_musicDictionary = new Dictionary<string, AudioClip>();
		_avatarDictionary = new Dictionary<string, Texture2D>();
		_objectMap = new Dictionary<int, long>();
		_loadingAssetBundles = new List<string>();
		
		_prefabPool = new Dictionary<long, List<GameObject>>();
		_unitAnimationPool = new Dictionary<string, List<GameObject>>();
		
		_spriteCollections = new Dictionary<string, tk2dSpriteCollectionData>();
		_spriteCollectionReferenceCounts = new Dictionary<string, int>();
		
		if (Application.isPlaying && Application.isEditor && UseAssetBundles){
			UseAssetBundles = UseAssetBundlesInEditor;
		}
		
		if (Application.isPlaying && Application.isEditor && UseSerializedAbilityFromData){
			UseSerializedAbilityFromData = UseSerializedAbilityFromDataInEditor;
		}
	}
	/// <summary>
	/// Returns whatever instance last ran Awake; no instance is created on demand.
	/// </summary>
	public static CogAssetController Instance {
		get {
			return _instance;
		}
	}
	
	/// <summary>
	/// The main switch: when true, Register methods request bundles and wait for AddAsset. When
	/// false, they load straight from Resources, synchronously.
	/// </summary>
	public static bool UseAssetBundles = true;
	public static bool UseFallbackLoadingOfResourcesFromLocalDrive = true;

	#endregion

	/// <summary>
	/// Count of loads still outstanding. Each bundle request and each queued pooled animation adds
	/// one; AddAsset and each finished pooled instance subtract one. It returns to its earlier
	/// value only if every request is answered by exactly one AddAsset call.
	/// </summary>
	public int AssetsBeingLoaded {get;set;}


	/// <summary>
	/// Tops up the animation pool for every soldier in a deck to the number of soldiers sharing
	/// that animation, adding at most maxPrefabsPerAnimation per call. It returns the number of
	/// instances queued; they are created later, frame by frame, by CreateAnimationsForPool.
	/// </summary>
	public int CreatePooledUnitAnimationsBasedOnDeck(List<CogCardInstance> deck, int maxPrefabsPerAnimation){
		int pooled = 0;
		Dictionary<string, int> animationCounts = new Dictionary<string, int>();
		foreach (CogCardInstance card in deck){
			// Cards without data are skipped. Only soldiers are counted, so heroes, spells and
			// other card types never add to these pools here.
			if (card.CardData == null) continue;
			
			//ignore everything else and only pool soldiers
			if (card.CardData.CardType != CogConstants.CardType.Soldier) continue;
			CogUnitData unitData = card.CardData as CogUnitData;
			
			CogUnitAnimationData animationData = CogDataManager.GetUnitAnimationData(unitData.AnimationName);
			
			string animationKey;
			// Flying soldiers are counted under their flying prefab name, so a deck mixing flying
			// and ground soldiers of one animation fills two separate pools.
			if (unitData.MovementType == CogConstants.MovementType.Fly) animationKey = animationData.FlyingAnimationPrefabName;
			else animationKey = animationData.AnimationPrefabName;
			
			if (!animationCounts.ContainsKey(animationKey)) animationCounts[animationKey] = 0;
			animationCounts[animationKey]++;
		}
		
		//NOTE: for optimization we won't remove entries that are no longer in this deck
		
		List<string> animationsToLoad = new List<string>();
		foreach (KeyValuePair<string,int> kvp in animationCounts){
			
			// The empty list is created here so the count below can be read. It stays even if
			// nothing gets queued for it.
			if (!_unitAnimationPool.ContainsKey(kvp.Key)) _unitAnimationPool[kvp.Key] = new List<GameObject>();
			// Example: three soldiers share one key, the pool holds one instance and
			// maxPrefabsPerAnimation is 2, so min(3 - 1, 2) = 2 instances are queued. If the pool
			// already holds more than the deck needs, the outer Max keeps the result at 0.
			int numToLoad = Math.Max(0, Math.Min(kvp.Value - _unitAnimationPool[kvp.Key].Count, maxPrefabsPerAnimation));
			if (numToLoad > 0){
				for (int i = 0; i < numToLoad; i++){
					pooled++;
					animationsToLoad.Add(kvp.Key);
				}
			}
		}
		
		// The coroutine starts only when something is queued, so a deck already fully pooled
		// starts none.
		if (animationsToLoad.Count > 0){
			StartCoroutine(CreateAnimationsForPool(animationsToLoad));
		}

		return pooled;
	}

	/// <summary>
	/// Queues one pooled instance per unit id that passes the checks below, so repeated ids queue
	/// repeated instances. Unlike the deck variant it accepts heroes as well as soldiers. With
	/// cardAnimations set it pools the card display prefabs instead of the in-game ones.
	/// </summary>
	public int CreatePooledUnitAnimations(List<long> unitIDs, int maxPrefabsPerAnimation = 99, bool cardAnimations = false){
		int pooled = 0;
		List<string> animationsToLoad = new List<string>();
		foreach (int unitID in unitIDs){
			CogUnitData unitData = CogDataManager.GetUnitData(unitID);
			
			if (unitData == null) continue;
			
			//only pool soldiers and heroes
			if (unitData.CardType != CogConstants.CardType.Hero && unitData.CardType != CogConstants.CardType.Soldier) continue;
			
			CogUnitAnimationData animationData = CogDataManager.GetUnitAnimationData(unitData.AnimationName);
			// Unknown animation data only logs a warning and skips the id, so the return value
			// counts only ids that were queued.
			if (animationData == null) {
				UnityEngine.Debug.LogWarning("Could not load animation data '"+unitData.AnimationName+"' for "+unitID);
				continue;
			}
			
			string animationKey;
			// The card and in-game prefab names may differ or be equal; equal names feed one
			// shared pool.
			if (cardAnimations){
				if (unitData.MovementType == CogConstants.MovementType.Fly) animationKey = animationData.CardFlyingAnimationPrefabName;
				else animationKey = animationData.CardAnimationPrefabName;
			} else {
				if (unitData.MovementType == CogConstants.MovementType.Fly) animationKey = animationData.FlyingAnimationPrefabName;
				else animationKey = animationData.AnimationPrefabName;
			}
			//if the pool doesn't already exist go ahead and load the animations
			if (!_unitAnimationPool.ContainsKey(animationKey) || _unitAnimationPool[animationKey].Count < maxPrefabsPerAnimation){
				// The check reads the pool's current size, which the loads queued in this call
				// have not yet changed. Example: five ids sharing an empty pool with
				// maxPrefabsPerAnimation 2 queue five instances, not two.
				animationsToLoad.Add(animationKey);
				pooled++;
			}
		}
		
		// Unlike the deck variant, the coroutine starts even for an empty list; it then adds
		// nothing to AssetsBeingLoaded and ends at once.
		StartCoroutine(CreateAnimationsForPool(animationsToLoad));
		return pooled;
	}

	/// <summary>
	/// The whole batch is added to AssetsBeingLoaded up front and taken off one by one, so the
	/// counter covers instances not yet built. Each item waits one frame before and 0.1 s after its
	/// instantiation, spreading the cost across frames. In bundle mode the loop polls every 0.1 s
	/// until AddAsset has stored the prefab, so a bundle that never arrives stalls this coroutine
	/// and every item after it.
	/// </summary>
	private IEnumerator CreateAnimationsForPool(List<string> animationsToLoad){
		AssetsBeingLoaded+= animationsToLoad.Count;
		foreach (string animationToLoad in animationsToLoad){
			
			yield return 1;
			if (UseAssetBundles){
				// A missing prefab triggers its own bundle request with a separate increment,
				// which AddAsset later balances.
				if (AssetRequiresAssetBundle(animationToLoad, CogAssetManifest.AssetType.UnitAnimations)){
					AssetsBeingLoaded++;
					CogAssetBundleController.Instance.RetrieveAssetBundle(animationToLoad, "Units/Prefabs/"+animationToLoad, CogAssetManifest.AssetType.UnitAnimations);
				}
				while (!_animationDictionary.ContainsKey(animationToLoad)){
					yield return new WaitForSeconds(.1f);
				}
			}
			
			// Goes through Instance rather than this, so the prefab comes from the singleton's
			// cache. In bundle mode the polling above has already put it there; otherwise it is
			// loaded from Resources under "Units/Prefabs/<name>".
			Object animationObject = Instance.GetAnimationPrefab(animationToLoad, "Units/Prefabs/"+animationToLoad);
			
			// Pooled instances are tagged "Animation" and hidden. GetAnimationFromPool turns the
			// renderer back on when it hands one out.
			GameObject instantiatedAnimation = (GameObject)Instantiate(animationObject);
			instantiatedAnimation.tag = "Animation";
			instantiatedAnimation.renderer.enabled = false;
			
			if (!_unitAnimationPool.ContainsKey(animationToLoad)) _unitAnimationPool[animationToLoad] = new List<GameObject>();
			_unitAnimationPool[animationToLoad].Add(instantiatedAnimation);
			
			AssetsBeingLoaded--;
			// One notification per finished instance lets listeners track progress against
			// AssetsBeingLoaded.
			CogNotificationController.Instance.SendNotification("ASSET_LOADED");
			yield return new WaitForSeconds(.1f);
		}
	}
	
	/// <summary>
	/// Hands out the oldest pooled instance with its renderer re-enabled. If the pool is empty or
	/// missing, it loads and instantiates a new object synchronously and logs how long that took.
	/// Such a fresh object keeps the prefab's renderer state and can still go back through
	/// ReturnAnimationToPool.
	/// </summary>
	public GameObject GetAnimationFromPool(string animationToLoad){
		if (_unitAnimationPool.ContainsKey(animationToLoad) && _unitAnimationPool[animationToLoad].Count > 0){
			UnityEngine.Debug.LogWarning("Fetched "+animationToLoad+" from pool.");
			GameObject pooledAnimation = _unitAnimationPool[animationToLoad][0];
			_unitAnimationPool[animationToLoad].RemoveAt(0);
			pooledAnimation.renderer.enabled = true;
			return pooledAnimation;
		}
		
		//otherwise load it up now!
		float startTime = Time.realtimeSinceStartup;
		// Takes the prefab from _animationDictionary if cached, else from Resources. With bundles
		// on and the prefab not yet delivered, this load can return null and Instantiate then
		// fails.
		Object animationObject = GetAnimationPrefab(animationToLoad, "Units/Prefabs/"+animationToLoad);
		GameObject instantiatedAnimation = (GameObject)Instantiate(animationObject);
		instantiatedAnimation.tag = "Animation";
		
		UnityEngine.Debug.LogWarning("Loaded "+animationToLoad+" at time (took "+(Time.realtimeSinceStartup-startTime)+"s)");
		return instantiatedAnimation;
	}
	

	
	public int CreatePooledAssetsForAbility(CogAbilityData abilityData){
		return CreatePooledAssetsForAbility(abilityData.FilePath);
	}
	public int CreatePooledAssetsForAbility(CogSpellData spellData){
		return CreatePooledAssetsForAbility(spellData.FilePath);
	}
	/// <summary>
	/// LoadGameLogicPrefab returns a fresh instance. The method asks that temporary object's
	/// ability components what to pool and then destroys it, so each call costs one instantiate and
	/// one destroy.
	/// </summary>
	public int CreatePooledAssetsForAbility(string prefabPath){
		
		GameObject abilityObject = LoadGameLogicPrefab(prefabPath);
		if (abilityObject == null) {
			UnityEngine.Debug.LogError("Ability prefab does not exist ("+prefabPath+")");
			return 0;
		}
		
		int pooled = CreatePooledAssetsForAbility(abilityObject);
		
		GameObject.DestroyObject(abilityObject);
		return pooled;
	}
	
	/// <summary>
	/// Sums CreateRequiredPooledAssets over every CogAbilityFunction on the object; components
	/// decide for themselves what they pool.
	/// </summary>
	public int CreatePooledAssetsForAbility(GameObject abilityObject){
		if (abilityObject == null) return 0;
		
		int pooled = 0;
		CogAbilityFunction[] abilities = abilityObject.GetComponents<CogAbilityFunction>();
		if (abilities != null){
			foreach (CogAbilityFunction caf in abilities){
				pooled += caf.CreateRequiredPooledAssets();
			}
		}
		
		return pooled;
	}

	/// <summary>
	/// Accepts only objects with a SmoothMoves BoneAnimation. Anything else is left untouched in
	/// the scene and only logged. animationName must be the same key the object was fetched with,
	/// or it lands in a different pool.
	/// </summary>
	public void ReturnAnimationToPool(GameObject animationObject, string animationName){
		SmoothMoves.BoneAnimation boneAnimation = animationObject.GetComponent<SmoothMoves.BoneAnimation>();
		if (boneAnimation != null){
			
			//This is a smoothmoves boneanimation so we can reuse it as it won't disgrace the pristine prefab nature
			UnityEngine.Debug.Log("Returning '"+animationName+"' to the pool");
			
			animationObject.transform.parent = null; //for some reason this needs to be done before a lot as this may not be living in the hierarchy anymore
			
			// Restores the bone animation's textures before reuse, so the next unit taking this
			// instance, possibly a different one, does not start from this unit's swapped atlases.
			boneAnimation.RestoreTextures();
			
			// Child objects carrying CogWingsController or CogPrefabBehavior are destroyed, so
			// they are not handed on with the pooled instance.
			CogWingsController[] wings = animationObject.GetComponentsInChildren<CogWingsController>();
			foreach (CogWingsController wc in wings){
				CogUtil.Destroy(wc.gameObject);
			}
			
			CogPrefabBehavior[] pfbs = animationObject.GetComponentsInChildren<CogPrefabBehavior>();
			foreach (CogPrefabBehavior pfb in pfbs){
				CogUtil.Destroy(pfb.gameObject);
			}
			
			animationObject.renderer.enabled = false;
			if (!_unitAnimationPool.ContainsKey(animationName)) _unitAnimationPool[animationName] = new List<GameObject>();
			_unitAnimationPool[animationName].Add(animationObject);
		} else {
			UnityEngine.Debug.LogWarning("Attempting to return an animation to the pool that isn't a SmoothMoves BoneAnimation");
		}
	}

	/// <summary>
	/// Destroys every pooled object in both pools and empties them; objects currently spawned are
	/// not tracked here and survive. Their later Despawn still finds an _objectMap entry, but
	/// GetPool(id, false) then returns null, so they are destroyed instead of pooled.
	/// </summary>
	public void ClearPools(){
		foreach (KeyValuePair<long, List<GameObject>> kvp in _prefabPool){
			foreach (GameObject pooledPrefab in kvp.Value){
				CogUtil.Destroy(pooledPrefab);
			}
		}
		_prefabPool.Clear();
		foreach (KeyValuePair<string, List<GameObject>> kvp in _unitAnimationPool){
			foreach (GameObject pooledPrefab in kvp.Value){
				CogUtil.Destroy(pooledPrefab);
			}
		}
		_unitAnimationPool.Clear();
	}
	
	
	/// <summary>
	/// With forceMake true a missing pool is created and registered. With false, a missing pool
	/// yields null, which Despawn treats as "destroy rather than pool".
	/// </summary>
	private List<GameObject> GetPool(long unitId, bool forceMake){
		List<GameObject> pool = null;
		if (!_prefabPool.ContainsKey(unitId)){
			if (forceMake){
				pool = new List<GameObject>();
				_prefabPool[unitId] = pool;
			}
		} else pool = _prefabPool[unitId];
		
		return pool;
	}
	
	/// <summary>
	/// Builds a new unit without abilities, waits a frame, then despawns it, leaving one ready
	/// instance in that unit's pool. Unity treats a yielded int as a one-frame wait. Because
	/// forceNew is passed, an instance is built even when the pool already has one.
	/// </summary>
	public IEnumerator Precache(CogUnitData data){
		
		GameObject obj = Spawn(data, true, false);
		
		// The one-frame wait sits between Spawn and Despawn, so the new object lives for a frame
		// before it is pooled.
		yield return 2;
		
		Despawn(obj);
	}

	/// <summary>
	/// Only pools whose unit id is missing from unitIds are touched. Pools of units from
	/// opposingFaction are trimmed to their first two instances; all others are emptied. Example:
	/// an opposing-faction pool of five loses its last three. Emptied pools stay registered as
	/// empty lists, so later Despawns still return objects to them.
	/// </summary>
	public void CleanupPools(List<long> unitIds, CogConstants.Faction opposingFaction){
		foreach (KeyValuePair<long, List<GameObject>> kvp in _prefabPool){
			if (!unitIds.Contains(kvp.Key)){
				CogUnitData data = CogDataManager.GetUnitData(kvp.Key);
				if (data.Faction == opposingFaction){
					//clear this one down
					if (kvp.Value.Count > 2){
						// Removal from the end keeps the oldest two instances, the ones Spawn
						// would hand out next.
						while (kvp.Value.Count > 2){
							GameObject pooledPrefab = kvp.Value[kvp.Value.Count-1];
							kvp.Value.Remove(pooledPrefab);
							CogUtil.Destroy(pooledPrefab);
						}
					}
				} else {
					//otherwise blow the whole lot away
					foreach (GameObject pooledPrefab in kvp.Value){
						CogUtil.Destroy(pooledPrefab);
					}
					kvp.Value.Clear();
				}
			}
		}
	}
	
	/// <summary>
	/// Spawn the specified data, includeAbilities, forceNew and player.
	/// </summary>
	/// <param name='data'>
	/// Data.
	/// </param>
	/// <param name='forceNew'>
	/// Force new.
	/// NOTE: forcing this to true will cause more ram usage
	/// </param>
	/// <param name='player'>
	/// Player. Needed for when a card uses the character set (Target.OwningPlayer.Hero) so that it is resolved for the correct hero set
	/// </param>
	public GameObject Spawn(CogUnitData data, bool forceNew = false, bool includeAbilities = true, CogCombatPlayerController player = null){
		if (data == null) {
			UnityEngine.Debug.LogError("null data passed into CogAssetController to spawn");
			return null;
		}
		
		GameObject obj = null;
		// forceMake is true, so every unit id that is ever spawned gets a pool. Despawn depends on
		// this to pool the object later.
		List<GameObject> pool = GetPool(data.id, true);
		// forceNew builds a fresh object even when instances are waiting, so the pool keeps them
		// and memory grows by one object.
		if (pool.Count < 1 || forceNew){
			
			Object prefab;
			// A custom prefab is looked up under "Units/Prefabs/", with "shrines/" or "totems/"
			// added for those card types. ParseEffectPath then resolves the path with the player,
			// which the Spawn summary explains is for hero-set paths. A miss logs an error and
			// falls to the null return below.
			if (!string.IsNullOrEmpty(data.CustomPrefab)){
				
				string path = "Units/Prefabs/";
				if (data.CardType == CogConstants.CardType.Shrine) path += "shrines/";
				else if (data.CardType == CogConstants.CardType.Totem) path += "totems/";
				
				string fullPath = CogUtil.ParseEffectPath(path+data.CustomPrefab, player);
				
				prefab = LoadResource(fullPath, string.Empty);
				if (prefab == null) UnityEngine.Debug.LogError("[ERROR] Could not find custom Prefab: "+fullPath);
			} else {
				// Without a custom prefab, the shared cached prefab for the card type is used:
				// hero, shrine or totem. Every other type, such as Soldier or Unit, gets the
				// soldier prefab.
				switch (data.CardType){
				case CogConstants.CardType.Hero:
					prefab = _heroPrefab;
					break;
				case CogConstants.CardType.Shrine:
					prefab = _shrinePrefab;
					break;
				case CogConstants.CardType.Totem:
					prefab = _totemPrefab;
					break;
				default:
					prefab = _soldierPrefab;
					break;
				}
			}
			
			// Returns null when the prefab is missing. The pool created above stays registered,
			// and nothing is added to _objectMap.
			if (prefab == null) return null;
			
			obj = (GameObject)GameObject.Instantiate(prefab);
			
			CogUnitController controller = obj.GetComponent<CogUnitController>();
			controller.OwningPlayer = player;
			controller.InitializeWithData(data, includeAbilities);
			
		} else {
			
			//take first one of the pool
			obj = pool[0];
			
			// A reused instance receives only the new owner and UnitData; InitializeWithData is
			// not called again, and includeAbilities has no effect on this path.
			// IPoolableController.Assemble is the counterpart of the Disassemble run in Despawn.
			CogUnitController unitController = obj.GetComponent<CogUnitController>();
			unitController.OwningPlayer = player;
			unitController.UnitData = data;
			pool.RemoveAt(0);
			
			IPoolableController poolable = obj.GetComponent(typeof(IPoolableController)) as IPoolableController;
			if (poolable != null) poolable.Assemble();
		}
		
		
		// Uses Unity's object-to-bool check. Reused objects keep their instance id, so this
		// overwrites their earlier entry with the same or a new data id.
		if (obj) _objectMap[obj.GetInstanceID()] = data.id;
		
		return obj;
	}
	
	/// <summary>
	/// Three outcomes follow. Objects unknown to _objectMap are destroyed. Objects whose
	/// CogUnitController has OverridingUnitData are destroyed and forgotten. All others are
	/// disassembled, tagged "PooledPrefab", unparented and appended to the pool for their mapped
	/// unit id, or destroyed if that id has no pool.
	/// </summary>
	public void Despawn(GameObject obj){
		if (obj == null) {
			UnityEngine.Debug.Log("[WARN] null obj passed into CogAssetController to despawn");
			return;
		}
		
		long? id = null;
		
		// Anything Spawn did not create, or whose mapping was removed, is destroyed instead of
		// pooled.
		if (!_objectMap.ContainsKey(obj.GetInstanceID())) {
			GameObject.Destroy(obj);
			return;
		}

		bool destroy = false;
		
		CogUnitController uc = obj.GetComponent<CogUnitController>();
		// A unit carrying overriding data is never pooled under its id; its mapping is removed so
		// a later Despawn of the same object would take the unknown-object path.
		if (uc != null && uc.OverridingUnitData != null){
			_objectMap.Remove(obj.GetInstanceID());
			GameObject.Destroy(obj);
			return;
			
		} else {
			
			// The value comes straight from the dictionary, so id always has a value here and the
			// later else branch is not reached from this path.
			id = _objectMap[obj.GetInstanceID()];
			if (id.HasValue){
				List<GameObject> pool = GetPool(id.Value, false);
				if (pool != null){
					
					//do anything else seemingly needed before this goes into the pool
					IPoolableController poolable = obj.GetComponent(typeof(IPoolableController)) as IPoolableController;
					if (poolable != null) poolable.Disassemble();
					
					// The object stays active; it is marked only by tag and by sitting in the
					// pool. Unparenting detaches it from whatever hierarchy it lived in while
					// spawned.
					obj.tag = "PooledPrefab";
					pool.Add(obj);
					obj.transform.parent = null;
					
				} else {
					destroy = true;
				}
			} else {
				destroy = true;
			}
		}
		
		if (destroy){
			GameObject.Destroy(obj);
		}
		
		
	}

	/// <summary>
	/// Returns null with a warning for null data. With UseSerializedAbilityFromData on and a
	/// serialized payload present, it returns the decoded object and skips the resource search.
	/// Otherwise only the Abilities folders are searched.
	/// </summary>
	public static GameObject LoadGameLogicPrefab(CogAbilityData abilityData){
		
		if (abilityData == null){
			UnityEngine.Debug.LogWarning("Attempted to load game logic prefab for null ability data");
			return null;
		}
		
		if (UseSerializedAbilityFromData && !string.IsNullOrEmpty(abilityData.SerializedAbility)){
			UnityEngine.Debug.LogError("Using serialized ability for "+abilityData.CardID);
			GameObject deserializedAbility = CogUtil.Decode<GameObject>(abilityData.SerializedAbility);
			return deserializedAbility;
		}
		
		return LoadGameLogicPrefab(abilityData.FilePath, CogConstants.GameLogicType.Abilities);
	}

	/// <summary>
	/// Spells are searched in both the Spells and Enhancements folders, because spell data may
	/// point to either.
	/// </summary>
	public static GameObject LoadGameLogicPrefab(CogSpellData spellData){
		return LoadGameLogicPrefab(spellData.FilePath, CogConstants.GameLogicType.Spells, CogConstants.GameLogicType.Enhancements);
	}
	
	public static GameObject LoadGameLogicPrefab(string fileName, params CogConstants.GameLogicType[] specificGameLogicTypes){
		
		Object resource = null;
		
		//convert full paths to just the file name
		if (fileName.Contains("/")){
			string[] fileNameParts = fileName.Split('/');
			fileName = fileNameParts[fileNameParts.Length-1];
		}
		
		//loop all game logic types
		foreach (CogConstants.GameLogicType glType in Enum.GetValues(typeof(CogConstants.GameLogicType))){
			
			// Each enum value is kept only if it appears in the requested list. The loops keep
			// running after a hit, but the null checks below stop any further loading.
			if (specificGameLogicTypes.Length > 0){
				bool containsType = false;
				foreach (CogConstants.GameLogicType slType in specificGameLogicTypes){
					if (slType == glType) containsType = true;
				}
				
				if (!containsType) continue;
			}
			
			string path = null;
			
			switch (glType){
				case CogConstants.GameLogicType.Abilities:
					path = "GameLogic/Abilities/";
					break;
				case CogConstants.GameLogicType.Spells:
					path = "GameLogic/Spells/";
					break;
				case CogConstants.GameLogicType.Enhancements:
					path = "GameLogic/Enhancements/";
					break;
				case CogConstants.GameLogicType.Conditions:
					path = "GameLogic/Conditions/";
					break;
				case CogConstants.GameLogicType.PlayerConditions:
					path = "GameLogic/PlayerConditions/";
					break;
			}
			
			//loop all release sets
			foreach (CogConstants.ReleaseSet releaseSet in Enum.GetValues(typeof(CogConstants.ReleaseSet))){
				// Abilities, Conditions and PlayerConditions sit directly under a release-set
				// folder. The other types get an extra faction folder, so each release set tries
				// every faction in turn.
				if (glType == CogConstants.GameLogicType.Abilities || glType == CogConstants.GameLogicType.Conditions || glType == CogConstants.GameLogicType.PlayerConditions){
					if (resource == null){
						// Misses during the search are silent, because warnings are off; only the
						// single warning below reports an overall failure.
						resource = LoadResource(path+releaseSet.ToString()+"/"+fileName, string.Empty, false);
					}
				} else {
					//loop all factions
					foreach (CogConstants.Faction faction in Enum.GetValues(typeof(CogConstants.Faction))){
						if (resource == null){
							resource = LoadResource(path+releaseSet.ToString()+"/"+faction.ToString()+"/"+fileName, string.Empty, false);
						}
					}
				}
			}
			
		}
		
		if (resource == null) {
			UnityEngine.Debug.LogWarning("Failed to load game logic prefab for '"+fileName+"'");
			return null;
		}
		return (Instantiate(resource) as GameObject);
	}


	public static Object LoadResource(string resourceName, string extension = "", bool showWarningIfFileNotFound = true){
		return LoadResource(resourceName, typeof(Object), extension, showWarningIfFileNotFound);
	}
	
	/// <summary>
	/// A thin wrapper over Resources.Load with a type filter; resourceName must be a path relative
	/// to a Resources folder. A miss returns null in both cases, and showWarningIfFileNotFound only
	/// controls the log line.
	/// </summary>
	public static Object LoadResource(string resourceName, System.Type resourceType, string extension = "", bool showWarningIfFileNotFound = true){
		Object resource = null;

		resource = (Object)Resources.Load(resourceName, resourceType);
		
		if (resource == null && showWarningIfFileNotFound) {
			UnityEngine.Debug.LogWarning("Unable to load resource at '"+resourceName+"' [type:"+resourceType+"]");
			return null;
		}
		
		return resource;
	}
	
	/// <summary>
	/// Fills the four shared prefabs Spawn falls back on. It must be called before spawning any
	/// unit without a CustomPrefab, and each missing file logs a warning and leaves its field null.
	/// </summary>
	public void PreloadUnitPrefabs(){
		_heroPrefab = (Object)LoadResource("Heroes/Prefabs/hero", string.Empty, true);
		_soldierPrefab = (Object)LoadResource("Units/Prefabs/soldier", string.Empty, true);
		_totemPrefab = (Object)LoadResource("Units/Prefabs/totems/default_totem", string.Empty, true);
		_shrinePrefab = (Object)LoadResource("Units/Prefabs/shrines/Stonehold_Shrine", string.Empty, true);
	}


	
	/// <summary>
	/// RegisterAssetsForCard will take in a cardid and register its assets,
	/// requesting asset bundles or loading them locally as needed.
	/// </summary>
	/// <param name='cardId'>
	/// Card identifier.
	/// </param>
	/// <returns>
	/// the number of asset downloads requested
	/// </returns>
	public int RegisterAssetsForCard(long cardId){
		
		// Dispatches on card type and returns how many bundle downloads the chosen method counted.
		// Unit, Hero and Soldier share the unit path; Spell, Enhancement and Mine share the spell
		// path. Other types, Shrine included, only log and return 0.
		CogItemData itemData = CogDataManager.GetCardData(cardId);
		if (itemData == null) return 0;
		switch (itemData.CardType){
			case CogConstants.CardType.Unit:
			case CogConstants.CardType.Hero:
			case CogConstants.CardType.Soldier:
				return RegisterAssetsForUnit(cardId);
				
			case CogConstants.CardType.Spell:
			case CogConstants.CardType.Enhancement:
			case CogConstants.CardType.Mine:
				return RegisterAssetsForSpellCard(cardId);
			case CogConstants.CardType.Totem:
				return RegisterAssetsForTotemCard(cardId);
			default:
				UnityEngine.Debug.LogWarning("Could not register assets for "+cardId+" with type: "+itemData.CardType);
				
				break;
		}
		
		return 0;
	}


	/// <summary>
	/// Checks, without requesting anything, the same assets RegisterAssetsForUnit would request,
	/// but for the card display prefab rather than the in-game one. It returns false at the first
	/// asset not yet cached. The checks run whatever UseAssetBundles says; in Resources mode the
	/// caches fill once GetTextureAtlas or GetAnimationPrefab has loaded the items.
	/// </summary>
	public bool HasAssetsToDisplayUnitCard(long unitId){
		CogUnitData unitData = CogDataManager.GetUnitData(unitId);
		if (unitData != null){
			
			if (unitData.UnitAtlas != null && !unitData.UnitAtlas.ToLower().Equals("none") && string.IsNullOrEmpty(unitData.CustomPrefab)) {
				// Example of the bundle key: faction Orc gives "OrcUnits". The atlas name is the
				// item checked against _atlasDictionary. The check is skipped for units with a
				// custom prefab or an atlas named "none" in any letter case.
				string unitAssetBundleKey = unitData.Faction+"Units";
				if (AssetRequiresAssetBundle(unitAssetBundleKey, unitData.UnitAtlas, CogAssetManifest.AssetType.Units)){
					return false;
				}
			}
			
			if (unitData.AnimationName != null){
				CogUnitAnimationData animationData = CogDataManager.GetUnitAnimationData(unitData.AnimationName);
				if (animationData != null){
					if (unitData.MovementType != CogConstants.MovementType.Fly && AssetRequiresAssetBundle(animationData.CardAnimationPrefabName, CogAssetManifest.AssetType.UnitAnimations)){
						return false;
					} else if (unitData.MovementType == CogConstants.MovementType.Fly && AssetRequiresAssetBundle(animationData.CardFlyingAnimationPrefabName, CogAssetManifest.AssetType.UnitAnimations)){
						return false;
					}
				}
			}
			
			if (unitData.WeaponAtlas != null && !unitData.WeaponAtlas.ToLower().Equals("none")) {
				string weaponAssetBundleKey = unitData.Faction+"Weapons";
				if (AssetRequiresAssetBundle(weaponAssetBundleKey, unitData.WeaponAtlas, CogAssetManifest.AssetType.Weapons)){
					return false;
				}
			}
			
			if (unitData.OffhandItemAtlas != null && !unitData.OffhandItemAtlas.ToLower().Equals("none")) {
				string offhandItemAssetBundleKey = unitData.Faction+"Weapons";
				if (AssetRequiresAssetBundle(offhandItemAssetBundleKey, unitData.OffhandItemAtlas, CogAssetManifest.AssetType.Weapons)){
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Registers every asset a unit needs: its body atlas (not for custom prefabs), its animations,
	/// its weapon and offhand atlases and its abilities. With bundles on, missing items are
	/// requested and counted; with bundles off, they are loaded into the caches at once and nothing
	/// is counted.
	/// </summary>
	public int RegisterAssetsForUnit(long unitId){
		int assetsRequestedDownload = 0;
		CogUnitData unitData = CogDataManager.GetUnitData(unitId);
		if (unitData != null){
			
			if (unitData.UnitAtlas != null && !unitData.UnitAtlas.ToLower().Equals("none") && string.IsNullOrEmpty(unitData.CustomPrefab)) {
				if (UseAssetBundles){
					string unitAssetBundleKey = unitData.Faction+"Units";
					if (AssetRequiresAssetBundle(unitAssetBundleKey, unitData.UnitAtlas, CogAssetManifest.AssetType.Units)){
						AssetsBeingLoaded++;
						CogAssetBundleController.Instance.RetrieveAssetBundle(unitAssetBundleKey, "Units/"+unitData.Faction+"/atlas/"+unitData.UnitAtlas, unitData.UnitAtlas,  CogAssetManifest.AssetType.Units);
						assetsRequestedDownload++;
					}
				} else {
					// GetTextureAtlas(path) caches under the last path segment, which is the same
					// atlas name AssetRequiresAssetBundle checks in bundle mode.
					GetTextureAtlas("Units/"+unitData.Faction+"/atlas/"+unitData.UnitAtlas);
				}
			}
			
			if (unitData.AnimationName != null){
				
				CogUnitAnimationData animationData = CogDataManager.GetUnitAnimationData(unitData.AnimationName);
				if (animationData != null) {
					assetsRequestedDownload += RegisterAssetsForUnitAnimation(animationData);
				}
			}
			
			if (unitData.WeaponAtlas != null && !unitData.WeaponAtlas.ToLower().Equals("none")) {
				string weaponPrefabPath = "Weapons/"+unitData.Faction+"/atlas/"+unitData.WeaponAtlas;
				if (UseAssetBundles){
					string weaponAssetBundleKey = unitData.Faction+"Weapons";
					if (AssetRequiresAssetBundle(weaponAssetBundleKey, unitData.WeaponAtlas, CogAssetManifest.AssetType.Weapons)){
						AssetsBeingLoaded++;
						CogAssetBundleController.Instance.RetrieveAssetBundle(weaponAssetBundleKey, weaponPrefabPath, unitData.WeaponAtlas, CogAssetManifest.AssetType.Weapons);
						assetsRequestedDownload ++;
					}
				} else {
					GetTextureAtlas(weaponPrefabPath);
				}
			}
			
			if (unitData.OffhandItemAtlas != null && !unitData.OffhandItemAtlas.ToLower().Equals("none")) {
				string offhandItemPrefabPath = "Weapons/"+unitData.Faction+"/atlas/"+unitData.OffhandItemAtlas;
				if (UseAssetBundles){
					string offhandItemAssetBundleKey = unitData.Faction+"Weapons";
					if (AssetRequiresAssetBundle(offhandItemAssetBundleKey, unitData.OffhandItemAtlas, CogAssetManifest.AssetType.Weapons)){
						AssetsBeingLoaded++;
						CogAssetBundleController.Instance.RetrieveAssetBundle(offhandItemAssetBundleKey, offhandItemPrefabPath, unitData.OffhandItemAtlas, CogAssetManifest.AssetType.Weapons);
						assetsRequestedDownload ++;
					}
				} else {
					GetTextureAtlas(offhandItemPrefabPath);
				}
			}
			
			// Blank ids and "none" are skipped. Ids with no loaded data only log a warning, so one
			// missing ability does not stop the others being registered.
			if (unitData.Abilities != null){
				foreach (string abilityID in unitData.Abilities){
					if (abilityID.Trim().Length < 1) continue;
					if (abilityID.ToLower().Equals("none")) continue;
					CogAbilityData abilityData = CogDataManager.GetAbilityData(abilityID);
					if (abilityData != null){
						// With bundles on, each ability component requests its own assets. Without
						// them, the atlas paths listed by the ability components are loaded here
						// directly.
						if (UseAssetBundles){
							assetsRequestedDownload+= RegisterAssetsForAbility(abilityData);
						} else {
							string[] textureAtlases = GetTextureAtlasesForAbilityPrefab(abilityData);
							if (textureAtlases != null){
								foreach (string textureAtlas in textureAtlases){
									GetTextureAtlas(textureAtlas);
								}
							}
						}
					} else UnityEngine.Debug.LogWarning("Ability Data not found for '"+abilityID+"' on "+unitData.CardID+" while registering assets. Ability may have been removed, causing the ability data to not be loaded.");
				}
			}
		} else {
			UnityEngine.Debug.LogError("Failed to find unit data for #"+unitId);
		}
		
		//always register assets for a unit card
		RegisterAssetsForUnitCard(unitId);
		
		return assetsRequestedDownload;
	}
	
	/// <summary>
	/// Requests only the small deck icon, and only in bundle mode; with bundles off it returns 0
	/// and loads nothing, and the icon is loaded later from Resources. Example: faction Orc and
	/// CardID "x" give bundle "OrcUnitDeckIcons" and item "deck_icons/unit_deck_icons/orc/x", the
	/// key stored in _deckIconDictionary.
	/// </summary>
	public int RegisterAssetsForUnitCard(long unitId){
		int assetsRequestedDownload = 0;
		CogUnitData unitData = CogDataManager.GetUnitData(unitId);
		if (unitData != null){
			if (UseAssetBundles){
				string unitDeckIconPath = "deck_icons/unit_deck_icons/"+unitData.Faction.ToString().ToLower();
				string unitDeckIconAssetBundleKey = unitData.Faction.ToString()+"UnitDeckIcons";
				string unitDeckIconAssetPath = unitDeckIconPath+"/"+unitData.CardID;
				if (AssetRequiresAssetBundle(unitDeckIconAssetBundleKey, unitDeckIconAssetPath, CogAssetManifest.AssetType.DeckIcons)){
					AssetsBeingLoaded++;
					CogAssetBundleController.Instance.RetrieveAssetBundle(unitDeckIconAssetBundleKey, unitDeckIconPath, unitDeckIconAssetPath, CogAssetManifest.AssetType.DeckIcons);
					assetsRequestedDownload++;
				}
			}
		}
		return assetsRequestedDownload;
	}
	
	/// <summary>
	/// The body-atlas step of RegisterAssetsForUnit on its own, without the "none" and
	/// custom-prefab checks, for callers that already hold the unit data.
	/// </summary>
	public int RegisterAssetsForUnitAtlas(CogUnitData unitData){
		int assetsRequestedDownload = 0;
		if (UseAssetBundles){
			string unitAssetBundleKey = unitData.Faction+"Units";
			if (AssetRequiresAssetBundle(unitAssetBundleKey, unitData.UnitAtlas, CogAssetManifest.AssetType.Units)){
				AssetsBeingLoaded++;
				CogAssetBundleController.Instance.RetrieveAssetBundle(unitAssetBundleKey, "Units/"+unitData.Faction+"/atlas/"+unitData.UnitAtlas, unitData.UnitAtlas, CogAssetManifest.AssetType.Units);
				assetsRequestedDownload++;
			}
		} else {
			GetTextureAtlas("Units/"+unitData.Faction+"/atlas/"+unitData.UnitAtlas);
		}
		
		return assetsRequestedDownload;
	}
	
	/// <summary>
	/// In bundle mode this can issue up to six requests: card prefab, in-game prefab, default
	/// atlas, and, when the flying prefab differs, card flying prefab, flying prefab and flying
	/// default atlas. Each animation bundle is named after its prefab. Example: all four prefab
	/// names equal gives at most two requests, the prefab and the default atlas. With bundles off,
	/// only the in-game and flying prefabs are loaded.
	/// </summary>
	public int RegisterAssetsForUnitAnimation(CogUnitAnimationData animationData){
		int assetsRequestedDownload = 0;
		if (UseAssetBundles){
			// The name comparisons avoid requesting one bundle twice when the card and in-game
			// prefabs are the same.
			if (animationData.CardAnimationPrefabName != animationData.AnimationPrefabName){
				if (AssetRequiresAssetBundle(animationData.CardAnimationPrefabName, CogAssetManifest.AssetType.UnitAnimations)){
					AssetsBeingLoaded++;
					CogAssetBundleController.Instance.RetrieveAssetBundle(animationData.CardAnimationPrefabName, "Units/Prefabs/"+animationData.CardAnimationPrefabName, CogAssetManifest.AssetType.UnitAnimations);
					assetsRequestedDownload++;
				}
			}
			if (AssetRequiresAssetBundle(animationData.AnimationPrefabName, CogAssetManifest.AssetType.UnitAnimations)){
				AssetsBeingLoaded++;
				CogAssetBundleController.Instance.RetrieveAssetBundle(animationData.AnimationPrefabName, "Units/Prefabs/"+animationData.AnimationPrefabName, CogAssetManifest.AssetType.UnitAnimations);
				assetsRequestedDownload++;
			}
			string defaultTextureAtlasAssetBundleKey = animationData.DefaultTextureAtlasFaction+"Units";
			if (AssetRequiresAssetBundle(defaultTextureAtlasAssetBundleKey, animationData.DefaultTextureAtlasName, CogAssetManifest.AssetType.Units)){
				AssetsBeingLoaded++;
				string textureAtlasPrefabPath = "Units/"+animationData.DefaultTextureAtlasFaction+"/atlas/"+animationData.DefaultTextureAtlasName;
				CogAssetBundleController.Instance.RetrieveAssetBundle(defaultTextureAtlasAssetBundleKey, textureAtlasPrefabPath, animationData.DefaultTextureAtlasName, CogAssetManifest.AssetType.Units);
				assetsRequestedDownload++;
			}
			// When ground and flying prefabs share a name, the whole flying block is skipped,
			// including the card flying prefab and the flying default atlas.
			if (animationData.AnimationPrefabName != animationData.FlyingAnimationPrefabName){
				
				if (animationData.CardFlyingAnimationPrefabName != animationData.FlyingAnimationPrefabName){
					if (AssetRequiresAssetBundle(animationData.CardFlyingAnimationPrefabName, CogAssetManifest.AssetType.UnitAnimations)){
						AssetsBeingLoaded++;
						CogAssetBundleController.Instance.RetrieveAssetBundle(animationData.CardFlyingAnimationPrefabName, "Units/Prefabs/"+animationData.CardFlyingAnimationPrefabName, CogAssetManifest.AssetType.UnitAnimations);
						assetsRequestedDownload++;
					}
				}
				if (AssetRequiresAssetBundle(animationData.FlyingAnimationPrefabName, CogAssetManifest.AssetType.UnitAnimations)){
					AssetsBeingLoaded++;
					CogAssetBundleController.Instance.RetrieveAssetBundle(animationData.FlyingAnimationPrefabName, "Units/Prefabs/"+animationData.FlyingAnimationPrefabName, CogAssetManifest.AssetType.UnitAnimations);
					assetsRequestedDownload++;
				}
				
				defaultTextureAtlasAssetBundleKey = animationData.FlyingDefaultTextureAtlasFaction+"Units";
				if (AssetRequiresAssetBundle(defaultTextureAtlasAssetBundleKey, animationData.FlyingDefaultTextureAtlasName, CogAssetManifest.AssetType.Units)){
					AssetsBeingLoaded++;
					string textureAtlasPrefabPath = "Units/"+animationData.FlyingDefaultTextureAtlasFaction+"/atlas/"+animationData.FlyingDefaultTextureAtlasName;
					CogAssetBundleController.Instance.RetrieveAssetBundle(defaultTextureAtlasAssetBundleKey, textureAtlasPrefabPath, animationData.FlyingDefaultTextureAtlasName, CogAssetManifest.AssetType.Units);
					assetsRequestedDownload++;
				}
			}

		} else {
			Object animation = Instance.GetAnimationPrefab(animationData.AnimationPrefabName, "Units/Prefabs/"+animationData.AnimationPrefabName);
			Object flyingAnimation = Instance.GetAnimationPrefab(animationData.FlyingAnimationPrefabName, "Units/Prefabs/"+animationData.FlyingAnimationPrefabName);
			
			if (animation == null) UnityEngine.Debug.LogWarning("Failed to load animation prefab 'Units/Prefabs/"+animationData.AnimationPrefabName);
			if (flyingAnimation == null) UnityEngine.Debug.LogWarning("Failed to load animation prefab 'Units/Prefabs/"+animationData.FlyingAnimationPrefabName);
		}
		return assetsRequestedDownload;
	}
	
	/// <summary>
	/// Bundle mode only: requests the small and the large totem deck icons. Each is keyed by a
	/// per-faction folder path plus CardID and checked against its own icon dictionary.
	/// </summary>
	public int RegisterAssetsForTotemCard(long totemId){
		int assetsRequestedDownload = 0;
		CogUnitData unitData = CogDataManager.GetUnitData(totemId);
		if (unitData != null){
			if (UseAssetBundles){
				string totemDeckIconPath = "deck_icons/totem_deck_icons/"+unitData.Faction.ToString().ToLower();
				string totemDeckIconAssetBundleKey = unitData.Faction.ToString()+"TotemDeckIcons";
				string totemDeckIconAssetPath = totemDeckIconPath+"/"+unitData.CardID;
				if (AssetRequiresAssetBundle(totemDeckIconAssetBundleKey, totemDeckIconAssetPath, CogAssetManifest.AssetType.DeckIcons)){
					AssetsBeingLoaded++;
					CogAssetBundleController.Instance.RetrieveAssetBundle(totemDeckIconAssetBundleKey, totemDeckIconPath, totemDeckIconAssetPath, CogAssetManifest.AssetType.DeckIcons);
					assetsRequestedDownload++;
				}
				
				totemDeckIconPath = "deck_icons_large/totem_deck_icons/"+unitData.Faction.ToString().ToLower();
				totemDeckIconAssetBundleKey = unitData.Faction.ToString()+"TotemDeckIconsLarge";
				totemDeckIconAssetPath = totemDeckIconPath+"/"+unitData.CardID;
				if (AssetRequiresAssetBundle(totemDeckIconAssetBundleKey, totemDeckIconAssetPath, CogAssetManifest.AssetType.DeckIconsLarge)){
					AssetsBeingLoaded++;
					CogAssetBundleController.Instance.RetrieveAssetBundle(totemDeckIconAssetBundleKey, totemDeckIconPath, totemDeckIconAssetPath, CogAssetManifest.AssetType.DeckIconsLarge);
					assetsRequestedDownload++;
				}
			}
		}
		return assetsRequestedDownload;
	}
	
			
	/// <summary>
	/// The spell's ability prefab is instantiated once here just to list its atlases, which are
	/// loaded from Resources only when bundles are off. In bundle mode the icons are requested
	/// instead, and RegisterAssetsForAbility at the end lets each ability component request its own
	/// assets.
	/// </summary>
	public int RegisterAssetsForSpellCard(long itemId){
		int assetsRequestedDownload = 0;
		CogSpellData itemData = CogDataManager.GetSpellData(itemId);
		string[] textureAtlases = GetTextureAtlasesForAbilityPrefab(itemData);
		if (textureAtlases != null){
			foreach (string textureAtlas in textureAtlases){
				if (!UseAssetBundles) GetTextureAtlas(textureAtlas);
			}
		}
		
		if (UseAssetBundles){
			
			// Example: a Mine of faction Orc gives folder "deck_icons/spell_deck_icons/orc" and
			// bundle "OrcSpellDeckIcons". Any type other than Spell or Mine, Enhancement included,
			// uses the enhancement folder and bundle.
			string deckIconPath = "deck_icons/";
			string deckIconAssetBundleKey = itemData.Faction.ToString();
			if (itemData.CardType == CogConstants.CardType.Spell || itemData.CardType == CogConstants.CardType.Mine){
				deckIconPath += "spell_deck_icons/";
				deckIconAssetBundleKey += "SpellDeckIcons";
			} else{
				deckIconPath += "enhancement_deck_icons/";
				deckIconAssetBundleKey += "EnhancementDeckIcons";
			}
			deckIconPath += itemData.Faction.ToString().ToLower();
			
			string deckIconAssetPath = deckIconPath+"/"+itemData.CardID;
			
			if (AssetRequiresAssetBundle(deckIconAssetBundleKey, deckIconAssetPath, CogAssetManifest.AssetType.DeckIcons)){
				AssetsBeingLoaded++;
				CogAssetBundleController.Instance.RetrieveAssetBundle(deckIconAssetBundleKey, deckIconPath, deckIconAssetPath, CogAssetManifest.AssetType.DeckIcons);
				assetsRequestedDownload++;
			}
			
			// Large icons follow the same split, but a type that is neither spell, mine nor
			// enhancement gets no large icon.
			if (itemData.CardType == CogConstants.CardType.Spell || itemData.CardType == CogConstants.CardType.Mine){
				deckIconPath = "deck_icons_large/spell_deck_icons/"+itemData.Faction.ToString().ToLower();
				deckIconAssetBundleKey = itemData.Faction.ToString()+"SpellDeckIconsLarge";
				deckIconAssetPath = deckIconPath+"/"+itemData.CardID;
				if (AssetRequiresAssetBundle(deckIconAssetBundleKey, deckIconAssetPath, CogAssetManifest.AssetType.DeckIconsLarge)){
					AssetsBeingLoaded++;
					CogAssetBundleController.Instance.RetrieveAssetBundle(deckIconAssetBundleKey, deckIconPath, deckIconAssetPath, CogAssetManifest.AssetType.DeckIconsLarge);
					assetsRequestedDownload++;
				}
				
				//always load scrolls too
				deckIconAssetBundleKey = "ScrollDeckIconsLarge";
				deckIconAssetPath = "deck_icons_large/scroll_deck_icons/"+itemData.Faction.ToString().ToLower();
				if (AssetRequiresAssetBundle(deckIconAssetBundleKey, deckIconAssetPath, CogAssetManifest.AssetType.DeckIconsLarge)){
					AssetsBeingLoaded++;
					CogAssetBundleController.Instance.RetrieveAssetBundle(deckIconAssetBundleKey, deckIconPath, deckIconAssetPath, CogAssetManifest.AssetType.DeckIconsLarge);
				}
			} else if (itemData.CardType == CogConstants.CardType.Enhancement){
				deckIconPath = "deck_icons_large/enhancement_deck_icons/"+itemData.Faction.ToString().ToLower();
				deckIconAssetBundleKey = itemData.Faction.ToString()+"EnhancementDeckIconsLarge";
				deckIconAssetPath = deckIconPath+"/"+itemData.CardID;
				if (AssetRequiresAssetBundle(deckIconAssetBundleKey, deckIconAssetPath, CogAssetManifest.AssetType.DeckIconsLarge)){
					AssetsBeingLoaded++;
					CogAssetBundleController.Instance.RetrieveAssetBundle(deckIconAssetBundleKey, deckIconPath, deckIconAssetPath, CogAssetManifest.AssetType.DeckIconsLarge);
					assetsRequestedDownload++;
				}
			}
			
			assetsRequestedDownload += RegisterAssetsForAbility(itemData);
		}
		
		
		
		return assetsRequestedDownload;
	}
	
	/// <summary>
	/// Component icons are not split by faction: one small and one large bundle serve every
	/// component card. RegisterAssetsForCard does not dispatch here, so callers must invoke this
	/// directly.
	/// </summary>
	public int RegisterAssetsForComponentCard(long itemId){
		int assetsRequestedDownload = 0;
		CogComponentData itemData = CogDataManager.GetComponentData(itemId);
		
		if (UseAssetBundles){
			string deckIconPath = "deck_icons/component_deck_icons";
			string deckIconAssetBundleKey = "ComponentDeckIcons";
			string deckIconAssetPath = deckIconPath+"/"+itemData.CardID;
			
			if (AssetRequiresAssetBundle(deckIconAssetBundleKey, deckIconAssetPath, CogAssetManifest.AssetType.DeckIcons)){
				AssetsBeingLoaded++;
				CogAssetBundleController.Instance.RetrieveAssetBundle(deckIconAssetBundleKey, deckIconPath, deckIconAssetPath, CogAssetManifest.AssetType.DeckIcons);
				assetsRequestedDownload++;
			}
			
			deckIconPath = "deck_icons_large/component_deck_icons";
			deckIconAssetBundleKey = "ComponentDeckIconsLarge";
			deckIconAssetPath = deckIconPath+"/"+itemData.CardID;
			if (AssetRequiresAssetBundle(deckIconAssetBundleKey, deckIconAssetPath, CogAssetManifest.AssetType.DeckIconsLarge)){
				AssetsBeingLoaded++;
				CogAssetBundleController.Instance.RetrieveAssetBundle(deckIconAssetBundleKey, deckIconPath, deckIconAssetPath, CogAssetManifest.AssetType.DeckIconsLarge);
				assetsRequestedDownload++;
			}
		}
		
		return assetsRequestedDownload;
	}
	
	/// <summary>
	/// In bundle mode the avatar item "Avatars/&lt;name&gt;" is requested from the "Avatars"
	/// bundle. Without bundles, LoadTexture builds the sprite collection at once, which also takes
	/// a reference on it.
	/// </summary>
	public int RegisterAvatarAsset(string avatarName){
		int assetsRequestedDownload = 0;
		if (UseAssetBundles){
			string avatarAssetPath = "Avatars/"+avatarName;
			
			if (AssetRequiresAssetBundle("Avatars", avatarAssetPath, CogAssetManifest.AssetType.Avatars)){
				AssetsBeingLoaded++;
				CogAssetBundleController.Instance.RetrieveAssetBundle("Avatars", "Avatars", avatarAssetPath, CogAssetManifest.AssetType.Avatars);
				assetsRequestedDownload++;
			}
		} else {
			LoadTexture("Avatars/"+avatarName);
		}
		
		return assetsRequestedDownload;
	}
	
	/// <summary>
	/// Without bundles this always reports true, even if the avatar file is absent.
	/// </summary>
	public bool HasAssetsForAvatar(string avatarName){
		
		if (UseAssetBundles){
			string avatarAssetPath = "Avatars/"+avatarName;
			
			if (AssetRequiresAssetBundle("Avatars", avatarAssetPath, CogAssetManifest.AssetType.Avatars)){
				return false;
			}
		}
		
		return true;
	}
	
	public string[] GetTextureAtlasesForAbilityPrefab(CogAbilityData abilityData){
		return GetTextureAtlasesForAbilityPrefab(abilityData.FilePath);
	}
	public string[] GetTextureAtlasesForAbilityPrefab(CogSpellData abilityData){
		return GetTextureAtlasesForAbilityPrefab(abilityData.FilePath);
	}
	/// <summary>
	/// Collects the atlas paths named by all ability components on a temporary instance, without
	/// duplicates and in first-seen order. It returns null, not an empty array, when there are none
	/// or when the prefab cannot be found.
	/// </summary>
	public string[] GetTextureAtlasesForAbilityPrefab(string prefabPath){
		GameObject abilityObject = LoadGameLogicPrefab(prefabPath);
		if (abilityObject == null) {
			UnityEngine.Debug.LogError("Ability prefab does not exist ("+prefabPath+")");
			return null;
		}
		CogAbilityFunction[] abilities = abilityObject.GetComponents<CogAbilityFunction>();
		List<string> textureAtlases = new List<string>();
		if (abilities != null){
			foreach (CogAbilityFunction caf in abilities){
				string[] atlases = caf.TextureAtlasPaths;
				if (atlases != null){
					foreach (string atlas in atlases){
						if (!textureAtlases.Contains(atlas)) textureAtlases.Add(atlas);
					}
				}
			}
		}
		
		GameObject.DestroyObject(abilityObject);
		
		if (textureAtlases.Count > 0){
			return textureAtlases.ToArray();
		}
		return null;
	}
	
	public int RegisterAssetsForAbility(CogAbilityData abilityData){
		return RegisterAssetsForAbility(abilityData.FilePath);
	}
	public int RegisterAssetsForAbility(CogSpellData spellData){
		return RegisterAssetsForAbility(spellData.FilePath);
	}
	/// <summary>
	/// Same temporary-instance pattern as above: sums RegisterRequiredAssets over the components,
	/// then destroys the instance.
	/// </summary>
	public int RegisterAssetsForAbility(string prefabPath){
		GameObject abilityObject = LoadGameLogicPrefab(prefabPath);
		if (abilityObject == null) {
			UnityEngine.Debug.LogError("Ability prefab does not exist ("+prefabPath+")");
			return 0;
		}
		int assetsRequestedDownload = 0;
		CogAbilityFunction[] abilities = abilityObject.GetComponents<CogAbilityFunction>();
		if (abilities != null){
			foreach (CogAbilityFunction caf in abilities){
				assetsRequestedDownload += caf.RegisterRequiredAssets();
			}
		}
		
		GameObject.DestroyObject(abilityObject);
		return assetsRequestedDownload;
	}
	
	
	/// <summary>
	/// Collects content keys a card needs before it can be used. For units this is the merged
	/// requirements of each ability; for spells, the card ids found on its prefab. It returns null
	/// for other card types and for units without abilities, but a possibly empty array for units
	/// that have some.
	/// </summary>
	public CogNetwork.CoreDataService.KeyAndRevision[] GetContentIdsRequiredByCard(CogCardData cardData){
		if (cardData is CogUnitData){
			CogUnitData unitData = cardData as CogUnitData;
			if (unitData.Abilities != null && unitData.Abilities.Count > 0){
				List<CogNetwork.CoreDataService.KeyAndRevision> contentIds = new List<CogNetwork.CoreDataService.KeyAndRevision>();
				foreach (string abilityId in unitData.Abilities){
					if (string.IsNullOrEmpty(abilityId)){
						UnityEngine.Debug.LogError("[KR] Null or Empty abilityId in : " + unitData);
						continue;
					}
					
					CogNetwork.CoreDataService.KeyAndRevision[] requiredIds = GetContentIdsRequiredByAbility(abilityId);
					
					if (requiredIds != null){
						foreach (CogNetwork.CoreDataService.KeyAndRevision requiredContentId in requiredIds){
							if (requiredContentId == null){
								continue;
							}
							if (!contentIds.Contains(requiredContentId)){
								contentIds.Add(requiredContentId);
							}
						}
					}
					
				}
				return contentIds.ToArray();
			}
		} else if (cardData is CogSpellData){
			CogSpellData spellData = cardData as CogSpellData;
			if (spellData.FilePath != null){
				CogNetwork.CoreDataService.KeyAndRevision[] requiredIds = GetCardIdsForAbilityPrefab(spellData);
				return requiredIds;
			}
		}
		
		return null;
	}
	
	
	/// <summary>
	/// "none" in any letter case returns null. A loaded ability yields the card ids found on its
	/// prefab. An ability with no loaded data yields one key naming it, so it can be fetched.
	/// Example: "Heal" becomes "ABILITY:Heal", while "ABILITY:Heal" is kept as it is.
	/// </summary>
	public CogNetwork.CoreDataService.KeyAndRevision[] GetContentIdsRequiredByAbility(string abilityId, int? revision = null){
		
		if (abilityId.ToLower() == "none") return null;
		
		List<CogNetwork.CoreDataService.KeyAndRevision> contentIds = new List<CogNetwork.CoreDataService.KeyAndRevision>();
		CogAbilityData abilityData = CogDataManager.GetAbilityData(abilityId);
		if (abilityData != null){
			if (!string.IsNullOrEmpty(abilityData.FilePath)){
				CogNetwork.CoreDataService.KeyAndRevision[] requiredIds = GetCardIdsForAbilityPrefab(abilityData);
				if (requiredIds != null){
					foreach (CogNetwork.CoreDataService.KeyAndRevision requiredContentId in requiredIds){
						if (requiredContentId == null) continue;
						if (!contentIds.Contains(requiredContentId)){
							contentIds.Add(requiredContentId);
						}
					}
				}
			} else {
				UnityEngine.Debug.LogError("[KR] Null or Empty FilePath for ability: " + abilityId + " with data: " + abilityData);
			}
			
		} else {
			string prefixedAbilityId;
			if (!abilityId.StartsWith("ABILITY:")){
				prefixedAbilityId = "ABILITY:" + abilityId;
			} else {
				//It's already there, yay!
				prefixedAbilityId = abilityId;
			}
			
			CogNetwork.CoreDataService.KeyAndRevision abilityKeyAndRevision = new CogNetwork.CoreDataService.KeyAndRevision{
				name = prefixedAbilityId
			};

			if (!contentIds.Contains(abilityKeyAndRevision)){
				contentIds.Add(abilityKeyAndRevision);
			}
		}
		return contentIds.ToArray();
	}
	
	public CogNetwork.CoreDataService.KeyAndRevision[] GetCardIdsForAbilityPrefab(CogAbilityData abilityData){
		return GetCardIdsForAbilityPrefab(abilityData.FilePath);
	}
	public CogNetwork.CoreDataService.KeyAndRevision[] GetCardIdsForAbilityPrefab(CogSpellData spellData){
		return GetCardIdsForAbilityPrefab(spellData.FilePath);
	}
	/// <summary>
	/// Walks the CardIds of every ability component on a temporary instance and returns the content
	/// that is missing locally, keyed in a dictionary so each item appears once. An entry with a
	/// content id is keyed by that id; an entry with only a name is keyed by the name. Abilities
	/// found locally are followed recursively through their own prefabs. It returns null when
	/// nothing is needed.
	/// </summary>
	public CogNetwork.CoreDataService.KeyAndRevision[] GetCardIdsForAbilityPrefab(string prefabPath){
		GameObject abilityObject = LoadGameLogicPrefab(prefabPath);
		if (abilityObject == null) {
			UnityEngine.Debug.LogError("Ability prefab does not exist ("+prefabPath+")");
			return null;
		}
		CogAbilityFunction[] abilities = abilityObject.GetComponents<CogAbilityFunction>();
		Dictionary<string, CogNetwork.CoreDataService.KeyAndRevision> cardIds = new Dictionary<string, CogNetwork.CoreDataService.KeyAndRevision>();
		if (abilities != null){
			foreach (CogAbilityFunction caf in abilities){
				CogNetwork.CoreDataService.KeyAndRevision[] cardIdsOnAbility = caf.CardIds;
				if (cardIdsOnAbility != null){
					foreach (CogNetwork.CoreDataService.KeyAndRevision cardId in cardIdsOnAbility){
						if (cardId.contentId.HasValue){
							
							CogItemData data = null;
							// A positive revision asks for that exact revision; zero or less asks
							// for whatever version is loaded.
							if (cardId.revision > 0) data = CogDataManager.GetCardData(cardId.contentId.Value, cardId.revision);
							else data = CogDataManager.GetCardData(cardId.contentId.Value);
							// An unknown card is itself required. A known unit card adds an
							// "ABILITY:<id>" key, keyed by the bare id, for each of its abilities
							// that is not loaded yet.
							if (data == null){
								if (!cardIds.ContainsKey(cardId.contentId.ToString())){
									cardIds.Add(cardId.contentId.ToString(), cardId);
								}
							} else {
								CogUnitData unitData = data as CogUnitData;
								if (unitData != null){
									//add all of the ability content ids too
									if (unitData.Abilities != null){
										foreach (string abilityId in unitData.Abilities){
											if (abilityId.ToLower() == "none") continue;
											if (!CogDataManager.HasAbilityData(abilityId) && !cardIds.ContainsKey(abilityId)){
												CogNetwork.CoreDataService.KeyAndRevision abilityKeyAndRevision = new CogNetwork.CoreDataService.KeyAndRevision{
													name = "ABILITY:" + abilityId
												};
												cardIds.Add(abilityId, abilityKeyAndRevision);
											}
										}
									}
								}
							}
						} else if (!string.IsNullOrEmpty(cardId.name)){
							bool hasAbility = false;
							if (cardId.revision > 0) hasAbility = CogDataManager.HasAbilityData(cardId.name, cardId.revision);
							else hasAbility = CogDataManager.HasAbilityData(cardId.name);
							// A missing ability is added with its revision kept. The prefix rule
							// matches GetContentIdsRequiredByAbility, but the dictionary key stays
							// the unprefixed name.
							if (!hasAbility && !cardIds.ContainsKey(cardId.name)){
								
								//before we add this string, make sure that it is a formatted ability name
								//such as "ABILITY:<SOME NAME>"
								string prefixedAbilityId;
								if (!cardId.name.StartsWith("ABILITY:")){
									prefixedAbilityId = "ABILITY:" + cardId.name;
								} else {
									//It's already there, yay!
									prefixedAbilityId = cardId.name;
								}
								
								CogNetwork.CoreDataService.KeyAndRevision abilityKeyAndRevision = new CogNetwork.CoreDataService.KeyAndRevision{
									name = prefixedAbilityId,
									revision = cardId.revision
								};
								cardIds.Add(cardId.name, abilityKeyAndRevision);
							} else if (hasAbility){
								
								CogAbilityData abilityData = null;
								if (cardId.revision > 0) abilityData = CogDataManager.GetAbilityData(cardId.name, cardId.revision);
								else abilityData = CogDataManager.GetAbilityData(cardId.name);
								
								// A loaded ability is followed into its own prefab, and that
								// prefab's results are merged under the same id-or-name keys, so
								// nested requirements are reported too.
								CogNetwork.CoreDataService.KeyAndRevision[] cardIdsOnAbilities = GetCardIdsForAbilityPrefab(abilityData);
								if (cardIdsOnAbilities != null){
									foreach (CogNetwork.CoreDataService.KeyAndRevision cid in cardIdsOnAbilities){
										if (cid.contentId.HasValue && !cardIds.ContainsKey(cid.contentId.ToString())){
											cardIds.Add(cid.contentId.ToString(),cid);
										} else if (!cid.contentId.HasValue && !cardIds.ContainsKey(cid.name)){
											cardIds.Add(cid.name,cid);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		
		GameObject.DestroyObject(abilityObject);
		// The dictionary values are copied into a fixed array of exactly cardIds.Count entries.
		if (cardIds.Count > 0){
			CogNetwork.CoreDataService.KeyAndRevision[] requiredCardIds = new CogNetwork.CoreDataService.KeyAndRevision[cardIds.Count];
			int i = 0;
			foreach (KeyValuePair<string, CogNetwork.CoreDataService.KeyAndRevision> cid in cardIds){
				requiredCardIds[i] = cid.Value;
				i++;
			}
			return requiredCardIds;
		}
		return null;
	}
	
	
	#region animation
	/// <summary>
	/// Loads the animation prefab.
	/// </summary>
	/// <returns>
	/// The animation prefab.
	/// </returns>
	/// <param name='animationName'>
	/// Animation name.
	/// </param>
	/// <param name='animationPath'>
	/// Animation path.
	/// </param>
	public Object GetAnimationPrefab(string animationName, string animationPath){
		if (_animationDictionary.ContainsKey(animationName)){
			return _animationDictionary[animationName];
		}
		
		if (animationPath == null) {
			return null;
		}
		
		Object asset = LoadResource(animationPath, ".prefab");
		if (asset != null){
			_animationDictionary[animationName] = asset;
		}
		if (asset == null)
		{
			UnityEngine.Debug.Log("Failed to load " + animationName + " [" + animationPath + "]");
		}
		return asset;
	}
	
	/// <summary>
	/// Drops only the cached prefab references; pooled and spawned instances are untouched.
	/// AssetRequiresAssetBundle will report every animation as needing its bundle again.
	/// </summary>
	public void ClearAnimations(){
		_animationDictionary.Clear();
	}
	#endregion
		
	/// <summary>
	/// Example: "Units/Orc/atlas/knight" is cached and looked up as "knight". On a miss the full
	/// path is used for loading.
	/// </summary>
	public SmoothMoves.TextureAtlas GetTextureAtlas( string atlasPath ){
		string[] atlasParts = atlasPath.Split('/');
		if (_atlasDictionary.ContainsKey(atlasParts[atlasParts.Length-1])) {
			return _atlasDictionary[atlasParts[atlasParts.Length-1]];
		}
		return GetTextureAtlas(atlasParts[atlasParts.Length-1], atlasPath);
	}
	
	public bool AssetRequiresAssetBundle(string assetName, CogAssetManifest.AssetType assetType){
		return AssetRequiresAssetBundle(assetName, null, assetType);
	}
	
	/// <summary>
	/// Returns false for a null, empty or "none" bundle name, or when no item name is given and the
	/// bundle is listed in _loadingAssetBundles. Otherwise it returns whether the relevant cache
	/// lacks the item. Atlases, icons, music and avatars are checked by item name; animations by
	/// bundle name, since each animation has its own bundle. Asset types not listed always report
	/// true.
	/// </summary>
	public bool AssetRequiresAssetBundle(string assetName, string assetItemName, CogAssetManifest.AssetType assetType){
		bool retrieveAssetBundle = true;
		if (assetName == null || assetName.Length == 0 || assetName.ToLower().Equals("none") || (assetItemName == null && _loadingAssetBundles.Contains(assetName))){
			retrieveAssetBundle = false;
		}
		if (retrieveAssetBundle){
			switch (assetType){
			case CogAssetManifest.AssetType.Weapons:
			case CogAssetManifest.AssetType.Units:
				retrieveAssetBundle = !_atlasDictionary.ContainsKey(assetItemName);
				break;
			case CogAssetManifest.AssetType.UnitAnimations:
				retrieveAssetBundle = !_animationDictionary.ContainsKey(assetName);
				break;
			case CogAssetManifest.AssetType.DeckIcons:
				retrieveAssetBundle = !_deckIconDictionary.ContainsKey(assetItemName);
				break;
			case CogAssetManifest.AssetType.DeckIconsLarge:
				retrieveAssetBundle = !_largeDeckIconDictionary.ContainsKey(assetItemName);
				break;
			case CogAssetManifest.AssetType.Music:
				retrieveAssetBundle = !_musicDictionary.ContainsKey(assetItemName);
				break;
			case CogAssetManifest.AssetType.Avatars:
				retrieveAssetBundle = !_avatarDictionary.ContainsKey(assetItemName);
				break;
			}
		}
		return retrieveAssetBundle;
	}

	public int RetrieveAssetBundleIfNeeded(string assetName, string assetPath, CogAssetManifest.AssetType assetType){
		return RetrieveAssetBundleIfNeeded(assetName, assetPath, null, assetType);
	}
	
	/// <summary>
	/// Check and request in one step. It returns 1 when a request was made, so callers can add the
	/// result to their own download counts, and raises AssetsBeingLoaded on the singleton.
	/// </summary>
	public int RetrieveAssetBundleIfNeeded(string assetName, string assetPath, string assetItemName, CogAssetManifest.AssetType assetType){
		if (Instance.AssetRequiresAssetBundle(assetName, assetItemName, assetType)){
			Instance.AssetsBeingLoaded++;
			CogAssetBundleController.Instance.RetrieveAssetBundle(assetName, assetPath, assetItemName, assetType);
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Gets the atlas. this method will load an atlas if it doesn't already exist in the asset controller
	/// NOTE: atlasName here is only the UNIQUE PART OF THE NAME
	/// </summary>
	/// <returns>
	/// The atlas.
	/// </returns>
	/// <param name='atlasName'>
	/// Atlas name.
	/// </param>
	public SmoothMoves.TextureAtlas GetTextureAtlas(string atlasName, string atlasPath){
		if (atlasName == null || atlasName.Length < 1 || atlasName.ToLower().Equals("none")) {
			return null;
		}
		if (_atlasDictionary.ContainsKey(atlasName)){
			return _atlasDictionary[atlasName];
		}
		SmoothMoves.TextureAtlas atlas = (SmoothMoves.TextureAtlas)LoadResource(atlasPath,  typeof(SmoothMoves.TextureAtlas), ".asset");
		if (atlas != null){
			_atlasDictionary[atlasName] = atlas;
		}
		else{
			UnityEngine.Debug.LogWarning("Failed to load atlas " + atlasName + " [" + atlasPath + "]");
		}
		return atlas;
	}
	

	/// <summary>
	/// Loads the texture atlas into the bone animation.
	/// NOTE: atlasName here is only the UNIQUE PART OF THE NAME
	/// </summary>
	/// <param name='atlasName'>
	/// Atlas name.
	/// </param>
	/// <param name='atlasPath'>
	/// Atlas path.
	/// </param>
	public void LoadTextureAtlasForBoneAnimation(SmoothMoves.BoneAnimation boneAnimation, string atlasName, string atlasPath){
		if (!CogUtil.BoneAnimationContainsTextureAtlas(boneAnimation, atlasName)){
			SmoothMoves.TextureAtlas atlas = GetTextureAtlas(atlasName, atlasPath);
			if (atlas != null){
				if (CogUtil.BoneAnimationContainsTextureAtlas(boneAnimation, atlasName)){
					UnityEngine.Debug.LogWarning("BoneAnimation contains an atlas but doesn't contain valid data for said atlas ["+atlasName+"]");
					RemoveTextureAtlasFromBoneAnimation(boneAnimation, atlasName);
					boneAnimation.animationData.textureAtlasDictionary.ToDictionary().Remove(atlasName);
				}
				AddTextureAtlasToBoneAnimation(boneAnimation, atlas);
			} else {
				print ("[WARN] failed to load atlas " + atlasPath);
			}
		}
		else{
			print ("[INFO] atlas " + atlasName + " already loaded");
		}
	}

	/// <summary>
	/// Adds the texture atlas to the bone animation.
	/// </summary>
	/// <param name='boneAnimation'>
	/// Bone animation.
	/// </param>
	/// <param name='atlas'>
	/// Atlas.
	/// </param>
	public bool AddTextureAtlasToBoneAnimation(SmoothMoves.BoneAnimation boneAnimation, SmoothMoves.TextureAtlas atlas){
		if (atlas == null){
			UnityEngine.Debug.LogWarning("Attempting to load a null textureatlas into bone animation");
			return false;
		}
		if (atlas.material == null){ 
			UnityEngine.Debug.LogWarning("Atlas '"+atlas.name+"' has no material"); 
			return false;
		}
		if (boneAnimation == null){
			UnityEngine.Debug.LogWarning("Attempting to load a textureatlas into a null bone animation"); 
			return false;
		}
		
		bool exists = false;
		foreach (SmoothMoves.TextureAtlas textureAtlas in boneAnimation.textureAtlases){
			if (textureAtlas == null) continue;
			if (textureAtlas.name == atlas.name){
				exists = true;
			}
		}
		
		if (!exists) {
			List<SmoothMoves.TextureAtlas> atlases = new List<SmoothMoves.TextureAtlas>();
			atlases.AddRange(boneAnimation.textureAtlases);
			if (!atlases.Contains(atlas))atlases.Add(atlas);
			boneAnimation.textureAtlases = atlases.ToArray();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Removes the texture atlas from bone animation.
	/// </summary>
	/// <param name='boneAnimation'>
	/// Bone animation.
	/// </param>
	/// <param name='atlasName'>
	/// Atlas name.
	/// </param>
	private void RemoveTextureAtlasFromBoneAnimation(SmoothMoves.BoneAnimation boneAnimation, string atlasName){
		SmoothMoves.TextureAtlas foundAtlas = null;
		foreach (SmoothMoves.TextureAtlas atlas in boneAnimation.textureAtlases){
			if (atlas.name == atlasName) {
				foundAtlas = atlas;
			}
		}
	
		if (foundAtlas == null) {
			return;
		}
		
		List<SmoothMoves.TextureAtlas> atlases = new List<SmoothMoves.TextureAtlas>();
		atlases.AddRange(boneAnimation.textureAtlases);
		if (atlases.Contains(foundAtlas))atlases.Remove (foundAtlas);
		boneAnimation.textureAtlases = atlases.ToArray();
	}
	
	/// <summary>
	/// Adds every cached atlas, unit and weapon atlases alike, to the animation, skipping any it
	/// already has by name.
	/// </summary>
	public void LoadTextureAtlasesIntoBoneAnimation(SmoothMoves.BoneAnimation boneAnimation){
		foreach (string key in _atlasDictionary.Keys){
			SmoothMoves.TextureAtlas atlas = (SmoothMoves.TextureAtlas)_atlasDictionary[key];
			AddTextureAtlasToBoneAnimation(boneAnimation, atlas);
		}
	}

	/// <summary>
	/// Registers the music asset.
	/// </summary>
	/// <returns>
	/// The music asset.
	/// </returns>
	/// <param name='assetName'>
	/// Asset name.
	/// </param>
	public int RegisterMusicAsset(string assetName){
		int assetsRequestedDownload = 0;
		if (UseAssetBundles){
			string musicAssetBundleKey = "BkdMusic";
			if (AssetRequiresAssetBundle(musicAssetBundleKey, assetName, CogAssetManifest.AssetType.Music)){
				AssetsBeingLoaded++;
				CogAssetBundleController.Instance.RetrieveAssetBundle(musicAssetBundleKey, "Music", assetName, CogAssetManifest.AssetType.Music);
				assetsRequestedDownload++;
			}
		} else {
			GetMusicAsset("Music/"+assetName);
		}
		return assetsRequestedDownload;
	}

	/// <summary>
	/// Gets the music asset.
	/// </summary>
	/// <returns>
	/// The music asset.
	/// </returns>
	/// <param name='assetPath'>
	/// Asset path.
	/// </param>
	public AudioClip GetMusicAsset(string assetPath){
		string[] musicParts = assetPath.Split('/');
		if (_musicDictionary.ContainsKey(musicParts[musicParts.Length-1])) {
			return _musicDictionary[musicParts[musicParts.Length-1]];
		}
		return GetMusicAsset(musicParts[musicParts.Length-1], assetPath);
	}

	//NOTE:ONLY the proper name, not the whole path
	public AudioClip GetMusicAsset(string assetName, string assetPath){
		foreach (string key in _musicDictionary.Keys){
			print("[tdw] music key: " + key);
		}
		// Null, empty or "none" names return null. Hits return the cached clip; a successful load
		// is cached under the bare name; a failed load is logged and retried next time.
		if (assetName == null || assetName.Length < 1 || assetName.ToLower().Equals("none")) {
			return null;
		}
		if (_musicDictionary.ContainsKey(assetName)){
			return _musicDictionary[assetName];
		}
		AudioClip asset = (AudioClip)LoadResource(assetPath,  typeof(AudioClip), ".wav");
		if (asset != null){
			_musicDictionary[assetName] = asset;
		}
		else{
			UnityEngine.Debug.LogWarning("Failed to load music file " + assetName + " [" + assetPath + "]");
		}
		return asset;
	}
	
	/// <summary>
	/// The dictionary is keyed by bare clip name, so a full path passed here will not match.
	/// </summary>
	public bool HasMusic(string assetPath){
		return _musicDictionary.ContainsKey(assetPath);
	}
	
	/// <summary>
	/// Expects the same item path used as the icon key, for example
	/// "deck_icons/spell_deck_icons/orc/&lt;CardID&gt;".
	/// </summary>
	public bool HasDeckIcon(string assetPath, bool largeIcon = false){
		if (largeIcon) return _largeDeckIconDictionary.ContainsKey(assetPath);
		return _deckIconDictionary.ContainsKey(assetPath);
	}
	
	/// <summary>
	/// In bundle mode this only uses a texture already delivered to the icon caches; it never
	/// requests a download, and it returns null with a warning if the texture is missing. Without
	/// bundles the path is loaded from Resources. Each success takes a reference that
	/// CleanUpTexture(assetPath) must release.
	/// </summary>
	public tk2dSpriteCollectionData LoadDeckIconSpriteFromAssetBundle(string assetPath, bool largeIcon = false){
		tk2dSpriteCollectionData spriteCollection = null;
		if (UseAssetBundles){
			if (!largeIcon && _deckIconDictionary.ContainsKey(assetPath)){
				spriteCollection = LoadTexture(assetPath, _deckIconDictionary[assetPath]);
			}
			if (largeIcon && _largeDeckIconDictionary.ContainsKey(assetPath)){
				spriteCollection = LoadTexture(assetPath, _largeDeckIconDictionary[assetPath]);
			}
			if (spriteCollection == null){
				UnityEngine.Debug.LogWarning("Failed to load deck icon for "+assetPath+" (large:"+largeIcon+")");
			}
		} else {
			spriteCollection = LoadTexture(assetPath);
		}
		return spriteCollection;
	}

	/// <summary>
	/// Same pattern as the deck-icon method, using the avatar cache.
	/// </summary>
	public tk2dSpriteCollectionData LoadAvatarSpriteFromAssetBundle(string assetPath){
		tk2dSpriteCollectionData spriteCollection = null;
		if (UseAssetBundles){
			if (_avatarDictionary.ContainsKey(assetPath)){
				spriteCollection = LoadTexture(assetPath, _avatarDictionary[assetPath]);
			}
			if (spriteCollection == null){
				UnityEngine.Debug.LogWarning("Failed to load avatar for "+assetPath);
			}
		} else {
			spriteCollection = LoadTexture(assetPath);
		}
		return spriteCollection;
	}
	
	/// <summary>
	/// Returns a one-sprite tk2d collection for the texture, keyed and named by path, and adds one
	/// reference per call. First call: the count is set to 0 inside the branch and raised to 1
	/// below. Example: two calls give 2, and two CleanUpTexture calls bring it to 0 and destroy the
	/// collection. A texture passed in is used only when the path is not cached yet.
	/// </summary>
	public tk2dSpriteCollectionData LoadTexture(string path, Texture2D texture = null){
		// check if anybody is using it already
		if (!_spriteCollections.ContainsKey(path)) {
			//if the texture isn't set, load it locally
			if (texture == null){
				texture = (Texture2D)LoadResource(path,  typeof(Texture2D), ".png");
			}
			// With no texture, neither a collection nor a reference count is created, and the
			// caller gets null.
			if (texture == null) return null;
			Rect region = new Rect(0.0f, 0.0f, texture.width, texture.height);
			// The anchor is the texture centre using integer division. Example: a 101 by 64
			// texture anchors at (50, 32).
			Vector2 anchor = new Vector2(texture.width / 2, texture.height / 2);
			tk2dRuntime.SpriteCollectionSize size = tk2dRuntime.SpriteCollectionSize.Explicit(1.0f, texture.height);
			tk2dSpriteCollectionData spriteCollection = tk2dSpriteCollectionData.CreateFromTexture(texture, size, new string[] { path }, new Rect[] { region }, new Vector2[] { anchor });

			spriteCollection.gameObject.tag = "Asset";
			// The collection's game object is tagged "Asset" and carries its path on a
			// CogSpriteCollectionUnloader component.
			spriteCollection.gameObject.AddComponent<CogSpriteCollectionUnloader>().Path = path;

			_spriteCollections[path] = spriteCollection;
			if (!_spriteCollectionReferenceCounts.ContainsKey(path)){
				_spriteCollectionReferenceCounts[path] = 0;
			} else {
				_spriteCollectionReferenceCounts[path] = _spriteCollectionReferenceCounts[path]+1;
			}
			
		}

		// increment reference count
		// can't just use spriteCollection.refcount here as dictionary holds a reference
		if (_spriteCollectionReferenceCounts.ContainsKey(path)){
			_spriteCollectionReferenceCounts[path] = _spriteCollectionReferenceCounts[path] + 1;
		} else {
			UnityEngine.Debug.LogWarning ("Texture is in sprite collections but there is no reference count");
		}
		return _spriteCollections[path];
	}

	/// <summary>
	/// Releases one reference and destroys the collection when the count reaches zero or less. It
	/// returns false only for a path that has no collection.
	/// </summary>
	public bool CleanUpTexture(string path){
		if (_spriteCollections.ContainsKey(path)) {
			_spriteCollectionReferenceCounts[path] = _spriteCollectionReferenceCounts[path] - 1;
			if (_spriteCollectionReferenceCounts[path] <= 0) {
				RemoveTexture(path);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Removes the collection whatever its count. It warns when references remain, unless _quitting
	/// is set, then destroys the collection's game object, so sprites still using it lose their
	/// data.
	/// </summary>
	public void RemoveTexture(string path){
		if (_spriteCollections.ContainsKey(path)) {
			if (_spriteCollectionReferenceCounts[path] > 0 && !_quitting){
				UnityEngine.Debug.LogWarning("There are still references to sprite collection '" + path + "' and it is being removed. This may not be an issue.");
			}
			tk2dSpriteCollectionData data = _spriteCollections[path];
			_spriteCollectionReferenceCounts.Remove(path);
			_spriteCollections.Remove(path);
			CogUtil.Destroy(data.gameObject);
		}
	}

	/// <summary>
	/// Sets the correct weapons and armor on the unit display
	/// </summary>
	public void SetAnimationAtlases(SmoothMoves.BoneAnimation boneAnimation, CogUnitAnimationData animationData, CogUnitData cardData){
		string faction = cardData.Faction.ToString();
		string unitAtlas = cardData.UnitAtlas;
		string weaponAtlas = cardData.WeaponAtlas;
		string weaponKey = cardData.WeaponName;
		CogConstants.WeaponType weaponType = cardData.WeaponType;
		string offhandAtlas = cardData.OffhandItemAtlas;
		string offhandKey = cardData.OffhandItemName;
		CogConstants.OffhandItemType offhandType = cardData.OffhandItemType;
		bool showCape = cardData.ShowCape;
		bool showHelmet = cardData.ShowHelmet;
		bool showShoulderArmor = cardData.ShowShoulderArmor;
		bool showCleavage = cardData.Gender == CogConstants.Gender.Female;
		bool showSkirt = cardData.ShowSkirt;
		
		SetAnimationAtlases(boneAnimation, animationData, faction, unitAtlas, weaponAtlas, weaponKey, weaponType, offhandAtlas, offhandKey, offhandType, showCape, showHelmet, showShoulderArmor, showCleavage, showSkirt, cardData.MovementType == CogConstants.MovementType.Fly);
	}
	/// <summary>
	/// Sets the correct weapons and armor on the unit display
	/// </summary>
	public void SetAnimationAtlases(SmoothMoves.BoneAnimation boneAnimation, CogUnitAnimationData animationData, string faction, string unitAtlas, string weaponAtlasName, string weaponKey, CogConstants.WeaponType weaponType, string offhandItemAtlasName, string offhandItemKey, CogConstants.OffhandItemType offhandItemType, bool showCape, bool showHelmet, bool showShoulderArmor, bool showCleavage, bool showSkirt, bool flying){
		string atlasPath = "Units/"+faction+"/atlas/"+unitAtlas;
		// Goes through the cache keyed by atlas name, so any faction's already loaded atlas with
		// this name is returned.
		SmoothMoves.TextureAtlas atlas = CogAssetController.Instance.GetTextureAtlas(atlasPath);
		
		if (atlas == null) {
			UnityEngine.Debug.LogError("No texture atlas found for "+atlasPath);
		}
		
		if (boneAnimation == null) {
			UnityEngine.Debug.LogError("[ERROR] null boneAnimation");
			return;
		}
		
		if (atlas != null){
			AddTextureAtlasToBoneAnimation(boneAnimation, atlas);
			string defaultAtlasName = flying ? animationData.FlyingDefaultTextureAtlasName : animationData.DefaultTextureAtlasName;
			CogConstants.Faction defaultFaction = flying ? animationData.FlyingDefaultTextureAtlasFaction : animationData.DefaultTextureAtlasFaction;
			SmoothMoves.TextureAtlas defaultAtlas = CogAssetController.Instance.GetTextureAtlas("Units/"+defaultFaction+"/atlas/"+defaultAtlasName);
			// The cache is keyed by name only, so this loop adds something only when no atlas of
			// that name is cached yet. It then tries Resources once per faction, in enum order,
			// until one loads.
			if (defaultAtlas == null){
				foreach (CogConstants.Faction currentFaction in System.Enum.GetValues(typeof(CogConstants.Faction))){
					
					//see if the atlas is loaded
					if (defaultAtlas == null) defaultAtlas = CogAssetController.Instance.GetTextureAtlas("Units/"+currentFaction+"/atlas/"+defaultAtlasName);
					
				}
			}
			
			if (defaultAtlas == null) UnityEngine.Debug.LogWarning("[WARN]  could not find a default atlas for: "+defaultAtlasName+". But did find: "+atlas);
			bool backOpen = false;
			bool frontOpen = false;
			
			// Swapping runs only when the unit atlas and the default atlas differ by name; a unit
			// that uses the default atlas keeps the prefab's textures.
			if (defaultAtlas != null && !defaultAtlas.name.Equals(atlas.name)){
				foreach (string textureName in atlas.textureNames){
					//swap a texture if it is not already... in this atlas, look for the animations ..hmm
					SmoothMoves.TextureAtlas originalAtlas = defaultAtlas;
					
					// The bone name comes from the texture name. Example: "front_lower_arm_open"
					// becomes "front lower arm open", and the trailing " open" (5 characters) is
					// cut to give "front lower arm".
					string boneName = textureName.Replace('_',' ');
					
					if (boneName.EndsWith(" open")) boneName = boneName.Substring(0, boneName.Length-5);
					//find this bone in the animation
					foreach (SmoothMoves.AnimationClipSM_Lite animationClip in boneAnimation.mAnimationClips){
						if (animationClip.animationName.Equals("idle 1")){ //NOTE: i'm using the idle 1 because we only want to set the texture on the one that is in the first frame
							foreach (SmoothMoves.AnimationClipBone_Lite bone in animationClip.bones){
								SmoothMoves.AnimationBone boneAnimationData = CogUtil.GetBoneAnimationForIndex( boneAnimation, bone.boneDataIndex);
								if (boneAnimationData.boneName.Equals(boneName)){
									foreach (SmoothMoves.TextureAtlas textureAtlas in boneAnimation.textureAtlases){
										if (textureAtlas == null) {
											UnityEngine.Debug.LogError("textureAtlas is null for bone '"+boneAnimationData.boneName+"' on boneAnimation '"+boneAnimation.name+"'. Bone Animation probably needs to be rebuilt.");
											continue;
										}
										// The atlas currently drawing the bone is found by
										// matching material instance ids. If several match, the
										// last one wins; if the bone is absent from "idle 1", the
										// default atlas is kept as the source.
										if (textureAtlas.material.GetInstanceID() == boneAnimationData.boneAnimation.mMaterialSource[boneAnimationData.materialIndex].GetInstanceID()) {
											originalAtlas = textureAtlas;
										}
									}
								}
							}
						}
					}
					
					// When the source atlas has no texture of this name, a plain texture swap
					// cannot match it. SwapBoneTexture is then given the bone, with the source
					// atlas's "hot_spot" texture as the original and the unit atlas texture as the
					// replacement. This happens only if the bone appears in the first clip.
					if (!originalAtlas.textureNames.Contains(textureName)){
						bool doSwap = false;
						foreach (SmoothMoves.AnimationClipBone_Lite bone in boneAnimation.mAnimationClips[0].bones){ //NOTE: this was the 0th index, meaning the first index animation.. probab
							SmoothMoves.AnimationBone boneAnimationData = CogUtil.GetBoneAnimationForIndex( boneAnimation, bone.boneDataIndex);
							
							if (boneAnimationData.boneName.Equals(boneName)){
								doSwap = true;
								break;
							}
						}
						
						if (doSwap){
							boneAnimation.SwapBoneTexture(boneName, originalAtlas.name, "hot_spot", atlas.name, textureName);
						}
					} else if (textureName != "hot_spot") {
						//NOTE: fix for openness
						string fixedTextureName = textureName;
						// Animations marked with an open lower arm have their source name given
						// "_open". Example: with BackLowerArmOpen, "back_lower_arm" is swapped
						// from the source's "back_lower_arm_open" to the unit atlas's
						// "back_lower_arm".
						if ((animationData.BackLowerArmOpen && fixedTextureName.StartsWith("back_lower_arm") && !fixedTextureName.EndsWith("open")) ||
							(animationData.FrontLowerArmOpen && fixedTextureName.StartsWith("front_lower_arm") && !fixedTextureName.EndsWith("open"))){
							fixedTextureName = fixedTextureName + "_open";
						}
						
						// If the source atlas has an "_open" variant that the unit atlas lacks,
						// the swap runs without the once-per-arm limits below.
						if (originalAtlas.textureNames.Contains(textureName+"_open") && !atlas.textureNames.Contains(textureName+"_open")){
							boneAnimation.SwapTexture(originalAtlas.name, fixedTextureName, atlas.name, textureName); //for some reason this fails... i think it's because there is an open version of this texture
						} else if (originalAtlas.name != atlas.name || fixedTextureName != textureName){
							// Lower-arm swaps are made at most once per side for each call,
							// through backOpen and frontOpen, and are skipped when both atlases
							// share a name.
							if (fixedTextureName.StartsWith("back_lower_arm")){
								if (originalAtlas.name == atlas.name) continue;
								if (backOpen) continue;
								backOpen = true;
							}
							
							if (fixedTextureName.StartsWith("front_lower_arm")){
								if (originalAtlas.name == atlas.name) continue;
								if (frontOpen) continue;
								frontOpen = true;
							}
							boneAnimation.SwapTexture(originalAtlas.name, fixedTextureName, atlas.name, textureName); //for some reason this fails... i think it's because there is an open version of this texture
						}
					}
				}
			}
			
			
			
		} else UnityEngine.MonoBehaviour.print("[WARN] animation atlas not set on unit "+this.name);
		string weaponAtlasPath = "Weapons/"+faction+"/atlas/"+weaponAtlasName;
		string offhandItemAtlasPath = "Weapons/"+faction+"/atlas/"+offhandItemAtlasName;
		SmoothMoves.TextureAtlas weaponAtlas = null;
		// Empty atlas names leave the atlas null, which hides the matching bone below when the
		// animation has that bone; "none" also yields null through GetTextureAtlas.
		if (!string.IsNullOrEmpty(weaponAtlasName)){
			weaponAtlas = CogAssetController.Instance.GetTextureAtlas(weaponAtlasPath);
		}
		
		SmoothMoves.TextureAtlas offhandItemAtlas = null;
		if (!string.IsNullOrEmpty(offhandItemAtlasName)){
			offhandItemAtlas = CogAssetController.Instance.GetTextureAtlas(offhandItemAtlasPath);
		}
		
		// Weapon textures are set on the clip the unit will show: "flying" for flying units,
		// otherwise "idle 1".
		string boneAnimationFlyingOrIdleName = "idle 1";
		if (flying){
			boneAnimationFlyingOrIdleName = "flying";
		}
		
		// The front weapon is shown only with a loaded atlas, a type other than None and a texture
		// key; otherwise it is hidden. Animations without a front weapon are not touched.
		if (animationData.HasFrontWeapon){
			if (weaponAtlas != null && weaponType != CogConstants.WeaponType.None && !string.IsNullOrEmpty(weaponKey)) {
				//bring up front weapon if active and if flying animation and is flying unit or if ground animation and ground unit
				CogUtil.SwapBoneAnimationTextures(boneAnimation, "front weapon", boneAnimationFlyingOrIdleName, weaponAtlas.name, weaponKey);
				boneAnimation.HideBone("front weapon", false);
			} else {
				boneAnimation.HideBone("front weapon", true);
			}
		}
		
		// The offhand item uses the "back weapon" bone under the same three conditions.
		if (animationData.HasOffhandItem){
			if (offhandItemAtlas != null && offhandItemType != CogConstants.OffhandItemType.None && !string.IsNullOrEmpty(offhandItemKey)) {
				CogUtil.SwapBoneAnimationTextures(boneAnimation, "back weapon", boneAnimationFlyingOrIdleName, offhandItemAtlas.name, offhandItemKey);
				boneAnimation.HideBone("back weapon", false);
				
			} else {
				boneAnimation.HideBone("back weapon", true);
			}
		}
		// These toggles run whether or not a body atlas was found; the breast bones are changed
		// only when the animation declares them.
		CogUtil.HideBone(boneAnimation, "cape", !showCape);
		CogUtil.HideBone(boneAnimation, "helmet", !showHelmet);
		CogUtil.HideBone(boneAnimation, "front shoulder armor", !showShoulderArmor);
		CogUtil.HideBone(boneAnimation, "back shoulder armor", !showShoulderArmor);
		if (animationData.HasBreasts){
			CogUtil.HideBone(boneAnimation, "lf breast", !showCleavage);
			CogUtil.HideBone(boneAnimation, "rt breast", !showCleavage);
		}
		CogUtil.HideBone(boneAnimation, "skirt", !showSkirt);
	}
	
	/// <summary>
	/// Adds the asset.
	/// </summary>
	/// <param name='assetType'>
	/// Asset type.
	/// </param>
	public void AddAsset(CogAssetManifest.AssetType assetType, string assetName, Object loadedObject){
		switch (assetType){
		case CogAssetManifest.AssetType.Weapons:
		case CogAssetManifest.AssetType.Units:
			if (loadedObject != null){
				SmoothMoves.TextureAtlas atlas = (SmoothMoves.TextureAtlas) loadedObject;
				
				//load shader via code to get around cross-plat issues with loading shader from filename
				string shaderName = atlas.material.shader.name;
				// The atlas material's shader is looked up again by name among the shaders
				// available at runtime. If the lookup finds nothing, the delivered shader is kept.
				Shader newShader = Shader.Find(shaderName);
				if (newShader != null) atlas.material.shader=newShader;
				
				_atlasDictionary[assetName] = atlas;
			} else {
				UnityEngine.Debug.Log("No object loaded for "+assetName);
			}
			break;
		case CogAssetManifest.AssetType.UnitAnimations:
			if (loadedObject != null){
				_animationDictionary[assetName] = (GameObject)loadedObject;
			}
			break;
		case CogAssetManifest.AssetType.DeckIcons:
			if (loadedObject != null){
				// The "as" casts store null rather than throwing when a delivered object has the
				// wrong type. ContainsKey then still reports the key as present.
				_deckIconDictionary[assetName] = loadedObject as Texture2D;
			}
			break;
		case CogAssetManifest.AssetType.DeckIconsLarge:
			if (loadedObject != null){
				_largeDeckIconDictionary[assetName] = loadedObject as Texture2D;
			}
			break;
		case CogAssetManifest.AssetType.Music:
			if (loadedObject != null){
				_musicDictionary[assetName] = loadedObject as AudioClip;
			} else {
				UnityEngine.Debug.Log("No object loaded for "+assetName);
			}
			break;
		case CogAssetManifest.AssetType.Avatars:
			if (loadedObject != null){
				_avatarDictionary[assetName] = loadedObject as Texture2D;
			}
			break;
		}
		Instance.AssetsBeingLoaded--;
		CogNotificationController.Instance.SendNotification("ASSET_LOADED");
		return;
		
	}
}
