/*
 * Drives a stationary unit whose look changes by swapping between named child models rather than
 * animating one sprite. Awake finds the children and shows the default one. Each hit re-reads the
 * health fraction and shows the matching damage model, and death detaches and shows the destroyed
 * model. Knockback is ignored, mine activation is always refused, and orientation tilts the unit
 * to the map's tangent at its tile.
 */
using UnityEngine;
using static CogConstants;
using CogUtilities;

public class CogTotemController : CogUnitController {

	Transform currentModel;
	Transform _defaultModel;
	Transform _damagedModel1;
	Transform _damagedModel2;
	Transform _damagedModel3;
	Transform _damagedModel4;
	Transform _destroyedModel;


	public CogTotemController () {}

	
	#region getters
	public Transform DefaultModel {
		get { return _defaultModel; }
	}

	// If a damaged model hasn't been specified, use the last nearest full damage.
	public Transform DamagedModel1 {
		get { return _damagedModel1 != null ? _damagedModel1 : DefaultModel; }
	}
	public Transform DamagedModel2 {
		get { return _damagedModel2 != null ? _damagedModel2 : DamagedModel1; }
	}
	public Transform DamagedModel3 {
		get { return _damagedModel3 != null ? _damagedModel3 : DamagedModel2; }
	}
	public Transform DamagedModel4 {
		// For example, with only damaged_model_1 present, DamagedModel4 falls back through 3 and 2
		// and returns that model.
		get { return _damagedModel4 != null ? _damagedModel4 : DamagedModel3; }
	}

	public Transform DestroyedModel {
		get { return _destroyedModel; }
	}

	public override bool CanActivateMineThisTurn { 
		get { return false; }
		set {}
	}


	#endregion


	#region Initialization
	/// <summary>
	/// Forwards includeAbilities to the base but always passes false for waitForAnimation.
	/// </summary>
	protected override void AwakeHelper (bool includeAbilities = true, bool waitForAnimation = false) {
		base.AwakeHelper(includeAbilities, false);

		sprite = CogTransform.GetComponent<tk2dBaseSprite>();
		
		SetupDamageStates();
	}


	/// <summary>
	/// Setup the standard and model unit damage states.
	/// </summary>
	void SetupDamageStates() {
		// Set the different sprites for the different damage levels.
		_defaultModel = CogTransform.FindChild("default_model");
		_damagedModel1 = CogTransform.FindChild("damaged_model_1");
		_damagedModel2 = CogTransform.FindChild("damaged_model_2");
		_damagedModel3 = CogTransform.FindChild("damaged_model_3");
		_damagedModel4 = CogTransform.FindChild("damaged_model_4");
		_destroyedModel = CogTransform.FindChild("destroyed_model");

		SetCurrentModel(DefaultModel);
	}

	/// <summary>
	/// Activates the new model and deactivates every other model that was found, skipping missing
	/// children; passing null leaves all of them hidden.
	/// </summary>
	void SetCurrentModel(Transform newModel) {
		currentModel = newModel;
		if (currentModel != null) currentModel.gameObject.SetActive(true);
		if (_defaultModel != null && currentModel != _defaultModel) _defaultModel.gameObject.SetActive(false);
		if (_damagedModel1 != null && currentModel != _damagedModel1) _damagedModel1.gameObject.SetActive(false);
		if (_damagedModel2 != null && currentModel != _damagedModel2) _damagedModel2.gameObject.SetActive(false);
		if (_damagedModel3 != null && currentModel != _damagedModel3) _damagedModel3.gameObject.SetActive(false);
		if (_damagedModel4 != null && currentModel != _damagedModel4) _damagedModel4.gameObject.SetActive(false);
		if (_destroyedModel != null && currentModel != _destroyedModel) _destroyedModel.gameObject.SetActive(false);	
	}

	

	public void SetModelBasedOnHealth() {
		// The cast forces float division; for example, 30 of 40 gives 0.75, which fails the > .75
		// test and selects DamagedModel2.
		float hitPointsPercent = (GetCurrentHitPoints() / (float) GetAttribute(CogConstants.UnitAttribute.MaximumHitPoints));

		// Only a fraction above 0.99 shows the default model; anything at or below 0.25 shows
		// DamagedModel4.
		if (hitPointsPercent > .99f) SetCurrentModel(DefaultModel);
		else if (hitPointsPercent > .75f) SetCurrentModel(DamagedModel1);
		else if (hitPointsPercent > .5f) SetCurrentModel(DamagedModel2);
		else if (hitPointsPercent > .25f) SetCurrentModel(DamagedModel3);
		else SetCurrentModel(DamagedModel4);
	}
	#endregion

	#region Combat animations

	protected override void AnimateHit() {
		base.AnimateHit();
		// Re-evaluates the shown model each time a hit is animated.
		SetModelBasedOnHealth();
	}

	public override void KnockbackToTile(CogAttackInfo aInfo, Vector2 destination) {
	}

	
	public override void Die(bool playAnimation = true, bool unitKilled = true, bool playDefendSound = true, bool addToGraveYard = true) {
		// Guards against a second death, so the base Die and the model swap run only once.
		if (IsDead()) return;		
		base.Die(playAnimation, unitKilled, playDefendSound, addToGraveYard);

		// Orphan this model and don't destroy it. It has an animation to play now!
		if (DestroyedModel != null) DestroyedModel.parent = null;
		// DestroyedModel has no fallback, so if it is missing, every model ends up hidden.
		SetCurrentModel(DestroyedModel);
	}
	#endregion

	#region Orientation

	/// <summary>
	/// Calculates the directions of the unit based on the standing tile.
	/// Should be called anytime the unit moves or the mapx/mapy is set.
	/// </summary>
	public override void UpdateStandingPosition() {
		base.UpdateStandingPosition();

		// Resets the rotation before the two local-space Rotate calls, so repeated calls do not
		// accumulate.
		CogTransform.rotation = Quaternion.AngleAxis(0, Vector3.right);
		CogTransform.Rotate(Vector3.right, GetAngleForPosition());
		CogTransform.Rotate(Vector3.up, 180f);
	}
	
	public override Vector3 GetPositionForHotSpot(string name) {
		Vector3 hotSpotOffset = base.GetOffsetForHotSpot(name);

		// Rotates the base hot spot offset by the same x tilt used for orientation and adds it to
		// the scale behavior's position.
		return scaleBehavior.GetPosition() + Quaternion.Euler(GetAngleForPosition(), 0, 0) * hotSpotOffset;
	}

	float GetAngleForPosition() {
		// Offsets the map's tangent angle at the unit's tile by 90 degrees.
		return CogMapController.Instance.GetTangentAngleForEntry(OfficialTile) - 90f;
	}

	#endregion


}
