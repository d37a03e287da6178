/*
 * Draws a ground sprite under a unit. SetUnit parents it to the unit at local zero and mirrors its
 * X scale for left-facing units. Each frame, Update tilts it about X by the map's tangent angle
 * for the unit's gridspace. While the unit flies, the sprite shrinks and fades with the unit's
 * vertical offset; otherwise its alpha is capped at 0.75. Update reads the unit, so SetUnit must
 * run first.
 */
using System;
using UnityEngine;
using SmoothMoves;

public class CogGroundedBehavior
    : CogUnitBehavior
{
    CogUnitController unit;

    public override void SetUnit(CogUnitController targetUnit, CogUnitController attackingUnit = null)
    {
        this.unit = targetUnit;

        var scaleBehavior = this.GetComponent<CogScaleTransformBehavior>();
        if (scaleBehavior != null)
        {
            scaleBehavior.SetParent(this.unit.transform);
            scaleBehavior.SetLocalPosition(Vector3.zero);

            if (this.unit.Facing == CogConstants.Facing.Left)
            {
                var savedScale = scaleBehavior.localScale;
                scaleBehavior.localScale = new Vector3(savedScale.x*-1, savedScale.y, savedScale.z);
            }
        }
    }

    private Vector3 last;

    protected override void Update()
    {
        var scaleVector = new Vector3(0.46511627f, 0.46511627f, 0.46511627f);
        var mapController = CogMapController.Instance;
        this.transform.localRotation = Quaternion.AngleAxis(mapController.GetTangentAngleForEntry(unit.Gridspace), Vector3.right);
        var sprite = this.GetComponent<tk2dBaseSprite>();
        if (this.unit.IsFlying())
        {
            var offset = this.unit.GetOffset();
            // This maps the vertical offset to an amount from 0 to 1. With offset.y 0, the clamp
            // gives 1, so amount is 0: the scale factor is 1 and alpha is min(0.5,
            // ColorModifier.a). With offset.y equal to -2*AMPLITUDE, the inner value is 0, so
            // amount is 1: the factor is 0.75 and alpha is 0.25.
            var amount = 1f - Mathf.Min(1f, Mathf.Max(1 + (offset.y)/CogUnitFlyingOffset.AMPLITUDE/2f, 0f));
            offset.y = 1f - amount/4f;
            offset.x = offset.y;
            offset.z = offset.y;
            scaleVector.Scale(offset);
            if (sprite != null)
            {
                var calculatedColor = sprite.color;
                calculatedColor.a = Math.Min((0.5f - amount/4f), this.unit.ColorModifier.a);
                sprite.color = calculatedColor;
            }
        }
        else if (sprite != null)
        {
            var calculatedColor = sprite.color;
            calculatedColor.a = Math.Min(.75f, this.unit.ColorModifier.a);
            sprite.color = calculatedColor;
        }
        this.transform.localScale = scaleVector;
        last = this.unit.transform.position;
    }
}
