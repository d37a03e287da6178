/*
 * Holds the server-supplied property map as a persistent singleton and reads typed values from it.
 * The whole map is replaced by SetProperties, and lookups by key return a parsed int, a string or
 * an object, each with its own behaviour for a missing key. The string constants are the keys that
 * other code passes to these lookups.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The instance is registered in Awake and cleared in OnDestroy, so Instance is null before the
/// component wakes and after it is destroyed.
/// </summary>
public class CogServerPropertiesController : CogMonoBehaviour {

    /// <summary>
    /// Keys for the fusion experience settings.
    /// </summary>
    public const string SAME_SOLDIER_EXP = "fusion.sameSoldierExperience";
    public const string SAME_FACTION_EXP = "fusion.sameFactionExperience";
    public const string DIFFERENT_FACTION_EXP = "fusion.differentFactionExperience";
    public const string CONTENT_TYPE_MULTIPLIER = "fusion.contentTypeMultiplier";
    public const string SAME_SOLDIER_MULTIPLIER = "fusion.sameSoldierMultiplier";

    public const string COMMON_EXP = "fusion.commonExperience";
    public const string UNCOMMON_EXP = "fusion.uncommonExperience";
    public const string RARE_EXP = "fusion.rareExperience";
    public const string EXOTIC_EXP = "fusion.exoticExperience";

    public const string LEVEL_1_EXP = "fusion.level1Experience";
    public const string LEVEL_2_EXP = "fusion.level2Experience";
    public const string LEVEL_3_EXP = "fusion.level3Experience";
    public const string LEVEL_4_EXP = "fusion.level4Experience";
    public const string LEVEL_5_EXP = "fusion.level5Experience";
    public const string LEVEL_6_EXP = "fusion.level6Experience";
    public const string LEVEL_7_EXP = "fusion.level7Experience";
    public const string LEVEL_8_EXP = "fusion.level8Experience";
    public const string LEVEL_9_EXP = "fusion.level9Experience";
    public const string LEVEL_10_EXP = "fusion.level10Experience";
    public const string MAX_EXP = "fusion.maximumExperience";

    /// <summary>
    /// Keys for avatar unlock levels by rarity, with a separate set for heroes.
    /// </summary>
    public const string AVATAR_UNLOCK_COMMON = "avatar.unlockLevelCommon";
    public const string AVATAR_UNLOCK_UNCOMMON = "avatar.unlockLevelUncommon";
    public const string AVATAR_UNLOCK_RARE = "avatar.unlockLevelRare";
    public const string AVATAR_UNLOCK_EXOTIC = "avatar.unlockLevelExotic";

    public const string AVATAR_HERO_UNLOCK_COMMON = "avatar.hero.unlockLevelCommon";
    public const string AVATAR_HERO_UNLOCK_UNCOMMON = "avatar.hero.unlockLevelUncommon";
    public const string AVATAR_HERO_UNLOCK_RARE = "avatar.hero.unlockLevelRare";
    public const string AVATAR_HERO_UNLOCK_EXOTIC = "avatar.hero.unlockLevelExotic";

    /// <summary>
    /// Keys for game reward limits and the discounted pack label.
    /// </summary>
    public const string MAXIMUM_TURN_REWARDS_BOT = "game.maximumTurnRewardsBot";
    public const string MAXIMUM_TURN_REWARDS_PVP = "game.maximumTurnRewardsPvP";
    public const string ENDGAME_REWARDS_MIN_TURNS = "game.minimumGameTurnsForReward";
    public const string ENDGAME_REWARDS_DISCOUNT_LABEL = "game.discountedPackLabel";

    // this is the actual variable that the Singleton is stored in.
    private static CogServerPropertiesController _instance;

    public static CogServerPropertiesController Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Starts empty, so lookups before SetProperties return defaults or null rather than failing.
    /// </summary>
    private Dictionary<string, string> _properties = new Dictionary<string, string>();

    protected override void Awake()
    {
        base.Awake();
        _instance = this;
        DontDestroyOnLoad(this);
    }


    public void SetProperties(Dictionary<string, string> properties)
    {
        // Stores the given dictionary itself, so later changes to it by the caller show up in
        // lookups.
        _properties = properties;
    }

    /// <summary>
    /// A missing key returns defaultValue; a present value that is not an integer makes int.Parse
    /// throw a FormatException.
    /// </summary>
    public int GetIntForkey(string key, int defaultValue = 0)
    {
        if(_properties.ContainsKey(key))
        {
            return int.Parse(_properties[key]);
        }
        else
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// A missing key returns null without logging, unlike GetValueForKey.
    /// </summary>
    public string GetStringForkey(string key)
    {
        if (_properties.ContainsKey(key))
        {
            return _properties[key];
        }
        return null;
    }

    public object GetValueForKey(string key)
    {
        if (_properties.ContainsKey(key))
        {
            return _properties[key];
        }
        else
        {
            // Logs the missing key before returning null, so absent properties show up in the log.
            Debug.LogError("[ERROR] Could not find Key in Server Properties: " + key);
            return null;
        }
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();

        _instance = null;
    }
}
