/*
 * Adds a shake component, configured from this function's fields, to the targeted object.
 * Subclasses can override ApplyShake to pick a different object. DoEffect always reports success,
 * even when there was nothing to shake.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogShakeAbilityFunction : CogAbilityFunction
{
    public float ShakeMoveDecay;
    public float ShakeRotationDecay;
    public float ShakeMoveIntensity;
    public float ShakeRotationIntensity;
    public float ShakeDuration;

    public bool PreventMapMovement;

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        // Targets that are not MonoBehaviours pass null, which the base ApplyShake ignores.
        // Overrides may still act on it.
        if (target is CogMonoBehaviour)
        {
            CogMonoBehaviour mono = target as CogMonoBehaviour;
            ApplyShake(mono.gameObject);
        }
        else
        {
            ApplyShake(null);
        }

        return true;
    }

    public virtual void ApplyShake(GameObject gameObject)
    {
        if (gameObject != null)
        {
            Shake(gameObject);
        }
    }

    /// <summary>
    /// Each call adds a new CogShakeBehavior, so repeated shakes on one object stack components.
    /// The object must not be null. All settings are copied before StartShake so the shake begins
    /// fully configured.
    /// </summary>
    public void Shake(GameObject gameObject)
    {
        CogShakeBehavior shake = gameObject.AddComponent<CogShakeBehavior>();
        shake.ShakeMoveDecay = ShakeMoveDecay;
        shake.ShakeRotationDecay = ShakeRotationDecay;
        shake.ShakeMoveIntensity = ShakeMoveIntensity;
        shake.ShakeRotationIntensity = ShakeRotationIntensity;
        shake.ShakeDuration = ShakeDuration;
        shake.PreventMapMovement = PreventMapMovement;
        shake.StartShake(gameObject.transform);
    }

    public override string[] GetTextureAtlasPaths() { return null; }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return true;
    }
}
