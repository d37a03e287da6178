/*
 * Shows text above a unit that rises 50 units and fades from opaque to clear through two tweens.
 * The object is destroyed two seconds after Display is called. Shrines get a higher start point
 * than other units. Heal text is tinted bluish, and other kinds keep the material colour and
 * change only alpha.
 */
using UnityEngine;

public class CogFloatingCombatText : CogHotSpotFollowBehavior
{
    private const int unitOffset = 32;
    private const int shrineOffset = 160;

    private CogTextMesh _textMesh;
    private CogScaleTransformBehavior _textScale;
    private CogConstants.FloatingTextColors _textColor;

    protected override void Awake()
    {
        base.Awake();
        this._textMesh = this.CogTransform.FindChild("Text").GetComponent<CogTextMesh>();
        this._textMesh.In3DSpace = true;
        this._textScale = this._textMesh.transform.GetComponent<CogScaleTransformBehavior>();
    }

    public void Display(CogUnitController unit, string textToDisplay, CogConstants.FloatingTextColors textColor)
    {
        this._unit = unit;
        this._textMesh.SetPreParsedText(textToDisplay);
        this._textColor = textColor;
        float yOffset;

        // Both branches add the text's current local y, so a unit with BaseScale 1.5 and a local y
        // of 10 starts at 58 and ends at 108. A shrine uses 160 instead of 32.
        if (this._unit is CogShrineController)
        {
            yOffset = unit.UnitData.BaseScale*shrineOffset + this._textScale.GetLocalPosition().y;
        }
        else
        {
            yOffset = unit.UnitData.BaseScale*unitOffset + this._textScale.GetLocalPosition().y;
        }

        var totalOffset = yOffset + 50;

        // Both coroutines receive the same 1.5 argument.
        StartCoroutine(CogUtil.TweenFloat(SetTextPosition, yOffset, totalOffset, 1.5f, 0.0f));
        StartCoroutine(CogUtil.TweenFloat(SetOpacity, 1f, 0f, 1.5f, 0f));
        Invoke("RemoveFloatingCombatText", 2f);
    }

    private void SetTextPosition(float newValue)
    {
        _textScale.SetLocalPositionY(newValue);
    }

    private void SetOpacity(float newValue)
    {
        ((Component) this._textMesh).renderer.material.color = this.GetColor(newValue);
    }

    private Color GetColor(float newValue)
    {
        switch (this._textColor)
        {
            case CogConstants.FloatingTextColors.Heal:
                return new Color(.5f, .5f, 1, newValue);
            default:
                // Alpha is the only channel changed here, so repeated calls keep whatever colour
                // the material already has.
                Color oldColor = ((Component) this._textMesh).renderer.material.color;
                return new Color(oldColor.r, oldColor.g, oldColor.b, newValue);
        }
    }

    protected override void SetScale()
    {
        base.SetScale();
        // A negative local x scale is flipped back to positive so the text never reads mirrored.
        if (this.scaleBehavior.GetLocalScale().x < 0)
            this.scaleBehavior.ScaleBy(new Vector2(-1, 1));
    }

    private void RemoveFloatingCombatText()
    {
        Destroy(this.gameObject);
    }
}
