/*
 * Shakes the main camera instead of the target's object, and keeps the map from moving during the
 * shake.
 */
using UnityEngine;

public class CogMapShakeAbilityFunction : CogShakeAbilityFunction
{
    public override void ApplyShake(GameObject gameObject)
    {
        // Set before Shake, because Shake copies this flag into the new shake component.
        PreventMapMovement = true;
        Shake(Camera.main.gameObject);
    }
}
