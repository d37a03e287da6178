using UnityEngine;

/// <summary>
/// On an effect: the object the effect is applied to (set by CogUtil.ApplyEffectToGUI and CogCombatUtil.ApplyEffectModifiers).
/// </summary>
public class CogEffectModifier : CogMonoBehaviour
{
    public GameObject targetObject;
}
