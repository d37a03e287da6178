    /*
     * Plays a wing animation on a unit and reskins it with a chosen atlas. SetUnit or SetAnimation
     * must supply the target before the first Update. On that first Update, the component finds
     * the unit's animation transform, reparents itself under a fixed bone chain, and swaps the
     * textures from the default demon_wings atlas to the chosen one. After that it replays
     * flapping or idle whenever the flying state changes. With no unit bound, it counts as flying.
     */
    using SmoothMoves;
    using UnityEngine;
    using System;
    using System.Linq;

    public class CogWingsController : CogUnitBehavior {

        private bool atlasSet = false;
        private bool movementTypeIsFlying = false;
        /// <summary>
        /// Starts true so the first Update plays an animation.
        /// </summary>
        private bool movementTypeChanged = true;
        protected CogUnitController unitWithWings;
        private BoneAnimation wingBoneAnimation;
        private Transform unitTransform;
        private CogUnitData myData;
        public string CustomAnimationAtlasPath;

        protected override void Awake() {
            base.Awake();
            wingBoneAnimation = gameObject.GetComponent<SmoothMoves.BoneAnimation>();
        }

        public override void SetUnit(CogUnitController targetUnit, CogUnitController attackingUnit = null) {
            unitWithWings = targetUnit;
            myData = unitWithWings.UnitData;
        }

        public void SetAnimation(Transform animationTransform, CogUnitData newData) {
            unitTransform = animationTransform;
            myData = newData;
            // Moves the wings to the animation's display layer.
            CogUtil.ChangeDisplayLayer(CogTransform, animationTransform.gameObject.layer);
        }

        private void SetAnimationAtlas() {
            // The chain Root, pelvis, torso and "back piece" must all exist under the animation
            // transform, or this line fails.
            CogTransform.parent = unitTransform.FindChild("Root").FindChild("pelvis").FindChild("torso").FindChild("back piece");
            CogTransform.localScale = Vector3.one;
            CogTransform.localRotation = new Quaternion(0, 0, 0, 0);
            CogTransform.localPosition = new Vector3(0, 0, 1f);

            string animationStringPath = null;
            // A custom path takes precedence over the unit's WingAtlas.
            if (string.IsNullOrEmpty(CustomAnimationAtlasPath)) {
                if (!string.IsNullOrEmpty(myData.WingAtlas)) {
                    animationStringPath = "Units/Wings/atlas/" + myData.WingAtlas;
                } else {
                    Debug.LogWarning("Unit " + myData.CardID + " does not have a custom animation atlas and does not have a wing atlas set!");
                }
            } else {
                animationStringPath = CustomAnimationAtlasPath;
            }

            if (!string.IsNullOrEmpty(animationStringPath)) {
                // Add new TextureAtlas
                TextureAtlas animationAtlas = CogAssetController.Instance.GetTextureAtlas(animationStringPath);
                CogAssetController.Instance.AddTextureAtlasToBoneAnimation(wingBoneAnimation, animationAtlas);

                // Swap TextureAtlas on animation
                string defaultAtlasStringPath = "Units/Wings/atlas/demon_wings";
                TextureAtlas defaultAtlas = CogAssetController.Instance.GetTextureAtlas(defaultAtlasStringPath);
                // Swaps only the textures whose names appear in both atlases, and skips swapping
                // entirely when the chosen atlas is the default one.
                if (!defaultAtlas.name.Equals(animationAtlas.name)) {
                    // Go through the frames in the animation
                    foreach (string textureName in defaultAtlas.textureNames) {
                        if (animationAtlas.textureNames.Contains(textureName)) {
                            wingBoneAnimation.SwapTexture((defaultAtlas.name), textureName, animationAtlas.name, textureName);
                        }
                    }
                }
            }

            // Set even when no atlas path was found, so the setup is not tried again.
            atlasSet = true;
        }

        protected override void Update() {
            if (!atlasSet) {
                if (unitWithWings != null) {
                    unitTransform = unitWithWings.CogTransform.GetComponentInChildren<CogLoadTextureAtlasesIntoBoneAnimationBehavior>().transform;
                }
                SetAnimationAtlas();
            }
            if (movementTypeChanged) {
                if (movementTypeIsFlying) {
                    wingBoneAnimation.Play("wings flapping");
                } else {
                    wingBoneAnimation.Play("wings stand idle");
                }
            }
            bool old = movementTypeIsFlying;
            // The state is read after playing, so a change is played one frame later. For example,
            // a unit that switches to Fly in frame N starts flapping in frame N+1.
            movementTypeIsFlying = unitWithWings == null || (unitWithWings.CurrentMovementType == CogConstants.MovementType.Fly);
            movementTypeChanged = !(movementTypeIsFlying == old);
            base.Update();
        }
    }
