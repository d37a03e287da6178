/*
 * Runs a map mine that units build up or knock down, tracked as a progress count from 0 to
 * MAX_PROGRESS plus an upgrade flag. Interact records a live action for serialization, raises
 * progress for the owner or an unowned mine and lowers it for anyone else, then builds, destroys
 * or only plays effects, and SetMineModel redraws the stage after a delay. On the mine phase
 * notification, a built mine of the active player gets one or two resources, each shown as a
 * collecting gem. CollectMine animates those gems, and each gem calls CollectResource to credit
 * the player and leave the list. The phase listener is added in Start and removed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using MireNo;

public class CogMineController : CogUnitController
{
	/// <summary>
	/// Progress value of a finished mine. Built, ShowIcons and AvatarName compare against the
	/// literal 2 or count from it, so they do not follow a change to this constant.
	/// </summary>
	public const int MAX_PROGRESS = 2;

	public float scaleModifier;

	public GameObject mesh;
	public GameObject rock;

	protected bool _rotationRandomized;

	/// <summary>
	/// Set outright by AddResources and lowered by ConsumeResources. It is zeroed on an ineligible
	/// phase start and by DestroyMine.
	/// </summary>
	private int resourcesAvailable;

	private CogConstants.ResourceType _resourceType;
	private bool _upgraded;

	/// <summary>
	/// Mine building progress.
	/// 0 - Unownned
	/// 1 - First constuction phase
	/// 2 - last construction phase - base reward available
	/// </summary>
	private int _progress;

	public float changeImageDelay = 1f;

	public AudioClip buildMineSoundEffect;
	public AudioClip mineCompleteSoundEffect;
	public AudioClip breakMineSoundEffect;
	public AudioClip mineDestroyedSoundEffect;
	public AudioClip mineUpgradedSoundEffect;
	public AudioClip mineShootGemSoundEffect;
	public AudioClip collectGoldSoundEffect;
	public AudioClip collectEmeraldSoundEffect;
	public AudioClip collectAmethystSoundEffect;

	public string[] buildEffectsPaths;
	public string[] upgradeEffectsPaths;
	public string[] destroyEffectsPaths;

	/// <summary>
	/// Filled by AddResources and emptied one at a time by CollectResource. Update repositions
	/// every entry each frame.
	/// </summary>
	private List<CogCollectingGemBehavior> gems;

	private GameObject hammerIcon;
	private GameObject bombIcon;

	public int Progress
	{
		get { return _progress; }
		set { _progress = value; }
	}

	public bool Built
	{
		get { return _progress == 2; }
	}

	public bool Upgraded
	{
		get { return _upgraded; }
		set { _upgraded = value; }
	}

	public CogConstants.ResourceType ResourceType
	{
		get { return _resourceType; }
		set { _resourceType = value; }
	}

	public override CogCombatPlayerController ControllingPlayer {
		get { return this._controllingPlayer; }
		set { this._controllingPlayer = value; }
	}

	protected override void Awake () {
		base.Awake ();
		gems = new List<CogCollectingGemBehavior>();
		// The bomb icon's sprite also supplies the sprite lookup for gems in CreateCollectingGem.
		hammerIcon = CogTransform.FindChild("Hammer").gameObject;
		bombIcon = CogTransform.FindChild("Bomb").gameObject;
	}

	protected override void Start () {
		base.Start ();
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogMinePhaseStarted", OnMinePhaseStarted);
		HideIcons();
	}

	private void OnMinePhaseStarted(Dictionary<string, object> notificationData) {
		// Pays out only to a finished mine controlled by the active player, outside playback, when
		// no serialized activity is pending. Built and the MAX_PROGRESS test check the same thing.
		if(Built && CogGamePhaseController.Instance.activePlayer == this._controllingPlayer && this._progress == MAX_PROGRESS && !CogGamePhaseController.Instance.InPlayback && !CogCombatSerializationController.Instance.HasSerializedActivity) {
			// An upgraded mine yields 2 and a base mine 1, and AddResources creates one gem per
			// unit.
			AddResources(_upgraded ? 2 : 1);
		}
		else {
			// Only the count is cleared here. Gems already in the list stay.
			resourcesAvailable = 0;
		}
	}

	/// <summary>
	/// Guards run in order: playback, null activator, mine phase, no action point left, unit
	/// already mined this turn. Any of them ends the press silently.
	/// </summary>
	public void OnMinePressed(CogUnitController activator)
	{
		// Do not allow mine usage when in playback
		if(CogGamePhaseController.Instance.InPlayback) {
			return;
		}
		if(activator == null) {
			Debug.LogError("[ERROR] Could not find unit to activate mine: " + activator);
			return;
		}
		// Do not allow mine usage in mine phase
		if(CogGamePhaseController.Instance.currentPhase == CogGamePhaseController.Phase.PlayMine) {
			return;
		}
		// Do not allow mining if no AP left
		if(!CogGamePhaseController.Instance.HasAvailableActionPoints(1)) {
			return;
		}
		// Do not allow mining if unit has already mined this turn
		if(!activator.CanActivateMineThisTurn) {
			return;
		}
		Interact(activator);

		// Sent after Interact so listeners see the changed progress.
		CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
	}

	public void Interact(CogUnitController activator) {
		// Only add actions that are being executed live (not during playback)
		if(!CogGamePhaseController.Instance.InPlayback) {
			// The action is recorded before any state changes. Replayed interactions come through
			// here during playback and are not recorded again.
			CogCombatSerializationController.Instance.AddAction(new CogSerializableMineInteractAction(this, activator), false);
		}
		// Kept to detect the full-to-damaged drop at the end.
		int startingProgress = _progress;

		activator.ActivatedMine();
		// The owner, or anyone on an unowned mine, builds. Anyone else damages. Example: an
		// unowned mine at 0 goes to 1 on one press and to 2 on a second press by the same player,
		// which triggers BuildMine.
		if(activator.ControllingPlayer.Equals(ControllingPlayer) || _controllingPlayer == null) {
			// Check if this is the first person to build on this mine.
			if(_resourceType == CogConstants.ResourceType.None) {
				// The type comes from the active player's faction, not directly from the
				// activator's.
				_resourceType = CogCombatUtil.GetDefaultResourceType(CogGamePhaseController.Instance.activePlayer.Faction);
			}
			OwningPlayer = activator.ControllingPlayer;
			ControllingPlayer = activator.ControllingPlayer;
			_progress += 1;

			CogNotificationController.Instance.SendNotification("cogMineConstructionStarted");
			CogBattleLogController.AddBuildMineMessage(activator);
		}
		else {
			// An enemy hit on an upgraded mine only removes the upgrade, and progress stays at 2.
			// The branch below then rebuilds the mine at base level for its existing owner.
			if(_upgraded) {
				_upgraded = false;
				// Do not reduce progress if the mine was upgraded (progress level 2)
			}
			else {
				_progress -= 1;
			}
			CogBattleLogController.AddMineDamagedMessage(activator, this);
		}
		// Reaching 2 completes the mine through BuildMine, which also resets both players to the
		// owner.
		if(_progress >= MAX_PROGRESS) {
			CogBattleLogController.AddMineCompletedMessage(this);
			BuildMine(_owningPlayer, _resourceType);
			PlayUpgradeEffects();
			CogSoundController.PlaySound(mineCompleteSoundEffect);
		}
		else if(_progress == 1 && _upgraded) {
			_upgraded = false;
		}
		else {
			// An owned mine driven to 0 is fully reset by DestroyMine.
			if(_progress <= 0 && _owningPlayer != null) {
				CogBattleLogController.AddMineDestroyedMessage(this);
				DestroyMine();
			}
			else {
				// The sound and effects depend on whether the active player owns the mine, not on
				// who pressed.
				if(CogGamePhaseController.Instance.activePlayer.Equals(_owningPlayer)) {
					CogSoundController.PlaySound(buildMineSoundEffect);
					PlayBuildEffects();
				}
				else {
					CogSoundController.PlaySound(breakMineSoundEffect);
					PlayDestroyEffects();
				}
				// Reached with progress at or below 0 only when there is no owner, so this also
				// drops any controlling player.
				if(_progress <= 0) {
					this._controllingPlayer = null;
					this._owningPlayer = null;
				}
			}
		}

		Refresh();

		// If the mine was at full health and was damaged as a result of this interaction, notify the system.
		if(startingProgress == MAX_PROGRESS && _progress == MAX_PROGRESS - 1) {
			Dictionary<string, object> notificationData = new Dictionary<string, object>();
			notificationData["mine"] = this;
			CogNotificationController.Instance.SendNotification("cogMineBecomesDamaged", notificationData);
			// if the building was upgraded, trigger the signal again to signify it was destroyed completely (+1 fatigue)
			if(this._upgraded) {
				CogNotificationController.Instance.SendNotification("cogMineBecomesDamaged", notificationData);
			}
		}
	}

	/// <summary>
	/// Only upgrade paths go through ParseEffectPath with the controlling player. Build and destroy
	/// paths are used as given.
	/// </summary>
	public void PlayUpgradeEffects () {
		foreach(string upgradeEffectPath in upgradeEffectsPaths) {
			string path = CogUtil.ParseEffectPath(upgradeEffectPath, ControllingPlayer);
			CogCombatUtil.BuildEffectOnTarget(path, this);
		}
	}

	public void PlayBuildEffects () {
		foreach(string buildEffectPath in buildEffectsPaths) {
			CogCombatUtil.BuildEffectOnTarget(buildEffectPath, this);
		}
	}

	public void PlayDestroyEffects () {
		foreach(string destroyEffectPath in destroyEffectsPaths) {
			CogCombatUtil.BuildEffectOnTarget(destroyEffectPath, this, true);
		}
	}

	public void BuildMine(CogCombatPlayerController owner, CogConstants.ResourceType type) {
		BuildMine(owner, type, false);
	}

	/// <summary>
	/// Forces the mine to finished with the given owner as both owner and controller, and throws on
	/// a null owner. cogMineBuilt goes out twice for an upgraded mine, so listeners counting
	/// notifications see two.
	/// </summary>
	public void BuildMine(CogCombatPlayerController owner, CogConstants.ResourceType type, bool initialBuild) {
		if(owner == null) {
			throw new Exception("Can not build a mine with no owner");
		}
		this._progress = MAX_PROGRESS;
		_owningPlayer = owner;
		_controllingPlayer = owner;
		this._resourceType = type;

		StartCoroutine(SetMineModel(true));

		Dictionary<string, object> notificationData = new Dictionary<string, object>();
		notificationData["mine"] = this;
		CogNotificationController.Instance.SendNotification("cogMineBuilt", notificationData);
		if(this._upgraded) {
			CogNotificationController.Instance.SendNotification("cogMineBuilt", notificationData);
		}
	}

	/// <summary>
	/// Losing a level removes the upgrade first. Only a base mine is destroyed.
	/// </summary>
	public void DowngradeMine() {
		if(Upgraded) {
			_upgraded = false;
			CogSoundController.PlaySound(breakMineSoundEffect);
			PlayDestroyEffects();
			StartCoroutine(SetMineModel(true));
		} else {
			DestroyMine();
		}
	}

	/// <summary>
	/// Returns every field to the unowned state before the delayed model refresh and the
	/// notification.
	/// </summary>
	public void DestroyMine() {
		resourcesAvailable = 0;
		this._progress = 0;
		_upgraded = false;
		_owningPlayer = null;
		_controllingPlayer = null;
		_resourceType = CogConstants.ResourceType.None;

		StartCoroutine(SetMineModel(true));

		Dictionary<string, object> notificationData = new Dictionary<string, object>();
		notificationData["mine"] = this;
		CogNotificationController.Instance.SendNotification("cogMineDestroyed", notificationData);
		if(this._upgraded) {
			CogNotificationController.Instance.SendNotification("cogMineDestroyed", notificationData);
		}
		PlayDestroyEffects();
		CogSoundController.PlaySound(mineDestroyedSoundEffect);
	}

	public int GetAvailableResources() {
		return resourcesAvailable;
	}

	/// <summary>
	/// Returns false when the mine is unfinished or has no gems. Each gem's shake, squat, shrink
	/// and collide run on a timeline offset by 0.8 seconds per gem. Example: with two gems, the
	/// shrink starts at 0.5 and 1.3 seconds and the collide at 0.7 and 1.5 seconds.
	/// </summary>
	public bool CollectMine() {
		if(!Built || gems.Count <= 0) return false;

		float waitingTime = 0f;
		foreach(var gem in gems) {
			
			var mapObject = this.gameObject.GetComponent<CogMapObject>();
			
			// The shaking behavior
			GameObject shakerObject = (GameObject) Instantiate(CogAssetController.LoadResource("Map/MapObjectShaker"));
			CogMapObjectShaker shaker = shakerObject.GetComponent<CogMapObjectShaker>();
			shaker.Shake(mapObject, 0.5f, waitingTime, 0.1f, 0.5f, 1.0f, 3.0f, 0.5f, 2.5f);
			
			// The squatting behavior
			GameObject scaleObject = (GameObject) Instantiate(CogAssetController.LoadResource("Map/MapObjectScaler"));
			CogMapObjectScaler scaler = scaleObject.GetComponent<CogMapObjectScaler>();
			scaler.Scale(mapObject, 0.5f, waitingTime, 1f, 1f, 1f, 0.75f);
			
			// The shrinking behavior
			GameObject shrinkObject = (GameObject) Instantiate(CogAssetController.LoadResource("Map/MapObjectScaler"));
			CogMapObjectScaler shrinker = shrinkObject.GetComponent<CogMapObjectScaler>();
			shrinker.Scale(mapObject, 0.2f, 0.5f + waitingTime, 1f, 0.5f, 0.75f, 2.0f);

			// Coliding behavior
			GameObject colideObject = (GameObject) Instantiate(CogAssetController.LoadResource("Map/MapObjectScaler"));
			CogMapObjectScaler colider = colideObject.GetComponent<CogMapObjectScaler>();
			colider.Scale(mapObject, 0.1f, 0.7f + waitingTime, 0.5f, 1f, 2.0f, 1.0f, true, true);

			// Gems stay in the list until they call CollectResource.
			gem.CollectFromMine(waitingTime);
			waitingTime += 0.8f;
		}
		
		return true;
	}

	/// <summary>
	/// Builds the gem sprite name from the resource type and alt visuals. Example: Amethyst with
	/// alt visuals gives "mine_gem_embercultAlt", Emerald with alt gives "mine_gem_briarwoodAlt",
	/// and plain Emerald gives "mine_gem".
	/// </summary>
	private CogCollectingGemBehavior CreateCollectingGem (int xOffset, int yOffset, int zOffset) {
		GameObject collectingGemGameObject = (GameObject) Instantiate(CogAssetController.LoadResource("Map/CollectingGem"));

		tk2dBaseSprite gemSprite = collectingGemGameObject.transform.FindChild("Gem").GetComponent<tk2dBaseSprite>();

		string gemSpriteName = "mine_gem";
		if(_resourceType == CogConstants.ResourceType.Amethyst) {
			gemSpriteName += "_embercult";
		} else if(_resourceType == CogConstants.ResourceType.Gold) {
			gemSpriteName += "_stonehold";
		}

		string gemSpriteSuffix = "";
		if(CogCombatController.Instance.ShouldPlayerUseAltVisuals(ControllingPlayer)) {
			if(_resourceType == CogConstants.ResourceType.Emerald) {
				gemSpriteSuffix = "_briarwoodAlt";
			} else {
				gemSpriteSuffix = "Alt";
			}
		}
		gemSpriteName += gemSpriteSuffix;
		
		tk2dBaseSprite collectSprite = bombIcon.GetComponent<tk2dBaseSprite>();
		// The name is resolved through the bomb icon's sprite collection, so the gem sprites must
		// exist there.
		gemSprite.spriteId = collectSprite.GetSpriteIdByName(gemSpriteName);

		CogCollectingGemBehavior collectingGemBehavior = collectingGemGameObject.GetComponent<CogCollectingGemBehavior>();
		collectingGemBehavior.InitGem(this, xOffset, yOffset, zOffset);
		return collectingGemBehavior;
	}

	/// <summary>
	/// Each gem credits exactly one unit of the mine's resource type. A type with no matching clip
	/// plays no sound.
	/// </summary>
	public void CollectResource(CogCollectingGemBehavior gem) {
		CogGamePhaseController.Instance.AddResources(_resourceType, 1);
		CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
		ConsumeResources(1);
		gems.Remove(gem);
		AudioClip mineCollectSound = null;
		if(_resourceType == CogConstants.ResourceType.Gold) {
			mineCollectSound = collectGoldSoundEffect;
		} else if(_resourceType == CogConstants.ResourceType.Emerald) {
			mineCollectSound = collectEmeraldSoundEffect;
		} else if(_resourceType == CogConstants.ResourceType.Amethyst) {
			mineCollectSound = collectAmethystSoundEffect;
		}
		if(mineCollectSound != null) {
			CogSoundController.PlaySound(mineCollectSound);	
		}
	}

	/// <returns>The remainder of units that it had not enough resources for if there are any. 0 Otherwise.</returns>
	/// <param name="amount">Amount. Always positiv as in amount of resources consumed not total resource count.</param>
	public int ConsumeResources(int amount) {
		// Example: with 1 available, consuming 3 leaves 0 and returns 2. With 2 available,
		// consuming 1 leaves 1 and returns 0.
		if(amount > resourcesAvailable) {
			amount -= resourcesAvailable;
			resourcesAvailable = 0;
			return amount;
		}
		else {
			resourcesAvailable -= amount;
			return 0;
		}
	}

	/// <summary>
	/// Needs a finished, not yet upgraded mine, and returns false otherwise. The model switches
	/// without the usual delay.
	/// </summary>
	public bool UpgradeMine(bool playEffects = true) {
		if(!Built) {
			Debug.LogError("Attempted to upgrade an unbuilt mine. Use BuildMine instead.");
			return false;
		}
		if(_upgraded) {
			Debug.LogError("Attempted to upgrade a fully upgraded mine.");
			return false;
		}
		_upgraded = true;
		if(playEffects) {
			if(mineUpgradedSoundEffect != null) {
				CogSoundController.PlaySound(mineUpgradedSoundEffect);
			}
			PlayUpgradeEffects();
		}
		StartCoroutine(SetMineModel(false));
		Dictionary<string, object> notificationData = new Dictionary<string, object>();
		notificationData["mine"] = this;
		CogNotificationController.Instance.SendNotification("cogMineUpgraded", notificationData);
		return true;
	}

	/// <summary>
	/// Replaces the count rather than adding to it. Gems are created only for 1 or 2, stacked at z
	/// offsets -1 and -2. The mine is registered with the phase controller on every call.
	/// </summary>
	public void AddResources (int amount) {
		resourcesAvailable = amount;
		if(amount == 1) {
			gems.Add(CreateCollectingGem(0, 120, -1));
		}
		else if(amount == 2) {
			gems.Add(CreateCollectingGem(0, 120, -1));
			gems.Add(CreateCollectingGem(0, 120, -2));
		}
		CogGamePhaseController.Instance.AddMine(this);
	}
		
	public void Refresh() {
		StartCoroutine(SetMineModel(true));
	}
					
	/// <summary>
	/// When delayed, the model reads progress, type and upgrade after the wait, so changes made
	/// during the delay still show. Progress 0 to 2 maps to EMineStage by numeric value.
	/// </summary>
	private IEnumerator SetMineModel(bool delay = true)
	{
		if(delay) {
			yield return new WaitForSeconds(changeImageDelay);
		}
		
		CogMineEmerge emerge = rock.GetComponent<CogMineEmerge>();
		
		CogMineEmerge.EMineStage nextStage = (CogMineEmerge.EMineStage) _progress;
		
		emerge.MineController = this;
		emerge.ResourceType = _resourceType;
		emerge.Upgraded = _upgraded;
		emerge.Stage = nextStage;
	}
	
	// Hacky and awkward way of rotating a mine appropriately.
	public override void UpdateStandingPosition()
	{
		base.UpdateStandingPosition();
		
		// Runs once per mine. The mesh is tilted by the tile's tangent angle minus 90 degrees and
		// then spun by a random angle about its up axis.
		if(!_rotationRandomized) {
			transform.rotation = Quaternion.AngleAxis(0, Vector3.right);
			mesh.transform.Rotate(Vector3.right, CogMapController.Instance.GetTangentAngleForEntry(_officialTile) - 90);
			mesh.transform.Rotate(Vector3.up, 360 * UnityEngine.Random.value);
			_rotationRandomized = true;
		}
	}
	
	public void ShowIcons () {
		if(!CogGamePhaseController.Instance.InPlayback) {
			// The hammer shows on unowned or own unfinished mines, and the bomb on enemy mines
			// with progress above 0. During playback the icons are left as they are.
			bool hammer = (_controllingPlayer == null || _controllingPlayer == CogGamePhaseController.Instance.activePlayer) && _progress < 2;
			bool bomb = _controllingPlayer != null && _controllingPlayer != CogGamePhaseController.Instance.activePlayer && _progress > 0;
			hammerIcon.renderer.enabled = hammer;
			bombIcon.renderer.enabled = bomb;
		}
	}
	
	public void HideIcons () {
		hammerIcon.renderer.enabled = false;
		bombIcon.renderer.enabled = false;
	}

	protected override void Update()
	{
		base.Update();

		// Gem positions depend on the mine's current scale, so they are recomputed every frame.
		if(gems.Count <= 0) { return; }

		// can't calculate scale in CreateCollectingGem since gemObject.transform is not instantiated yet.
		foreach(var gem in gems) { 
			// The gem sits at the mine position plus its offset, scaled per axis by the mine's
			// local scale.
			Vector3 scaledPosition = this.scaleBehavior.GetPosition()
				+ CogUtil.Multiply(gem.Offset, this.scaleBehavior.GetLocalScale());
			gem.scaleBehavior.SetPosition(scaledPosition);
		}
	}

	protected override void OnDestroy () {
		base.OnDestroy();
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogMinePhaseStarted", OnMinePhaseStarted);
	}

	/// <summary>
	/// Mines are never reported dead, whatever their progress.
	/// </summary>
	public override bool IsDead() {
		return false;
	}

	/// <summary>
	/// Shows the damage indicatior.
	/// Disable for mines as they are not supposed to get attacked
	/// </summary>
	/// <param name="show">If set to <c>true</c> show.</param>
	public override void ShowDamageIndicatior(bool show, int damage = 0)
	{
		return;
	}

	public string AvatarName() {
		if(_controllingPlayer != null) {
			// Upgraded mines use phase 4, and otherwise progress + 1. Example: a finished base
			// mine gives "mine_phase3_" plus the lowercased faction description, with "_alt" added
			// for alt visuals.
			string progressString = (_upgraded ? 4 : _progress + 1).ToString();
			string ownerString = CogUtil.GetDescription(_controllingPlayer.Faction).ToLower();
			string alt = CogCombatController.Instance.ShouldPlayerUseAltVisuals(_controllingPlayer) ? "_alt" : "";
			return "mine_phase" + progressString + "_" + ownerString + alt;
		}
		return "mine_neutral_phase1";
	}
}
