// CogUtil
// Provides a bunch of utility functions for quickly accessing common functionality

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using System;
using System.Text;
using System.Reflection;
using System.ComponentModel;

using Holoville.HOTween.Plugins;
using Holoville.HOTween.Core;

/// <summary>
/// Static helpers shared across the card game, grouped by region. Persistent values go through
/// PlayerPrefs, and lists are stored as one string with a '+' after each item, a format the string
/// and long variants both read and write. Resource text files feed key=value dictionaries and
/// scenario files, whose blocks spawn heroes, units and cards for whichever player is current.
/// Visual helpers instantiate effect prefabs and change opacity, color and layers, either at once,
/// through coroutine tweens the caller must start, or through HOTween fades. Several string parsers
/// replace the first {TOKEN} repeatedly, and many methods need singleton controllers such as
/// CogCombatController or CogAssetController to exist already.
/// </summary>
public class CogUtil
{
    public static float losTestPoints = 100f;
    /// <summary>
    /// Per-component tolerance used by both Equals overloads; components that differ by less than
    /// 0.001 count as equal.
    /// </summary>
    protected const float VectorEqualityVariance = 0.001f;

    /// <summary>
    /// Setter callbacks that the coroutine tweens invoke with each interpolated value, so the
    /// caller decides where the value lands (a field, a material, a sprite).
    /// </summary>
    public delegate void SetColorMethod(Color input);
    public delegate void SetFloatMethod(float input);

    /// <summary>
    /// Returns the four axis-aligned unit steps in the order right, up, left, down. A new array is
    /// built on each call, so callers may modify it, and subclasses can override to supply a
    /// different step set.
    /// </summary>
    protected virtual Vector2[] Actions()
    {
        return new Vector2[4]{new Vector2(1, 0), new Vector2(0, 1), new Vector2(-1, 0), new Vector2(0, -1)};
    }

    #region Local Save Data Methods

    /// <summary>
    /// Removes the key and flushes PlayerPrefs to disk right away instead of waiting for the
    /// application to quit.
    /// </summary>
    public static void DeleteSaveData(string key)
    {
        PlayerPrefs.DeleteKey(key);
        PlayerPrefs.Save();
    }

    public static void WriteSaveDataInt(string key, int val)
    {
        // Every write helper here calls PlayerPrefs.Save right after setting, so each change is
        // written to disk at once rather than only at shutdown.
        PlayerPrefs.SetInt(key, val);
        PlayerPrefs.Save();
    }

    public static int ReadSaveDataInt(string key)
    {
        // A missing key reads as 0, so a stored 0 and an absent key look the same to callers.
        if (!PlayerPrefs.HasKey(key))
            return 0;

        return PlayerPrefs.GetInt(key);
    }

    public static void WriteSaveDataString(string key, string line)
    {
        PlayerPrefs.SetString(key, line);
        PlayerPrefs.Save();
    }

    public static string ReadSaveDataString(string key)
    {
        if (!PlayerPrefs.HasKey(key))
            return null;

        string data = PlayerPrefs.GetString(key);
        // Both an absent key and a stored empty string come back as null, so callers need only one
        // null check.
        return (data.Length == 0) ? null : data;
    }

    /// <summary>
    /// Duplicates are allowed: adding the same value twice stores it twice. The whole list is read,
    /// extended and rewritten on each call.
    /// </summary>
    public static void AddToSaveDataList_long(string key, long value)
    {
        List<long> list = ReadSaveDataList_long(key);
        list.Add(value);
        WriteSaveDataList_long(key, list);
    }

    public static void RemoveFromSaveDataList_long(string key, long value)
    {
        List<long> list = ReadSaveDataList_long(key);
        // List.Remove drops only the first occurrence, so when a value was stored twice one copy
        // remains.
        if (list.Contains(value))
            list.Remove(value);
        WriteSaveDataList_long(key, list);
        ReadSaveDataList_long(key);
    }

    public static void AddToSaveDataList(string key, string value)
    {
        List<string> list = ReadSaveDataList(key);
        list.Add(value);
        WriteSaveDataList(key, list);
    }

    public static void RemoveFromSaveDataList(string key, string value)
    {
        List<string> list = ReadSaveDataList(key);
        if (list.Contains(value))
            list.Remove(value);
        WriteSaveDataList(key, list);
    }

    /// <summary>
    /// Longs are stored as their decimal ToString text inside the shared '+' format, so a key
    /// written here can also be read with ReadSaveDataList.
    /// </summary>
    public static void WriteSaveDataList_long(string key, List<long> writeData)
    {
        List<string> sList = new List<string>();
        foreach (long id in writeData)
            sList.Add(id.ToString());

        WriteSaveDataList(key, sList);
    }

    public static void WriteSaveDataList(string key, List<string> writeData)
    {
        // Each item is followed by '+', including the last: ["12","7"] becomes "12+7+" and an
        // empty list becomes an empty string. An item that itself contains '+' is read back as
        // separate items.
        string rawText = string.Empty;
        foreach (string id in writeData)
        {
            rawText += id;
            rawText += '+';
        }
        PlayerPrefs.SetString(key, rawText);
        PlayerPrefs.Save();
    }

    public static List<long> ReadSaveDataList_long(string key)
    {
        List<string> rawData = ReadSaveDataList(key);
        List<long> returnData = new List<long>();

        foreach (string rData in rawData)
        {
            // Empty entries are skipped, which drops the trailing empty piece left by the final
            // '+'. Text that long.TryParse rejects is ignored, so "12+x+7+" yields [12, 7].
            if (!string.IsNullOrEmpty(rData))
            {
                long l = 0;
                bool didParse = long.TryParse(rData, out l);
                if (didParse)
                    returnData.Add(l);
            }
        }

        return returnData;
    }

    public static List<string> ReadSaveDataList(string key)
    {
        List<string> returnData = new List<string>();
        if (PlayerPrefs.HasKey(key))
        {
            string rawdata = PlayerPrefs.GetString(key);
            
            // A missing key or an empty stored value yields an empty list, never null.
            if (!string.IsNullOrEmpty(rawdata))
            {
                // Because every item is written with a trailing '+', splitting "a+b+" gives
                // ["a","b",""]; the final empty entry stays in the returned list.
                string[] split = rawdata.Split(new Char[] { '+' });
                foreach (string s in split)
                    returnData.Add(s);
            }
        }
        return returnData;
    }

    /// <summary>
    /// Reads and parses the full list on every call, so each check costs a PlayerPrefs read;
    /// entries that failed to parse can never match.
    /// </summary>
    public static bool SaveDataListContainsLong(string key, long value)
    {
        List<long> list = ReadSaveDataList_long(key);
        foreach (long i in list)
        {
            if (i == value)
                return true;
        }
        return false;
    }

    public static bool SaveDataListContainsString(string key, string value)
    {
        List<string> list = ReadSaveDataList(key);
        foreach (string i in list)
        {
            // String.Equals here is ordinal and case-sensitive, so "Abc" does not match "abc".
            if (i.Equals(value))
                return true;
        }
        return false;
    }
    #endregion

    #region Game Logic Loading
    /// <summary>
    /// Reads the text file (addressed relative to Resources) and returns
    /// each line in an array of strings.
    /// </summary>
    /// <param name="path">File path of UTF-8 file, relative to /Resources. Leave
    /// off the '.txt' file extension.</param>
    /// <returns>Array of strings, each an individual line of Resource .txt file, read in with a UTF-8 encoding.</returns>
    public static string[] ReadTextFile(string path)
    {
        // A missing resource makes ReadFully log an error and return null, which becomes an empty
        // array here so callers can always iterate.
        string doc = ReadFully(path);

        if (doc == null) // file doesn't exist
            return new string[0];

        // Splits on '\n' only, so with '\r\n' line endings each line keeps its trailing '\r'. A
        // file that ends in a newline produces a final empty element.
        return doc.Split(new char[] { '\n' });
    }

    public static string ReadFully(string path)
    {
        // The path is relative to a Resources folder and has no extension; the 'as' cast yields
        // null both when nothing is found and when the asset is not a TextAsset.
        TextAsset textDoc = Resources.Load(path, typeof(TextAsset)) as TextAsset;

        if (textDoc == null)
        {
            Debug.LogError("Could not find read file: " + path);
            return null;
        }

        return textDoc.text;
    }

    // Assumes the path passed in is the url path
    // e.g.: /Data/Warrior_1 => Warrior_1
    public static string GetUnitIDFromPath(string path)
    {
        // For "/Data/Warrior_1" the split gives ["", "Data", "Warrior_1"] and the last element is
        // returned; a path that ends in '/' returns an empty string.
        string[] pathParse = path.Split(new char[] { '/' });
        if (pathParse.Length == 0)
        {
            Debug.LogError("[error] Unit ID not found from path.");
            return null;
        }

        string unitID = pathParse[pathParse.Length - 1]; // unit ID is last subpath
        return unitID;
    }
    /// <summary>
    /// Reads the text document in as a string dictionary. Format should follow:
    /// [Key]=[Value]
    ///
    /// And have '\n' (newline) after each line, even the last line.
    /// </summary>
    public static Dictionary<string, string> ReadFileToDict(string fileUrl)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();

        string[] lines = ReadTextFile(fileUrl);
        foreach (string line in lines)
        {
            // Only the first two '='-separated pieces are used, so "a=b=c" stores "b" under "a",
            // and a line without '=' maps to an empty value. The empty line after the final
            // newline becomes the key ""; Dictionary.Add throws ArgumentException on any repeated
            // key, including a second empty line.
            string[] tokens = line.Split(new char[] { '=' });
            dict.Add(tokens[0], (tokens.Length > 1) ? tokens[1] : string.Empty);
        }
		
		return dict;
	}
	
	public static List<string> GetFileNamesInDirectory(string directory, string extension)
    {
        List<string> fileNames = new List<string>();
        return fileNames;
    }
   #endregion

    #region Tweening & Animation
    /// <summary>
    /// Coroutine that the caller must run with StartCoroutine; it yields once per step. It uses
    /// Time.realtimeSinceStartup, so the tween runs at wall-clock speed even when Time.timeScale is
    /// 0 or changed.
    /// </summary>
    public static IEnumerator TweenFloat(SetFloatMethod setter, float startValue, float endValue, float duration, float initialDelay = 0f)
    {
        
        float startTime = Time.realtimeSinceStartup;
        float elapsedTime = 0f;

        // The delay is waited out first, then the clock restarts so the interpolation still gets
        // its full duration after the delay.
        if (initialDelay > 0f)
        {
            while (elapsedTime < initialDelay)
            {
                yield return 0;
                elapsedTime = Time.realtimeSinceStartup - startTime;
            }

            startTime = Time.realtimeSinceStartup; // reset time & elapsed time
            elapsedTime = 0f;
        }

        // If duration is 0 or negative the loop is skipped and only the final setter call runs.
        // The last in-loop step usually lands short of the end, so the closing setter call makes
        // sure endValue itself is set.
        while (elapsedTime < duration)
        {
            // Linear interpolation: from 0 to 10 over 2 s, a step at 0.5 s elapsed sets 2.5.
            // Clamp01 keeps the fraction within 0..1.
            float percent = Mathf.Clamp01(elapsedTime / duration);
            setter(Mathf.Lerp(startValue, endValue, percent));

            yield return 0;

            elapsedTime = Time.realtimeSinceStartup - startTime;
        }

        // set the value to its final value
        setter(endValue);
	}
	
	/// <summary>
	/// Same coroutine, real-time clock and delay handling as TweenFloat, but the value follows a
	/// constant-acceleration curve that starts fast and slows down.
	/// </summary>
	public static IEnumerator TweenFloatEase(SetFloatMethod setter, float startValue, float endValue, float duration, float initialDelay = 0f, float baseAcceleration = 2.0f)
    {
        float startTime = Time.realtimeSinceStartup;
        float elapsedTime = 0f;

        
        if (initialDelay > 0f)
        {
            while (elapsedTime < initialDelay)
            {
                yield return 0;
                elapsedTime = Time.realtimeSinceStartup - startTime;
            }

            startTime = Time.realtimeSinceStartup; // reset time & elapsed time
            elapsedTime = 0f;
        }
        
		float change = endValue-startValue;
		float averageVelocity = change/duration;
		// Acceleration opposes the direction of change, with magnitude baseAcceleration times the
		// average speed, and initialSpeed is solved so the curve reaches endValue at duration.
		// Example: 0 to 10 over 2 s with baseAcceleration 2 gives average speed 5, acceleration
		// -10 and initial speed (10 + 20) / 2 = 15; at t = 2 the value is 30 - 20 = 10.
		float acceleration = -baseAcceleration*Mathf.Abs(averageVelocity)*(change/Mathf.Abs(change));
		float initialSpeed = (change - 0.5f*acceleration*Mathf.Pow(duration, 2))/duration;
        while (elapsedTime < duration)
        {
            // Constant-acceleration position, start + v0*t + a*t*t/2. With the numbers above the
            // speed 15 - 10t turns negative after t = 1.5, so the value peaks at 11.25 before
            // returning to 10; a baseAcceleration of 1 or less keeps the motion one-directional
            // (for 1 the speed is 10 - 5t, reaching 0 exactly at t = 2).
            float currentValue = startValue + initialSpeed * elapsedTime + 0.5f * (
                acceleration * Mathf.Pow(elapsedTime, 2));
            setter(currentValue);
            
            yield return 0;
			
            elapsedTime = Time.realtimeSinceStartup - startTime;
        }

        // set the value to its final value
        setter(endValue);
    }


    /// <summary>
    /// Coroutine with the same timing and delay rules as TweenFloat, interpolating r, g, b and a
    /// linearly and independently.
    /// </summary>
    public static IEnumerator TweenColor(SetColorMethod setter, Color startValue, Color endValue, float duration, float initialDelay = 0f)
    {
        float startTime = Time.realtimeSinceStartup;
        float elapsedTime = 0f;

        if (initialDelay > 0f)
        {
            while (elapsedTime < initialDelay)
            {
                yield return 0;
                elapsedTime = Time.realtimeSinceStartup - startTime;
            }

            startTime = Time.realtimeSinceStartup; // reset time & elapsed time
            elapsedTime = 0f;
        }

        // Per-channel deltas are taken once after the delay; going from (1,0,0,1) to (0,0,1,1),
        // 25% through gives (0.75, 0, 0.25, 1).
        float redChange = endValue.r - startValue.r;
        float blueChange = endValue.b - startValue.b;
        float greenChange = endValue.g - startValue.g;
        float alphaChange = endValue.a - startValue.a;
        
        while (elapsedTime < duration)
        {
            float percent = Mathf.Clamp01(elapsedTime / duration);
            Color newColor = new Color(
                                   startValue.r + (redChange * percent),
                                   startValue.g + (greenChange * percent),
                                   startValue.b + (blueChange * percent),
                                   startValue.a + (alphaChange * percent));
            setter(newColor);
            yield return 0;            
            elapsedTime = Time.realtimeSinceStartup - startTime;
        }

        // set the color to its final value
        setter(endValue);        
    }
    #endregion

    #region Monobehavior Methods
    /// <summary>
    /// The presence of the CogCombatGuiController singleton is used as the sign that a match is
    /// running.
    /// </summary>
    public static bool IsInGame()
    {
		if (CogCombatGuiController.Instance == null)
			return false;
		return true;
	}
	
    /// <summary>
    /// Returns the existing T if there is one, otherwise adds one; the error is logged only when
    /// AddComponent also yields null.
    /// </summary>
    public static T GetOrAddComponent<T>(GameObject gameObject) where T : MonoBehaviour
    {
        T obj = gameObject.GetComponent<T>();
        if (obj == null)
            obj = gameObject.AddComponent<T>();

        if (obj == null)
            Debug.LogError("[Error] Could not add component to Game Object");
        return obj;
    }

    /// <summary>
    /// Destroys the object if it is not null. Mostly added in as a way to defend against
    /// calls to Destroy (which in this version of unity, doesn't work well with 'null' objects).
    /// </summary>
    public static void Destroy(UnityEngine.Object obj)
    {
        // Unity's overloaded != treats an already destroyed object as null too, so such objects
        // are skipped.
        if (obj != null)
        {
            UnityEngine.Object.Destroy(obj);
        }
    }

    /// <summary>
    /// Destroys the object if it is not null. Mostly added in as a way to defend against
    /// calls to Destroy (which in this version of unity, doesn't work well with 'null' objects)
    /// </summary>
    public static void DestroyWithNotification(GameObject theObject, bool allowDestroyEffect = true)
    {
        // A null or already destroyed object only logs a warning and returns, so repeated calls
        // just warn.
        if (theObject == null)
        {
            Debug.LogWarning("[WARN] Already destroyed object and trying to destroy it again");
            return;
        }

        // handle effect types by sending notification
        CogDestroyEffectBehavior effect = theObject.GetComponent<CogDestroyEffectBehavior>();
        // When a CogDestroyEffectBehavior is present and allowed, it takes over completely: no
        // notification is sent and the object is not destroyed here, both being left to the
        // effect. Passing allowDestroyEffect false forces the immediate path.
        if (allowDestroyEffect && (effect != null))
        {
            if (effect != null)
            {
                effect.DestroyEffect();
            }
        }
        else
        {
            // Listeners get the object under the "object" key, and Destroy is only requested after
            // the notification call returns; Unity performs the destruction later in the frame.
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("object", theObject);
            CogNotificationController.Instance.SendNotification("cogGameObjectDestroyed", args);
            UnityEngine.Object.Destroy(theObject);
        }
    }
    #endregion

    #region Visual Effect Methods
	public static GameObject InstantiatePrefabAtLocation(string path, Vector3 location, bool usePrefabLocationAsOffset)
	{
        // This load only checks that the asset exists, so a bad path returns null with an error
        // before anything is instantiated.
        UnityEngine.Object asset = Resources.Load(path);

        if (asset == null)
        {
            Debug.LogError("Failed to load prefab '" + path + "'");
			return null;
        }
        Debug.Log("[mg] Loading: " + path);

		GameObject prefab = UnityEngine.Object.Instantiate(Resources.Load(path)) as GameObject;

        // Objects with a CogScaleTransformBehavior are read and placed through it rather than
        // through transform.localPosition, both for the prefab's own offset and for the final
        // position.
        CogScaleTransformBehavior scaleBehavior = prefab.GetComponent<CogScaleTransformBehavior>();
        Vector3 existingOffset = Vector3.zero;
        if (scaleBehavior != null)
            existingOffset = scaleBehavior.GetPosition();
        else
            existingOffset = prefab.transform.localPosition;

        // With the flag set, the prefab's authored position acts as an offset: a prefab at (0, 1,
        // 0) requested at (5, 5, 0) ends up at (5, 6, 0).
        if (usePrefabLocationAsOffset)
        {
            location.x += existingOffset.x;
            location.y += existingOffset.y;
            location.z += existingOffset.z;
        }

        if (scaleBehavior != null)
            scaleBehavior.SetPosition(location);
        else
            prefab.transform.localPosition = location;

		return prefab;  
	}
	
    /// <summary>
    /// Turns a map tile coordinate into a position through CogMapController (second argument 0) and
    /// spawns the effect there; the CogMapController instance must exist.
    /// </summary>
    public static GameObject CreateEffectAtTile(string effectPath, Vector2 tileLocation, bool usePrefabLocationAsOffset = false)
    {
        Vector3 position = CogMapController.Instance.GetPositionForEntry(tileLocation, 0f);
		return InstantiatePrefabAtLocation(effectPath, position, usePrefabLocationAsOffset);
    }

    /// <summary>
    /// Applies the effect to mouse, creaing the game object at the mouse's location and returns the spawned object.
    /// whatever was spawned
    /// </summary>
    public static GameObject ApplyEffectToMouse(string effectPath)
    {
        // The ray origin is the mouse position projected through the tk2d camera and is used as
        // the spawn point.
        Ray ray = tk2dCamera.inst.mainCamera.ScreenPointToRay(Input.mousePosition);
        Vector3 position = ray.origin;

		GameObject swordHitEffect = InstantiatePrefabAtLocation(effectPath, position, true);
        // The effect and all its children move to the GUI display layer so they render with the
        // interface, then the world position is set again, which overrides the offset applied
        // inside InstantiatePrefabAtLocation.
        ChangeDisplayLayer(swordHitEffect.transform, CogConstants.DisplayLayers.GUI);

        swordHitEffect.transform.position = position;

        CogFollowBehavior followBehavior = swordHitEffect.GetComponent<CogFollowBehavior>();
        // A follow behaviour, if present, gets a uniform scale equal to the device scale factor.
        if (followBehavior != null)
            followBehavior.SetCurrentScale(new Vector3(CogCommonController.deviceScale, CogCommonController.deviceScale, CogCommonController.deviceScale));
        return swordHitEffect;
    }

    /// <summary>
    /// Applies the effect to object at the same local position of the object passed in
    /// as well as attaches it to the parent of the target (so it will follow when the target moves).
    /// It returns the instance that was spawned.
    /// </summary>
    /// <param name="effectPath">Effect path.</param>
    /// <param name="targetObject">Target object.</param>
    public static GameObject ApplyEffectToGUI(string effectPath, GameObject targetObject)
    {
        // Get the target object's local offset
        CogScaleTransformBehavior scaleBehavior = targetObject.GetComponent<CogScaleTransformBehavior>();
        // The target's local position is read through its CogScaleTransformBehavior when it has
        // one, matching how InstantiatePrefabAtLocation places objects; the prefab's own position
        // is then added as an offset.
        Vector3 localOffset = Vector3.zero;
        if (scaleBehavior != null)
            localOffset = scaleBehavior.GetLocalPosition();
        else
            localOffset = targetObject.transform.localPosition;

        // Create prefab effect at same offset as the target object
        GameObject newEffect = InstantiatePrefabAtLocation(effectPath, localOffset, true);

        // Attach newly created object to parent & ensure it follows with effect
        newEffect.transform.parent = targetObject.transform.parent;
        // GetComponentInChildren searches the effect root and its children, so the follow
        // behaviour may sit on a nested object; it is marked as parented and told which object to
        // track.
        CogFollowBehavior followingBehavior = newEffect.GetComponentInChildren<CogFollowBehavior>();
        if (followingBehavior != null)
        {
            followingBehavior.AttachedToParent = true;
            followingBehavior.SetObjectToFollow(targetObject);
        }
        else
            Debug.LogWarning("[WARN] Could not find FB");

        // An effect modifier, if found, is pointed at the same target object.
        CogEffectModifier modifierBehavior = newEffect.GetComponentInChildren<CogEffectModifier>();
        if (modifierBehavior != null)
            modifierBehavior.targetObject = targetObject;
        return newEffect;
    }

    /// <summary>
    /// Sets the effect object to be visible or not. visible via SetActive.
    /// </summary>
    /// <param name="gameObject">target object.</param>
    /// <param name="visible">Whether it should be visible or not via SetActive</param>
    public static void SetRecursiveVisible(GameObject gameObject, bool visible)
    {
        // Only MeshRenderer.enabled is toggled, on the object and its active children; the
        // GameObjects themselves stay active and other renderer types are not touched.
        UnityEngine.Component[] allObjects = gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer entry in allObjects)     // find all mesh renderers
            entry.enabled = visible;
    }

    /// <summary>
    /// Change the opacity of the specified gameobject, recursively affecting child objects as well.
    /// Call with "0" for fully invisibile and "1" for fully visible.
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    /// <param name="opacity">Opacity.</param>
    public static void SetRecursiveOpacity(GameObject gameObject, float opacity)
    {
        // Reading renderer.material gives each renderer its own material instance, so the change
        // does not spread to other objects that share the material asset; RGB is kept and only
        // alpha is replaced.
        MeshRenderer[] meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer meshRenderer in meshRenderers)     // find all mesh renderers
        {
            // change the alpha of the color
            Color currentColor = meshRenderer.material.color;
            meshRenderer.material.color = new Color(currentColor.r, currentColor.g, currentColor.b, opacity);
        }

        // SmoothMoves bone animations keep their own mesh color, so they are set separately
        // through the SetToOpacity overload.
        SmoothMoves.BoneAnimation[] animations = gameObject.GetComponentsInChildren<SmoothMoves.BoneAnimation>();
        foreach (SmoothMoves.BoneAnimation animation in animations)
            SetToOpacity(animation, opacity);
    }

    /// <summary>
    /// Fades the gameObject from its current alpha level to targetOpacity
    /// over the course of duration using the specified ease.
    /// </summary>
    /// <param name="gameObject">Game object to fade</param>
    /// <param name="duration">Duration of the fade (in seconds).</param>
    /// <param name="targetAlpha">Opacity that the material should reach. 1.0f = completely visible, 0.0f = invisible</param>
    /// <param name="delay">Delay before fade should begin.</param>
    /// <param name="onComplete">Method to be invoked when tween is completed (after fade is completed).</param>
    public static void FadeRecursive(GameObject gameObject, float duration, float targetOpacity = 0.0f, float delay = 0f, TweenDelegate.TweenCallback onComplete = null)
    {
        // GetComponentsInChildren skips inactive children, so only renderers on active objects are
        // faded.
        MeshRenderer[] meshRenders = gameObject.GetComponentsInChildren<MeshRenderer>();
        for (int ii = 0; ii < meshRenders.Length; ii++)
        {
            MeshRenderer renderer = meshRenders[ii];
            TweenDelegate.TweenCallback callback = null; // only have the finishing renderer send an oncomplete event
            // Only the last renderer's tween carries onComplete, so the callback fires once; with
            // no mesh renderers it never fires.
            if (ii == meshRenders.Length - 1)
                callback = onComplete;
            Fade(renderer.material, duration, targetOpacity, delay, callback);
        }

        // also fade dragon wings
        SmoothMoves.BoneAnimation[] smoothMoves = gameObject.GetComponentsInChildren<SmoothMoves.BoneAnimation>();
        foreach (SmoothMoves.BoneAnimation sm in smoothMoves)
        {
            // Bone animations fade from their current mesh alpha on a coroutine hosted by
            // CogWindowController; this path ignores delay and does not trigger onComplete.
            FadeAnimation(sm, sm.mMeshColor.a, targetOpacity, duration);
        }
    }

    /// <summary>
    /// Sets all sprites with a main parent of gameObject to the color specified recursively
    /// </summary>
    /// <param name="gameObject">Recursive Game object.</param>
    /// <param name="newColor">New color of the game object.</param>
    public static void SetRecursiveColor(GameObject gameObject, Color newColor)
    {
        // Only RGB is replaced: each sprite keeps its own alpha, and the color is assigned only
        // when it actually changes.
        tk2dBaseSprite[] renderers = gameObject.GetComponentsInChildren<tk2dBaseSprite>();
        foreach (tk2dBaseSprite renderer in renderers)
        {
            float alpha = renderer.color.a;
            Color c = new Color(newColor.r, newColor.g, newColor.b, alpha);
            if (c != renderer.color)
                renderer.color = c;
        }
    }
    /// <summary>
    /// Fades the material of the given material from its current alpha level to the targetAlpha
    /// over the course of 'duration' seconds according to the animation curve supplied.
    /// 
    /// The material will be destroyed upon completion if 'deleteAtEnd' is set to true.
    /// </summary>
    /// <param name="material">Material to fade.</param>
    /// <param name="duration">Duration of the fade (in seconds).</param>
    /// <param name="targetAlpha">Alpha value material should reach. 1.0f = completely visible, 0.0f = invisible</param>
    /// <param name="delay">Delay before fade should begin.</param>
    /// <param name="onComplete">Method to be invoked when tween is completed (after fade is completed).</param>
    /// <param name="parms">By default Tween parameters, if null one will be created. Useful for setting up extra settings on the tween paramaters like delay and oncomplete callback</param>
    /// <param name="colorProperty">Color property to fade. Recommended that Cutout/Transparent shaders should fade alpha channel, whereas Self Illuminate should fade specular channel.</param>
    public static Tweener Fade(GameObject gameObject, float duration, float targetAlpha = 0.0f, float delay = 0f, TweenDelegate.TweenCallback onComplete = null, TweenParms parms = null, string colorProperty = "_Color")
	{
		// Fades the GameObject's own renderer material, so the object must have a renderer.
		return Fade(gameObject.renderer.material, duration, targetAlpha, delay, onComplete, parms, colorProperty);
    }
	
	public static Tweener Fade(Material material, float duration, float targetAlpha = 0.0f, float delay = 0f, TweenDelegate.TweenCallback onComplete = null, TweenParms parms = null, string colorProperty = "_Color")
	{
        // RGB is taken from material.color even when another colorProperty is targeted; only alpha
        // is set to targetAlpha.
        Color fadeColor = new Color(material.color.r, material.color.g, material.color.b, targetAlpha);

        // A caller-supplied TweenParms is modified in place, so settings already on it, such as an
        // ease, are kept alongside the color property, delay and callback added here.
        if (parms == null)
            parms = new TweenParms();
        PlugSetColor colorSettings = new PlugSetColor(fadeColor);
        colorSettings.Property(colorProperty);
        parms.Prop("color", colorSettings);

        if (delay > 0f)           // set delay for tween
            parms.Delay(delay);

        if (onComplete != null)   // set callback method for tween
            parms.OnComplete(onComplete);

        // The returned Tweener lets the caller control or kill the fade.
        return HOTween.To(material, duration, parms);
    }
	

    /// <summary>
    /// Will find a child of a game object that has the specified name.
    /// Will search through all recursive children until found or not.
    /// </summary>
    /// <param name="parentTransform">Parent transform to search for child in.</param>
    /// <param name="childName">Name of the child we want to find.</param>
    public static Transform FindChildRecursive(Transform parentTransform, string childName)
    {
        // GetComponentsInChildren includes the parent itself and only active descendants, so a
        // parent with the given name is returned first and inactive children are never found.
        // Names are compared case-sensitively and the first match wins.
        Transform[] allTransforms = parentTransform.GetComponentsInChildren<Transform>();
        foreach (Transform childTransform in allTransforms)
        {
            if (childName == childTransform.name)
                return childTransform;
        }
        return null;
    }

    /// <summary>
    /// Gets a component with the specified component name (the Object NOT Transform)
    /// on a named child of parentObject.
    /// </summary>
    /// <returns>The component on named child.</returns>
    /// <param name="parentObject">Parent object whose child should be altered/whose parent transform will be searched recursively</param>
    /// <param name="childName">Name of the child game object that will be found recursively via the parent object's transform.</param>
    /// <param name="componentName">Name of the object, e.g.: 'tk2dSprite' or 'UILable'; name is the name of the struct/class of the object, NOT the transform component.</param>
    public static UnityEngine.Component GetComponentOnNamedChild(GameObject parentObject, string childName, string componentName)
    {
        Transform childTransform = CogUtil.FindChildRecursive(parentObject.transform, childName);
        if (childTransform == null)
            return null;
        // GetComponent(string) looks the component up by its type name, so componentName must
        // match the class name exactly; null comes back when either the child or the component is
        // missing.
        return childTransform.GetComponent(componentName);
    }


    /// <summary>
    /// Sets the a Cog TextMesh component on a named child to the specific localized text
    /// </summary>
    public static void SetNamedChildTextKey(GameObject parentObject, string childName, string key, LocalizationSettings.LanguageFiles file)
    {
        // The found component is cast to CogTextMesh; a missing child or component leaves the text
        // unchanged.
        CogTextMesh cogTextMesh = (CogTextMesh)GetComponentOnNamedChild(parentObject, childName, "CogTextMesh");
        if (cogTextMesh != null)
            cogTextMesh.SetText(key, file);
    }

    /// <summary>
    /// Sets the a Cog TextMesh component on a named child to the specific literal text
    /// </summary>
    public static void SetNamedChildText(GameObject parentObject, string childName, string text)
    {
        CogTextMesh cogTextMesh = (CogTextMesh)GetComponentOnNamedChild(parentObject, childName, "CogTextMesh");
        if (cogTextMesh != null)
            cogTextMesh.SetPreParsedText(text);
    }

    /// <summary>
    /// Fades (to 0%) and destroys the gameObject associated w/ the CogMonobehavior after the
    /// specified number of seconds has passed.
    /// </summary>
    /// <param name="duration">Duration.</param>
    public static void FadeAndDestroy(CogMonoBehaviour behavior, float duration)
    {
        // Fades every active renderer to 0 with no delay; DestroyObject runs when the last
        // renderer's tween completes.
        FadeRecursive(
            behavior.gameObject,
            duration,
            0f,
            0f,
            behavior.DestroyObject);
    }

    public static void FadeAndDisable(CogMonoBehaviour behavior, float duration)
    {
        // Same fade as FadeAndDestroy, ending with DisableObject instead.
        FadeRecursive(
            behavior.gameObject,
            duration,
            0f,
            0f,
            behavior.DisableObject);
    }

    public static void FadeAndEnable(CogMonoBehaviour behavior, float duration)
    {
        // The object is activated first because FadeRecursive only finds renderers on active
        // objects; no completion callback is passed.
        behavior.gameObject.SetActive(true);
        FadeRecursive(
            behavior.gameObject,
            duration,
            1f,
            0f);

    }
    #endregion

    #region Gui Helpers
    public static void SetToOpacity(CogTextMesh text, float opacity)
    {
        // A null text is ignored. After that, the renderer is turned off when opacity is exactly 0
        // and it is still on, and otherwise turned back on if it was off.
        if (text == null)
            return;

        // control specific parts in order to maximize performance
        if ((opacity == 0) && text.renderer.enabled)
            text.renderer.enabled = false;
        else if (!text.renderer.enabled)
            text.renderer.enabled = true;

        // The material color is written only when its alpha differs, which avoids a needless
        // material update.
        if (text.renderer.material.color.a != opacity)
        {
            text.renderer.material.color = new Color(
                text.renderer.material.color.r,
                text.renderer.material.color.g,
                text.renderer.material.color.b,
                opacity);
        }
    }

    public static void SetShortenedStringOnMesh(CogTextMesh mesh, string text, float labelWidth, string appendString = "")
    {
        // The text is set first so its renderer bounds can be measured against the allowed width.
        mesh.SetPreParsedText(text);

        // figure out length
        float maxWidth = labelWidth * mesh.GetComponent<CogScaleTransformBehavior>().GetTotalScale().x;
        if (mesh.renderer.bounds.size.x > maxWidth)
        {
            // shorten string until it fits ...
            int shortenAmount = 0;
            // Characters are removed one at a time from the end until the rendered width fits,
            // then "..." and appendString are added; the added suffix itself is not measured.
            while (mesh.renderer.bounds.size.x > maxWidth)
            {
                shortenAmount++;
                mesh.SetPreParsedText(text.Substring(0, text.Length - shortenAmount));
            }
            mesh.SetPreParsedText(mesh.text + "..." + appendString);
        }
    }

    public static void SetToOpacity(tk2dBaseSprite sprite, float opacity)
    {
        // A null sprite is ignored; the enable rules then match the CogTextMesh overload, applied
        // to the sprite's renderer and color instead of a material.
        if (sprite == null)
            return;

        // control specific parts in order to maximize performance
        if ((opacity == 0) && sprite.renderer.enabled)
            sprite.renderer.enabled = false;
        else if (!sprite.renderer.enabled)
            sprite.renderer.enabled = true;

        if (sprite.color.a != opacity)
        {
            sprite.color = new Color(
                sprite.color.r,
                sprite.color.g,
                sprite.color.b,
                opacity);
        }
    }
    #endregion

    #region Animation Methods

    /// <summary>
    /// Gets the wing animation to use on the dragon given the animation name
    /// that is triggering the change.
    /// </summary>
    /// <returns>The wing animation.</returns>
    public static string GetWingAnimation(string animationName)
    {
        // Defaults to the flying wings. Only the four exact names below are special-cased, and any
        // other name containing "attack" (case-sensitive) maps to the attack wings: "attack 2"
        // gives DragonWings_Attack while "Attack" stays Flying.
        string wingAnimationName = "DragonWings_Flying";
        switch (animationName)
        {
            case "deploy hang": wingAnimationName = "DragonWings_Hang"; break;
            case "death 1": wingAnimationName = "DragonWings_Death1"; break;
            case "death 2": wingAnimationName = "DragonWings_Death2"; break;
            case "deploy land": wingAnimationName = "DragonWings_Land"; break;
            default:
                if (animationName.IndexOf("attack") > -1)
                    wingAnimationName = "DragonWings_Attack";
                break;
        }
        return wingAnimationName;
    }
	
	public static void SetToOpacity(SmoothMoves.BoneAnimation animation, float opacity)
    {
        if (animation == null)
            return;

        // Only alpha is replaced; the mesh color's RGB is kept.
        animation.SetMeshColor(new Color(animation.mMeshColor.r, animation.mMeshColor.g,
                                           animation.mMeshColor.b, opacity));
    }

    public static void FadeAnimation(SmoothMoves.BoneAnimation animation, float duration)
    {
        // Fades from the animation's current mesh alpha down to fully transparent.
        FadeAnimation(animation, animation.mMeshColor.a, 0f, duration);
    }

    public static void FadeAnimation(SmoothMoves.BoneAnimation animation, float startValue, float endValue, float duration)
    {
        // The coroutine runs on the CogWindowController singleton, which must exist; the fade
        // stops if that object is deactivated or destroyed.
        CogWindowController.Instance.StartCoroutine(FadeAnimationStep(animation, startValue, endValue, duration));
    }

    /// <summary>
    /// Same real-time linear interpolation as TweenFloat, applied to the animation's mesh alpha and
    /// ending with an exact endValue.
    /// </summary>
    protected static IEnumerator FadeAnimationStep(SmoothMoves.BoneAnimation animation, float startValue, float endValue, float duration)
    {
        float startTime = Time.realtimeSinceStartup;
        float elapsedTime = 0f;

        while (elapsedTime < duration)
        {
            float percent = Mathf.Clamp01(elapsedTime / duration);
            SetToOpacity(animation, Mathf.Lerp(startValue, endValue, percent));

            yield return 0;

            elapsedTime = Time.realtimeSinceStartup - startTime;
        }

        // set the value to its final value
        SetToOpacity(animation, endValue);
    }

    // Gets the default animation clip length for the first animation clip
    public static float GetAnimationLength(SmoothMoves.BoneAnimation boneAnimation)
    {
        // Uses the name of the Animation component's default clip, so the object needs an
        // Animation with a clip assigned.
        Animation animation = boneAnimation.GetComponent<Animation>();
        string clipName = animation.clip.name;
        return GetAnimationLength(boneAnimation, clipName);
    }

    public static float GetAnimationLength(SmoothMoves.BoneAnimation boneAnimation, string clipName)
    {
        SmoothMoves.AnimationStateSM anim = boneAnimation[clipName];
        if (anim == null)
            return 0;

        // Playback length is clip length divided by speed: 2 s at speed 0.5 lasts 4 s. A missing
        // clip yields 0.
        return anim.length / anim.speed;
    }

    public static void SwapAnimationTexture(SmoothMoves.BoneAnimation boneAnimation, string originalAtlasName, string originalTextureName, string replacementAtlasName, string replacementTextureName)
    {
        if (CogAssetController.Instance == null)
            return;

        // "none" in any letter case means no replacement is wanted, and nothing happens.
        if (replacementAtlasName.ToLower().Equals("none"))
            return;

        // need to make sure to have the right assets loaded!
        CogAssetController.Instance.LoadTextureAtlasesIntoBoneAnimation(boneAnimation);

        Debug.Log("Swapping texture: " + originalAtlasName + "/" + originalTextureName + "=>" + replacementAtlasName + "/" + replacementTextureName);
        // The atlases have just been loaded into the animation so that SwapTexture can find the
        // replacement atlas.
        boneAnimation.SwapTexture(originalAtlasName, originalTextureName, replacementAtlasName, replacementTextureName);
    }

    /// <summary>
    /// Swaps the 'boneName' texture on boneAnimation. The replacement will be gotten from the referenceAnimation's
    /// texture that is bound to the 'boneName'.
    /// </summary>
    /// <param name="boneAnimation">Bone Animation to change.</param>
    /// <param name="boneName">Bone name to change the atlas of.</param>
    /// <param name="referenceAnimation">Reference animation to look up which atlas should be affected.</param>
    /// <param name="replacementAtlasName">Name of atlas to use as a replacement.</param>
    public static void SwapBoneAnimationTextures(SmoothMoves.BoneAnimation boneAnimation, string boneName, string referenceAnimation, string replacementAtlasName, string replacementTextureName)
    {
        if (CogAssetController.Instance == null)
            return;

        // For this helper "none" hides the bone instead of leaving it unchanged.
        if (replacementAtlasName.ToLower().Equals("none"))
        {
            // Hide the bone ...
            HideBone(boneAnimation, boneName, true);
            return;
        }

        // load it in 
        CogAssetController.Instance.LoadTextureAtlasesIntoBoneAnimation(boneAnimation);

        // Restore bone back before modifying
        boneAnimation.RestoreBoneTexture(boneName);

        // The bone was restored to its original texture above, so each call starts from the
        // original and repeated calls replace swaps rather than stack them.
        bool foundReference = false;
        // find all textures that affect 'boneName' on the specificed animation 'referenceAnimation'
        foreach (SmoothMoves.AnimationClipSM_Lite clip in boneAnimation.mAnimationClips)
        {
            // Every clip with the reference name is scanned. For each of its bones whose name is
            // boneName, the atlas whose material matches the bone's source material is found, and
            // each texture in that atlas is swapped for the replacement texture.
            if (clip.animationName.Equals(referenceAnimation))
            {
                foundReference = true;
                // find all bones that are a part of the clip/animation
                foreach (SmoothMoves.AnimationClipBone_Lite clipBone in clip.bones)
                {
                    // look up the animation bone
                    SmoothMoves.AnimationBone foundBone = GetBoneAnimationForIndex(boneAnimation, clipBone.boneDataIndex);
                    // compare it against our target bone
                    if (foundBone.boneName.Equals(boneName))
                    {
                        foreach (SmoothMoves.TextureAtlas atlas in boneAnimation.textureAtlases)
                        {
                            // Instance IDs compare object identity, so only the exact material the
                            // bone renders with matches, not another material with the same
                            // settings.
                            if (atlas.material.GetInstanceID() == foundBone.boneAnimation.mMaterialSource[foundBone.materialIndex].GetInstanceID())
                            {
                                string atlasName = atlas.name;
                                // perform a swap!
                                foreach (string textureName in atlas.textureNames)
                                {
                                    boneAnimation.SwapBoneTexture(boneName, atlasName, textureName, replacementAtlasName, replacementTextureName);
                                }
                                // Only the first matching atlas is used for each bone.
                                break;
                            }
                        }
                    }
                }
            }
        }

        // Just so game designers know about possible problems
        if (!foundReference)
        {
            // A missing reference clip only warns; by then the bone has already been restored to
            // its original texture.
            Debug.LogWarning("Reference animation '" + referenceAnimation + "' not found for SwapBoneAnimationTextures");
        }
    }

    public static SmoothMoves.AnimationBone GetBoneAnimationForIndex(SmoothMoves.BoneAnimation boneAnimation, int boneDataIndex)
    {
        // Linear search through the bone sources; the first bone with the index wins and no match
        // gives null.
        foreach (SmoothMoves.AnimationBone bone in boneAnimation.mBoneSource)
        {
            if (bone.boneDataIndex == boneDataIndex)
                return bone;
        }
        return null;
    }

    public static bool BoneAnimationContainsTextureAtlas(SmoothMoves.BoneAnimation boneAnimation, string atlasName)
    {
        foreach (SmoothMoves.TextureAtlas atlas in boneAnimation.textureAtlases)
        {
            // Exact, case-sensitive name match; the same rule applies in the clip and bone lookups
            // below.
            if (atlas.name.Equals(atlasName))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Check of an animation clip can be found
    /// </summary>
    /// <returns><c>true</c>, if it is present, <c>false</c> otherwise.</returns>
    public static bool BoneAnimationContainsClip(SmoothMoves.BoneAnimation boneAnimation, string clipName)
    {
        foreach (SmoothMoves.AnimationClipSM_Lite clip in boneAnimation.mAnimationClips)
        {
            if (clip.animationName.Equals(clipName))
            {
                return true;
            }
        }
        return false;
    }

    public static bool BoneAnimationContainsBone(SmoothMoves.BoneAnimation boneAnimation, string boneName)
    {
        // find the bone in the bone sources
        foreach (SmoothMoves.AnimationBone bone in boneAnimation.mBoneSource)
        {
            // compare it against our target bone
            if (bone.boneName.Equals(boneName))
            {
                return true;
            }
        }
        return false;
    }

    public static void HideBone(SmoothMoves.BoneAnimation boneAnimation, string boneName, bool hide)
    {
        // The bone's existence is checked first, so a wrong name produces a clear warning instead
        // of a call into SmoothMoves.
        bool foundBone = false;
        // find the bone in the bone sources
        foreach (SmoothMoves.AnimationBone bone in boneAnimation.mBoneSource)
        {
            // compare it against our target bone
            if (bone.boneName == boneName)
            {
                foundBone = true;
                break;
            }
        }

        // hide the bone if it exists
        if (foundBone)
            boneAnimation.HideBone(boneName, hide);
        else
            Debug.LogWarning("Can not hide/show bone '" + boneName + "' since animation does not have that bone");
    }
    #endregion

    #region Time Handling Methods
    public static double SecondsSinceEpoch()
    {
        // Subtracting the Unix epoch from UtcNow gives fractional seconds; DateTime subtraction
        // ignores kind, so the result counts UTC seconds.
        TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
        double epochTime = t.TotalSeconds;
        return epochTime;
    }
    #endregion

    #region Display Strings
    public static string DateToCompletedText(long date)
    {
        // The argument is milliseconds since the Unix epoch in UTC and is converted to the
        // device's local time before formatting.
        DateTime myDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        myDate = myDate.AddMilliseconds((double)date);
        myDate = myDate.ToLocalTime();
        
        string endString = string.Empty;
        
        // Produces two lines: abbreviated month and day, then 12-hour time with the AM/PM
        // designator, both in the current culture.
        endString = myDate.ToString("MMM d") + "\n" + myDate.ToString("h:mm tt");
        
        return endString;
    }
    
    public static string DateToTimePassed(string beginning, long date)
    {
        string endString = beginning;
        
        // The input is milliseconds since the Unix epoch; DateTime subtraction ignores kind, so
        // comparing with UtcNow measures elapsed UTC time.
        DateTime myDate = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        myDate = myDate.AddMilliseconds((double)date);
        
        DateTime now = DateTime.UtcNow;
        
        long msDifferenceBetweenNowAndGameLog = (long)(now - myDate).TotalMilliseconds;
        
        // Days and hours are whole totals, minutes are within the hour. 90 minutes ago gives
        // dayDiff 0 and hourDiff 1, so "1 hr ago"; 45 minutes gives hourDiff 0 and minuteDiff 45,
        // so " 1/2 hr ago"; 20 minutes gives " recently".
        int dayDiff = (int)(msDifferenceBetweenNowAndGameLog / (1000 * 60 * 60 * 24)); // days
        int hourDiff = (int)(msDifferenceBetweenNowAndGameLog / (1000 * 60 * 60)); // hours
        int minuteDiff = (int)((msDifferenceBetweenNowAndGameLog / (1000 * 60)) % 60); // minutes
        
        if (dayDiff > 0)
        {
            // The count is appended right after beginning with no space, so beginning "Played "
            // and 3 days give "Played 3 days ago".
            string tempString = (dayDiff == 1) ? " day ago" : " days ago";
            endString += dayDiff.ToString() + tempString;
        }
        else if (hourDiff > 0)
        {
            string tempString = (hourDiff == 1) ? " hr ago" : " hrs ago";
            endString += hourDiff.ToString() + tempString;
        }
        else if (minuteDiff > 29)
        {
            endString += " 1/2 hr ago";
        }
        else
        {
            endString += " recently";
        }
        
        Debug.LogWarning("[WARN] LOCALIZATION NEEDED IN COG CURRENT GAME LISTING CONTROLLER");
        
        
        return endString;        
    }
    #endregion

    #region Component Access Helpers

    public static bool MouseIsOver(MonoBehaviour behavior, bool touchConsumed = true)
    {
        // The mouse position is in screen pixels, which is what VectorIsOver's ScreenPointToRay
        // expects.
        return VectorIsOver(behavior, Input.mousePosition, touchConsumed);
    }

    public static bool VectorIsOver(MonoBehaviour behavior, Vector3 location, bool touchConsumed = true)
    {
        // only exam game objects with colliders
        if ((behavior != null) && (behavior.collider != null))
        {
            // Only a non-null behaviour with a collider is tested; anything else returns false.
            RaycastHit hit;
            // The camera is chosen from the object's layer (see GetCameraForObject), so GUI and
            // world objects are each tested with their own camera.
            Camera cameraForPanel = GetCameraForObject(behavior.gameObject);
            // The ray is tested against this collider alone first. With touchConsumed, any other
            // collider hit closer than it (the check stops 0.01 short so this collider is not
            // counted) blocks the hover; passing false ignores such colliders.
            Ray ray = cameraForPanel.ScreenPointToRay(location);

            // check all game objects that can be seen
            if (behavior.collider.Raycast(ray, out hit, 100000000f))
            {
                // touch is consumed if there is a collider in front of this one
                if (!touchConsumed || !Physics.Raycast(ray, hit.distance - 0.01f))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public static bool MouseIsOver(CogMapTile tile)
    {
		if (tile == null)
			return false;
		
        // A tile counts as hovered only when its map node is the node CogMapController reports as
        // hovered; a tile with no node gives false.
        CogMap.Node node = CogMapController.Instance.GetNode(tile.CurrentTile);
        if (node == null)
            return false;

        return node == CogMapController.Instance.GetHoverNode();
    }
    #endregion

    #region Effect and Class Path Methods
    public static string ConvertEnumToString(System.Enum eff)
    {
        // Enum.GetName returns null for a value with no named member, such as a combined flags
        // value.
        return System.Enum.GetName(eff.GetType(), eff);
    }

    public static string GetDescription(Enum en)
     {
         Type type = en.GetType();
     
         // Looks up the member named after the value and returns its DescriptionAttribute text;
         // values without the attribute fall back to ToString.
         MemberInfo[] memInfo = type.GetMember(en.ToString());
     
         if (null != memInfo && memInfo.Length > 0)
         {
             object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
     
             if (null != attrs && attrs.Length > 0)
                 return ((DescriptionAttribute)attrs[0]).Description;
         }
     
         return en.ToString();
     }
     
     public static T GetValueFromDescription<T>(string description)
     {
         var type = typeof(T);
         // Only enum types are accepted; any other T throws InvalidOperationException.
         if (!type.IsEnum) throw new InvalidOperationException();
         // A field with a DescriptionAttribute matches on its description only, not its name; a
         // field without one matches on its name. No match returns default(T), the enum's zero
         // value.
         foreach (var field in type.GetFields())
         {
             var attribute = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
             if (attribute != null)
             {
                 if (attribute.Description == description)
                     return (T)field.GetValue(null);
             }
             else
             {
                 if (field.Name == description)
                     return (T)field.GetValue(null);
             }
         }
         return default(T);
     }
	
	
	/// <summary>
	/// Target kinds not listed below return null here, while GetCountOfTargetable returns 0 for the
	/// same kinds.
	/// </summary>
	public static List<ICogTargetable> GetListOfTargetable(
        CogAbility.Targetables target, 
        CogCombatUtil.UnitListScope owner, 
        CogCombatPlayerController player,
        bool includeShrines = true)
    {
        if (target == CogAbility.Targetables.Mines)
            return CogCombatUtil.GetMineList(player, owner);
        else if (target == CogAbility.Targetables.Heroes)
            return GetListOfHeroes(owner, player);
        else if (target == CogAbility.Targetables.Units)
            return CogCombatUtil.GetUnitList(player, owner, includeShrines);
        else if (target == CogAbility.Targetables.Soldiers)
            return GetListOfSoldiers(owner, player, includeShrines);
        else if (target == CogAbility.Targetables.Treefolk)
            return GetListOfRace(owner, player, CogConstants.Race.Treefolk);
        else if (target == CogAbility.Targetables.Dwarf)
            return GetListOfRace(owner, player, CogConstants.Race.Dwarf);
        else if (target == CogAbility.Targetables.Demon)
            return GetListOfRace(owner, player, CogConstants.Race.Demon);
		return null;
    }
    
    public static List<ICogTargetable> GetListOfRace(CogCombatUtil.UnitListScope owner, CogCombatPlayerController player, CogConstants.Race race)
    {
        List<ICogTargetable> allUnits = CogCombatUtil.GetUnitList(player, owner);
        List<ICogTargetable> list = new List<ICogTargetable>();
        // The foreach casts each entry to CogUnitController, so every entry must be one or an
        // InvalidCastException is thrown.
        foreach (CogUnitController unit in allUnits)
        {
            if (unit.UnitData.Race == race)
                list.Add(unit);
        }
        return list;
    }
    
    /// <summary>
    /// Mirrors GetListOfTargetable case by case, except that mines are counted by GetCountOfMines,
    /// which can count one mine twice.
    /// </summary>
    public static int GetCountOfTargetable(CogAbility.Targetables target, CogCombatUtil.UnitListScope owner, CogCombatPlayerController player, bool includeShrines = true)
    {
        if (target == CogAbility.Targetables.Mines)
            return GetCountOfMines(owner, player);
        else if (target == CogAbility.Targetables.Heroes)
            return GetListOfHeroes(owner, player).Count;
        else if (target == CogAbility.Targetables.Units)
            return GetCountOfUnits(owner, player, includeShrines);
        else if (target == CogAbility.Targetables.Soldiers)
            return GetListOfSoldiers(owner, player, includeShrines).Count;
        else if (target == CogAbility.Targetables.Treefolk)
            return GetListOfRace(owner, player, CogConstants.Race.Treefolk).Count;
        else if (target == CogAbility.Targetables.Dwarf)
            return GetListOfRace(owner, player, CogConstants.Race.Dwarf).Count;
        else if (target == CogAbility.Targetables.Demon)
            return GetListOfRace(owner, player, CogConstants.Race.Demon).Count;
        return 0;
    }
    
    public static int GetCountOfRace(CogCombatUtil.UnitListScope owner, CogCombatPlayerController player, CogConstants.Race race)
    {
        List<ICogTargetable> allUnits = CogCombatUtil.GetUnitList(player, owner);
        int cumulative = 0;
        foreach (CogUnitController unit in allUnits)
        {
            if (unit.UnitData.Race == race)
                cumulative++;
        }
        return cumulative;
    }
    
    public static int GetCountOfMines(CogCombatUtil.UnitListScope owner, CogCombatPlayerController player)
    {
        List<ICogTargetable> list = CogCombatUtil.GetMineList(player, owner);
        // Each mine counts once, plus one more when it is upgraded with Progress equal to 2: three
        // mines with one such mine count as 4.
        int cumulativeMines = list.Count;
        foreach (ICogTargetable target in list)
        {
            if (target is CogMineController)
            {
                CogMineController mine = (CogMineController)target;
                if (mine.Upgraded && mine.Progress == 2)
                    cumulativeMines++;
            }
        }
        return cumulativeMines;
    }
    
    public static List<ICogTargetable> GetListOfSoldiers(CogCombatUtil.UnitListScope owner, CogCombatPlayerController player, bool includeShrines = true)
    {
        List<ICogTargetable> list = new List<ICogTargetable>();
        foreach (ICogTargetable target in CogCombatUtil.GetUnitList(player, owner, includeShrines))
        {
            // Heroes are left out even though they pass the soldier type test, so only non-hero
            // soldiers remain.
            if ((target is CogSoldierController) && !(target is CogHeroController))
                list.Add(target);
        }
        return list;
    }
    
    public static int GetCountOfUnits(CogCombatUtil.UnitListScope owner, CogCombatPlayerController player, bool includeShrines = true)
    {
        return CogCombatUtil.GetUnitList(player, owner, includeShrines).Count;
    }
    
    public static List<ICogTargetable> GetListOfHeroes(CogCombatUtil.UnitListScope scope, CogCombatPlayerController player)
    {
        List<ICogTargetable> list = new List<ICogTargetable>();
        // The opposing player comes from CogCombatUtil; a missing or dead hero is skipped in every
        // scope.
        CogCombatPlayerController other = CogCombatUtil.GetOtherPlayer(player);
        if (scope == CogCombatUtil.UnitListScope.All)
        {
            if ((player.hero != null) && (!player.hero.IsDead()))
                list.Add(player.hero);
            
            if ((other.hero != null) && (!other.hero.IsDead()))
                list.Add(other.hero);
        }
        else if (scope == CogCombatUtil.UnitListScope.Enemy)
        {
            if ((other.hero != null) && (!other.hero.IsDead()))
                list.Add(other.hero);
        }
        else
        {
            // Any scope other than All and Enemy is treated as the player's own side.
            if ((player.hero != null) && (!player.hero.IsDead()))
                list.Add(player.hero);
        }
        return list;
    }
    
    /// <summary>
    /// Builds a new list by repeatedly taking a random remaining element. The caller's original
    /// list is emptied and the ref is pointed at the new one, so other references to the old list
    /// see it empty.
    /// </summary>
    public static void ShuffleList<T>(ref List<T> list, bool useGameLogicRandom = true)
    {
        List<T> newPattern = new List<T>();
        while (list.Count > 0)
        {
            int removeIndex = 0;
            // The game-logic generator comes from CogCombatController, whose instance must exist;
            // false uses Unity's global Random instead. Int Random.Range excludes its upper bound,
            // so the index stays in range.
            if (useGameLogicRandom)
                removeIndex = CogCombatController.Instance.RandomRange(0, list.Count);
            else
                removeIndex = UnityEngine.Random.Range(0, list.Count);
            
            newPattern.Add(list[removeIndex]);
            list.RemoveAt(removeIndex);
        }
        list = newPattern;
    }
    
    public static void ShuffleListUsingRandomSeed<T>(ref List<T> list, int seed)
    {
        // A fixed seed gives the same order for the same input on the same runtime, independent of
        // any other random calls; Next's upper bound is exclusive.
        System.Random numberGenerator = new System.Random(seed);
        List<T> newPattern = new List<T>();
        while (list.Count > 0)
        {
            int removeIndex = numberGenerator.Next(0, list.Count);
            
            newPattern.Add(list[removeIndex]);
            list.RemoveAt(removeIndex);
        }
        list = newPattern;
    }

    public static bool Equals(Vector2 vecA, Vector2 vecB)
    {
        // Per-component tolerance check: (1, 2) and (1.0005, 2) are equal, (1, 2) and (1.002, 2)
        // are not.
        return ((Math.Abs(vecA.x - vecB.x) < VectorEqualityVariance) &&
                (Math.Abs(vecA.y - vecB.y) < VectorEqualityVariance));
    }
    
    public static bool Equals(Vector3 vecA, Vector3 vecB)
    {
        return ((Math.Abs(vecA.x - vecB.x) < VectorEqualityVariance) &&
                (Math.Abs(vecA.y - vecB.y) < VectorEqualityVariance) &&
                (Math.Abs(vecA.z - vecB.z) < VectorEqualityVariance));
    }

    public static Vector2 Multiply(Vector2 vecA, Vector3 vecB)
    {
        // Component-wise product of x and y only; vecB.z is ignored.
        return new Vector2(vecA.x * vecB.x, vecA.y * vecB.y);
    }
    
    public static Vector3 Multiply(Vector3 vecA, Vector3 vecB)
    {
        return new Vector3(vecA.x * vecB.x, vecA.y * vecB.y, vecA.z * vecB.z);
    }
	
	public static Vector3 Divide(Vector3 vecA, Vector3 vecB)
    {
        // Component-wise division; a zero component in vecB gives infinity or NaN on that axis
        // under float rules.
        return new Vector3(vecA.x / vecB.x, vecA.y / vecB.y, vecA.z / vecB.z);
    }
	
	public static Vector3 AbsVector3(Vector3 vec)
	{
        return new Vector3(Mathf.Abs(vec.x), Mathf.Abs(vec.y), Mathf.Abs(vec.z));
	}
	
    public static Vector2 Vector2From3(Vector3 vec)
    {
        return new Vector2(vec.x, vec.y);
    }

    /// <summary>
    /// Determines if the specified obj has a component of class type 'ClassType'
    /// attached to it.
    /// </summary>
    /// <returns><c>true</c> if this instance has component the specified obj ClassType; otherwise, <c>false</c>.</returns>
    /// <param name="obj">Object to search</param>
    /// <param name="ClassType">Class type.</param>
    public static bool HasComponent(GameObject obj, System.Type ClassType)
    {
        // Only exact type matches count; a component whose type derives from ClassType does not.
        UnityEngine.Component[] components = obj.GetComponents(typeof(UnityEngine.Component));
        foreach (UnityEngine.Component comp in components)
        {
            if (comp.GetType() == ClassType)
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region Scenario Methods
    private static void ParseScenarioLines(List<string> lines, CogCombatPlayerController player)
    {
        // Values last only for one block; keys a block leaves out keep these defaults, such as
        // healthPercent 100 and location (0, 0).
        string unitID = null;
        string heroID = null;
        string cardName = null;
        Vector2 tileLoc = new Vector2();
        float healthPercent = 100f;

        foreach (string line in lines)
        {
            // Each line is key=value and unknown keys are ignored; a known key with no '=' makes
            // parts[1] out of range and throws.
            string[] parts = line.Split(new char[] { '=' });

            switch (parts[0])
            {
                case "unitID": unitID = parts[1]; break;
                case "heroID": heroID = parts[1]; break;
                case "healthPercent":
                    healthPercent = float.Parse(parts[1]);
                    break;
                case "cardName":
                    cardName = parts[1];
                    break;
                case "location":
                    string location = parts[1];
                    string[] point = location.Split(new char[] { ',' });
                    // location is "x,y" with integers, so "3,4" gives tile (3, 4); int.Parse and
                    // float.Parse use the current culture and throw on bad text.
                    tileLoc = new Vector2(int.Parse(point[0]), int.Parse(point[1]));
                    break;
                default:
                    break;
            }
        }

        // The health percent is stored on the player before anything is built so the next spawn
        // can pick it up.
        player.healthPercentOfNextSpawn = healthPercent;
        // Precedence is heroID, then cardName, then unitID; only one of them acts per block.
        if (heroID != null)
        {
            CogUnitData hero = CogDataManager.GetUnitDataFromAssetFile(heroID);
            player.BuildHeroAtLocation(hero.id, tileLoc);
        }
        else if (cardName != null)
        {
            // The card name is tried as unit data first and then as spell data.
            CogCardData cardData = CogDataManager.GetUnitDataFromAssetFile(cardName);
            if (cardData == null)
                cardData = CogDataManager.GetSpellDataFromAssetFile(cardName);

            player.deckController.DealCardByItemId(cardData.id, false);
            // Drag-area positions are invalidated so the newly dealt card is laid out again.
            CogCombatGuiController.Instance.dragArea.InvalidateAllChildrenPositions();
        }
        else
        {
            CogUnitData unit = CogDataManager.GetUnitDataFromAssetFile(unitID);

            if (unit != null)
            {
                // Assets are registered before SpawnUnit so the unit's visuals are available when
                // it appears.
                CogAssetController.Instance.RegisterAssetsForUnit(unit.id);
                CogCombatController.Instance.SpawnUnit(player, null, unit.id, tileLoc, CogConstants.SpawnType.Deployment, 0, 1);
                
            }
            else
                Debug.LogError("[ERROR] Could not Register Assets or Spawn unit: " + unitID);
        }
    }

    /// <summary>
    /// This function takes in a scenario file (a list of x=y similar to
    /// a card registration file) that will tell us about a scenario
	/// </summary>
    /// <param name="fileUrl">a .txt file url</param>
    public static void ReadScenarioFileAndLoad(string fileUrl)
    {
        List<string> lines = new List<string>();
        CogCombatPlayerController player = CogCombatController.Instance.playerOne;
        string[] scenarioLines = ReadTextFile(fileUrl);

        // Lines collect into a block until a "*" line, which parses the block for whichever player
        // is current at that moment; "PlayerOne" and "PlayerTwo" switch the player without
        // flushing. Matches are exact, so spaces or a '\r' stop a line acting as a marker.
        // Example: "PlayerTwo", "unitID=X", "location=1,2", "*" spawns X for player two at (1, 2).
        foreach (string textLine in scenarioLines)
        {
            if (textLine == "*")
            {
                ParseScenarioLines(lines, player);
                lines = new List<string>();
            }
            else if (textLine == "PlayerTwo")
            {
                player = CogCombatController.Instance.playerTwo;
            }
            else if (textLine == "PlayerOne")
            {
                player = CogCombatController.Instance.playerOne;
            }
            else
            {
                lines.Add(textLine);
            }
        }

        // A last block without a closing "*" is still parsed; the empty line left by a trailing
        // newline joins it but matches no key.
        if (lines.Count > 0)
        {
            ParseScenarioLines(lines, player);
        }
    }
       

    public static void LoadScenario(string fileName)
    {
		// Order matters: listeners reset for a new game, the scenario then places its units and
		// cards, and only after that do the turn and phase advance.
		CogNotificationController.Instance.SendNotification("cogNewGameRequested");
		CogUtil.ReadScenarioFileAndLoad("Scenarios/" + fileName);
		CogGamePhaseController.Instance.StartNextTurn(false);
		CogGamePhaseController.Instance.StartNextPhase(false);
    }
    #endregion
	
	#region NGUI Methods
    // Converts a screen based coordinate from 100% to 0 -> 1.0
    public static Vector3 CalculatePosition(float screenX, float screenY, float zLayer)
    {
        // Inputs are fractions of the screen: (0.5, 0.25) on a 1024x768 screen gives (512, 192); z
        // passes through.
        Vector3 pos = new Vector3(screenX, screenY, zLayer);
        pos.x = pos.x * Screen.width;
        pos.y = pos.y * Screen.height;
        
        return pos;
    }
	#endregion
	
	#region Level Calculation Utilities
	/// <summary>
    /// Gets the exp to next card level.
    /// </summary>
    public static int GetExpToNextCardLevel(int level)
    {
        // Level 11 is the cap and needs no further experience.
        if (level == 11)
            return 0;

        int expNeeded = 0;
        CogCardLevelData data = CogDataManager.GetCardLevelData(level);
        CogCardLevelData levelupData = CogDataManager.GetCardLevelData(level + 1);
        // The result is the gap between cumulative totals: 100 at level 2 and 250 at level 3 give
        // 150 for level 2. If the current level has no data the next level's full cumulative total
        // is returned; no data for the next level gives 0.
        if (levelupData != null)
        {
            if (data == null)
                expNeeded = levelupData.cumulativeExpNeeded;
            else
                expNeeded = levelupData.cumulativeExpNeeded - data.cumulativeExpNeeded;
        }
        return expNeeded;
    }

    public static int GetExpNeededForLevel(int level)
    {
        // Returns the cumulative total, not the step from the previous level; missing data gives
        // 0.
        CogCardLevelData levelupData = CogDataManager.GetCardLevelData(level);
        if (levelupData != null)
            return levelupData.cumulativeExpNeeded;
        return 0;
    }

    /// <summary>
    /// Gets the leveled stat value according to the current level
    /// and the asset file's bonuses.
    /// </summary>
    public static int GetLeveledStat(
        int level,
        CogConstants.UnitAttribute attribute,
        CogUnitData data)
    {
        int statValue = 0;

        // Valid levels are 1 to 11; anything else warns and returns 0.
        if ((level < 1) || (level > 11))
        {
            Debug.LogWarning("[bjo] Attempting to get leveled attribute for a level that is out of range. " + data.DisplayName + " has a level of " + level);
            return 0;
        }

        switch (attribute)
        {
            case CogConstants.UnitAttribute.Damage:
                statValue = data.Damage;
                break;
            case CogConstants.UnitAttribute.Defense:
                statValue = data.Defense;
                break;
            case CogConstants.UnitAttribute.MaximumHitPoints:
                statValue = data.MaxHitPoints;
                break;
            case CogConstants.UnitAttribute.CriticalHit:
                // Critical hit starts from the combat controller's global base chance rather than
                // from the unit's data.
                statValue = CogCombatController.Instance.baseCriticalHitChance;
                break;
            case CogConstants.UnitAttribute.Move:
                statValue = data.Move;
                break;
            case CogConstants.UnitAttribute.Range:
                statValue = data.Range;
                break;
        }

        // Level 1, heroes and shrines use base values with no level bonus.
        if ((level == 1) || (data.CardType == CogConstants.CardType.Hero) || 
                            (data.CardType == CogConstants.CardType.Shrine))
            return statValue;

        CogCardLevelData levelData = CogDataManager.GetCardLevelData(level);
        // Bonuses are cumulative totals for the level, and Move and Range are never scaled by
        // level. Damage 5 at a level whose cumulativeDmgBonus is 3 gives 8.
        switch (attribute)
        {
            case CogConstants.UnitAttribute.Damage:
                statValue += levelData.cumulativeDmgBonus;
                break;
            case CogConstants.UnitAttribute.Defense:
                statValue += levelData.cumulativeDefBonus;
                break;
            case CogConstants.UnitAttribute.MaximumHitPoints:
                statValue += levelData.cumulativeHpBonus;
                break;
            case CogConstants.UnitAttribute.CriticalHit:
                statValue += levelData.cumulativeCritBonus;
                break;
        }

        return statValue;
    }

	
	public static int GetCardLevelForExp(int exp)
    {
        int level = 1;
        int MaxLevel = 10;
        // Checks levels 10 down to 2 and returns the highest one whose cumulative requirement exp
        // meets; below level 2's requirement the result stays 1. With level 3 at 100 and level 4
        // at 250, exp 120 gives 3. Level 11 is never returned here, and levels 2 to 10 all need
        // data.
        for (int ii = MaxLevel; ii >= 2; ii--)
        {
            // iterator already = 1 before we get here!
            CogCardLevelData levelData = CogDataManager.GetCardLevelData(ii);
            if (exp >= levelData.cumulativeExpNeeded)
            {
                level = ii;
                break;
            }
        }
        return level;
    }
    #endregion
	
    public static Camera GetCameraForObject(GameObject theObject)
    {
        Camera camera = Camera.main;
        // Layers 9 and 10 use the tk2d camera; every other layer, listed or not, uses Camera.main.
        switch (theObject.layer)
        {
            case 0:
            case 8:
            case 11:
            case 12: 
            case 13: break; // default case
                
            case 9:         
            case 10:
                camera = tk2dCamera.inst.mainCamera;
                break;
        }
        return camera;
    }

    public static void ChangeDisplayLayer(Transform parentTransform, CogConstants.DisplayLayers layer)
    {
        ChangeDisplayLayer(parentTransform, (int)layer);
    }

    public static void ChangeDisplayLayer(Transform parentTransform, int layer)
    {
        // Sets the layer on the object, then on every descendant depth-first; childCount and
        // GetChild include inactive children, so they change too.
        parentTransform.gameObject.layer = layer;
        // change layer for all child objects recursively
        for (int ii = 0; ii < parentTransform.childCount; ii++)
        {
            ChangeDisplayLayer(parentTransform.GetChild(ii), layer);
        }
    }

    // Replaces Faction and Alt references in strings with faction specific information
    public static string ParseEffectPath(string effectPath, CogCombatPlayerController controllingPlayer)
    {
        // Null or empty input is returned unchanged.
        if (string.IsNullOrEmpty(effectPath))
            return effectPath;

        // Each pass looks only at the first '{' and the first '}'; the loop stops when either is
        // missing or the '}' comes before the '{'.
        int firstToken = effectPath.IndexOf("{");
        int lastToken = effectPath.IndexOf("}");
        while ((firstToken > -1) && (lastToken > -1) && 
               (firstToken < lastToken))
        {
            firstToken++;
            string token = effectPath.Substring(firstToken, lastToken - firstToken);

            string replacementString = string.Empty;
			// Without a controlling player every token is replaced by an empty string, and unknown
			// tokens are removed the same way.
			if (token != null && controllingPlayer != null)
			{
	            switch(token.ToUpper())
	            {
	                // FACTION becomes the lower-case enum name of the player's faction; ALT
	                // becomes "Alt" only when CogCombatController says this player uses alternate
	                // visuals, and is otherwise removed.
	                case "FACTION" : replacementString = controllingPlayer.Faction.ToString().ToLower(); break;
	                case "ALT": 
	                    if (CogCombatController.Instance.ShouldPlayerUseAltVisuals(controllingPlayer))
	                        replacementString = "Alt"; 
	                    break;
	            }
			}

            // build up string w/o token but with the replacement
            effectPath = effectPath.Substring(0, firstToken - 1) + replacementString + 
                         effectPath.Substring(lastToken + 1, effectPath.Length - (firstToken - 1) - (token.Length + 2));

            // After each replacement the search starts over from the beginning. Example:
            // "fx/{FACTION}/hit" has braces at 3 and 11, token "FACTION", prefix "fx/" and suffix
            // Substring(12, 16 - 3 - 9) = "/hit".
            firstToken = effectPath.IndexOf("{");
            lastToken = effectPath.IndexOf("}");
        }
        return effectPath;
    }

    public static void ScaleShurikenSystems(float scaleFactor, ParticleSystem[] particleSystems)
    {
        foreach (ParticleSystem particleSystem in particleSystems)
        {
            if (particleSystem != null)
            {
                // Speed, size and gravity are multiplied by the factor, so 0.5 halves them;
                // repeated calls compound, and two calls with 0.5 leave a quarter.
                particleSystem.startSpeed *= scaleFactor;
                particleSystem.startSize *= scaleFactor;
                particleSystem.gravityModifier *= scaleFactor;
            }
        }
    }

    public static void ScaleLegacySystems(float scaleFactor, ParticleEmitter[] particleEmitters, ParticleAnimator[] particleAnimators)
    {
        foreach (ParticleEmitter particleEmitter in particleEmitters)
        {
            // Legacy emitter sizes and velocities and animator forces are multiplied the same way,
            // and repeated calls compound.
            particleEmitter.minSize 	*= scaleFactor;
            particleEmitter.maxSize 	*= scaleFactor;
            particleEmitter.worldVelocity *= scaleFactor;
            particleEmitter.localVelocity *= scaleFactor;
            particleEmitter.rndVelocity *= scaleFactor;
        }
        foreach (ParticleAnimator particleEmitter in particleAnimators)
        {
            particleEmitter.force 	*= scaleFactor;
            particleEmitter.rndForce *= scaleFactor;
        }
    }
    
    public static void ScaleTrailRenderers(float scaleFactor, TrailRenderer[] particleTrails)
    {
        foreach (TrailRenderer trailRenderer in particleTrails)
        {
            trailRenderer.startWidth *= scaleFactor;
            trailRenderer.endWidth *= scaleFactor;
        }
    }
    
    public static void ScalePrefabGenerators(float scaleFactor, CogPrefabGenerator[] prefabGenerators)
    {
        foreach (CogPrefabGenerator generator in prefabGenerators)
        {
            // Only the generator's own scaleFactor field is multiplied; the generator decides how
            // it is applied.
            generator.scaleFactor *= scaleFactor;
        }
    }

    public static bool IsFriendly(CogUnitController source, CogUnitController target)
    {
        // Same controlling player means friendly; both units must be non-null.
        return source.ControllingPlayer == target.ControllingPlayer;
    }
    
    public static string GetDivisionIconFromId(long? divisionId)
    {
        return "division_icon_bronze";
    }
	
	public static string GetRankIconFromRank(int rank)
	{
		string rankIcon = "rank_13";
		// Rank 0 and any rank above 100 use rank_13; 1 is platinum, 2-5 gold, 6-10 silver, 11-20
		// bronze, then one icon per band of ten up to 100, so 35 gives rank_6.
		if (rank == 0)
			rankIcon = "rank_13";
		else if (rank == 1)
			rankIcon = "rank_1_platinum";
		else if (rank < 6)
			rankIcon = "rank_2_gold";
		else if (rank < 11)
			rankIcon = "rank_3_silver";
		else if (rank < 21)
			rankIcon = "rank_4_bronze";
		else if (rank < 31)
			rankIcon = "rank_5";
		else if (rank < 41)
			rankIcon = "rank_6";
		else if (rank < 51)
			rankIcon = "rank_7";
		else if (rank < 61)
			rankIcon = "rank_8";
		else if (rank < 71)
			rankIcon = "rank_9";
		else if (rank < 81)
			rankIcon = "rank_10";
		else if (rank < 91)
			rankIcon = "rank_11";
		else if (rank < 101)
			rankIcon = "rank_12";
		
			
		return rankIcon;
	}

    // Converts the faction-ids that the server sends us to our enum
    public static CogConstants.Faction GetFactionFromServerID(long? id)
    {
        // Null or below 1 means no faction, 1 and 2 map explicitly, and any other value maps to
        // Embercult, so 7 gives Embercult. ConvertFactionFromServerToClient returns None for
        // values above 3 instead.
        if (!id.HasValue || (id.HasValue && (id.Value < 1)))
            return CogConstants.Faction.None;
        else if ((id.HasValue) && (id == 1))
            return CogConstants.Faction.Stonehold;
        else if ((id.HasValue) && (id == 2))
            return CogConstants.Faction.Briarwood;

        return CogConstants.Faction.Embercult;
	} 
	
    public static long GetServerIDForFaction(CogConstants.Faction faction)
    {
        // Inverse of GetFactionFromServerID for the three factions; any other faction, including
        // None, gives 3.
        if (faction == CogConstants.Faction.Stonehold)
            return 1;
        else if (faction == CogConstants.Faction.Briarwood)
            return 2;

        return 3; // embercult
    }
	
	/// <summary>
	/// <para>
    /// Used to parse a parameter of the format FACTION.ACTION where faction references the '{faction}' portion
    /// and ACTION references the '{#}' or '{TYPE}' portion (any additional info).
	/// </para>
    /// This will fetch the faction specific information for the card UI
	/// </summary>
	/// <example>
	/// Examples:
	/// ParseDynamicAttribute("UNIT.#", myAbility, {myGameObjectWithUnitActionFunction});
	/// ParseDynamicAttribute("GOLD.TYPE", myAbility, null);
	/// </example>
	/// <param name="param">Parameter to parse (faction.action or attack.type).</param>
	/// <param name="cardObject">Card object.</param>
	/// <param name="conditionObject">Condition object.</param>
    public static string ParseDynamicAttribute(string param, GameObject cardObject, GameObject[] conditionObjects)
    {
        string token = string.Empty;
        string subToken = string.Empty;

        if ((param != null) && (cardObject != null))
        {
            // The parameter is split at its first '.': "DAMAGE.#" gives token "DAMAGE" and
            // sub-token "#", while "HEAL" alone gives an empty sub-token.
            int firstToken = param.IndexOf(".");
            if (firstToken == -1)
            {
                token = param;
            }
            else
            {
                token = param.Substring(0, firstToken);
                subToken = param.Substring(firstToken + 1, param.Length - firstToken - 1);
            }

            // The token is matched in upper case. Each branch reads numbers from a component on
            // cardObject and returns text; when nothing matches, an error is logged and control
            // falls through to the final "UNKNOWN".
            switch (token.ToUpper())
            {
                case "RESOURCE":
                    CogModifyResourcesAbilityFunction modifyResourcesFunction = cardObject.GetComponent<CogModifyResourcesAbilityFunction>();
                    if (modifyResourcesFunction != null)
                    {
                        if (!string.IsNullOrEmpty(subToken))
                        {
                            switch (subToken.ToUpper())
                            {
                                // "#" gives just the amount and "TYPE" just the resource enum
                                // name; with no sub-token or an unknown one, both are joined with
                                // a space.
                                case "#": return modifyResourcesFunction.amount.ToString();
                                case "TYPE": return ConvertEnumToString(modifyResourcesFunction.resource);
                                default: Debug.LogError("[ERROR] Could not Parse SubParam: " + subToken + " for: " + param + " on: " + modifyResourcesFunction); break;
                            }
                        }
                        return modifyResourcesFunction.amount + " " + ConvertEnumToString(modifyResourcesFunction.resource);
                    }
                    Debug.LogError("[ERROR] Could not Parse Resource: " + param + " on " + cardObject + " w/ function: " + modifyResourcesFunction);
                    break;
                case "BUFF":
                    // Conditions are checked in order and the first one that yields text wins.
                    // CARD and DURATION are matched case-sensitively, unlike the upper-cased
                    // sub-tokens of the other branches, and DURATION reads the buff duration from
                    // cardObject, not from the condition.
                    foreach (GameObject singleConditionObject in conditionObjects)
                    {
                        if (!string.IsNullOrEmpty(subToken))
                        {
                            if (subToken == "CARD")
                            {
                                CogCardAttributeChangingEffect cardChangingEffect = singleConditionObject.GetComponent<CogCardAttributeChangingEffect>();
                                if (cardChangingEffect != null)
                                {
                                    return cardChangingEffect.amount.ToString();
                                }
                            }
                            else if (subToken == "DURATION")
                            {
                                CogBuffAbilityFunction aaf = cardObject.GetComponent<CogBuffAbilityFunction>();
                                if (aaf != null)
                                {
                                    return aaf.buffDuration.ToString();
                                }
                            }
                            else
                            {
                                // Any other sub-token is compared with each attribute effect's
                                // Description text; a multiplicative modifier adds '%', so amount
                                // 20 gives "20% " followed by the description.
                                CogUnitAttributeChangingEffect[] unitChangingEffects = singleConditionObject.GetComponents<CogUnitAttributeChangingEffect>();
                                foreach (CogUnitAttributeChangingEffect unitChangingEffect in unitChangingEffects)
                                {
                                    string effectType = GetDescription(unitChangingEffect.attribute);
                                    if (effectType == subToken)
                                    {
                                        string percentageSymbol = string.Empty;
                                        if (unitChangingEffect.modifierType == CogAttributeModifier.ModifierType.Multiplicative)
                                            percentageSymbol = "%";

                                        return unitChangingEffect.amount + percentageSymbol + " " + GetDescription(unitChangingEffect.attribute);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // do a normal parse, w/o the sub-attribute
                            CogUnitAttributeChangingEffect aaf = singleConditionObject.GetComponent<CogUnitAttributeChangingEffect>();
                            // Without a sub-token the first attribute effect on the condition is
                            // described the same way.
                            if (aaf != null)
                            {
                                string percentageSymbol = string.Empty;
                                if (aaf.modifierType == CogAttributeModifier.ModifierType.Multiplicative)
                                    percentageSymbol = "%";
                                return (aaf.amount + percentageSymbol) + " " + GetDescription(aaf.attribute);
                            }
                        }
                    }
                    // Also reached when conditionObjects is empty or no condition supplies a
                    // match.
                    Debug.LogError("[ERROR] Could not Parse Buff: " + param);
					break;
                case "DAMAGE":
                    CogDamageAbilityFunction damageAbilityFunctionObject = cardObject.GetComponent<CogDamageAbilityFunction>();
                    CogDamageMultiplierAbilityFunction damageMultiplierFunctionObject = cardObject.GetComponent<CogDamageMultiplierAbilityFunction>();
                    // Either damage component enables this branch; "%" reports the multiplier as a
                    // percentage, so 1.5 gives "150%".
                    if ((damageAbilityFunctionObject != null) || (damageMultiplierFunctionObject != null))
                    {
                        if (!string.IsNullOrEmpty(subToken))
                        {
                            switch (subToken.ToUpper())
                            {
                                case "TYPE": return damageAbilityFunctionObject.damageAmount + " " + ConvertEnumToString(damageAbilityFunctionObject.damageType) + " Damage";
                                case "#": return damageAbilityFunctionObject.damageAmount.ToString();
                                case "%":
                                    if (damageMultiplierFunctionObject != null)
                                        return (damageMultiplierFunctionObject.damageMultiplier * 100f) + "%";
                                    Debug.LogError("[ERROR] Could not Parse SubParam: " + subToken + " for: " + param + " on: " + damageAbilityFunctionObject + " or multi: " + damageMultiplierFunctionObject);
                                    break;
                                default: Debug.LogError("[ERROR] Could not Parse SubParam: " + subToken + " for: " + param + " on: " + damageAbilityFunctionObject + " or multi: " + damageMultiplierFunctionObject); break;
                            }
                        }
                        // Reached with no sub-token, or after a sub-token case breaks out of the
                        // switch; returns the flat damage amount with " HPs".
                        return damageAbilityFunctionObject.damageAmount + " HPs";
                    }
                    Debug.LogError("[ERROR] Could not Parse Damage: " + param + " on " + cardObject + " w/ function: " + damageAbilityFunctionObject);
					break;
				case "AP":
					CogGrantActionPointsFunction ap = cardObject.GetComponent<CogGrantActionPointsFunction>();
					if (ap != null)
					{
						string s = string.Empty;
						// Plural for every amount except exactly 1, so 0 gives "0 Action Points".
						if (ap.amountToAdd > 1 || ap.amountToAdd < 1)
							s = "s";
						return ap.amountToAdd + " Action Point" + s;
					}
                    Debug.LogError("[ERROR] Could not Parse AP: " + param + " on " + cardObject + " w/ function: " + ap);
					break;	
                case "ATTACK":
                    CogAttackModifierAbilityFunction damageFunctionObject = cardObject.GetComponent<CogAttackModifierAbilityFunction>();
                    if (damageFunctionObject != null)
                    {
                        // Returns the damage, then " vs ", then the faction enum name.
                        return (damageFunctionObject.damage + " vs ") + ConvertEnumToString(damageFunctionObject.faction);
                    }
                    Debug.LogError("[ERROR] Could not Parse ATTACK: " + param + " on " + cardObject + " w/ function: " + damageFunctionObject);
                    break;
                case "HEAL":
                    CogHealAbilityFunction healFunctionObject = cardObject.GetComponent<CogHealAbilityFunction>();
                    if (healFunctionObject != null)
                    {
                        if (!string.IsNullOrEmpty(subToken))
                        {
                            switch (subToken.ToUpper())
                            {
                                // "%" reports the heal modifier as a percentage, so 0.25 gives
                                // "25%"; otherwise the flat heal amount is returned with " HPs".
                                case "%": return (healFunctionObject.healAmountModifier * 100f) + "%";
                                default: Debug.LogError("[ERROR] Could not Parse SubParam: " + subToken + " for: " + param + " on: " + healFunctionObject); break;
                            }
                        }
                        return healFunctionObject.healAmount + " HPs";
                    }
                    Debug.LogError("[ERROR] Could not Parse HEAL: " + param + " on " + cardObject + " w/ function: " + healFunctionObject);
                    break;
                case "CARD":
                    CogGrantExtraDrawCardsAbilityFunction drawExtraCardsFunctionObject = cardObject.GetComponent<CogGrantExtraDrawCardsAbilityFunction>();
                    CogAbilityDeckTargeter deckTargeterObject = cardObject.GetComponent<CogAbilityDeckTargeter>();
                    CogFindAndDrawCardAbilityFunction drawCardFunctionObject = cardObject.GetComponent<CogFindAndDrawCardAbilityFunction>();
                    // Only the DRAW sub-token produces text here; with no sub-token or any other
                    // one the branch logs and ends at "UNKNOWN".
                    if ((drawExtraCardsFunctionObject != null) || (deckTargeterObject != null) || (drawCardFunctionObject != null))
                    {
                        if (!string.IsNullOrEmpty(subToken))
                        {
                            switch (subToken.ToUpper())
                            {
                                case "DRAW": 
                                    int amount = 0;
                                    // When several draw components exist, later checks overwrite
                                    // earlier ones, so the extra-draw component wins, then the
                                    // deck targeter, then find-and-draw.
                                    if (drawCardFunctionObject != null)
                                        amount = drawCardFunctionObject.cardSelectionProperties.numberToDraw;
                                    if (deckTargeterObject != null)
                                        amount = deckTargeterObject.cardSelectionProperties.numberToDraw;
                                    if (drawExtraCardsFunctionObject != null)
                                        amount = drawExtraCardsFunctionObject.HowManyExtraCards;

                                    string s = string.Empty;
                                    // Plural unless the amount is exactly 1.
                                    if (amount > 1 || amount < 1)
                                        s = "s";

                                    return amount + " Card" + s;
                                default: Debug.LogError("[ERROR] Could not Parse SubParam: " + subToken + " for: " + param + " on: " + drawExtraCardsFunctionObject); break;
                            }
                        }
                    }
                    Debug.LogError("[ERROR] Could not Parse CARD: " + param + " on " + cardObject + " w/ function: " + drawExtraCardsFunctionObject);
                    break;
                default:
                    Debug.LogError("[ERROR] Could not parse parameter: " + param);
                    break;
            }
        }
        return "UNKNOWN"; // couldn't find anything
    }

    public static string ParseDescriptionText(string description, string filePath)
    {
        // Null and empty descriptions return unchanged, as do descriptions without both a '{' and
        // a '}' (below).
        if (string.IsNullOrEmpty(description))
            return description;

        int firstToken = description.IndexOf("{");
        int lastToken = description.IndexOf("}");

        // The file path is needed to load the game-logic prefab that supplies the numbers.
        if (string.IsNullOrEmpty(filePath))
        {
            Debug.LogError("[ERROR] Could not find filepath for description: " + description);
            return description;
        }

        GameObject gameLogicObj = null;
        if ((firstToken > -1) && (lastToken > -1))
        {
            // A temporary game-logic object is instantiated so its components can be read, and is
            // destroyed with DestroyImmediate once its values have been used.
            gameLogicObj = CogAssetController.LoadGameLogicPrefab(filePath);	
			if (gameLogicObj == null)
			{
				Debug.LogError("Failed to load game logic prefab for '" + filePath + "'");
				return description;
			}

            // parse to inside of the '{' and '}' brackets
            firstToken++;
            // Only the first brace pair decides redirection: "PROXY", or a parameter whose text
            // before its first '.' is "HELPER", sends parsing to the ability referenced by the
            // prefab's CogApplyAbilityAbilityFunction.
            string firstParam = description.Substring(firstToken, lastToken - firstToken);
            int subTokenLocation = firstParam.IndexOf(".");
            if ((subTokenLocation > 0) || (firstParam == "PROXY"))
            {
                string subToken = string.Empty;
                string paramToken = string.Empty;
                if (subTokenLocation > 0)
                {
                    subToken = firstParam.Substring(0, subTokenLocation);
                    // "HELPER.DAMAGE.#" splits at the first dot into subToken "HELPER" and
                    // paramToken "DAMAGE.#".
                    paramToken = firstParam.Substring(subTokenLocation + 1, firstParam.Length - subTokenLocation - 1);
                }

                if ((subToken == "HELPER") || (firstParam == "PROXY")) // this means it needs to parse a subclass with that ApplyAbility
                {
                    // load ability it references & set new description
                    CogApplyAbilityAbilityFunction ApplyAbilityFunctionObject = gameLogicObj.GetComponent<CogApplyAbilityAbilityFunction>();
                    string newFilePath = filePath; // assume the same file path until otherwise if its not a proxy
                    if (ApplyAbilityFunctionObject == null)
                    {
                        Debug.LogError("[ERROR] Could not Find ApplyAbility. Remove Helper or Proxy from Description: " + description);
                        if (firstParam == "PROXY")
                            return description;
                    }
                    else
                    {
                        // The ability is looked up by ID first and from its asset file second; its
                        // file path becomes the source for the recursive pass.
                        CogAbilityData ad = CogDataManager.GetAbilityData(ApplyAbilityFunctionObject.AbilityID);
                        if (ad == null)
                            ad = CogDataManager.GetAbilityDataFromAssetFile(ApplyAbilityFunctionObject.AbilityID);

                        newFilePath = ad.FilePath;
                        // PROXY replaces the whole description with the referenced ability's own
                        // description.
                        if (firstParam == "PROXY")
                            description = ad.Description;
                    }

                    // register helper text
                    if (subToken == "HELPER")
                        description = description.Replace(firstParam, paramToken);

                    // do parsing & return the result
                    UnityEngine.Object.DestroyImmediate(gameLogicObj);
                    // By here HELPER has rewritten "{HELPER.DAMAGE.#}" to "{DAMAGE.#}". The
                    // temporary object is destroyed before recursing because the recursive pass
                    // loads the prefab for the new path itself.
                    return ParseDescriptionText(description, newFilePath);
                }
            }
            firstToken--;
        }
        else
        {
            return description; // no tokens found
        }

        // One condition prefab is loaded per CogBuffAbilityFunction, in component order; without
        // those, a single card buff's condition is used, and otherwise the BUFF tokens have no
        // conditions to read.
        CogBuffAbilityFunction[] buffs = gameLogicObj.GetComponents<CogBuffAbilityFunction>();
        GameObject[] conditions;
        if (buffs.Length > 0)
        {
            conditions = new GameObject[buffs.Length];
            int count = 0;
            foreach (CogBuffAbilityFunction buff in buffs)   
            {
                conditions[count] = CogAssetController.LoadGameLogicPrefab(buff.buffConditionKey, CogConstants.GameLogicType.Conditions);
                count++;
            }
        }
        else
        {
            CogCardBuffAbilityFunction cardBuff = gameLogicObj.GetComponent<CogCardBuffAbilityFunction>();
            if (cardBuff != null)
            {
                conditions = new GameObject[1];
                conditions[0] = CogAssetController.LoadGameLogicPrefab(cardBuff.buffConditionKey, CogConstants.GameLogicType.Conditions);
            }
            else
            {
                conditions = new GameObject[0];
            }
        }

        // Each pass replaces the first brace pair with ParseDynamicAttribute's text (or "UNKNOWN")
        // and searches again from the start, so tokens resolve left to right: "Deal {DAMAGE.#}."
        // with damageAmount 4 becomes "Deal 4.".
        firstToken = description.IndexOf("{");
        lastToken = description.IndexOf("}");
        while ((firstToken > -1) && (lastToken > -1) && 
               (firstToken < lastToken))
        {
            firstToken++;
            string token = description.Substring(firstToken, lastToken - firstToken);
            string parse = ParseDynamicAttribute(token, gameLogicObj, conditions);

            // build up string w/o token but with the replacement
            description = description.Substring(0, firstToken - 1) + parse + 
                    description.Substring(lastToken + 1, description.Length - (firstToken - 1) - (token.Length + 2));

            firstToken = description.IndexOf("{");
            lastToken = description.IndexOf("}");
        }

        // destroy temporary objects
        foreach (GameObject cond in conditions)
            UnityEngine.Object.DestroyImmediate(cond);
        // Condition prefabs and the game-logic object were instantiated only to read values, so
        // they are destroyed at once rather than at the end of the frame.
        if (gameLogicObj != null)
            UnityEngine.Object.DestroyImmediate(gameLogicObj);
        return description;
    }
	
	/// <summary>
	/// Logs first, then sends each non-null message as an "Error.Logged" event carrying the game ID
	/// and turn, each -1 when its controller is absent; the CogEventController instance must exist.
	/// </summary>
	public static void LogError (string errorMessage)
	{
		// Display Error, Send Data via Event
		Debug.LogError("[COG.ERROR] " + errorMessage);
		if (errorMessage != null)
        {
            long gameId = -1;
            int turn = -1;
            if (CogGameManager.Instance != null)
                gameId = CogGameManager.Instance.GameId;
            if (CogGamePhaseController.Instance != null)
            {
                turn = CogGamePhaseController.Instance.Turn;
            }
			CogEventController.Instance.DispatchEvent ("Error.Logged", errorMessage, null, null, 
                                                       null, new long?[] { gameId, turn });
        }
	}
    
    public static Color CreateColorFromRGB(float r, float g, float b, float a = 255f)
    {
        // Turns 0-255 channels into Unity's 0-1 range: (255, 128, 0) gives about (1, 0.502, 0),
        // with alpha defaulting to 1.
        Color theColor = new Color(r / 255f, g / 255f, b / 255f, a / 255f);
        return theColor;
    } 
    
	public static string GetFormattedString(long number)
	{	
		// "n0" adds group separators and no decimals in the current culture, so 1234567 gives
		// "1,234,567" in English locales.
		return string.Format("{0:n0}",number);
	}
	
	public static T Decode<T>(string text)
	{
		// Any deserialization failure is logged and default(T) is returned (null for reference
		// types), so callers must check the result.
		try
		{
			Pathfinding.Serialization.JsonFx.JsonReaderSettings settings = new Pathfinding.Serialization.JsonFx.JsonReaderSettings();
			// The same three type converters are registered in Encode so vectors, keyframes and
			// GameObject references can round-trip.
			settings.AddTypeConverter(new VectorConverter());
    		settings.AddTypeConverter(new KeyframeConverter());
			settings.AddTypeConverter(new GameObjectConverter());
			
			Pathfinding.Serialization.JsonFx.JsonReader reader = new Pathfinding.Serialization.JsonFx.JsonReader(text, settings);
			T output = (T)reader.Deserialize(typeof(T));
			return output;
		} catch (Exception e)
		{
			Debug.LogException(e);
		}
		return default(T);
	}
	
	/// <summary>
    /// Encodes an object to a JSON string
    /// </summary>
	public static string Encode (object obj) {
		
		Pathfinding.Serialization.JsonFx.JsonWriterSettings settings = new Pathfinding.Serialization.JsonFx.JsonWriterSettings();
		// Output is compact JSON without indentation; unlike Decode, exceptions reach the caller.
		settings.PrettyPrint = false;
		settings.AddTypeConverter(new VectorConverter());
		settings.AddTypeConverter(new KeyframeConverter());
		settings.AddTypeConverter(new GameObjectConverter());
		
		StringBuilder output = new StringBuilder();
		Pathfinding.Serialization.JsonFx.JsonWriter writer = new Pathfinding.Serialization.JsonFx.JsonWriter(output, settings);
		writer.Write(obj);
		return output.ToString ();
	}
	
	#region List Conversion Methods
	/// <summary>
    /// Converts an int array to a list of nullable ints
    /// </summary>
    public static List<int?> Convert(int[] list)
    {
        // Each value is wrapped in a nullable with the same value, so the result never holds null
        // entries; the other Convert overloads follow the same rule.
        List<int?> newList = new List<int?>();
        foreach (int val in list)
        {
            newList.Add(val);
        }

        return newList;
    }
    
    public static List<int?> Convert(List<int> list)
    {
        List<int?> newList = new List<int?>();
        foreach (int val in list)
        {
            newList.Add(val);
        }
        return newList;
    }
    
    public static List<long> ToList(long[] list)
    {
        List<long> newList = new List<long>();
        foreach (long val in list)
        {
            newList.Add(val);
        }
        return newList;
    }
    
    public static List<long?> Convert(long[] list)
    {
        List<long?> newList = new List<long?>();
        foreach (long val in list)
        {
            newList.Add(val);
        }

        return newList;
    }
    
    public static List<long?> Convert(List<long> list)
    {
        List<long?> newList = new List<long?>();
        foreach (long val in list)
        {
            newList.Add(val);
        }
        return newList;
    }
    #endregion
    
    public static string GetTutorialCompletedKey(CogLevelData data)
    {
        // Scenario name "Intro" gives "Introcompleted"; no separator is inserted.
        return data.ScenarioName + "completed";
    }
    
    public static CogConstants.ResourceType GetMainResourceType(CogUnitController unit)
    {
        // A null unit warns and returns Invalid instead of throwing.
        if (unit == null)
        {
            Debug.LogWarning("[WARN] Null unit passed in for finding resourceType");
            return CogConstants.ResourceType.Invalid;
        }
        return GetMainResourceType(unit.ControllingPlayer.Faction);
    }
    
    public static CogConstants.ResourceType GetMainResourceType(CogConstants.Faction faction)
    {
        CogConstants.ResourceType typ;
        // Stonehold uses Gold, Embercult Amethyst and Briarwood Emerald; any other faction,
        // including None, falls back to Gold.
        switch (faction)
        {
            case CogConstants.Faction.Stonehold:
                typ = CogConstants.ResourceType.Gold;
                break;
            case CogConstants.Faction.Embercult:
                typ = CogConstants.ResourceType.Amethyst;
                break;
            case CogConstants.Faction.Briarwood:
                typ = CogConstants.ResourceType.Emerald;
                break;
            default:
                typ = CogConstants.ResourceType.Gold;
                break;
        }
        
        return typ;
    }

    public static CogResourceTile GetResourceTileObject()
    {
        // Each call instantiates a new copy of the resource tile prefab, which the caller then
        // owns.
        GameObject obj = GameObject.Instantiate(CogAssetController.LoadResource("GameLogic/Traps/ResourceTile")) as GameObject;
        return obj.GetComponent<CogResourceTile>();
    }
    
    public static CogConstants.Faction ConvertFactionFromServerToClient(long? factionId)
    {
        if (factionId.HasValue)
        {
            // FACTION ENUM CONVENTION MATCHES SERVERFACTION COLLECTION
            long v = factionId.Value;
            // Only 1 to 3 map to factions, in the same order as GetFactionFromServerID; null, 0,
            // negatives and values above 3 give None.
            if ((v >= 1) && (v <= 3))
            {
                switch (v - 1)
                {
                    case 0: return CogConstants.Faction.Stonehold;
                    case 1: return CogConstants.Faction.Briarwood;
                    case 2: return CogConstants.Faction.Embercult;
                }
            }
        }
        return CogConstants.Faction.None;
    }
    
    public static string ParseURL(string baseURL)
    {
        // Uses the same first-brace replacement loop as ParseEffectPath; WEBSITE is the only
        // recognised token, and any other token is removed.
        if (string.IsNullOrEmpty(baseURL))
            return baseURL;

        int firstToken = baseURL.IndexOf("{");
        int lastToken = baseURL.IndexOf("}");
        while ((firstToken > -1) && (lastToken > -1) && 
               (firstToken < lastToken))
        {
            firstToken++;
            string token = baseURL.Substring(firstToken, lastToken - firstToken);

            string replacementString = string.Empty;
			if (token != null)
            {
                switch(token.ToUpper())
                {
                    case "WEBSITE" : replacementString = "http://www.gamesite.example/"; break;
                }
            }

            // build up string w/o token but with the replacement
            baseURL = baseURL.Substring(0, firstToken - 1) + replacementString + 
                         baseURL.Substring(lastToken + 1, baseURL.Length - (firstToken - 1) - (token.Length + 2));

            firstToken = baseURL.IndexOf("{");
            lastToken = baseURL.IndexOf("}");
        }
        return baseURL;
    }	
	
	public static string GetErrorMessageForResponse(HTTP.Response response)
	{
			// Statuses 106 and 503 map to localized Menus strings with {STATUS} replaced by the
			// numeric code; any other status returns null so callers can use their own message.
			if (response.status == 106) // server sent error code
            {
				return Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Menus, "network.serverDown").Replace("{STATUS}", string.Empty + response.status);
            }
			
			if (response.status == 503) // server sent qos error
				return Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Menus, "network.serverUnavailable").Replace("{STATUS}", string.Empty + response.status);
			
			return null;
	}	

}
