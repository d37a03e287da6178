using UnityEngine;

/// <summary>
/// On an effect: fades it out before it is destroyed, when CogUtil.DestroyWithNotification removes it.
/// </summary>
public class CogDestroyEffectBehavior : CogMonoBehaviour
{
    public float fadeDuration = 0.5f;

    public void DestroyEffect()
    {
        CogUtil.FadeAndDestroy(this, fadeDuration);
    }
}
