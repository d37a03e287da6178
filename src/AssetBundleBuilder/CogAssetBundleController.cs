    /*
     * Fetches asset bundles from the web for requested assets and passes the loaded object to
     * CogAssetController. Each RetrieveAssetBundle call starts its own coroutine. The coroutine
     * first asks CogAssetController whether a bundle is needed at all. It then makes sure the
     * shared manifest is present: one coroutine downloads it while the others wait on a lock flag.
     * Next it reads the bundle's version from the manifest, downloads the bundle or takes it from
     * the cache, and loads the named object from it. Bundles are kept by asset name for reuse, and
     * a list of in-flight names makes duplicate requests wait for the first one.
     */
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using SmoothMoves;
    using UnityEngine;

    /// <summary>
    /// Scene-wide single instance: Awake publishes itself through Instance, and OnDestroy clears it
    /// and unloads the kept bundles.
    /// </summary>
    public class CogAssetBundleController : CogMonoBehaviour
    {
        public static string AssetBundleWebLocation = "http://cdn.studio.example/";
        /// <summary>
        /// Re-read from the COG_CDN_URL environment variable on every access, with a fixed default
        /// when it is unset. Each request reads it once, and both the manifest URL and the bundle
        /// URLs are built on that value.
        /// </summary>
        public static string AssetBundleSecureWebLocation { get { return Environment.GetEnvironmentVariable("COG_CDN_URL") ?? "https://cdn-secure.studio.example/"; } }
        /// <summary>
        /// Holds null until Awake runs and again after OnDestroy, so callers of Instance must allow
        /// for null.
        /// </summary>
        private static CogAssetBundleController _instance;

        /// <summary>
        /// Holds null until the first manifest download that decodes successfully; every coroutine
        /// shares it and reads versions from it.
        /// </summary>
        private CogAssetManifest _assetManifest;
        /// <summary>
        /// Set while one coroutine is downloading the manifest, so other coroutines wait a frame at
        /// a time instead of starting their own download.
        /// </summary>
        private bool _assetManifestLock;
        /// <summary>
        /// Keyed by asset name. Only non-null bundles are stored, and an entry is never replaced
        /// once present.
        /// </summary>
        private Dictionary<string, AssetBundle> _assetBundleDictionary;
        /// <summary>
        /// Names whose first request has not yet reached the bundle-storing step. A later request
        /// for the same name waits until the name is removed.
        /// </summary>
        private List<string> _loadingAssetBundles;
        /// <summary>
        /// Counts bundles that are being fetched and were not already cached. A change from 0 to 1
        /// sends cogDownloadingStarted, and a return to 0 sends cogDownloadingFinished.
        /// </summary>
        private int _assetBundlesDownloading = 0;


        public static CogAssetBundleController Instance
        {
            get { return _instance; }
        }

        protected override void Awake()
        {
            base.Awake();

            _instance = this;
            _assetBundleDictionary = new Dictionary<string, AssetBundle>();
            _loadingAssetBundles = new List<string>();
        }

        #region Public Methods
        /// <summary>
        /// True from the moment a request for the name starts until its bundle step finishes,
        /// including while a duplicate request waits.
        /// </summary>
        public bool IsLoadingAssetBundle(string assetBundle)
        {
            return _loadingAssetBundles.Contains(assetBundle);
        }

        /// <summary>
        /// Passes a null item name. For the types whose load step splits the item name, that step
        /// throws, and the catch block's Resources fallback then supplies the object.
        /// </summary>
        public void RetrieveAssetBundle(string assetName, string assetPath, CogAssetManifest.AssetType assetType)
        {
            RetrieveAssetBundle(assetName, assetPath, null, assetType);
        }

        public void RetrieveAssetBundle(string assetName, string assetPath, string assetItemName, CogAssetManifest.AssetType assetType)
        {
            // The coroutine runs on this component, so Unity stops it if the component is
            // destroyed or its GameObject is deactivated.
            StartCoroutine(RetrieveAssetBundleFromWWW(assetName, assetPath, assetItemName, assetType));
        }

        private IEnumerator RetrieveAssetBundleFromWWW(string assetName, string assetPath, string assetItemName, CogAssetManifest.AssetType assetType)
        {
            // If we're loading it remotely, setup the url to request and retrieve from the www
            bool shouldLoad = CogAssetController.Instance.AssetRequiresAssetBundle(assetName, assetItemName, assetType);
            // If no bundle is needed, a name other than "none" (compared case-insensitively) still
            // decrements AssetsBeingLoaded and sends ASSET_LOADED, so the load counter stays
            // balanced.
            if (shouldLoad)
            {
                // The flag is taken before the name is added. The first request sees false, and
                // any overlapping request for the same name sees true and waits further down.
                bool alreadyLoading = _loadingAssetBundles.Contains(assetName);
                if (!alreadyLoading)
                {
                    _loadingAssetBundles.Add(assetName);
                }

                string path = AssetBundleSecureWebLocation;

                // Loops until the manifest exists. Each pass either waits one frame because
                // another coroutine holds the lock, or takes the lock and tries a download itself.
                while (_assetManifest == null)
                {
                    if (_assetManifestLock)
                    {
                        yield return 1;
                        continue;
                    }

                    _assetManifestLock = true;
                    // Checked again after the lock is taken, because the previous holder may have
                    // filled the manifest already.
                    if (_assetManifest == null)
                    {
                        string manifestName = "CogAssetManifest";


                        // The name always gets this suffix, so the manifest URL is the base
                        // location followed by "CogAssetManifestWebPlayer".
                        manifestName += "WebPlayer";

                        Debug.Log("Downloading Asset Manifest");
                        WWW manifestWWW = new WWW(path + manifestName);

                        while (!manifestWWW.isDone)
                        {
                            yield return null;
                        }

                        // An empty error counts as success. If decoding still yields null, the
                        // lock is released and the outer loop downloads again without any delay.
                        if (String.IsNullOrEmpty(manifestWWW.error))
                        {
                            _assetManifest = CogUtil.Decode<CogAssetManifest>(manifestWWW.text);
                            if (_assetManifest != null)
                            {
                                _assetManifest.CorrectKeyCasing();
                            }
                        }
                        else
                        {
                            CogEventController.Instance.DispatchEvent(
                                "error.AssetManifest",
                                "Failed to Get Asset Manifest",
                                null,
                                null,
                                manifestWWW.error);

                            // After a failed download it waits half a second and then releases the
                            // lock, and the loop tries again with no limit on attempts.
                            Debug.LogWarning("Error downloading manifest. Will attempt again. Error was " + manifestWWW.error);
                            yield return new WaitForSeconds(0.5f);
                        }
                        _assetManifestLock = false;
                    }

                }

                // For an asset named x, the URL ends "webplayer/<description of the type>/1.0/x".
                // The same URL is both the download address and the cache key.
                path += "webplayer/";
                path += CogUtil.GetDescription(assetType) + "/";
                path += "1.0/";
                path += assetName;

                CogAssetManifest.AssetVersion assetVersion = null;
                // Each asset type builds a different manifest key. When a key finds nothing, the
                // lookup falls back to the raw asset path further down.
                switch (assetType)
                {
                    case CogAssetManifest.AssetType.Weapons:
                    case CogAssetManifest.AssetType.Units:
                        string factionName = null;
                        // Checks every faction, so the last faction whose lowercased name appears
                        // in the asset name wins. If none matches, factionName stays null and the
                        // key becomes "Units//atlas" (or "Weapons//atlas").
                        foreach (CogConstants.Faction faction in Enum.GetValues(typeof(CogConstants.Faction)))
                        {
                            if (assetName.ToLower().Contains(faction.ToString().ToLower()))
                            {
                                factionName = faction.ToString().ToLower();
                            }
                        }
                        assetVersion = _assetManifest.GetAsset(assetType, assetType + "/" + factionName + "/atlas");
                        break;
                    case CogAssetManifest.AssetType.UnitAnimations:
                        assetVersion = _assetManifest.GetAsset(assetType, assetPath + ".prefab");
                        break;
                    case CogAssetManifest.AssetType.DeckIcons:
                    case CogAssetManifest.AssetType.DeckIconsLarge:
                        // Large deck icons share the DeckIcons entries in the manifest.
                        assetVersion = _assetManifest.GetAsset(CogAssetManifest.AssetType.DeckIcons, assetPath);
                        break;
                    case CogAssetManifest.AssetType.Music:
                        assetVersion = _assetManifest.GetAsset(CogAssetManifest.AssetType.Music, assetPath);
                        break;
                    case CogAssetManifest.AssetType.Avatars:
                        assetVersion = _assetManifest.GetAsset(CogAssetManifest.AssetType.Avatars, assetPath);
                        break;
                    default:
                        assetVersion = _assetManifest.GetAsset(assetType, assetPath + ".asset");
                        break;
                }

                if (assetVersion == null)
                {
                    assetVersion = _assetManifest.GetAsset(assetType, assetPath);
                }

                // Without a manifest entry the version defaults to 1. The error is logged, but the
                // download still goes ahead.
                int version = 1;
                if (assetVersion != null)
                {
                    version = assetVersion.Version;
                }
                else
                {
                    Debug.LogError("Did not find asset version for " + assetType + ": " + assetPath);
                }

                // A duplicate request waits here until the first request removes the name, then
                // reuses the stored bundle. If the first request stored nothing, for example after
                // a 404, this request downloads the bundle itself.
                if (alreadyLoading)
                {
                    while (_loadingAssetBundles.Contains(assetName))
                    {
                        yield return 1;
                    }
                }

                AssetBundle assetBundle = null;
                if (_assetBundleDictionary.ContainsKey(assetName))
                {
                    assetBundle = _assetBundleDictionary[assetName];
                }
                else
                {
                    bool loaded = false;
                    float loadingStartTime = Time.realtimeSinceStartup;

                    // The cache is checked once, before downloading, and the same flag gates both
                    // the increment here and the decrement after the loop, which keeps the counter
                    // balanced.
                    bool inCache = Caching.IsVersionCached(path, version);
                    if (!inCache) {
                        if (_assetBundlesDownloading == 0) {
                            CogNotificationController.Instance.SendNotification("cogDownloadingStarted");
                        }
                        _assetBundlesDownloading++;
                    }
                    // Repeats until one of three outcomes: success, a 404, or the "already loaded"
                    // error. Any other error waits half a second and tries again.
                    while (!loaded)
                    {
                        // Cached by URL and version together, so raising an asset's version in the
                        // manifest forces a fresh download.
                        WWW resourceWWW = WWW.LoadFromCacheOrDownload(path, version);
                        // Wait for download to complete
                        while (!resourceWWW.isDone)
                        {
                            yield return 1;
                        }

                        if (String.IsNullOrEmpty(resourceWWW.error))
                        {
                            Debug.Log("Loaded resource '" + assetName + "' (" + version + ") via WWW [" + path + "]. isDone=" + resourceWWW.isDone + " " +
                                (Time.realtimeSinceStartup - loadingStartTime) + "s");

                            loaded = true;
                            assetBundle = resourceWWW.assetBundle;
                        }
                        else if (resourceWWW.error.Contains("404"))
                        {
                            // There's no asset bundle, so we're just going to load directly from resources.
                            Debug.LogWarning("Attempting to load from asset bundle but asset bundle was not on S3: " + path);
                            // Ends with a null bundle. The LoadAsync call below then throws, and
                            // the catch block loads the object from Resources instead.
                            loaded = true;
                        }
                        else if (resourceWWW.error.Contains("A file of the same name is already loaded from another AssetBundle"))
                        {
                            // Unity reports that the bundle is already open, so the bundle kept in
                            // the dictionary is reused. Without an entry, the bundle stays null
                            // and the Resources fallback applies.
                            if (_assetBundleDictionary.ContainsKey(assetName))
                            {
                                assetBundle = _assetBundleDictionary[assetName];
                            }
                            loaded = true;
                        }
                        else
                        {
                            CogEventController.Instance.DispatchEvent(
                                "error.AssetBundle",
                                "Error downloading asset bundle",
                                null,
                                null,
                                resourceWWW.error);

                            Debug.LogWarning("Error downloading asset bundle. Will attempt again. Error was " + resourceWWW.error);
                            yield return new WaitForSeconds(0.5f);
                        }
                    }
                    if (!inCache) {
                        Debug.Log("Downloaded " + path + " in " + (Time.realtimeSinceStartup - loadingStartTime) + " seconds");
                        _assetBundlesDownloading--;
                        if (_assetBundlesDownloading == 0) {
                            CogNotificationController.Instance.SendNotification("cogDownloadingFinished");
                        }
                    }
                    else {
                        Debug.Log("Loaded " + path + " from cache in " + (Time.realtimeSinceStartup - loadingStartTime) + " seconds");
                    }
                }

                AssetBundleRequest request = null;
                UnityEngine.Object loadedObject = null;
                try
                {
                    // Stored before the name is released, so requests waiting on the name find the
                    // bundle in the dictionary.
                    if (assetBundle != null && !_assetBundleDictionary.ContainsKey(assetName))
                    {
                        _assetBundleDictionary[assetName] = assetBundle;
                    }

                    // Removing the name releases any duplicate requests that are waiting on it.
                    _loadingAssetBundles.Remove(assetName);

                    // Units, weapons, icons and avatars load by the last segment of the item name;
                    // for example, "a/b/c" loads "c". Music uses the full item name, and any other
                    // type creates no request, so its object stays null.
                    switch (assetType)
                    {
                        case CogAssetManifest.AssetType.Weapons:
                        case CogAssetManifest.AssetType.Units:
                            string[] unitNameSplit = assetItemName.Split('/');
                            var unitNameKey = unitNameSplit[unitNameSplit.Length - 1];
                            request = assetBundle.LoadAsync(unitNameKey, typeof(TextureAtlas));
                            break;
                        case CogAssetManifest.AssetType.UnitAnimations:
                            request = assetBundle.LoadAsync(assetName, typeof(GameObject));
                            break;
                        case CogAssetManifest.AssetType.DeckIcons:
                        case CogAssetManifest.AssetType.DeckIconsLarge:
                        case CogAssetManifest.AssetType.Avatars:
                            string[] split = assetItemName.Split('/');
                            var key = split[split.Length - 1];
                            request = assetBundle.LoadAsync(key, typeof(Texture2D));
                            break;
                        case CogAssetManifest.AssetType.Music:
                        request = assetBundle.LoadAsync(assetItemName, typeof(AudioClip));
                            break;
                    }
                }
                catch (Exception)
                {
                    // Reached on any exception in the block above, most often a null bundle. Music
                    // and the default types have no fallback here, so their object stays null.
                    switch (assetType)
                    {
                        case CogAssetManifest.AssetType.Weapons:
                        case CogAssetManifest.AssetType.Units:
                            loadedObject = Resources.Load(assetPath, typeof(TextureAtlas)) as TextureAtlas;
                            break;
                        case CogAssetManifest.AssetType.UnitAnimations:
                            loadedObject = Resources.Load(assetPath);
                            break;
                        case CogAssetManifest.AssetType.DeckIcons:
                        case CogAssetManifest.AssetType.DeckIconsLarge:
                        case CogAssetManifest.AssetType.Avatars:
                            Debug.LogWarning("Failed to load " + assetItemName + " from asset bundle. Asset Bundles may need to be rebuilt.");
                            loadedObject = Resources.Load(assetItemName, typeof (Texture2D));
                            break;
                    }
                }

                // Waits for the async load only when the fallback has not already produced an
                // object.
                if (request != null && loadedObject == null)
                {
                    while (!request.isDone)
                    {
                        yield return null;
                    }
                    loadedObject = request.asset;
                }

                // These types register under the item name and all other types under the asset
                // name. The registered object can be null when every path failed.
                switch (assetType)
                {
                    case CogAssetManifest.AssetType.Weapons:
                    case CogAssetManifest.AssetType.Units:
                    case CogAssetManifest.AssetType.DeckIcons:
                    case CogAssetManifest.AssetType.DeckIconsLarge:
                    case CogAssetManifest.AssetType.Music:
                    case CogAssetManifest.AssetType.Avatars:
                        CogAssetController.Instance.AddAsset(assetType, assetItemName, loadedObject);
                        break;
                    default:
                        CogAssetController.Instance.AddAsset(assetType, assetName, loadedObject);
                        break;
                }
            }
            else if (!assetName.ToLower().Equals("none"))
            {
                CogAssetController.Instance.AssetsBeingLoaded--;
                CogNotificationController.Instance.SendNotification("ASSET_LOADED");
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Unload(false) frees the bundle data but leaves objects already loaded from it alive. Any
        /// exception is logged rather than thrown, so teardown continues.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _instance = null;
            try {
                if (_assetBundleDictionary != null) {
                    foreach (KeyValuePair<string, AssetBundle> asset in _assetBundleDictionary) {
                        if (asset.Value != null) {
                            asset.Value.Unload(false);
                        }
                    }
                }
            } catch (Exception ex) {
                Debug.LogError("Error while destroying asset controller: " + ex.Message);
            }
        }

        #endregion

    }
