    /*
     * Base type for per-unit offsets, offering a vector, a single-value form and a rotation. Each
     * instance gets an id from a static counter: the first gets 1, the next 2.
     */
    using UnityEngine;

    public abstract class CogUnitOffset {
        public int id;
        /// <summary>
        /// Shared by every subclass, so ids are unique across all offset types.
        /// </summary>
        private static int offsetIdSeed = 0;

        public CogUnitOffset() {
            id = ++offsetIdSeed;
        }

        public abstract Vector3 GetOffset();

        public abstract float GetSingleOffset();

        public abstract Quaternion GetRotationalOffset();
    }
