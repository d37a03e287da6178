    /*
     * Supplies only a rotation, taken from CogMap.Standing for the unit's transform and layer. The
     * position and single-value offsets are always zero, and Unit must be set before rotation is
     * queried.
     */
    using UnityEngine;

    public class CogUnitStandingOffset : CogUnitOffset
    {
        public Quaternion DefaultRotation;
        public Vector3 StartingRotation;
        public CogUnitController Unit;

        public override Quaternion GetRotationalOffset()
        {
            return CogMap.Standing.GetRotation(Unit.CogTransform, Unit.gameObject.layer, DefaultRotation, StartingRotation);
        }

        public override Vector3 GetOffset()
        {
            return Vector3.zero;
        }

        public override float GetSingleOffset()
        {
            return 0;
        }
    }
