using System;
using UnityEngine;

[Serializable]
public class CogUnitAnimationData : ScriptableObject
{
    //These are values that are settable through the inspector
    // The name of the animation (should be unique)
    public string AnimationName;

    // Used to load the correct prefab
    // Setup via menus... will not appear in the inspector as public
    // Highly recommended not to allow customer team manually edit 
    // the values
    [HideInInspector]
    public string AnimationPrefabName;

    [HideInInspector]
    public string DefaultTextureAtlasName;

    public CogConstants.Faction DefaultTextureAtlasFaction;

    [HideInInspector]
    public string FlyingAnimationPrefabName;

    [HideInInspector]
    public string FlyingDefaultTextureAtlasName;

    public CogConstants.Faction FlyingDefaultTextureAtlasFaction;

    [HideInInspector]
    public string CardAnimationPrefabName;

    [HideInInspector]
    public string CardFlyingAnimationPrefabName;

    /*
         Animation override timing is a percentage value 
         where 1 = 100%, 0 = 0%  means it adds the entire stand animation.
         1.5 = 150% that means that after the initial transition the run will continue for 50% of the run animation
         .5 = 50% adds only into the middle of the stand animation, so the run would never end.
    */
    public float PercentageOfRunToStandAnimationToAdd = .5f;

    public float RunSpeedModifier = 1f;
    public float HeroRunSpeedModifier = 1f;

    public float CardScale = 1f;

    public bool FrontLowerArmOpen = false;
    public bool BackLowerArmOpen = false;

    public bool HasBreasts = true;
    public bool HasFrontWeapon = true;
    public bool HasOffhandItem = true;
}
