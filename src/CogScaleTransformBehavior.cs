/*
 * Lays out and sizes a UI or scene object from its own stored scale and position values, its
 * parent's computed total scale, the screen size and device settings. It also runs in the editor.
 * Setters and tweens store a new value, then call Refresh or RefreshPosition. RefreshScale pushes
 * the total scale to whichever sprite, text, particle or effect components were found.
 * RefreshPosition places the transform from screen fractions plus parent-scaled offsets. Refresh
 * walks down through child behaviors, and each total scale reads up through the parent chain. The
 * static _lastParentScale is written by every instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class CogScaleTransformBehavior : CogMonoBehaviour
{
    /// <summary>
    /// Stored scale relative to the parent behavior; the transform's own localScale is only written
    /// directly for a bare particle system.
    /// </summary>
    public Vector3 localScale = Vector3.one;
    /// <summary>
    /// Fraction of the screen a sprite should span per axis; 0 leaves that axis unaffected (see
    /// GetScaleBy).
    /// </summary>
    public Vector2 guiScale = Vector2.zero;
    public Vector3 localPosition = Vector3.zero;
    /// <summary>
    /// Offset as a fraction of Screen.width and Screen.height, added before the scaled
    /// localPosition.
    /// </summary>
    public Vector2 guiPosition = Vector2.zero;
    
    public bool scaleWithDevice = false;
    public bool scaleEffects = false;

    public float smallScreenScale = 1f;
    public Vector2 smallScreenOffset = Vector2.zero;		
		
	protected const float SPRITE_SCALE_MODIFIER = 320f;
	protected static Vector3 _lastParentScale;
	
	public bool TextIn3DSpace {get; set;}
	
	/// <summary>
	/// Starting reference for effect scaling; RefreshParticleScale scales effects by the ratio
	/// between the new and the last applied scale.
	/// </summary>
	public float BaseEffectScale = 1f;
	protected float _previousEffectScale = 1f;
	
	protected tk2dBaseSprite sprite = null;
	protected tk2dTextMesh text_tk2d = null;
	protected CogTextMesh textMesh = null;
	
	protected ParticleSystem[] _particleSystems;
	protected ParticleSystem _particleSystem;
	protected TrailRenderer[] _particleTrails;
	/// <summary>
	/// These child arrays are only filled when scaleEffects was true at the moment
	/// RefreshComponents ran.
	/// </summary>
	protected ParticleEmitter[] _particleEmitters;
	protected ParticleAnimator[] _particleAnimators;
	protected CogPrefabGenerator[] _prefabGenerators;
	
	//setting this flag allows for a 1 frame delay before refresh if this object starts deactivated
	//  setting the scale of an object the frame it is set to active sometimes does not work because the scale transform may not be awake
	protected bool _refreshOnEnable = false;
	
	protected override void Awake ()
	{
		base.Awake ();		
		// Sets the baseline before any refresh, so the first particle rescale is measured against
		// BaseEffectScale.
		_previousEffectScale = BaseEffectScale;
		RefreshComponents();
	}
	
	protected override void Start ()
	{
		base.Start();
		
		Refresh ();

        // Screen resizes arrive only after Start, so objects never started are not refreshed by
        // them.
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogScreenResized", OnScreenResized);
	}
    protected override void OnEnable()
    {
        base.OnEnable();

        if (_refreshOnEnable) {
            _refreshOnEnable = false;
            Refresh();
        }
    }
	
	//  components are invalid after a change is made to a prefab that exists in the scene
	protected virtual void RefreshComponents ()
	{
		if (scaleEffects) {
			_particleSystems = GetComponentsInChildren<ParticleSystem>();
			_particleTrails = GetComponentsInChildren<TrailRenderer>();
			_particleEmitters = GetComponentsInChildren<ParticleEmitter>();
			_particleAnimators = GetComponentsInChildren<ParticleAnimator>();
			_prefabGenerators = GetComponentsInChildren<CogPrefabGenerator>();
		}
		sprite = CogTransform.GetComponent<tk2dBaseSprite>();
		_particleSystem = CogTransform.GetComponent<ParticleSystem>();
		text_tk2d = CogTransform.GetComponent<tk2dTextMesh>();
		
		RefreshTextComponent();
	}
	
	public void RefreshTextComponent ()
	{
		textMesh = CogTransform.GetComponent<CogTextMesh>();
		if (textMesh != null) {
			// Assigning through sharedMaterial changes the material asset itself, so every
			// renderer sharing it gets this shader.
			textMesh.GetComponent<MeshRenderer>().sharedMaterial.shader = Shader.Find("COG/Text Shader");
		}
	}
	
	protected override void Update ()
	{
		base.Update();
		// In edit mode nothing else drives layout, so the device info and scale are recomputed
		// every editor frame.
		if (!_quitting && !Application.isPlaying && Application.isEditor) {
			CogCommonController.RefreshDevice();
			Refresh();
		}
	}

	private void OnScreenResized(Dictionary<string, object> notificationData)
	{
		Refresh();
        // Refresh still runs RefreshPosition and RefreshChildren for inactive objects; only
        // RefreshScale bails out.
        if (!gameObject.activeInHierarchy) {
            //setting this flag allows for a 1 frame delay before refresh if this object starts deactivated
            //  setting the scale of an object the frame it is set to active sometimes does not work because the scale transform may not be awake
            _refreshOnEnable = true;
        }
	}
	
	public void Refresh ()
	{		
		RefreshScale();		
		RefreshPosition();
		RefreshChildren ();
	}
	
	/// <summary>
	/// Example: guiScale.x 0.5, Screen.width 1024 and sprite bounds 256 wide give 0.5 * (1024 /
	/// 256) = 2; y stays 1 when guiScale.y is 0. Requires a non-null sprite.
	/// </summary>
	protected Vector3 GetScaleBy ()
	{		
		Vector3 scaleBy = Vector3.one;
		
		if (guiScale.x != 0) {
			scaleBy.x = guiScale.x * (Screen.width / sprite.GetBounds().size.x);
		}
		if (guiScale.y != 0) {
			scaleBy.y = guiScale.y * (Screen.height / sprite.GetBounds().size.y);
		}
		
		return scaleBy;
	}
	
	protected virtual void RefreshParticleScale (float particleScale)
	{
		// Example: previous 1, new 2 gives modifier 2; a later return to 1 gives 0.5. This undoes
		// the earlier step because the helpers receive a relative factor. Zero or negative scales
		// are skipped.
		if (scaleEffects && _previousEffectScale != particleScale && particleScale > 0) {
			float modifier = particleScale / _previousEffectScale;
			CogUtil.ScaleShurikenSystems(modifier, _particleSystems);
			CogUtil.ScaleLegacySystems(modifier, _particleEmitters, _particleAnimators);
			CogUtil.ScaleTrailRenderers(modifier, _particleTrails);
			CogUtil.ScalePrefabGenerators(modifier, _prefabGenerators);
			_previousEffectScale = particleScale;
		}
	}
	
	protected virtual void RefreshSpriteScale (Vector3 totalScale)
	{
		// Sprite scale is the total scale times 320, then adjusted by the guiScale factors.
		sprite.scale = totalScale * SPRITE_SCALE_MODIFIER;
		sprite.scale = CogUtil.Multiply(sprite.scale, GetScaleBy ());
	}
	
	protected void RefreshScale ()
	{
		Vector3 totalScale = GetTotalScale ();
		
		//this is here because we need sprite to be non-null but do not refresh the scale if this object is not active (because it doesn't work)
		//  scale will be correctly set when OnEnable is called.
		if (!gameObject.activeInHierarchy) {
			_refreshOnEnable = true;
			return;
		}

		// A sprite takes priority; the transform's localScale is only set when there is no sprite
		// but a particle system sits on this object.
		if (sprite != null) {
			RefreshSpriteScale(totalScale);
		}
		else if (_particleSystem != null) {
			CogTransform.localScale = totalScale;
		}
		
		if (text_tk2d != null) {
			text_tk2d.scale = totalScale * SPRITE_SCALE_MODIFIER;
			text_tk2d.Commit();
		}
		
		if (textMesh != null) {
			textMesh.RefreshScale(totalScale.x);
		}
		
		// The absolute x value keeps a mirrored object (negative x) from being rejected by the
		// positive-scale check.
		RefreshParticleScale (Math.Abs (totalScale.x));
	}
	
	public void RefreshPosition ()
	{
		Vector3 newPosition = Vector3.zero;

		// Example: Screen.width 800 and guiPosition.x 0.25 contribute 200 units before the scaled
		// local offset is added.
		newPosition.x += Screen.width * guiPosition.x;
		newPosition.y += Screen.height * guiPosition.y;		

		Vector3 totalScale = GetParentTotalScale();
		newPosition += CogUtil.Multiply(totalScale, GetLocalPosition());
		
		// X and y are rounded with Math.Round, which by default rounds halves to even, so 200.5
		// becomes 200. Z comes straight from the localPosition field, unscaled and without the
		// small-screen offset.
		CogTransform.localPosition 
				= new Vector3(
					(float) Math.Round(newPosition.x), 
					(float) Math.Round(newPosition.y), 
					localPosition.z);
	}
	
	public void RefreshChildren ()
	{
		// Only direct children are visited, but each child's Refresh repeats this, so the whole
		// subtree of awake behaviors updates. A child without the behavior stops the descent for
		// its branch.
		for (int i = 0;i < CogTransform.childCount;i++) {
			CogScaleTransformBehavior childBehavior = CogTransform.GetChild(i).GetComponent<CogScaleTransformBehavior>();
			if (childBehavior != null && childBehavior.IsAwake()) {
				childBehavior.Refresh();
			}
		}
	}
	
	public void ScaleBy (float scaleBy)
	{
		if (scaleBy == 1f) {
			return;
		}
		ScaleBy(new Vector3(scaleBy, scaleBy, scaleBy));
	}
	
	public void ScaleBy (Vector3 scaleBy)
	{
		SetLocalScale (CogUtil.Multiply(localScale, scaleBy));
	}
	
	public void SetLocalScale (float newScale)
	{
		SetLocalScale (new Vector3(newScale, newScale, newScale));
	}
	public void SetLocalScaleX (float newValue)
	{
		SetLocalScale (new Vector3(newValue, localScale.y, localScale.z));
	}
	public void SetLocalScaleY (float newValue)
	{
		SetLocalScale (new Vector3(localScale.x, newValue, localScale.z));
	}
	public void SetLocalScaleZ (float newValue)
	{
		SetLocalScale (new Vector3(localScale.x, localScale.y, newValue));
	}
	public void SetLocalScale (Vector3 newScale)
	{
		// The equality check stops tweens and repeated calls from refreshing the whole subtree
		// when nothing changed.
		if (!CogUtil.Equals (localScale, newScale)) {
			localScale = newScale;
			Refresh();
		}
	}
	
	public void SetGuiScaleX (float newValue)
	{
		SetGuiScale(new Vector2(newValue, guiScale.y));
	}
	public void SetGuiScaleY (float newValue)
	{
		SetGuiScale(new Vector2(guiScale.x, newValue));
	}
	public void SetGuiScale (Vector2 newScale)
	{
		if (!CogUtil.Equals (guiScale, newScale)) {
			guiScale = newScale;
			Refresh();
		}
	}
	
	public Vector3 GetLocalScale ()
	{
		return localScale;
	}
	public Vector3 GetTotalScale ()
	{
		// Recurses up the parent chain, so every awake ancestor's local, device and small-screen
		// factors are included. A child that also sets scaleWithDevice applies the device factor
		// again on top of its parent's.
		Vector3 totalScale = CogUtil.Multiply(GetParentTotalScale(), GetLocalScale ());
		
		if (scaleWithDevice) {
			// A deviceScale of 0 is treated as not yet computed.
			if (CogCommonController.deviceScale == 0) {
				CogCommonController.RefreshDevice();
			}
			// Z is left out of device and small-screen scaling.
			totalScale = CogUtil.Multiply(totalScale, new Vector3(CogCommonController.deviceScale,
		                                                        CogCommonController.deviceScale, 
		                                                           1));
		}
		
		if (CogCommonController.DeviceHasSmallScreen()) {
			totalScale = CogUtil.Multiply(totalScale, new Vector3(smallScreenScale, smallScreenScale, 1));			
		}
		
		return totalScale;
	}
	public Vector3 GetParentTotalScale ()
	{		
		Vector3 totalScale = Vector3.one;
		if (CogTransform.parent != null) {
			CogScaleTransformBehavior parentBehavior = CogTransform.parent.GetComponent<CogScaleTransformBehavior>();
			// Only the immediate parent is checked. A plain Transform parent, or one whose
			// behavior is not awake, yields a scale of one.
			if (parentBehavior != null && parentBehavior.IsAwake()) {
				totalScale = parentBehavior.GetTotalScale();
			}
			else if (parentBehavior != null) {
				Debug.LogWarning("Parent is "+name+" is not awake yet.");
			}
		}
		// Static, so it holds the last parent scale computed by any instance.
		_lastParentScale = totalScale;
		
		return totalScale;
	}
	
	public Vector3 GetGuiScale ()
	{
		return guiScale;
	}
	
	public void SetLocalPositionX (float newValue)
	{
		SetLocalPosition(new Vector3(newValue, localPosition.y, localPosition.z));
	}
	public void SetLocalPositionY (float newValue)
	{
		SetLocalPosition(new Vector3(localPosition.x, newValue, localPosition.z));
	}
	public void SetLocalPositionZ (float newValue)
	{
		SetLocalPosition(new Vector3(localPosition.x, localPosition.y, newValue));
	}
	public void SetLocalPosition (Vector3 position)
	{
		if (!CogUtil.Equals (localPosition, position)) {
			localPosition = position;
			RefreshPosition ();
		}
	}
	
	public void AddToLocalPosition (Vector3 position)
	{
		// A zero offset skips the position refresh.
		if (!CogUtil.Equals (position, Vector3.zero)) {
			localPosition += position;
			RefreshPosition ();
		}
	}
	
	public void SetPositionX (float newValue)
	{		
		SetPosition(new Vector3 (newValue, GetPosition().y, GetPosition().z));
	}
	public void SetPositionY (float newValue)
	{
		SetPosition(new Vector3 (GetPosition().x, newValue, GetPosition().z));
	}
	public void SetPositionZ (float newValue)
	{
		SetPosition(new Vector3 (GetPosition().x, GetPosition().y, newValue));
	}
	public void SetPosition (Vector3 position)
	{	
		// Clearing guiPosition first makes the result depend only on the parent's world position
		// and scale; this already triggers one RefreshPosition.
		SetGuiPosition(Vector2.zero);
		
		// This inverts GetPosition: subtract the parent's world position, then undo the parent's
		// total scale.
		Vector3 newLocalPosition = position - GetParentPosition();
		Vector3 localPosition = CogUtil.Divide(newLocalPosition, GetParentTotalScale());
		
		SetLocalPosition(localPosition);
	}
	
	public void SetGuiPositionX (float newValue)
	{		
		SetGuiPosition(new Vector2 (newValue, guiPosition.y));
	}
	public void SetGuiPositionY (float newValue)
	{
		SetGuiPosition(new Vector2 (guiPosition.x, newValue));
	}
	public void SetGuiPosition (Vector2 position)
	{
		if (!CogUtil.Equals (position, guiPosition)) {
			guiPosition = position;
			RefreshPosition ();
		}
	}
	
	public Vector3 GetLocalPosition ()
	{
		Vector3 localPosition = this.localPosition;
		
		// The small-screen offset is applied on read and never stored, so localPosition keeps the
		// unshifted value.
		if (CogCommonController.DeviceHasSmallScreen()) {
			localPosition += new Vector3(smallScreenOffset.x, smallScreenOffset.y, 0);
		}
		
		return localPosition;
	}
	public Vector3 GetPosition ()
	{
		// Ignores guiPosition, so it matches the transform only when guiPosition is zero, as
		// SetPosition ensures.
		return GetParentPosition() + CogUtil.Multiply(GetParentTotalScale(), GetLocalPosition());
	}
	public Vector3 GetActualLocalPosition ()
	{
		// The transform's value after rounding and screen offsets, unlike the stored localPosition
		// field.
		return CogTransform.localPosition;
	}
	private Vector3 GetParentPosition ()
	{
		Vector3 parentPosition = Vector3.zero;
		if (CogTransform.parent != null) {
			parentPosition = CogTransform.parent.position;
		}
		return parentPosition;
	}
	
	public Vector2 GetGuiPosition ()
	{
		return guiPosition;
	}
	
	public Vector3 GetTransformPosition ()
	{
		return CogTransform.position;
	}
	
	public void TweenLocalScale (float start, float end, float duration, float delay)
	{
		StartCoroutine(CogUtil.TweenFloat((CogUtil.SetFloatMethod)SetLocalScale, start, end, duration, delay));
	}
	
	public void TweenLocalScale (Vector3 start, Vector3 end, float duration, float delay = 0f)
	{
		// Each changed axis gets its own coroutine calling the per-axis setter, so every step
		// refreshes the object and its subtree. Unchanged axes start nothing.
		if (start.x != end.x) {
			StartCoroutine(CogUtil.TweenFloat((CogUtil.SetFloatMethod)SetLocalScaleX, start.x, end.x, duration, delay));
		}
		if (start.y != end.y) {
			StartCoroutine(CogUtil.TweenFloat((CogUtil.SetFloatMethod)SetLocalScaleY, start.y, end.y, duration, delay));
		}
		if (start.z != end.z) {
			StartCoroutine(CogUtil.TweenFloat((CogUtil.SetFloatMethod)SetLocalScaleZ, start.z, end.z, duration, delay));
		}
	}	
	
	/// <summary>
	/// Only x and y of the vectors are used.
	/// </summary>
	public void TweenGuiScale (Vector3 start, Vector3 end, float duration, float delay)
	{
		if (start.x != end.x) {
			StartCoroutine(CogUtil.TweenFloat((CogUtil.SetFloatMethod)SetGuiScaleX, start.x, end.x, duration, delay));
		}
		if (start.y != end.y) {
			StartCoroutine(CogUtil.TweenFloat((CogUtil.SetFloatMethod)SetGuiScaleY, start.y, end.y, duration, delay));
		}
	}
	
	public void TweenLocalPosition (Vector3 start, Vector3 end, float duration, float delay)
	{
		TweenLocalPosition(this, start, end, duration, delay);
	}
	//use this method to put the coroutine on a specific scene object like SceneManager
	public void TweenLocalPosition (MonoBehaviour tweenParent, Vector3 start, Vector3 end, float duration, float delay = 0f)
	{
		// The check is on this object even when the coroutine runs on tweenParent. An inactive
		// object jumps straight to the end value.
		if (gameObject.activeInHierarchy) {
			if (start.x != end.x) {
				tweenParent.StartCoroutine(CogUtil.TweenFloat((CogUtil.SetFloatMethod)SetLocalPositionX, start.x, end.x, duration, delay));
			}
			if (start.y != end.y) {
				tweenParent.StartCoroutine(CogUtil.TweenFloat((CogUtil.SetFloatMethod)SetLocalPositionY, start.y, end.y, duration, delay));
			}
			if (start.z != end.z) {
				tweenParent.StartCoroutine(CogUtil.TweenFloat((CogUtil.SetFloatMethod)SetLocalPositionZ, start.z, end.z, duration, delay));
			}
		}
		else {
			SetLocalPosition(end);
		}
	}
	
	public void TweenPosition (Vector3 start, Vector3 end, float duration, float delay)
	{
		// Coroutines cannot be started on an inactive object, so the end position is applied at
		// once instead.
		if (gameObject.activeInHierarchy) {
			if (start.x != end.x) {
				StartCoroutine(CogUtil.TweenFloat((CogUtil.SetFloatMethod)SetPositionX, start.x, end.x, duration, delay));
			}
			if (start.y != end.y) {
				StartCoroutine(CogUtil.TweenFloat((CogUtil.SetFloatMethod)SetPositionY, start.y, end.y, duration, delay));
			}
			if (start.z != end.z) {
				StartCoroutine(CogUtil.TweenFloat((CogUtil.SetFloatMethod)SetPositionZ, start.z, end.z, duration, delay));
			}
		}
		else {
			SetPosition(end);
		}
	}
	
	public void TweenGuiPosition (Vector2 start, Vector2 end, float duration, float delay)
	{
		if (start.x != end.x) {
			StartCoroutine(CogUtil.TweenFloat((CogUtil.SetFloatMethod)SetGuiPositionX, start.x, end.x, duration, delay));
		}
		if (start.y != end.y) {
			StartCoroutine(CogUtil.TweenFloat((CogUtil.SetFloatMethod)SetGuiPositionY, start.y, end.y, duration, delay));
		}
	}
	
	public void TweenLocalPositionEase (Vector3 start, Vector3 end, float duration, float delay)
	{
		if (start.x != end.x) {
			// The extra 2f is passed through to CogUtil.TweenFloatEase unchanged.
			StartCoroutine(CogUtil.TweenFloatEase((CogUtil.SetFloatMethod)SetLocalPositionX, start.x, end.x, duration, delay, 2f));
		}
		if (start.y != end.y) {
			StartCoroutine(CogUtil.TweenFloatEase((CogUtil.SetFloatMethod)SetLocalPositionY, start.y, end.y, duration, delay, 2f));
		}
		if (start.z != end.z) {
			StartCoroutine(CogUtil.TweenFloatEase((CogUtil.SetFloatMethod)SetLocalPositionZ, start.z, end.z, duration, delay, 2f));
		}
	}
	
	public void TweenPositionEase (Vector3 start, Vector3 end, float duration, float delay)
	{
		if (start.x != end.x) {
			StartCoroutine(CogUtil.TweenFloatEase((CogUtil.SetFloatMethod)SetPositionX, start.x, end.x, duration, delay, 2f));
		}
		if (start.y != end.y) {
			StartCoroutine(CogUtil.TweenFloatEase((CogUtil.SetFloatMethod)SetPositionY, start.y, end.y, duration, delay, 2f));
		}
		if (start.z != end.z) {
			StartCoroutine(CogUtil.TweenFloatEase((CogUtil.SetFloatMethod)SetPositionZ, start.z, end.z, duration, delay, 2f));
		}
	}
	
	public void TweenGuiPositionEase (Vector3 start, Vector3 end, float duration, float delay)
	{
		if (start.x != end.x) {
			StartCoroutine(CogUtil.TweenFloatEase((CogUtil.SetFloatMethod)SetGuiPositionX, start.x, end.x, duration, delay, 2f));
		}
		if (start.y != end.y) {
			StartCoroutine(CogUtil.TweenFloatEase((CogUtil.SetFloatMethod)SetGuiPositionY, start.y, end.y, duration, delay, 2f));
		}
	}

	public void SetParent (Transform newParent)
	{
		// Reparenting to the same parent does nothing, not even a refresh.
		if (CogTransform.parent == newParent) {
			return;
		}
		
		CogTransform.parent = newParent;
		if (newParent != null) {
			// The display layer only follows a non-null parent; detaching keeps the current layer.
			CogUtil.ChangeDisplayLayer(CogTransform, newParent.gameObject.layer);
		}
		// Needed because the parent total scale, and with it scale and position, may have changed.
		Refresh();
	}
	
	public void RemoveNegativeScale()
	{
		Vector3 scaleBy = Vector3.one;
		Vector3 totalScale = GetTotalScale();
		// Negates localScale on each axis whose total scale is negative. Z is never checked.
		if (totalScale.x < 0) {
			scaleBy.x *= -1;
		}
		if (totalScale.y < 0) {
			scaleBy.y *= -1;
		}
		ScaleBy(scaleBy);
	}
}
