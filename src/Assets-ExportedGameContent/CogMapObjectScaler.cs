using UnityEngine;

public class CogMapObjectScaler
    : CogMonoBehaviour
{
    private bool _restoreXScale;
    private bool _restoreYScale;
    private CogMapObject _mapObject;

    public void Scale(CogMapObject mapObject, float totalDuration, float delay, float startingXScale, float endingXScale,
        float startingYScale, float endingYScale, bool restoreXScale = false, bool restoreYScale = false)
    {
        this._mapObject = mapObject;
        StartCoroutine(CogUtil.TweenFloat(SetXScaleModifier, startingXScale, endingXScale, totalDuration, delay));
        StartCoroutine(CogUtil.TweenFloat(SetYScaleModifier, startingYScale, endingYScale, totalDuration, delay));
        this._restoreXScale = restoreXScale;
        this._restoreYScale = restoreYScale;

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
            this._mapObject.XOffset = 0f;
        }
        if (this._restoreYScale)
        {
            this._mapObject.YOffset = 0f;
        }
        Destroy(this.gameObject);
    }
}
