    /*
     * Attaches copies of the configured prefabs to a unit, or to a bare bone animation, at the
     * anchor bone. Both setters destroy the previous copies, choose a parent transform, look up
     * the anchor bone, and then build one copy per prefab with the local offset, rotation and
     * baseScale. The component owns its copies: GetInstances returns a copy of the list, and
     * OnDestroy destroys them.
     */
    using UnityEngine;
    using System;
    using System.Collections.Generic;

    public class CogPrefabBehavior : CogUnitBehavior {
        public CogConstants.Bones anchor;
        public Vector3 offsetLocation = Vector3.zero;
        public Vector3 offsetRotation = Vector3.zero;
        public GameObject[] prefabs;

        private List<GameObject> instances;

        private CogUnitController _unit;
        private Transform _parentTransform;
        /// <summary>
        /// Replaced only when a lookup finds the bone, so a bone from an earlier call survives a
        /// later failed lookup.
        /// </summary>
        private Transform _boneTransform;

        public CogPrefabBehavior() {
            instances = new List<GameObject>();
        }

        public override void SetUnit(CogUnitController targetUnit, CogUnitController attackingUnit = null) {
            DestroyInstances();

            _unit = targetUnit;

            _parentTransform = _unit.transform;

            // The bone is named by the anchor enum's description.
            Transform t = _unit.GetBoneTransform(CogUtil.GetDescription(anchor));
            if (t != null) {
                _boneTransform = t;
            }

            foreach (GameObject prefab in prefabs) {
                CreatePrefab(prefab);
            }
        }

        public void SetBoneAnimation(SmoothMoves.BoneAnimation boneAnimation, CogConstants.DisplayLayers layer = CogConstants.DisplayLayers.DEFAULT) {
            DestroyInstances();

            // Clears the unit so the copies follow the animation alone.
            _unit = null;

            _parentTransform = boneAnimation.transform;

            Transform t = boneAnimation.GetBoneTransform(CogUtil.GetDescription(anchor));
            if (t != null) {
                _boneTransform = t;
            }

            foreach (GameObject prefab in prefabs) {
                CreatePrefab(prefab, layer);
            }
        }

        public List<GameObject> GetInstances() {
            // Returns a new list, so callers cannot change the owned list.
            return new List<GameObject>(instances);
        }

        private void CreatePrefab(GameObject subject, CogConstants.DisplayLayers layer = CogConstants.DisplayLayers.DEFAULT) {
            GameObject instance = (GameObject)Instantiate(subject);
            // The prefab's own scale is saved first, because reparenting keeps the world scale and
            // so changes localScale. It is restored after the final parent is set.
            var prefabScale=instance.transform.localScale;
            instance.transform.parent = _parentTransform;
            CogUtil.ChangeDisplayLayer(instance.transform, layer);
            if (_boneTransform != null) {
                instance.transform.parent = _boneTransform;
            }
            instance.transform.localScale = prefabScale;
            instance.transform.localPosition = offsetLocation;
            instance.transform.localRotation = Quaternion.Euler(offsetRotation);
            // Scales every axis; for example, a prefab scale of (1, 2, 1) with baseScale 0.5
            // becomes (0.5, 1, 0.5).
            if (baseScale != 1) {
                instance.transform.localScale = new Vector3(instance.transform.localScale.x * baseScale, instance.transform.localScale.y * baseScale, instance.transform.localScale.z * baseScale);
            }
            instances.Add(instance);
        }

        protected override void OnDestroy() {
            DestroyInstances();

            base.OnDestroy();
        }

        private void DestroyInstances() {
            // If a destroy throws, the error is logged and the old list is kept, because the reset
            // comes after the loop.
            try {
				if (instances != null) {
					foreach (GameObject instance in instances) {
						CogUtil.DestroyWithNotification(instance, true);
					}
				}
                instances = new List<GameObject>();
            } catch (Exception e) {
                Debug.LogError("Error while destroying instances: " + e.Message);
            }
        }
    }
