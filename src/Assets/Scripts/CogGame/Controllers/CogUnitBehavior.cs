    /*
     * Base type for components bound to a unit through SetUnit, carrying a baseScale that
     * subclasses such as CogPrefabBehavior apply to what they create.
     */
    using UnityEngine;

    public abstract class CogUnitBehavior : CogMonoBehaviour {
        public float baseScale = 1;

        public abstract void SetUnit(CogUnitController targetUnit, CogUnitController attackingUnit = null);

    }
