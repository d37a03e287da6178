/*
 * Tweens a map object's X and Y scale modifiers from start values to end values over a delay plus
 * a duration. Once the tween ends, it can put back the modifiers that were in place before the
 * call, and then it destroys its own GameObject. Each call to Scale starts two coroutines and
 * schedules one cleanup.
 */
using UnityEngine;

public class CogMapObjectScaler
    : CogMonoBehaviour
{
    private bool _restoreXScale;
    private bool _restoreYScale;
    private float _originalXScale;
    private float _originalYScale;
    private CogMapObject _mapObject;

    public void Scale(CogMapObject mapObject, float totalDuration, float delay, float startingXScale, float endingXScale,
        float startingYScale, float endingYScale, bool restoreXScale = false, bool restoreYScale = false)
    {
        this._mapObject = mapObject;
        // The original values are captured before the tweens start. RemoveScale can then restore
        // them even though the tweens change them.
        this._originalXScale = mapObject.XScaleModifier;
        this._originalYScale = mapObject.YScaleModifier;
        StartCoroutine(CogUtil.TweenFloat(SetXScaleModifier, startingXScale, endingXScale, totalDuration, delay));
        StartCoroutine(CogUtil.TweenFloat(SetYScaleModifier, startingYScale, endingYScale, totalDuration, delay));
        this._restoreXScale = restoreXScale;
        this._restoreYScale = restoreYScale;

        // Cleanup runs 0.1 seconds after the tweens end, so their final values are written first.
        // For example, a duration of 1 and a delay of 0.5 schedule cleanup at 1.6 seconds.
        this.Invoke("RemoveScale", totalDuration + delay + .1f);
    }

    private void SetXScaleModifier(float newValue)
    {
        this._mapObject.XScaleModifier = newValue;
    }

    private void SetYScaleModifier(float newValue)
    {
        this._mapObject.YScaleModifier = newValue;
    }

    private void RemoveScale()
    {
        if (this._restoreXScale)
        {
            this._mapObject.XScaleModifier = this._originalXScale;
        }
        if (this._restoreYScale)
        {
            this._mapObject.YScaleModifier = this._originalYScale;
        }
        Destroy(this.gameObject);
    }
}
