    /*
     * Supplies a uniform scale factor. The vector form repeats ScaleMultiplier on every axis, the
     * default of 1 leaves size unchanged, and the rotational query is not supported.
     */
    using UnityEngine;
    using System;

    public class CogUnitScaleOffset : CogUnitOffset
    {
        public float ScaleMultiplier = 1f;

        public override Vector3 GetOffset()
        {
            return new Vector3(ScaleMultiplier, ScaleMultiplier, ScaleMultiplier);
        }

        public override float GetSingleOffset()
        {
            return ScaleMultiplier;
        }

        public override Quaternion GetRotationalOffset()
        {
            throw new NotSupportedException();
        }
    }
