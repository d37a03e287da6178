/*
 * Drives the skeletal look of a soldier unit on top of the base unit controller. At awake it takes
 * a BoneAnimation object from a pool and parents it under the unit, then dresses its meshes with
 * faction, unit, weapon and offhand atlases. It plays named clips from hooks such as selection,
 * movement, jumps, attacks, hits and death. Nearly every clip goes through PlayAnimation, which
 * plays or queues the clip, copies it to any wing animations and returns the clip's duration, so
 * callers can time follow-up steps with Invoke by method name. Several calls share state:
 * _inReadyPose, _swappingAnimations, _lastCrouchDownTime and overriddenWeaponType. The animation
 * object can be swapped for another prefab, and on death it goes back to the pool under the name
 * kept in _currentAnimationPrefabName.
 */
using UnityEngine;
using SmoothMoves;
using System.Collections;
using System.Collections.Generic;

public class CogSoldierController : CogUnitController 
{
	/// <summary>
	/// Set while a walk/fly prefab swap is pending; while true, AnimateStandReady does nothing, so
	/// the transition clip is not replaced before SwapToFlyingAnimation or SwapToWalkAnimation
	/// clears it.
	/// </summary>
	private bool _swappingAnimations = false;	
	/// <summary>
	/// Whether the walking unit was last left in the ready stance. AnimateStandReady reads it to
	/// choose between playing a transition clip and leaving the current clip alone; PlayAnimation
	/// clears it on every successful play.
	/// </summary>
	private bool _inReadyPose = false;
	
	public BoneAnimation boneAnimation;
	
	/// <summary>
	/// Pool key for the current animation object; KillBase returns the object to the pool under
	/// this name, so it must match the name the pool handed out.
	/// </summary>
	private string _currentAnimationPrefabName;
	/// <summary>
	/// Last weapon and offhand atlas/key that SetAnimationAtlases could resolve.
	/// ChangeAnimationAtlases passes them back in, so a prefab swap keeps the equipped items.
	/// </summary>
	private string _currentWeaponAtlas;
	private string _currentWeaponKey;
	
	private string _currentOffhandItemAtlas;
	private string _currentOffhandItemKey;
	
	/// <summary>
	/// Crouch blend time worked out in ScheduleStopAnim and read later by AnimateRunToCrouch, which
	/// runs through Invoke and cannot take arguments.
	/// </summary>
	private float _lastCrouchDownTime = 0f;
	
	private object _boneAnimationLock = new object();
	
	/// <summary>
	/// Holds the standing offset; AddStandingOffset checks this list so the offset is added at most
	/// once.
	/// </summary>
	private List<CogUnitOffset> _rotationalOffsets = new List<CogUnitOffset>();
	private CogUnitStandingOffset _standingOffset;
	
	
	public CogSoldierController() : base()
	{
		
	}
	
	/// <summary>
	/// Weapon type set by ApplyWeapon; while it is None, WeaponType and the attack clip name fall
	/// back to the unit data's weapon.
	/// </summary>
	private CogConstants.WeaponType overriddenWeaponType;
	
	/// <summary>
	/// Base scale for every bone animation, multiplied by each scale multiplier in
	/// GetBaseScaleMultiplier.
	/// </summary>
	static private float animationBaseScale = 0.25f;
	
	public CogUnitAnimationData UnitAnimationData
	{
		get 
		{ 
			// Looked up by animation name on every access rather than cached, so a change to
			// UnitData is picked up at once.
			string animationName = UnitData.AnimationName;
			
			return CogDataManager.GetUnitAnimationData(animationName);
		}
	}
	
	public CogConstants.WeaponType WeaponType
	{
		// The override wins only when it is not None; otherwise the unit data's weapon type is
		// used.
		get {return overriddenWeaponType == CogConstants.WeaponType.None ? UnitData.WeaponType : overriddenWeaponType;}
	}
	
	public CogConstants.OffhandItemType OffhandItemType
	{
		get {return UnitData.OffhandItemType;}
	}
	
	protected override float RunSpeed
	{
		get 
		{ 
			// Heroes use the hero modifier and other card types the regular one; for example, a
			// run speed of 4 with a modifier of 1.5 gives 6. Without unit or animation data, the
			// base run speed is used.
			if (UnitData != null && UnitAnimationData != null)
			{
				// Modify default run speed by unit's run speed modifier.
				
				return UnitData.RunSpeed * (UnitData.CardType == CogConstants.CardType.Hero ? UnitAnimationData.HeroRunSpeedModifier : UnitAnimationData.RunSpeedModifier);
			}
			return base.RunSpeed;
		}
	}
	
	/*
		Main functions
	*/
	
	protected override void AwakeHelper(bool includeAbilities=true, bool waitForAnimation=false)
	{
		// Passes true for waitForAnimation whatever the caller asked, because this class builds
		// its animation object itself in the steps below.
		base.AwakeHelper(includeAbilities, true);
		
		// The order matters: BaseScale and the standing offset are set first, then the sprite
		// reference, then the prefab name is chosen by movement type, then the animation object is
		// made, and only then can wings be hidden and AwakePostAnimations run.
		BaseScale = _unitData.BaseScale;
		
		AddStandingOffset();
		
		sprite = CogTransform.FindChild("SpriteObject").GetComponent<tk2dBaseSprite>();
		
		var animationData = UnitAnimationData;
		
		if (animationData == null)
		{
			print("No animation data for " + _unitData.DisplayName);
		}
		
		// Flying units start from the flying prefab and all others from the regular one; the name
		// also serves as the pool key used in InstantiateAnimationPrefab.
		_currentAnimationPrefabName = UnitData.MovementType == CogConstants.MovementType.Fly?animationData.FlyingAnimationPrefabName:animationData.AnimationPrefabName;
		
		InstantiateAnimationPrefab();
		
		// When the unit data turns wings off, ShowWingBones is what hides the wing bones.
		if (!_unitData.ShowWings && boneAnimation != null)
		{
			ShowWingBones();
		}	
		
		AwakePostAnimations();
	}
	
	private void AddStandingOffset()
	{
		// Change the standing offset on monsters to natural.
		if (_standingOffset == null || !_rotationalOffsets.Contains(_standingOffset))
		{
			_standingOffset = new CogUnitStandingOffset();
			_standingOffset.DefaultRotation = CogTransform.rotation;
			_standingOffset.StartingRotation =  CogTransform.eulerAngles;
			_standingOffset.Unit = this;
			_rotationalOffsets.Add(_standingOffset);
		}
	}
	
	/// <summary>
	/// Scans the "flying" clip for a bone named "back wing arm". If one is found, the unit is taken
	/// to have wing bones, and all eight front and back wing bones are hidden; otherwise nothing
	/// changes.
	/// </summary>
	public void ShowWingBones()
	{
		if (boneAnimation == null)
		{
			return;
		}
		
		// Grab flying animations and show bones that are shown in those animations.
		
		bool foundWings = false;
		
		foreach (AnimationClipSM_Lite anim in boneAnimation.mAnimationClips)
		{
			if (anim.animationName.Equals("flying"))
			{
				foreach (AnimationClipBone_Lite boneLite in anim.bones)
				{
					AnimationBone bone = CogUtil.GetBoneAnimationForIndex(boneAnimation, boneLite.boneDataIndex);
					if (bone.boneName == "back wing arm")
					{
						foundWings = true;
					}
				}
			}
		}
		
		if (foundWings)
		{
			boneAnimation.HideBone("back wing arm", true);
			boneAnimation.HideBone("back wing hand", true);
			boneAnimation.HideBone("back wing mid", true);
			boneAnimation.HideBone("back wing low", true);
			boneAnimation.HideBone("front wing arm", true);
			boneAnimation.HideBone("front wing hand", true);
			boneAnimation.HideBone("front wing mid", true);
			boneAnimation.HideBone("front wing low", true);
		}
	}
	
	
	public override void InitializeWithData(CogUnitData unitData, bool includeAbilities = true)
	{		
		// After the base applies the data, the atlases are applied and the unit is put in its idle
		// pose, so the new data shows at once.
		base.InitializeWithData (unitData, includeAbilities);
		
		SetAnimationAtlases();
		
		AnimateStandStill();
	}
	
	public override void Assemble()
	{
		base.Assemble();
		
		// Reassemble visual characteristics that can change.
		
		SetAnimationAtlases();
		
		AnimateStandStill();
	}
	
	protected override void StartHelper()
	{
		base.StartHelper();
		
		// Paired with the removal in CleanUp, so the responder does not stay registered after the
		// unit is cleaned up.
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogHeroResourcesPhaseStarted", OnHeroResourcesPhaseStarted);
	}
	
	protected override void UpdateOffsets()
	{
		// Update natural standing offsets (i.e. character looks back and forth)
		
		if (!IsDead() && !Dragging)
		{
				if (_offsets != null && _offsets.Count > 0)
				{
					 // Position offsets are applied only if there is at least one, so an empty
					 // list leaves the local position alone instead of writing a zero result.
					 boneAnimation.transform.localPosition = GetOffset();
				}
				if (_standingOffset != null)
				{
					 boneAnimation.transform.rotation = GetRotationalOffsets();
				}
		}
	}
	
	protected override void ResetOffsets()
	{
		// Reset natural standing offsets
		
		boneAnimation.transform.localPosition = Vector3.zero;
		boneAnimation.transform.rotation = Quaternion.identity;
	}
	
	private  Quaternion GetRotationalOffsets()
	{
		Quaternion offset = _standingOffset.GetRotationalOffset();
		
		return offset;
	}
	
	protected override void UpdateColorAtPosition(Vector2 position)
	{
		// Update color for every mesh in the unit.
		
		base.UpdateColorAtPosition (position);
		
		// Tints the bone meshes too, since the base only colours what it owns.
		CogCommonController.Instance.UpdateColorAtPosition(boneAnimation, ColorModifier, position);
	}
	
	
	
	public override Vector3 UpdateScale ()
	{
		// Scale unit.
		
		Vector3 baseScale = base.UpdateScale ();
		
		
		if (boneAnimation != null && boneAnimation.transform != null)
		{
			 // The bone animation takes the same scale the base works out, so skeleton and sprite
			 // stay the same size.
			 boneAnimation.transform.localScale = baseScale;
		}
		
		return baseScale;
	}
	
	/*
		State Machine
	*/
	
	public override void ResetActions()
	{
		base.ResetActions();
		
		// Leaves the unit in whichever stance fits its new Ready state.
		AnimateStandReady();
	}
	
	private void OnHeroResourcesPhaseStarted(Dictionary<string, object> notificationData)
	{
		// Hero animations are not playing in this notification so animate in ready.
		
		AnimateStandReady(false);
	}
	
	protected override void SelectedStart(bool tween=true)
	{
		// Already selected: neither the ready animation nor the base selection runs a second time.
		if (selected)
		{
			return;
		}
		
		AnimateStandReady();
		
		base.SelectedStart(tween);
	}
	
	override public void SelectedEnd(bool tween, bool willBeReselected = false)
	{
		// Stands still only once the movement sequence has ended, so a unit deselected mid-run
		// keeps its run clip.
		if (movementSequenceEnded)
		{	
			AnimateStandStill();
		}
		
		base.SelectedEnd(tween, willBeReselected);
	}
	
	public override float MoveToTile (Vector2 destination, int distance)
	{
		float moveTime = base.MoveToTile(destination, distance);

		// Plays the run clip only when there really is a move; zero means no movement was
		// scheduled.
		if (moveTime > 0)
		{
			AnimateRun();
		}
		
		return moveTime;
	}
	
	override protected  void ApexOfJumpReached()
	{
		PlayAnimation("jump down");
	}
	
	override protected void WalkedOntoStealth(CogUnitController stealthedUnit)
	{
		base.WalkedOntoStealth(stealthedUnit);
		
		// The stealthed unit is revealed half a second later, while the knock-back clip plays.
		Invoke ("RevealStealthedUnit", 0.5f);
		
		// Cancels a crouch scheduled by ScheduleStopAnim, so it cannot blend over the knock-back
		// clips that follow.
		CancelInvoke ("AnimateRunToCrouch");
		StartAnimating();
		PlayAnimation ("knock back slide");
		// Queued so the stop clip plays after the slide ends.
		PlayAnimation ("knock back stop", true);
	}
	
	public override int ChargeToTile(Vector2 destination, CogUnitController target)
	{
		StartAnimating();
		PlayAnimation ("run");
		return base.ChargeToTile(destination, target);
	}
	
	protected override void StopChargeAnimation ()
	{
		base.StopChargeAnimation ();
		
		StartAnimating();
		
		AnimateStandReady(false);
	}
	
	protected override float ScheduleStopAnim (float pathLength)
	{
		// Flying units use the base timing; only walkers get the crouch and end-of-run schedule
		// below.
		if (_currentMovementType == CogConstants.MovementType.Fly)
		{
			return base.ScheduleStopAnim(pathLength);
		}
		
		float totalRunTime = GetTotalRunTime(pathLength);
		// The crouch takes 30% of the run, capped at 0.25 s. A 2 s run gives min(0.25, 0.6) =
		// 0.25, so the crouch starts at 1.75 s; a 0.5 s run gives 0.15, starting at 0.35 s.
		_lastCrouchDownTime = Mathf.Min(0.25f, totalRunTime * 0.3f);
		
		Invoke ("AnimateRunToCrouch", totalRunTime - _lastCrouchDownTime);
		Invoke ("EndRunSequence", totalRunTime);
		
		return totalRunTime;
	}
	
	public override void ChangeToMovementType (CogConstants.MovementType movementType, bool changeAtlas = true, string effectToAdd = null)
	{
		// Change movement to type.
		
		if (changeAtlas)
		{
			// Change animations to use correct atlas (walking or flying).
			
			if (CurrentMovementType == movementType)
			{
				// Already done.
				return;
			}
			
			float animLength = 0f;
			
			if (CurrentMovementType == CogConstants.MovementType.Fly)
			{
				// Playing flying, playing standing instead.
				
				animLength = PlayAnimation("flying to stand");
				// Blocks AnimateStandReady until SwapToWalkAnimation has replaced the prefab;
				// otherwise an idle clip could cut off "flying to stand".
				_swappingAnimations = true;
				
				// Land effects fire two sevenths into the clip; with a 0.7 s clip that is at 0.2
				// s.
				Invoke ("PlayLandEffects", (animLength*2) / 7f);
				
				// One sixtieth of a second is added so the prefab swap falls just after the
				// transition clip ends; standing still is scheduled 0.2 s after the swap, once the
				// new prefab exists.
				animLength += 1f/60;
				Invoke ("SwapToWalkAnimation", animLength);
				Invoke ("AnimateStandStill", animLength + 0.2f);
			}
			else if (movementType == CogConstants.MovementType.Fly)
			{
				// Changing to flying.
				
				animLength = PlayAnimation("stand to fly");
				_swappingAnimations = true;
				// Kept until SwapToFlyingAnimation has built the new prefab, and then built on it.
				_postSwapAnimationEffect = effectToAdd;
				
				animLength += 1f/60;
				Invoke ("SwapToFlyingAnimation", animLength);
				Invoke ("AnimateStandStill", animLength + 0.1f);
				 
			}
		}
		
		// Set attack bounds if necessary.
		
		base.ChangeToMovementType (movementType, true, string.Empty);
	}
	
	/*
		Animation
	*/
	
	public void ChangeAnimationAtlases(string newAnimationPrefab, string newFaction, string newUnitAtlas, bool showCape, 
	                                   bool showHelmet, bool showShoulderArmor, bool showCleavage, bool showSkirt)
	{
		// Replaced with an empty list, so after any atlas change PlayAnimation has no wing
		// animations to drive.
		_wingAnimations = new List<Animation>();
		
		if (newAnimationPrefab != null)
		{
			// The check, destroy, instantiate and rename run as one step under the lock.
			lock(_boneAnimationLock)
			{
				if (_currentAnimationPrefabName != newAnimationPrefab)
				{
					Debug.Log ("Replacing animation prefab '" + _currentAnimationPrefabName + "' with '" + newAnimationPrefab + "'");
					// DestroyAnimation must run first: it sets boneAnimation to null, and
					// InstantiateAnimationPrefab returns early while a BoneAnimation is still set.
					DestroyAnimation();
					
					InstantiateAnimationPrefab(newAnimationPrefab);
					
					// Unity adds "(Clone)" to instantiated names; stripping it turns, for example,
					// "X(Clone)" into "X", so the stored name matches the pool key used in
					// KillBase.
					if (boneAnimation.name.Contains("(Clone)"))
					{
						_currentAnimationPrefabName = boneAnimation.name.Substring(0, boneAnimation.name.IndexOf("(Clone)"));
					}
					else
					{
						_currentAnimationPrefabName = boneAnimation.name;
					}
				}
				else
				{
					// Make sure atlases are right with current texture atlas, just in case, by restoring from prefab.
					boneAnimation.RestoreTextures();
				}
			}
		}
		
		
		
		
		// Passes the cached weapon and offhand values and the WeaponType property, which may be
		// overridden, so items equipped before the swap carry over to the new prefab.
		SetAnimationAtlases(newFaction, newUnitAtlas, _currentWeaponAtlas, _currentWeaponKey, WeaponType, _currentOffhandItemAtlas, _currentOffhandItemKey, OffhandItemType, showCape, showHelmet, showShoulderArmor, showCleavage, showSkirt);
	}
	
	protected void DestroyAnimation()
	{
		// Clears the reference first, then destroys only the first child that has a BoneAnimation;
		// the loop stops after one.
		boneAnimation = null;
		
		for (int i=0;i<gameObject.transform.childCount;++i)
		{	
			GameObject childObj = gameObject.transform.GetChild(i).gameObject;
			
			if (childObj.GetComponent<BoneAnimation>() != null)
			{
				GameObject.Destroy(childObj);
				break;
			}
		}
	}
	
	/// <summary>
	/// Applies atlases straight from the unit data; gender Female is what turns on the showCleavage
	/// flag. With no unit data it does nothing.
	/// </summary>
	public void SetAnimationAtlases()
	{
		if (_unitData != null)
		{
			SetAnimationAtlases(_unitData.Faction.ToString(), _unitData.UnitAtlas, _unitData.WeaponAtlas, _unitData.WeaponName, 
				_unitData.WeaponType, _unitData.OffhandItemAtlas, _unitData.OffhandItemName, _unitData.OffhandItemType, 
				_unitData.ShowCape, _unitData.ShowHelmet, _unitData.ShowShoulderArmor, _unitData.Gender == CogConstants.Gender.Female, _unitData.ShowSkirt);
		}
	}
	
	private void SetAnimationAtlases(string faction, string unitAtlas, string weaponAtlasName, string weaponKey, CogConstants.WeaponType weaponType, 
	                                 string offhandItemAtlasName, string offhandItemKey, CogConstants.OffhandItemType offhandItemType, bool showCape, 
	                                 bool showHelmet, bool showShoulderArmor, bool showCleavage, bool showSkirt)
	{
		// Apply unit atlas to meshes.
			

		// Apply weapon atlases.
					
		CogAssetController.Instance.SetAnimationAtlases(boneAnimation, this.UnitAnimationData, faction, unitAtlas, weaponAtlasName, weaponKey, weaponType,
			offhandItemAtlasName, offhandItemKey, offhandItemType, showCape, showHelmet, showShoulderArmor, showCleavage, showSkirt, _currentMovementType == CogConstants.MovementType.Fly);
		
		// The amulet bone is always hidden here; ApplyAmulet is what shows it again.
		CogUtil.HideBone(boneAnimation, "amulet", true);
		
		// Both atlas paths follow the form "Weapons/<faction>/atlas/<atlas name>", and an atlas is
		// loaded only when its name is not empty.
		string weaponPath = "Weapons/" + faction + "/atlas/" + weaponAtlasName;
		string offhandPath = "Weapons/" + faction + "/atlas/" + offhandItemAtlasName;
		
		TextureAtlas weaponAtlas = null;
		if (!string.IsNullOrEmpty(weaponAtlasName))
		{	
			weaponAtlas = CogAssetController.Instance.GetTextureAtlas(weaponPath);
		}
		TextureAtlas offhandAtlas = null;
		if (!string.IsNullOrEmpty(offhandItemAtlasName))
		{
			 offhandAtlas = CogAssetController.Instance.GetTextureAtlas(offhandPath);
		}
		
		// The cached weapon values change only when the atlas loaded, the type is not None and a
		// key is given; otherwise the last good values stay.
		if (weaponAtlas != null && weaponType != CogConstants.WeaponType.None && !string.IsNullOrEmpty(weaponKey))
		{
			_currentWeaponAtlas = weaponAtlasName;
			_currentWeaponKey = weaponKey;
		}
		
		if (offhandAtlas != null && offhandItemType != CogConstants.OffhandItemType.None && !string.IsNullOrEmpty(offhandItemKey))
		{
			_currentOffhandItemAtlas = offhandItemAtlasName;
			_currentOffhandItemKey = offhandItemKey;
		}
	}
	
	private void SwapToFlyingAnimation()
	{
		// Rebuilds on the flying prefab with the unit data's look, then clears the swap flag so
		// ready animations can play again.
		ChangeAnimationAtlases(UnitAnimationData.FlyingAnimationPrefabName, UnitData.Faction.ToString(), UnitData.UnitAtlas, UnitData.ShowCape, UnitData.ShowHelmet, UnitData.ShowShoulderArmor, 
		                               UnitData.Gender == CogConstants.Gender.Female, UnitData.ShowSkirt);
		
		_swappingAnimations = false;
		
		// A pending effect set by ChangeToMovementType is built once and then cleared.
		if (_postSwapAnimationEffect != null)
		{
			BuildEffect (_postSwapAnimationEffect, true);
			_postSwapAnimationEffect = null;
		}
	}
	
	private void SwapToWalkAnimation()
	{
		ChangeAnimationAtlases(UnitAnimationData.AnimationPrefabName, UnitData.Faction.ToString(), UnitData.UnitAtlas, UnitData.ShowCape, UnitData.ShowHelmet, UnitData.ShowShoulderArmor, 
		                               UnitData.Gender == CogConstants.Gender.Female, UnitData.ShowSkirt);
		
		_swappingAnimations = false;
	}
	
	public virtual void ShowHelmet(bool transcended = false)
	{
		// Show helmet.
		
		boneAnimation.HideBone("helmet", false);
	}
	
	public void StopAnimation()
	{
		boneAnimation.Stop ();
	}
	
	/// <summary>
	/// Returns the clip's length in seconds, divided by speed. A missing clip logs a warning and
	/// returns 0 without touching state; for example, a 1.2 s clip at speed 0.8 returns 1.5.
	/// </summary>
	public float PlayAnimation(string animationName, bool queue=false, float speed = 1f)
	{
		// Check if animation exist.
		
		if (!boneAnimation.AnimationClipExists(animationName))
		{
			print("[WARN] Attempted to play an animation clip that did not exist.");
			return 0f;
		}
		
		// Play of queue animation.
		
		if (queue)
		{
			boneAnimation.PlayQueued(animationName);
		}
		else
		{
			boneAnimation.Play(animationName);
		}
		
		if (_wingAnimations != null)
		{
			// Wing animations get the matching wing clip, if one exists, played or queued the same
			// way as the body clip.
			string wingAnimation = CogUtil.GetWingAnimation(animationName);
			
			if (wingAnimation != null)
			{
				foreach(Animation anim in _wingAnimations)
				{
					if (queue)
					{
						anim.PlayQueued(wingAnimation);
					}
					else
					{
						anim.Play (wingAnimation);
					}
				}
			}
		}
		
		// Any clip played ends the ready stance; AnimateStandReady sets the flag again after its
		// own calls.
		_inReadyPose = false;
		
		// Return length.
		
		var animationStateSM = this.boneAnimation[animationName];
		
		if (animationStateSM == null)
		{	
			// With no animation state, a fixed 0.5 s is returned, and the speed argument is not
			// applied.
			return 0.5f;
		}
		animationStateSM.speed = speed;
		
		return animationStateSM.length / animationStateSM.speed;
	}
	
	private float PlayAnimationBlend(string targetAnimation, float duration)
	{
		// Cross-fades into the target clip; the blend time is returned as the length, and the
		// ready flag is not changed.
		boneAnimation.CrossFade(targetAnimation, duration);
		
		// Return length.
		 
		return duration;
	}		
	
	public virtual void AnimateStandStill()
	{
		if (IsDead())
		{
			return;
		}
		
		if (boneAnimation != null)
		{	
			bool playingLand = false;
			
			
			// If a jump clip is still playing, "jump land" plays now and the stand or ready clip
			// is queued after it rather than cutting it off.
			if (CogUtil.BoneAnimationContainsClip(boneAnimation, "jump land"))
			{
				if (boneAnimation.IsPlaying("jump up") || boneAnimation.IsPlaying("jump down"))
				{
					playingLand = true;
					PlayAnimation ("jump land");
				}
					
				if (boneAnimation.IsPlaying ("jump land"))
				{
					playingLand = true;
				}
			}
			
			AnimateStandReady(playingLand);
		}
	}
		
	protected void AnimateStandReady()
	{
		AnimateStandReady(false);
	}
	
	protected void AnimateStandReady(bool queue)
	{
		if (_swappingAnimations || boneAnimation == null)
		{
			return;
		}
		
		
		// Animate unit to stand ready animation.
		
		var animSpeed = 1.0f + UnityEngine.Random.Range(-0.15f, 0.05f);
		
		StartAnimating();
		
		if (_currentMovementType == CogConstants.MovementType.Fly)
		{	
			/*
				Animate flying unit.
			*/
			
			PlayAnimation("flying", queue, animSpeed);
			
			// Flying units never count as in the ready stance.
			_inReadyPose = false;
		}
		else
		{
			/*
					Animate walking unit.
			*/
			
			if (Ready)
			{	
				// Animate to ready.
				
				if (!_inReadyPose)
				{	
					if (CogUtil.BoneAnimationContainsClip(boneAnimation, "stand to ready") && CogUtil.BoneAnimationContainsClip(boneAnimation, "ready"))
					{
						PlayAnimation("stand to ready", queue, animSpeed);
						PlayAnimation("ready", true, animSpeed);	
					}
					else 
					{
						PlayAnimation("idle 1", queue, animSpeed);
					}
				}			
				
			} 
			else
			{
				if (boneAnimation.IsPlaying("ready to stand"))
				{
					return; // Animating to stand still, so don't reset animation.
				}
				
				// Goes back through "ready to stand" only if the unit was in the ready stance and
				// the clip exists; otherwise it drops straight to "idle 1".
				if (_inReadyPose && CogUtil.BoneAnimationContainsClip(boneAnimation, "ready to stand"))
				{
					PlayAnimation("ready to stand", queue, animSpeed);
					PlayAnimation("idle 1", true, animSpeed);
				}
				else
				{
					PlayAnimation ("idle 1", queue, animSpeed);
				}
			}
			
			// Set after the PlayAnimation calls above, which clear it, so the flag ends up showing
			// the stance just requested.
			_inReadyPose = Ready;
		}
	}	
	
	public void AnimateDrag()
	{
		StartAnimating();
		PlayAnimation ("deploy hang");
	}
	
	public void AnimateDrop()
	{
		StartAnimating();
		// Land effects fire two sevenths into the "deploy land" clip, the same timing as when
		// landing from flight.
		var animLength = PlayAnimation ("deploy land");
		
		Invoke ("PlayLandEffects", (animLength*2) / 7f);
	}
	
	protected void AnimateRun()
	{
		StartAnimating();
		// Only walking units get the run clip; other movement types keep their current clip.
		if (_currentMovementType == CogConstants.MovementType.Walk)
		{
			PlayAnimation ("run");
		}
		
		_inReadyPose = false;
	}
		
	protected override void PlayLandEffects(bool showAnimation)
	{
		if (showAnimation)
		{
			// Queued so the land clip follows the jump rather than cutting it short.
			PlayAnimation ("jump land", true);
		}
		
		base.PlayLandEffects (showAnimation);
	}
	
	override protected float PlayJumpAnimation()
	{
		return PlayAnimation("jump up");
	}
	
	protected void AnimateRunToCrouch()
	{
		// Blends into "crouch" over the time ScheduleStopAnim worked out, so the crouch ends as
		// the run does.
		PlayAnimationBlend("crouch", _lastCrouchDownTime);
		 
		_inReadyPose = false;
	}
	
	
	
	/// <summary>
	/// Builds "attack " plus the lower-case weapon type name, taking the override first, then the
	/// unit data, then "sword". A type named Axe, for example, would give "attack axe".
	/// </summary>
	public string GetAttackAnimationName()
	{
		string attackAnimationName = "attack";
		
		if (overriddenWeaponType != CogConstants.WeaponType.None)
		{
			attackAnimationName += " " + overriddenWeaponType.ToString().ToLower();
		}
		else if (UnitData.WeaponType != CogConstants.WeaponType.None)
		{
			attackAnimationName += " " + UnitData.WeaponType.ToString().ToLower();
		}
		else
		{
			attackAnimationName += " sword";
		}
		
		return attackAnimationName;
	}
	
	public bool AnimateActivatedAbility(string abilityAnimationName, CogUnitController target, float speed = 1f, bool faceTarget = true)
	{
		// Animate unit for ability at different facing if necessary.
		
		if (faceTarget && target != null && target != this)
		{
			attackingDirection = CogCombatUtil.AttackingDirection(GetTile(), target.GetTile(), ControllingPlayer.number);
	
			// Switch facing if necessary.
			
			if (attackingDirection == CogConstants.AttackDirection.Back)
			{
				ChangeUnitFacingDirection();
			}
		}
		else
		{
			attackingDirection = CogConstants.AttackDirection.Front;
		}
		
		StartAnimating();
		
		// Currently supported activation animations.
		
		if (CogUtil.BoneAnimationContainsClip(boneAnimation, abilityAnimationName))
		{
			PlayAnimation(abilityAnimationName, false, speed);
			// Queued, so the unit returns to its stance once the ability clip ends.
			AnimateStandReady(true);
		}
		else
		{
			// Try and play stand/ready version
			
			string checkAnimationName = abilityAnimationName + " " + (_inReadyPose ? "ready" : "stand");
			
			if (CogUtil.BoneAnimationContainsClip(boneAnimation, checkAnimationName))
			{
				PlayAnimation(checkAnimationName, false, speed);
				AnimateStandReady(true);
			}
		}
			
		
		// Switch back after.
		
		if (attackingDirection == CogConstants.AttackDirection.Back)
		{
			Invoke("ChangeUnitFacingDirection", CogUtil.GetAnimationLength(boneAnimation));
		}
		
		// Returns true whether or not a clip was found.
		return true;
	}
	
	protected string AnimateAttack()
	{
		StartAnimating();
		
		// Turns to face a target behind before the swing; the facing is switched back after the
		// animation length at the end of this method.
		if (attackingDirection == CogConstants.AttackDirection.Back)
		{
			ChangeUnitFacingDirection();
		}
		
		// Play attack animation.
		
		string attackAnimation = GetAttackAnimationName();
		
		if (CogUtil.BoneAnimationContainsClip(boneAnimation, attackAnimation))
		{
			PlayAnimation(attackAnimation);
		}
		else
		{
			Debug.LogWarning ("Unit " + _unitData.CardID + " does not have animation for attack '" + attackAnimation + "'");
		}
		
		// Queued after the attack clip; if the clip was missing, the stance clip simply plays now.
		AnimateStandReady(true);	
		
		if (attackingDirection == CogConstants.AttackDirection.Back)
		{
			Invoke ("ChangeUnitFacingDirection", CogUtil.GetAnimationLength(boneAnimation));
		}
		
		// The clip name is returned so Attack can time sounds, effects and projectiles from that
		// clip's length.
		return attackAnimation;
	}
	
	override protected  void AnimateHit()
	{
		base.AnimateHit ();
		
		// Animate hit.
		
		if (_attackInfo.PlayAnimation)
		{
			StartAnimating();
			
			string animation = string.Empty;
			string specialTypeName = string.Empty;
			
			// The special animation type prefix is built but not used in any clip name below.
			if (UnitData.SpecialAnimationType != CogConstants.SpecialAnimationType.None)
			{
				specialTypeName += UnitData.SpecialAnimationType.ToString().ToLower() + " ";
			}
			
			if (_knockedBack)
			{	
				// BoneAnimations are facing back to front so back hits are actually front hits.
				
				if (attackedDirection == CogConstants.AttackDirection.Back)
				{
					 animation = "knock forward slide";
					
			
					PlayAnimation (animation);
					PlayAnimation ("knock forward stop", true);
				}
				else
				{
					 animation = "knock back slide";
				
					PlayAnimation (animation);
					PlayAnimation ("knock back stop", true);
				}
			}
			else
			{
				// Weird switched stupid fix.
				
				if (attackedDirection == CogConstants.AttackDirection.Front || attackedDirection == CogConstants.AttackDirection.Below)
				{
					 // Integer Random.Range leaves out the upper bound, so this picks "hit 1" or
					 // "hit 2".
					 animation = animation = "hit " + UnityEngine.Random.Range(1,3);
				}
				else
				{
					// Switch front to backwards for hit animation.
					 animation = "hit " + (int) attackedDirection;
				}
				
				PlayAnimation (animation);
			}
			
			// A crit sets the unit colour to full red, and RestoreColor is invoked after
			// CRIT_FLASH_DURATION.
			if (_attackInfo.IsCrit)
			{
				ColorModifier = new Color(1f, 0f, 0f);
				Invoke ("RestoreColor", CRIT_FLASH_DURATION);
			}
			
			// Queued, so the unit goes back to its stance after the hit or knock-back clip.
			AnimateStandReady(true);
		}
	}
	
	/// <summary>
	/// Shows the skinned bone mesh and hides the flat sprite mesh; each is skipped if missing, so
	/// this can run before the animation exists.
	/// </summary>
	protected void StartAnimating()
	{
		if (boneAnimation != null)
		{
			boneAnimation.GetComponent<SkinnedMeshRenderer>().enabled = true;
		}
		if (sprite != null)
		{	
			sprite.GetComponent<MeshRenderer>().enabled = false;
		}
	}
	
	protected void StopAnimating()
	{
		sprite.GetComponent<MeshRenderer>().enabled = true;
		boneAnimation.GetComponent<SkinnedMeshRenderer>().enabled = false;
	}
	
	public override CogAttackInfo Attack(CogAttackInfo attackInfo)
	{		
		// Get attacking direction.
		 
		attackingDirection = GetAttackDirection(attackInfo);
		
		// Do resolve attack combat, gather info.
		
		var modifiedAttackInfo = base.Attack(attackInfo);
		
		// Flip sprite if hitting from behind.
		
		// Animates.
		
	 	string attackAnimation = AnimateAttack();
		
		// Despite its name this holds the attack clip's full length; sounds fire a third of the
		// way in, and weapon effects at the unit's set fraction, cleaned up at the end.
		float animationFrameTimePerFrame = CogUtil.GetAnimationLength(boneAnimation, attackAnimation);
		
		// Plays attack sound.
			
		if (attackInfo.IsCrit)
		{
			Invoke ("PlayAttackSoundWithCrit", animationFrameTimePerFrame / 3f);
		}
		else
		{
			Invoke ("PlayAttackSound", animationFrameTimePerFrame / 3f);
		}
		
		// Plays weapon effects.
		 
		if (this.UnitData.WeaponEffectPath != null && this.UnitData.WeaponEffectPath != string.Empty)
		{
			Invoke ("PlayAttackWeaponEffects", animationFrameTimePerFrame * this.UnitData.PercentageForWeaponEffects);
			Invoke ("CleanupWeaponEffects", animationFrameTimePerFrame);
		}
		
		// Plays weapon projectiles, it so happens.
		
		float hitDelay = 0f;
			
		if (this.UnitData.WeaponProjectiles != null && this.UnitData.WeaponProjectiles.Count > 0)
		{
			foreach(var weaponInfo in this.UnitData.WeaponProjectiles)
			{
				// Each projectile fires at its fraction of the clip and lands after its duration;
				// the hit delay is the latest landing. For example, with a 1 s clip, fraction 0.5
				// and duration 0.3 give 0.8 s.
				float firingTime = ((float)weaponInfo.percentThroughAnimationToFireProjectile) * CogUtil.GetAnimationLength(boneAnimation, attackAnimation);
				
				StartCoroutine(LaunchWeaponProjectile(firingTime, weaponInfo, attackInfo.Defender));
				
				// Calculate when hit should be applied to unit.
				
				firingTime += weaponInfo.duration;
				
				if (firingTime > hitDelay) 
				{
					hitDelay = firingTime;
				}
			}
		}
		else
		{
			// Apply hit delay if there are no projectiles to follow.
			
			var weaponType = overriddenWeaponType != CogConstants.WeaponType.None ? overriddenWeaponType : UnitData.WeaponType;
			
			// With no projectiles, the delay is the clip length times the combat controller's
			// factor for the effective weapon type.
			hitDelay = animationFrameTimePerFrame * 
				CogCombatController.Instance.GetHitDelayForWeapon(weaponType);
		}
		
		
		modifiedAttackInfo.HitDelay = hitDelay;
		
		return modifiedAttackInfo;
	}
	
	public bool ApplyWeapon(string weaponAtlasName, string weaponTextureKey, CogConstants.WeaponType mainType, string offhandItemAtlasName, string newOffhandItemTextureKey, CogConstants.OffhandItemType offhandItemType)
	{		
		// Textures are swapped using the "flying" clip for flying units and "idle 1" for all
		// others.
		string animationType = _currentMovementType == CogConstants.MovementType.Fly?"flying":"idle 1";
		
		// Apply main weapon?
		
		if (mainType != CogConstants.WeaponType.None && weaponAtlasName != null && weaponAtlasName.Length > 0)
		{	
			boneAnimation.HideBone("front weapon", true);
			
			if (weaponAtlasName != "None")
			{
				// SOFT FIX FOR WEAPON ATLAS DOES NOT INITIALIZING TOSS BUG
				
				boneAnimation.RestoreBoneTexture("front weapon");
				
				TextureAtlas weaponAtlas = CogAssetController.Instance.GetTextureAtlas(weaponAtlasName);
				
				// Only the last path segment names the atlas, so "a/b/c" passes "c".
				string[] weaponAtlasSplit = weaponAtlasName.Split(new char[] { '/' });
				
				CogUtil.SwapBoneAnimationTextures(boneAnimation, "front weapon", animationType, weaponAtlasSplit[weaponAtlasSplit.Length - 1], weaponTextureKey);
				boneAnimation.HideBone("front weapon", false);
			}
			
			// Check if transcended animation exists for attack.
			
			overriddenWeaponType = mainType;
			var attackAnimation = GetAttackAnimationName();
			
			// Revert if animation does not exist.
			
			bool exists = CogUtil.BoneAnimationContainsClip(boneAnimation, attackAnimation);
				
			if (!exists)
			{
				overriddenWeaponType = CogConstants.WeaponType.None;
			}
		}
		else
		{
			// No weapon in hand to remove.
			
			boneAnimation.HideBone("front weapon", true);
		}
		
		// Apply offhand item.
		
		if (offhandItemType != CogConstants.OffhandItemType.None && offhandItemAtlasName != null && offhandItemAtlasName.Length > 0)
		{	
			boneAnimation.HideBone("back weapon", true);
			
			CogUtil.SwapBoneAnimationTextures(boneAnimation, "back weapon", animationType, offhandItemAtlasName, newOffhandItemTextureKey);
			boneAnimation.HideBone("back weapon", false);
		}
		else
		{
		}
		
		// Returns true in every case.
		return true;
	}
	
	public void RevertWeapon(bool weapon, bool offhandItem)
	{
		// Regrab intended item from unit.
		
		if (weapon)
		{
			// Clearing the override sends WeaponType and the attack clip name back to the unit
			// data.
			overriddenWeaponType = CogConstants.WeaponType.None;
			
			// The atlas is compared in lower case, so "None", "none" and the like all leave the
			// weapon hidden.
			if (UnitData.WeaponType != CogConstants.WeaponType.None && UnitData.WeaponAtlas.ToLower() != "none")
			{
				
				
				boneAnimation.HideBone("front weapon", true);
				
				CogUtil.SwapBoneAnimationTextures(boneAnimation, "front weapon", GetAttackAnimationName(), UnitData.WeaponAtlas, UnitData.WeaponName);
				
				boneAnimation.HideBone("front weapon", false);
			}
			else
			{
				boneAnimation.HideBone("front weapon", true);
			}
		}
		
		if (offhandItem)
		{
			string animationType = _currentMovementType == CogConstants.MovementType.Fly?"flying":"idle 1";
			
			if (UnitData.OffhandItemType != CogConstants.OffhandItemType.None)
			{
				boneAnimation.HideBone("back weapon", true);
				
				CogUtil.SwapBoneAnimationTextures(boneAnimation, "back weapon", animationType, UnitData.OffhandItemAtlas, UnitData.OffhandItemName);
				
				boneAnimation.HideBone("back weapon", false);
			}
			else
			{
				boneAnimation.HideBone("back weapon", true);
			}
		}
	}
	
	public void HideWeapon(bool weapon, bool offhandItem)
	{
		// Hide items.
		
		if (weapon)
		{
			boneAnimation.HideBone("front weapon", true);
		}
		
		if (offhandItem)
		{
			boneAnimation.HideBone("back weapon", true);
		}
	}
	

	public bool ApplyAmulet(string amuletAtlasName, string amuletTextureKey)
	{	
		// A missing amulet bone only logs a warning; true is still returned.
		if (!CogUtil.BoneAnimationContainsBone(boneAnimation, "amulet") )
		{
			Debug.LogWarning ("Can not apply amulet texture because animation does not contain amulet bone");
			return true;
		}
		
		Debug.Log ("applying amulet " + amuletAtlasName + ":" + amuletTextureKey);
		
		string animationType = _currentMovementType == CogConstants.MovementType.Fly?"flying":"idle 1";
		
		// Apply main weapon?
		
		if (amuletAtlasName != null && amuletAtlasName != "None" && amuletTextureKey.Length > 0)
		{	
			// The bone is hidden while its texture is swapped and shown only after the swap
			// succeeds.
			HideAmulet();
			
			if (amuletAtlasName != "None")
			{
				// SOFT FIX FOR WEAPON ATLAS DOES NOT INITIALIZING TOSS BUG
				
				boneAnimation.RestoreBoneTexture("amulet");
				
				TextureAtlas weaponAtlas = CogAssetController.Instance.GetTextureAtlas(amuletAtlasName);
				
				string[] weaponAtlasSplit = amuletAtlasName.Split(new char[] { '/' });
				
				CogUtil.SwapBoneAnimationTextures(boneAnimation, "amulet", animationType, weaponAtlasSplit[weaponAtlasSplit.Length - 1], amuletTextureKey);
				boneAnimation.HideBone("amulet", false);
			}
			
		}
		else
		{
			// No weapon in hand to remove.
			
			HideAmulet();
		}
		
		return true;
	}
	
	public void HideAmulet()
	{
		boneAnimation.HideBone("amulet", true);
	}
	
	public bool ApplyHandItem(bool frontHand, string handItemAtlasName, string handItemTextureKey)
	{
		// The same method serves both hands; the flag picks "front hand" or "back hand".
		string boneName = frontHand?"front hand":"back hand";
		
		if (!CogUtil.BoneAnimationContainsBone(boneAnimation, boneName) )
		{
			Debug.LogWarning ("Can not apply " + boneName + " texture because animation does not contain " + boneName + " bone");
			return true;
		}
		
		Debug.Log ("Applying " + boneName + " " + handItemAtlasName + ":" + handItemTextureKey);
		
		string animationType = _currentMovementType == CogConstants.MovementType.Fly?"flying":"idle 1";
		
		// Apply main weapon?
		
		if (handItemAtlasName != null && handItemAtlasName != "None" && handItemTextureKey.Length > 0)
		{	
			HideHandItem(frontHand);
			
			if (handItemAtlasName != "None")
			{
				// SOFT FIX FOR WEAPON ATLAS DOES NOT INITIALIZING TOSS BUG
				
				boneAnimation.RestoreBoneTexture(boneName);
				
				TextureAtlas weaponAtlas = CogAssetController.Instance.GetTextureAtlas(handItemAtlasName);
				
				string[] weaponAtlasSplit = handItemAtlasName.Split(new char[] { '/' });
				
				CogUtil.SwapBoneAnimationTextures(boneAnimation, boneName, animationType, weaponAtlasSplit[weaponAtlasSplit.Length - 1], handItemTextureKey);
				boneAnimation.HideBone(boneName, false);
			}
		}
		else
		{
			// No weapon in hand to remove.
			
			HideHandItem(frontHand);
		}
		
		return true;
	}
	
	public void HideHandItem(bool frontHand)
	{
		boneAnimation.HideBone(frontHand?"front hand":"back hand", true);
	}
	
	public override System.Collections.IEnumerator Kill(bool animate, CogConstants.AttackDirection attackDirection)
	{
		if (animate)
		{	
			StartAnimating();
			
			// Front and below hits pick "death 1" or "death 2" at random; other directions use the
			// direction's integer value. The dying clip gets two seconds before the base teardown
			// starts.
			if (attackedDirection == CogConstants.AttackDirection.Front || attackedDirection == CogConstants.AttackDirection.Below)
			{
				PlayAnimation("death " + UnityEngine.Random.Range(1, 3));
			}
			else
			{
				PlayAnimation("death " + (int)attackedDirection);
			}
			
			yield return new WaitForSeconds(2f);
		}
		
		yield return StartCoroutine(KillBase(animate, attackDirection));
	}
	
	/// <summary>
	/// Fades opacity to zero over two seconds if there is a sprite, waits two seconds, returns the
	/// animation object to the pool under its prefab name and then destroys the unit object.
	/// </summary>
	private System.Collections.IEnumerator KillBase(bool animate, CogConstants.AttackDirection attackDirection)
	{
		// Do death animation.
		
		if (sprite != null)
		{
			StartCoroutine(CogUtil.TweenFloat(this.SetUnitOpacity, ColorModifier.a, 0f, 2f, 0.0f));
		}
		yield return new WaitForSeconds(2f);
		
		Debug.Log ("Returning " + _currentAnimationPrefabName + " to animation pool from unit " + UnitData.CardID);
		CogAssetController.Instance.ReturnAnimationToPool(boneAnimation.gameObject, _currentAnimationPrefabName);
		
		GameObject.Destroy(gameObject);
	}
	
	override protected void AddToGraveyard()
	{
		// Without an owning player nothing is added. A transferred card instance id of -1 means
		// there is no second card to add.
		if (OwningPlayer != null)
		{	
			OwningPlayer.deckController.AddCardToGraveyard(OwningPlayer.deckController.GetCardInstanceForCardInstanceId(CardInstanceId));
				
			
			// Sloppy, but add spare card from transcend if needed.
			
			if (TransferredCardInstanceId != -1)
			{
				OwningPlayer.deckController.AddCardToGraveyard(OwningPlayer.deckController.GetCardInstanceForCardInstanceId(TransferredCardInstanceId));
			}
		}
	}
	
	/*
		Cleanup
	*/
	
	public override void CleanUp ()
	{
		base.CleanUp ();
		
		// Removes the listener added in StartHelper.
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogHeroResourcesPhaseStarted", OnHeroResourcesPhaseStarted);
	}
	
	/*
		Instantiate animation prefab.
	*/
	
	private void InstantiateAnimationPrefab()
	{
		InstantiateAnimationPrefab(_currentAnimationPrefabName);
	}
	
	private void InstantiateAnimationPrefab(string animationPrefabName)
	{
		// Returns at once while an animation object exists, so callers that want a new prefab must
		// call DestroyAnimation first.
		if (boneAnimation != null)
		{
			return;
		}
		
		// Load from atlas.
		
		var prefab = CogAssetController.Instance.GetAnimationFromPool(animationPrefabName);
		
		// The pooled object is put under this unit at zero local offset, and its opacity is reset,
		// since a pooled object may have been faded out on an earlier death.
		prefab.transform.parent = gameObject.transform;
		prefab.transform.localPosition = Vector3.zero;
		
		boneAnimation = prefab.GetComponent<BoneAnimation>();
		
		// Reset opacity.
		
		SetUnitOpacity(1f);
	}
	
	public override void SetUnitOpacity(float opacity)
	{
		base.SetUnitOpacity (opacity);
		
		// Bone animations.
		
		boneAnimation.mMeshColor = new Color(boneAnimation.mMeshColor.r, boneAnimation.mMeshColor.g, boneAnimation.mMeshColor.b, opacity);
	}
	 
	
	/*
		Positioning
	*/
	
	public override Vector3 GetPositionForHotSpot(string name)
	{
		Transform hotSpotTransform = boneAnimation.GetBoneTransform(name);
		
		Vector3 offset = GetOffsetForHotSpot(name);
		
		// A missing bone gives a point off screen at minus the screen size (plus the offset)
		// instead of failing.
		if (hotSpotTransform == null)
		{
			// Return offscreen short of freaking out.
			return new Vector3(-Screen.width, -Screen.height, 0) + offset;
		}	
		
		return new Vector3(hotSpotTransform.position.x, hotSpotTransform.position.y, hotSpotTransform.position.z) + offset;
	}
	
	public override Vector3 GetPositionFromMapForTile (Vector2 tile, bool includeOffsets)
	{
		// The position comes straight from the map controller for the tile, and the includeOffsets
		// argument is not read here.
		Vector3 loadedLocation = CogMapController.Instance.GetPositionForEntry(tile, 10f);
		
		return loadedLocation;
	}
	
	public override Transform GetBoneTransform(string name)
	{
		Transform boneTransform = boneAnimation.GetBoneTransform(name);
			
		return boneTransform;
	}
	
	/*
		Factors
	*/
	
	protected override	float GetBaseScaleMultiplier ()
	{
		float scale = animationBaseScale;
		
		// Multiplies the 0.25 base by each multiplier in turn; multipliers of 2 and 1.5 give 0.25
		// × 2 × 1.5 = 0.75.
		foreach(var offset in _scaleMultipliers)
		{
			scale *= offset.GetSingleOffset();
		}
		
		return scale;
	}
	
	// Special animated knock back.
	
	public void ApplyKnockBackDirectly(CogAttackInfo attackInfo)
	{
		// Sets the knock-back flag and forces PlayAnimation on, so AnimateHit takes its
		// slide-and-stop branch.
		_knockedBack = true;
		_attackInfo = attackInfo;
		_attackInfo.PlayAnimation = true;
		
		AnimateHit();
	}
}
