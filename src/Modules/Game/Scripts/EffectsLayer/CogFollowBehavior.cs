/*
 * Keeps an effect glued to a target every frame, copying the target's scale and position plus an
 * offset, and rescales child particle systems when that scale changes. SetObjectToFollow picks the
 * target and may reparent the effect: a game object, its unit's shadow, or a UI object found by
 * name. Update then calls SetScale before SetPosition, because the offset is multiplied by the
 * scale just applied. Until a target is set, Update does nothing and the effect stays parked off
 * screen.
 */
using System;
using UnityEngine;
using CogNetwork;
public class CogFollowBehavior : CogMonoBehaviour
{
    public bool ShowLogs;
    public bool flatten = false;
    public float FlattenRotateOffset = 0;
    public bool usePrefabPositionAsOffset = false;
    public CogCommonController.RelativeLayer layerRelativeToUnit;
    public float baseScale = 1f;
    public bool ScaleWithTarget = true;
    public GameObject objectToFollow = null;
    /// <summary>
    /// Last scale applied to the particles. RefreshParticleScale multiplies by the ratio of the new
    /// scale to this one, so it has to track the scale the particles currently have.
    /// </summary>
    protected float _previousEffectScale = 1f;
    public ICogTargetable TargetableObject;
    public Vector3 offset = new Vector3(0f, 0f, 0f);
    private CogScaleTransformBehavior _targetTransform = null;
    public bool scaleEffects = false;
    public bool AttachedToParent = false;
    /// <summary>
    /// Set when the effect is parented directly to its target; SetPosition then uses a zero target
    /// position, so the offset is applied in the parent's space.
    /// </summary>
    protected bool _attachedAsChild = false;
    public bool AttachToTargetTile = false;
    public bool FollowShadow = false;
    protected ParticleSystem[] _particleSystems;
    protected TrailRenderer[] _particleTrails;
    protected ParticleEmitter[] _particleEmitters;
    protected ParticleAnimator[] _particleAnimators;
    protected CogPrefabGenerator[] _prefabGenerators;

    private bool _constantHooked = false;
    public CogEffectConstants.UITarget UITarget = CogEffectConstants.UITarget.None;

    public string UITargetUniqueName;

    // Attach an effect to a specific target
    protected override void Awake()
    {
        base.Awake();

        // Particle ratios are measured against baseScale, so the first refresh scales particles by
        // the new scale divided by baseScale.
        _previousEffectScale = baseScale;

        // Captures the prefab's authored position as the offset before the next step overwrites
        // it.
        if (usePrefabPositionAsOffset)
        {
            if (scaleBehavior != null)
            {
                offset = scaleBehavior.GetLocalPosition();
            }
            else
            {
                offset = CogTransform.localPosition;
            }
        }

        // Parks the object beyond the bottom-left of the screen so it stays out of sight until
        // Update places it on a target.
        var behindScreenVector = new Vector3(-Screen.width, -Screen.height, 0);
        if (scaleBehavior != null)
        {
            scaleBehavior.SetPosition(behindScreenVector);
        }
        else
        {
            CogTransform.localPosition = behindScreenVector;
        }

        // Child particle components are gathered once, here; ones added later are not rescaled.
        if (scaleEffects)
        {
            _particleSystems = GetComponentsInChildren<ParticleSystem>();
            _particleTrails = GetComponentsInChildren<TrailRenderer>();
            _particleEmitters = GetComponentsInChildren<ParticleEmitter>();
            _particleAnimators = GetComponentsInChildren<ParticleAnimator>();
            _prefabGenerators = GetComponentsInChildren<CogPrefabGenerator>();
        }
    }

    protected override void Update()
    {
        base.Update();
        if (objectToFollow == null)
        {
            return;
        }

        // The target's scale transform is looked up once and cached. It is not looked up again
        // when objectToFollow is reassigned.
        if (_targetTransform == null)
        {
            _targetTransform = objectToFollow.transform.GetComponent<CogScaleTransformBehavior>();
        }

        SetScale();
        SetPosition();
    }

    protected virtual void SetPosition()
    {
        // keyword CONSTANT allows the user to place the effect wheve they want.  Override all other parenting.  Fire and forget
        if (AttachToTargetTile)
        {
            // Tile-attached effects are never moved here; they keep whatever position they already
            // have.
            return;
        }

        if (UITarget == CogEffectConstants.UITarget.Constant)
        {
            // Constant targets return here as well, so they stay wherever reparenting placed them.
            return;
        }

        Vector3 targetPosition = Vector3.zero;
        if (!_attachedAsChild)
        {
            // Effects reparented to the target's parent share its local space, so the target's
            // local position is used. Shadow-following effects also use the local position.
            if (AttachedToParent || FollowShadow)
            {
                targetPosition = _targetTransform.GetActualLocalPosition();
            }
            else
            {
                targetPosition = _targetTransform.GetPosition();
            }
        }

        // Puts z at -1 for Front and +1 otherwise; flattened effects move ten times as far, so -10
        // for Front.
        float adjustZ = (layerRelativeToUnit == CogCommonController.RelativeLayer.Front) ? -1f : 1f;
        if (flatten)
        {
            adjustZ *= 10f;
        }

        Vector3 usedOffset = offset;
        Vector3 currentScale = GetCurrentScale();

        if (scaleBehavior != null)
        {
            // The offset's x and y follow the effect's current scale and z does not. An offset of
            // (0, 2, 0) at scale 1.5 becomes (0, 3, 0).
            usedOffset = new Vector3(offset.x * currentScale.x, offset.y * currentScale.y, offset.z);
        }

        Vector3 newPosition = new Vector3(targetPosition.x + usedOffset.x, targetPosition.y + usedOffset.y, targetPosition.z + adjustZ + usedOffset.z);

        if (scaleBehavior != null)
        {
            scaleBehavior.SetPosition(newPosition);
        }
        else
        {
            CogTransform.localPosition = newPosition;
        }

        if (flatten && TargetableObject != null)
        {
            // Flattened effects are tilted about the x axis to the map's tangent angle at the
            // target's tile, plus FlattenRotateOffset.
            transform.rotation = Quaternion.AngleAxis(CogMapController.Instance.GetTangentAngleForEntry(TargetableObject.GetTile()) + FlattenRotateOffset, Vector3.right);
        }

        if (UITarget == CogEffectConstants.UITarget.Constant)
        {
            _constantHooked = true;
        }
    }

    Vector3 GetCurrentScale()
    {
        if (scaleBehavior != null)
        {
            return scaleBehavior.GetLocalScale();
        }
        return CogTransform.localScale;
    }

    protected virtual void SetScale()
    {
        if (ScaleWithTarget)
        {
            Vector3 newScale = Vector3.one;

            // Non-UI targets scale by local scale on every axis. With baseScale 2 and a target
            // scale of (0.5, 0.5, 1), the result is (1, 1, 2). UI targets use total scale for x
            // and y, with z fixed at baseScale.
            if (UITarget == CogEffectConstants.UITarget.None)
            {
                newScale = new Vector3(baseScale * _targetTransform.GetLocalScale().x,
                    baseScale * _targetTransform.GetLocalScale().y,
                    baseScale * _targetTransform.GetLocalScale().z);
            }
            else
            {
                newScale = new Vector3(baseScale * _targetTransform.GetTotalScale().x,
                    baseScale * _targetTransform.GetTotalScale().y,
                    baseScale);
            }

            if (ShowLogs)
            {
                Vector3 currentScale = GetCurrentScale();
                if (!CogUtil.Equals(currentScale, newScale))
                {
                    Debug.Log("[mg] New Base: " + baseScale + " Current: "
                    + currentScale + " Total:" + _targetTransform.GetTotalScale() + " Local: "
                    + _targetTransform.GetLocalScale() + "  NEW SCALE: " + newScale);
                    Debug.Log("[mg] DeviceScale: " + CogCommonController.deviceScale + "     X:" + (_targetTransform.GetLocalScale().x * CogCommonController.deviceScale));
                    Debug.Log("[mg] TotalX Scale: " + _targetTransform.GetTotalScale().x);
                }
            }

            SetCurrentScale(newScale);
        }
    }

    /// <summary>
    /// Applies the scale and rescales particles only when CogUtil.Equals says the value differs, so
    /// per-frame calls with an unchanged scale do nothing.
    /// </summary>
    public void SetCurrentScale(Vector3 newScale)
    {
        var currentScale = GetCurrentScale();
        if (!CogUtil.Equals(currentScale, newScale))
        {
            if (scaleBehavior != null)
            {
                scaleBehavior.SetLocalScale(newScale);
            }
            else
            {
                CogTransform.localScale = newScale;
            }
            RefreshParticleScale(newScale.x);
        }
    }


    public void SetObjectToFollow(GameObject target)
    {
        if (UITarget == CogEffectConstants.UITarget.None)
        {
            GameObject targetShadow = null;

            // Follows the unit's shadow when there is one. Otherwise it logs an error and falls
            // back, in the next step, to the target itself.
            if (FollowShadow)
            {
                var unit = target.GetComponent<CogUnitController>();
                if (unit != null)
                {
                    targetShadow = unit.Shadow;
                    objectToFollow = targetShadow;
                }
                if (targetShadow == null)
                {
                    Debug.LogError("[MG] Could not find shadow on: " + target + " for " + gameObject);
                }
            }

            if (!FollowShadow || targetShadow == null)
            {
                objectToFollow = target;
            }
        }
        else
        {
            switch (UITarget)
            {
                case CogEffectConstants.UITarget.Player1Avatar:
                case CogEffectConstants.UITarget.Player2Avatar:
                case CogEffectConstants.UITarget.HandTray:
                case CogEffectConstants.UITarget.AP:
                    //uses UI layer
                    string name = CogUtil.GetDescription(UITarget);
                    objectToFollow = GameObject.Find(name);
                    break;

                case CogEffectConstants.UITarget.UniqueName:
                    if (!string.IsNullOrEmpty(UITargetUniqueName))
                    {
                        objectToFollow = GameObject.Find(UITargetUniqueName);
                    }
                    else
                    {
                        Debug.LogError("[ERROR] UniqueName set for UITarget Type, but no Unique Name Defined: " + gameObject);
                    }
                    break;
                case CogEffectConstants.UITarget.Constant:
                    if (!string.IsNullOrEmpty(UITargetUniqueName))
                    {
                        objectToFollow = GameObject.Find(UITargetUniqueName);
                    }
                    else
                    {
                        objectToFollow = target;
                    }
                    break;

                case CogEffectConstants.UITarget.Dynamic:
                    objectToFollow = target;
                    break;
            }

            if (objectToFollow != null)
            {
                if (AttachedToParent)
                {
                    // Constant effects become children of the found object and take either the
                    // local position of the object named by UITargetUniqueName or zero. Other
                    // attached effects become siblings of the target.
                    if (UITarget == CogEffectConstants.UITarget.Constant)
                    {
                        transform.parent = objectToFollow.transform;
                        if (!string.IsNullOrEmpty(UITargetUniqueName))
                        {
                            if (GameObject.Find(UITargetUniqueName) != null)
                            {
                                transform.localPosition = GameObject.Find(UITargetUniqueName).transform.localPosition;
                            }
                            else
                            {
                                transform.localPosition = Vector3.zero;
                            }
                        }
                        else
                        {
                            transform.localPosition = Vector3.zero;
                        }
                    }
                    else
                    {
                        transform.parent = objectToFollow.transform.parent;
                    }
                }
                else
                {
                    // Non-attached UI effects become children of the target, which makes
                    // SetPosition use a zero target position.
                    _attachedAsChild = true;
                    transform.parent = objectToFollow.transform;
                }
                // Moves the effect onto the GUI display layer whenever a UI target was found.
                CogUtil.ChangeDisplayLayer(CogTransform, CogConstants.DisplayLayers.GUI);
            }
        }

        // Only logs and returns; Update then does nothing while objectToFollow is null.
        if (objectToFollow == null)
        {
            Debug.LogError("[ERROR] Could not find object to play effect on using: " + UITarget + "  on: " + gameObject);
        }
    }

    protected virtual void RefreshParticleScale(float particleScale)
    {
        // Mirrored negative scales are made positive, and zero is skipped so the stored scale
        // never becomes a zero divisor. With a previous scale of 1 and a new one of 1.5, particles
        // are scaled by 1.5; a later return to 1 scales them by 1/1.5.
        particleScale = Math.Abs(particleScale);
        if (scaleEffects && (_previousEffectScale != particleScale) && particleScale > 0)
        {
            float scaleFactor = particleScale / _previousEffectScale;
            if (ShowLogs)
            {
                Debug.Log("[mg] Scale Factor on Particles: " + scaleFactor);
            }

            CogUtil.ScaleShurikenSystems(scaleFactor, _particleSystems);
            CogUtil.ScaleLegacySystems(scaleFactor, _particleEmitters, _particleAnimators);
            CogUtil.ScaleTrailRenderers(scaleFactor, _particleTrails);
            CogUtil.ScalePrefabGenerators(scaleFactor, _prefabGenerators);
            _previousEffectScale = particleScale;
        }
    }
}
