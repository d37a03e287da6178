    /*
     * Makes a unit bob up and down: sin(fixedTime × 2 + randomStart) × 25, so the vertical offset
     * stays between −25 and 25. The single-value query returns the same number, and the rotational
     * query is not supported.
     */
    using System;
    using UnityEngine;

    public class CogUnitFlyingOffset : CogUnitOffset
    {
        public static readonly float AMPLITUDE = 25f;
        /// <summary>
        /// Initialized separately for each instance, so different units bob out of step with each
        /// other.
        /// </summary>
        public float randomStart = UnityEngine.Random.value * 180f;

        public override Vector3 GetOffset()
        {
            return new Vector3(0f, Mathf.Sin(Time.fixedTime * 2f + randomStart) * AMPLITUDE);
        }

        public override float GetSingleOffset()
        {
            return Mathf.Sin(Time.fixedTime * 2f + randomStart) * AMPLITUDE;
        }

        public override Quaternion GetRotationalOffset()
        {
            throw new NotSupportedException();
        }
    }
