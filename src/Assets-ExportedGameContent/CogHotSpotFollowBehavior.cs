/*
 * Keeps an effect or overlay placed on a unit's hot-spot bone, or on a bone transform given
 * directly. Awake records whether the particle emitter and particle system were running, pauses
 * them, and parks the object at an initial position. SetUnit or SetBoneAnimation then parents the
 * object. Unless it is bone-attached, Update recalculates scale and position every frame. On the
 * second Update after a target exists, emission is restored to its recorded state. Each scale
 * change is passed to RefreshParticleScale, which resizes child particles, trails and generators
 * by the ratio to the scale applied last time.
 */
using System;
using UnityEngine;
using SmoothMoves;

public class CogHotSpotFollowBehavior : CogUnitBehavior
{
    private const float HealthBarSize = 1.2f;
    private const float DamageTextSize = 1.75f;
    public CogConstants.Bones anchorBone;
    public CogCommonController.RelativeLayer layerRelativeToUnit;
    public bool AttachToBone;

    public bool flatten;
    public float FlattenRotateOffset;

    protected CogUnitController _unit;
    public Vector3 localOffset;
    public bool ignoreFlyingOffset;
    public bool ignoreHoverOffset;
    public bool MatchFacingOfUnit;
    public bool ApplyLocalPositionToOffset;

    /// <summary>
    /// This counts Update calls made before emission is restored. On the first call it goes from 0
    /// to 1. The second call sees 1 and restores emission, so the object has been placed once
    /// before particles start.
    /// </summary>
    private int _delayEmit;
    private bool _particlesInitialized;
    private bool _particleEmitterInitialState;
    private bool _particleSystemInitialState;

    public bool scaleEffects;

    protected ParticleSystem[] _particleSystems;
    protected TrailRenderer[] _particleTrails;
    protected ParticleEmitter[] _particleEmitters;
    protected ParticleAnimator[] _particleAnimators;
    protected CogPrefabGenerator[] _prefabGenerators;
    private Transform _boneTransform;
    private CogScaleTransformBehavior _boneParentScaleBehavior;

    protected CogConstants.Facing _lastFaced = CogConstants.Facing.Right;
    /// <summary>
    /// Holds the particle scale applied last. It starts at baseScale, so the first ratio in
    /// RefreshParticleScale is relative to the authored size.
    /// </summary>
    protected float _previousEffectScale = 1.0f;

    protected override void Awake()
    {
        base.Awake();

        this._previousEffectScale = this.baseScale;

        // Emission is turned off here and given back in ResetInitialEmit. This keeps particles
        // from appearing at the parked position.
        if (this.gameObject.particleEmitter != null)
        {
            this._particleEmitterInitialState = this.gameObject.particleEmitter.emit;
            this.gameObject.particleEmitter.emit = false;
        }

        if (this.gameObject.particleSystem != null)
        {
            this._particleSystemInitialState = this.gameObject.particleSystem.isPlaying;
            this.gameObject.particleSystem.Pause();
        }

        // The object is placed at negative screen width and height until the first SetPosition
        // moves it to the unit.
        var screenPosition = new Vector3(-Screen.width, -Screen.height, 0);
        if (this.scaleBehavior != null)
        {
            if (this.ApplyLocalPositionToOffset)
            {
                // This folds the scale behaviour's scale and position into localOffset once. For
                // example, offset (1,2,0) with scale (2,2,1) and position (0.5,0,0) becomes
                // (2.5,4,0). SetPosition skips its own rescaling when this flag is set, so the
                // scale is not applied twice.
                this.localOffset = new Vector3(
                    this.localOffset.x*this.scaleBehavior.GetLocalScale().x + this.scaleBehavior.GetLocalPosition().x,
                    this.localOffset.y*this.scaleBehavior.GetLocalScale().y + this.scaleBehavior.GetLocalPosition().y,
                    this.localOffset.z + this.scaleBehavior.GetLocalPosition().z);
            }
            this.scaleBehavior.SetPosition(screenPosition);
        }
        else
        {
            this.CogTransform.localPosition = screenPosition;
        }

        // The component arrays are only gathered when scaleEffects is set. RefreshParticleScale
        // only touches them under the same flag.
        if (scaleEffects)
        {
            this._particleSystems = this.GetComponentsInChildren<ParticleSystem>();
            this._particleTrails = this.GetComponentsInChildren<TrailRenderer>();
            this._particleEmitters = this.GetComponentsInChildren<ParticleEmitter>();
            this._particleAnimators = this.GetComponentsInChildren<ParticleAnimator>();
            this._prefabGenerators = this.GetComponentsInChildren<CogPrefabGenerator>();
        }
    }

    public override void SetUnit(CogUnitController targetUnit, CogUnitController attackingUnit = null)
    {
        this._unit = targetUnit;
        if (this._unit == null)
            return;
        // A flattened object is not parented. SetPosition places it and rotates it flat each frame
        // instead.
        if (this.flatten)
            return;

        // When attached to a bone, the offset and baseScale are set once here. Update skips
        // SetScale and SetPosition when AttachToBone is set.
        if (this.AttachToBone && targetUnit is CogSoldierController)
        {
            this.SetBoneAnimation(((CogSoldierController) targetUnit).boneAnimation);
            this.CogTransform.localPosition = this.localOffset;
            this.CogTransform.localScale = new Vector3(this.baseScale, this.baseScale, 1f);
        }
        else
        {
            this.SetParent(this._unit.transform);
        }
    }

    public void SetBoneAnimation(BoneAnimation boneAnimation, CogScaleTransformBehavior scaleBehavior = null)
    {
        Debug.Log("set bone animatin");

        // The bone is looked up by the description of anchorBone. If no bone is found, no parent
        // is set, and when there is no unit either, Update returns early.
        this._boneTransform = boneAnimation.GetBoneTransform(CogUtil.GetDescription(anchorBone));
        this._boneParentScaleBehavior = scaleBehavior;

        if (this._boneTransform != null && !flatten)
        {
            this.SetParent(this._boneTransform);
        }
    }

    /// <summary>
    /// When there is a scale behaviour, parenting is handed to it. Otherwise the object takes the
    /// parent's display layer and world rotation.
    /// </summary>
    private void SetParent(Transform parent)
    {
        if (this.scaleBehavior != null)
            this.scaleBehavior.SetParent(parent);
        else
        {
            this.CogTransform.parent = parent;
            if (parent != null)
            {
                CogUtil.ChangeDisplayLayer(this.CogTransform, parent.gameObject.layer);
                this.CogTransform.rotation = parent.rotation;
            }
        }
    }

    protected override void Update()
    {
        base.Update();

        // With neither a unit nor a bone, Update returns before the emit countdown, so particles
        // stay paused.
        if (this._unit == null && this._boneTransform == null)
            return;
        if (!this.AttachToBone)
        {
            SetScale();
            SetPosition();
        }

        if (!this._particlesInitialized)
        {
            if (this._delayEmit == 1)
            {
                this.ResetInitialEmit();
                this._particlesInitialized = true;
            }

            this._delayEmit++;
        }
    }

    public void ResetInitialEmit()
    {
        if (this.gameObject.particleEmitter != null)
        {
            this.gameObject.particleEmitter.emit = this._particleEmitterInitialState;
        }

        // The particle system is resumed only if it was playing when Awake ran.
        if (this.gameObject.particleSystem != null && this._particleSystemInitialState)
        {
            this.gameObject.particleSystem.Play();
        }
    }

    private Vector3 GetCurrentScale()
    {
        return this.scaleBehavior != null
            ? this.scaleBehavior.GetLocalScale()
            : this.CogTransform.localScale;
    }

    protected virtual void SetScale()
    {
        var currentScale = GetCurrentScale();
        Vector3 newScale;
        // Floating combat text and damaged visuals use fixed multiples of baseScale (1.75 and
        // 1.2). Every other object follows the unit's scale through GetNewScale.
        if (this is CogFloatingCombatText)
        {
            newScale = new Vector3(baseScale*DamageTextSize, baseScale*DamageTextSize, baseScale*DamageTextSize);
        }
        else if (this is CogDamagedVisualBehavior)
        {
            // larger health bar
            newScale = new Vector3(baseScale*HealthBarSize, baseScale*HealthBarSize, baseScale*HealthBarSize);
        }
        else
        {
            newScale = GetNewScale();
        }

        // The object is turned 180° about Y once per change of facing. This applies only when
        // MatchFacingOfUnit is set, the unit is not facing right, and particle systems were
        // gathered, which needs scaleEffects. _lastFaced starts as Right.
        if (this._unit != null && this.MatchFacingOfUnit && this._unit.Facing != CogConstants.Facing.Right &&
            this._particleSystems != null && this._particleSystems.Length > 0)
        {
            if (this._lastFaced != this._unit.Facing)
            {
                this.CogTransform.localRotation = this.CogTransform.localRotation * Quaternion.Euler(0f, 180f, 0f);
                this._lastFaced = this._unit.Facing;
            }
        }

        // The scale is written, and particles are resized, only when the scale actually changes.
        // Without this check the particle ratio would compound every frame.
        if (!CogUtil.Equals(currentScale, newScale))
        {
            if (this.scaleBehavior != null)
            {
                this.scaleBehavior.SetLocalScale(newScale);
            }
            else
            {
                this.CogTransform.localScale = newScale;
            }
            this.RefreshParticleScale(newScale.x);
        }
    }

    /// <summary>
    /// With a unit, the result is baseScale times the unit's scale on each axis. With a bone and a
    /// parent scale behaviour, it is a uniform baseScale. Otherwise it is one.
    /// </summary>
    private Vector3 GetNewScale()
    {
        var newScale = Vector3.one;
        if (this._unit != null)
        {
            newScale = new Vector3(
                this.baseScale*this._unit.scaleBehavior.GetLocalScale().x,
                this.baseScale*this._unit.scaleBehavior.GetLocalScale().y,
                this.baseScale*this._unit.scaleBehavior.GetLocalScale().z);
        }
        else if (this._boneTransform != null && this._boneParentScaleBehavior != null)
        {
            newScale = new Vector3(baseScale, baseScale, baseScale);
        }
        return newScale;
    }

    protected virtual void RefreshParticleScale(float particleScale)
    {
        // Taking the absolute value stops a mirrored, negative X scale from giving a negative
        // ratio. For example, going from a previous scale of 1 to 2 applies a ratio of 2; a later
        // change back to 1 applies 0.5. A zero scale is skipped, so the stored scale never becomes
        // zero and later divisions stay finite.
        particleScale = Math.Abs(particleScale);
        if (this.scaleEffects && this._previousEffectScale != particleScale && particleScale > 0)
        {
            var ratio = particleScale/this._previousEffectScale;
            CogUtil.ScaleShurikenSystems(ratio, this._particleSystems);
            CogUtil.ScaleLegacySystems(ratio, this._particleEmitters, this._particleAnimators);
            CogUtil.ScaleTrailRenderers(ratio, this._particleTrails);
            CogUtil.ScalePrefabGenerators(ratio, this._prefabGenerators);
            this._previousEffectScale = particleScale;
        }
    }

    protected virtual void SetPosition()
    {
        var positionOfBone = Vector3.zero;
        if (this._unit != null)
        {
            positionOfBone = this._unit.GetPositionForHotSpot(CogUtil.GetDescription(this.anchorBone));
        }
        else if (this._boneTransform != null)
        {
            positionOfBone = new Vector3(
                this._boneTransform.position.x, this._boneTransform.position.y, this._boneTransform.position.z);
        }

        // The z position is nudged by 0.01 toward the back or the front, as layerRelativeToUnit
        // sets.
        var layerZPosition = this.layerRelativeToUnit == CogCommonController.RelativeLayer.Back ? -0.01f : 0.01f;
        var offsetToUse = this.localOffset;
        // The offset is scaled by the absolute scale, so a mirrored object does not mirror its
        // offset. This is skipped when Awake has already folded the scale into the offset.
        if (!this.ApplyLocalPositionToOffset && this.scaleBehavior != null)
        {
            offsetToUse = new Vector3(
                this.localOffset.x*Mathf.Abs(this.scaleBehavior.GetLocalScale().x),
                this.localOffset.y*Mathf.Abs(this.scaleBehavior.GetLocalScale().y),
                this.localOffset.z*Mathf.Abs(this.scaleBehavior.GetLocalScale().z));
        }

        // For the Shadow anchor, the position is lowered by the unit's Height unless
        // ignoreHoverOffset is set.
        if (this._unit != null && this.anchorBone == CogConstants.Bones.Shadow && !this.ignoreHoverOffset)
        {
            positionOfBone.y -= this._unit.Height;
        }

        float flyingAmount = 0;
        // With ignoreFlyingOffset set, the unit's FlyingYOffset is subtracted from Y.
        if (this._unit != null && this.ignoreFlyingOffset)
        {
            flyingAmount = this._unit.FlyingYOffset;
        }

        var newPosition = new Vector3(
            positionOfBone.x + offsetToUse.x,
            positionOfBone.y + offsetToUse.y - flyingAmount,
            positionOfBone.z + layerZPosition + offsetToUse.z);
        if (this.scaleBehavior != null)
        {
            this.scaleBehavior.SetPosition(newPosition);
        }
        else
        {
            // The position worked out above is made local. For a unit parent, the unit's local
            // position is subtracted. For a bone parent, the parent's local position is subtracted
            // and the result is divided by this object's own local scale.
            var finalPosition = newPosition;
            if (this._unit != null)
                finalPosition = finalPosition - this._unit.CogTransform.localPosition;
            else if (this._boneParentScaleBehavior != null)
            {
                finalPosition = finalPosition - this._boneParentScaleBehavior.GetLocalPosition();
                finalPosition = CogUtil.Divide(finalPosition, this.gameObject.transform.localScale);
            }
            this.CogTransform.localPosition = finalPosition;
        }

        // Flattened objects are tilted about X by the map's tangent angle for the unit's tile,
        // plus FlattenRotateOffset.
        if (this._unit != null && this.flatten)
            this.transform.rotation =
                Quaternion.AngleAxis(
                    CogMapController.Instance.GetTangentAngleForEntry(this._unit.GetTile()) + this.FlattenRotateOffset,
                    Vector3.right);
    }
}
