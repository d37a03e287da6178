/*
 * Reward tile placed on the map for a player. SetupResourceTile sets position, owner, resource
 * type and amount, then after showImageDelay shows the gem effect and checks whether a living unit
 * already stands there. A unit entering, a unit entering play on the tile, or that check all lead
 * to OnUnitEntersTile. That method grants the reward once: at once for a unit of the active
 * player, or as a resource condition given to the other player. The tile then plays destroy
 * effects and a sound, and destroys itself after teardownDelay.
 */
using UnityEngine;
using System.Collections.Generic;

//!
//! Reward Tile
//! 
//! Player gets a reward when a unit moves here
//!
public class CogResourceTile : CogMapTile 
{
	public int ResourceAmount {
		get;
		set;
	}
	
	public CogConstants.ResourceType ResourceType {
		get;
		set;
	}
	
	public CogCombatPlayerController Player {
		get;
		set;
	}
	
	private bool _collected;
	
	public string[] buildEffectsPaths;
	public string[] destroyEffectsPaths;
	public float teardownDelay;
	
	private GameObject effectObject;
	public AudioClip collectGemSound;
	
	public float showImageDelay = 2.5f;
	
	// distance between tile and the gem that comes up from the ground.
	private float offset = 20.0f;
	
	string conditionKey = "RefundLater";
	
	public CogResourceTile() : base()
	{
		
	}
	
	#region Monobehaviour
	protected override void Start()
	{
		base.Start();
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitEnteringPlay", OnUnitEnteringPlay);
	}
	#endregion
	
	public void SetupResourceTile(CogCombatPlayerController player, Vector2 tile, CogConstants.ResourceType resource, int amount) {
		// CurrentTile is written first because its setter's repositioning resets the local scale,
		// which would otherwise overwrite the size set below.
		CurrentTile = tile;
		Player = player;
		ResourceType = resource;
		ResourceAmount = amount;
		
		// Amounts above 1 are shown at full size, an amount of 1 or less at three quarters.
		if(amount > 1) {
			scaleBehavior.SetLocalScale(new Vector3(1, 1, 1));
		} else {
			scaleBehavior.SetLocalScale(new Vector3(.75f, .75f, .75f));
		}
		
		// Both are called by method name, so renaming ShowImage or AutoCollectCheck breaks these
		// calls without a compile error.
		Invoke("ShowImage", showImageDelay);
		Invoke("AutoCollectCheck", showImageDelay);
	}
	
	// check to see if a unit has already entered the tile before created. If so, collect it immediately.
	void AutoCollectCheck() {
		List<CogUnitController> units = CogCombatController.Instance.GetAllUnits();
		foreach(CogUnitController unit in units) {
			if(unit.IsDead()) {
				continue;
			}
			else {
				List<Vector2> tiles = unit.GetOccupiedTiles();
				foreach (Vector2 t in tiles) {
					if(t == currentTile) {
						Debug.LogError("[MG] Found: " + unit + " at " + currentTile);
						// Only the first living unit found on the tile is processed.
						OnUnitEntersTile(unit);
						return;
					}
				}
			}
		}
	}
	
	void ShowImage () {
		string visualEffectKey = "Effects/";
		
		// The effect path depends on the resource: Amethyst, Gold, and a third path for every
		// other type; an _Alt suffix follows for players using alt visuals.
		if(ResourceType == CogConstants.ResourceType.Amethyst) {
			visualEffectKey += "Gem3D_Embercult";
		} else if(ResourceType == CogConstants.ResourceType.Gold) {
			visualEffectKey += "Gem3D_Stonehold";
		} else {
			visualEffectKey += "Gem3D_Briarwood";
		}
		
		if(CogCombatController.Instance.ShouldPlayerUseAltVisuals(Player)) {
			visualEffectKey += "_Alt";
		}
		
		effectObject = CogCombatUtil.BuildEffectOnTarget(visualEffectKey, this);
		
	}
	
	protected override void UpdatePosition() {
		base.UpdatePosition();
	}
	
	protected override Vector3 GetPositionFromMapForTile (Vector2 tile)
	{
		// Uses map entry 10 instead of the base 2 and lifts the tile by offset units on Y.
		Vector3 pos = CogMapController.Instance.GetPositionForEntry(tile, 10);
		pos += new Vector3(0, offset, 0);
		return pos;
	}

	public override bool OnUnitEntersTile (CogUnitController unit) {
		// Guards against granting the reward twice, since the notification handlers and the auto
		// check can all reach this for the same tile.
		if(_collected) {
			return false;
		}
		// if the unit stepping on the tile is friendly
		if (unit.OwningPlayer == CogGamePhaseController.Instance.activePlayer || unit.ControllingPlayer == CogGamePhaseController.Instance.activePlayer)
		{
			CogGamePhaseController.Instance.AddResources(ResourceType, ResourceAmount);

		}
		else { // create a new player condition to collect enemy gem next play phase
			GameObject gameLogicObject = CogAssetController.LoadGameLogicPrefab(conditionKey, new CogConstants.GameLogicType[] { CogConstants.GameLogicType.PlayerConditions });
			if (!gameLogicObject) {
				Debug.Log("<< Could not load condition with key: " + conditionKey + " >> ");
				// Failing here returns before _collected is set, so a later entry can try again.
				return false;
			}
		
			CogCombatPlayerController otherPlayer = CogCombatUtil.GetOtherPlayer(CogGamePhaseController.Instance.activePlayer);
		
			CogPlayerCondition condition = gameLogicObject.GetComponent<CogPlayerCondition>();
			condition.Setup(1, false, conditionKey, null);
			CogPlayerConditionEffect playerConditionEffect = gameLogicObject.GetComponent<CogPlayerConditionEffect>();
			if (!(playerConditionEffect is CogPlayerConditionEffectResources)) {
				Debug.Log("<< Could not find PlayerConditionEffectResources on " + conditionKey + " condition >> ");
				return false;
			}
		
			// setup the playerconditioneffect to gain gem for next play phase
			((CogPlayerConditionEffectResources)playerConditionEffect).resource = ResourceType;
			((CogPlayerConditionEffectResources)playerConditionEffect).amount = ResourceAmount;
			((CogPlayerConditionEffectResources)playerConditionEffect).UseOwnersResourceType = false;
			
			// The condition is applied to the other player before being added to that player's
			// condition list.
			condition.OnEffectComesIntoPlay(otherPlayer);
			otherPlayer.PlayerConditions.Add(condition);
		}
		
		_collected = true;
		
		CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
		
		PlayDestroyEffects();
		
		CogSoundController.PlaySound(collectGemSound, new Vector3(0f, 0f, 0f), 1f);
		// CleanUp is also called by name; it destroys the effect and this tile after
		// teardownDelay.
		Invoke("CleanUp", teardownDelay);
		
		return true;
	}
	
	private void OnUnitEnteringPlay(Dictionary<string, object> notificationData) {
		if(notificationData.ContainsKey("unit")) {
			CogUnitController unit = (CogUnitController)notificationData["unit"];
			// Compares only the unit's GetTile, not every occupied tile as AutoCollectCheck does.
			if(CurrentTile == unit.GetTile()) {
				OnUnitEntersTile(unit);
			}
		}
	}
	
	public void PlayEffects() {
		foreach(string effectPath in buildEffectsPaths) {
			// Null or empty paths in the array are skipped.
			if(!string.IsNullOrEmpty(effectPath)) {
				CogCombatUtil.BuildEffectOnTarget(effectPath, this);
			}
		}
	}
	
	public void PlayDestroyEffects() {
		foreach(string effectPath in destroyEffectsPaths) {
			if(!string.IsNullOrEmpty(effectPath)) {
				CogCombatUtil.BuildEffectOnTarget(effectPath, this, true);
			}
		}
	}
	
	protected override void Update() {
		base.Update();
		
	}
	
	private void CleanUp() {
		CogUtil.DestroyWithNotification(effectObject);
		CogUtil.DestroyWithNotification(gameObject);
	}
	
	protected override void OnDestroy() {
		if(effectObject != null) {
			Destroy(effectObject);
		}
		// Guarded so destruction doesn't throw when the map controller or its tile list is gone;
		// removing the tile keeps the map's list free of it.
		if(CogMapController.Instance != null && CogMapController.Instance.resourceTiles != null) {
			CogMapController.Instance.resourceTiles.Remove(this);
		}
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitEnteringPlay", OnUnitEnteringPlay);
		
		base.OnDestroy();
	}
}
