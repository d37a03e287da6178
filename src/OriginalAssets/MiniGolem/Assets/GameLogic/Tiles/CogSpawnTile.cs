/*
 * Spawn point tile with an optional owning player and a pending spawn held in unitToSpawn and
 * unitCardToSpawn. OnUnitEntersTile runs when a unit reaches the tile through the base tile's
 * entry event, a control change or a spawn. It either lets a capturable tile change hands or gives
 * a unit not controlled by the owner the SpawnDebuff condition. SpawnRequest turns the pending
 * spawn into a unit, and the assault start and unit-entering-play events clear it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class CogSpawnTile : CogMapTile
{
	//
	// State Controls
	//
	private int _spawnPointInstanceId;
	public int SpawnPointInstanceId {
		get { return _spawnPointInstanceId; }
		set { _spawnPointInstanceId = value; }
	}
	public CogCombatPlayerController player = null;
	public bool capturable = false;
	public long? unitToSpawn = null;
	public CogCombatCardUnit unitCardToSpawn = null;
	//
	// Audio
	//
	public AudioSource spawnUnitSound;
	public AudioSource spawnPointCapture;
	//
	// Components
	//
	private GameObject highlightTile;

	public CogSpawnTile() : base()
	{
		
	}
	
	#region Setup
	
	#region Monobehaviour
	protected override void Awake() {
		base.Awake();
	}
	
	protected override void Start()
	{
		base.Start();
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogAssaultStarted", OnAssaultPhaseStarted);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitEnteringPlay", OnSpawned);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitChangedControl", OnUnitChangedControl);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitSpawned", OnUnitSpawned);
	}
	#endregion
	

	#endregion
	
	public override bool OnUnitEntersTile(CogUnitController unit)
	{		
		if(capturable)
		{
			// On capture the unit's ControllingPlayer must be non-null, since the spawn point is
			// added to it.
			if(unit.ControllingPlayer != player)
			{
				//
				// Air case for ground spawn
				//
				if(player != null && unit.CurrentMovementType == CogConstants.MovementType.Fly && player.GetOccupiedTiles().Contains(CurrentTile))
				{
					return false;
				}
				//
				// Update Spawn
				//
				if(player != null)
					player.RemoveSpawnPoint(this);
				unit.ControllingPlayer.AddSpawnPoint(this);
				player = unit.ControllingPlayer;
				SetSpawnPointSprite();
				
				CogSoundController.PlaySound(spawnPointCapture, 1f);
			}
		}
		else
		{
			// ENEMY MONSTER CASE
			if(unit.ControllingPlayer != player)
			{
				EnemyOnSpawnDebuff(unit);
			}
		}
		return true;
	}
	
	public override bool OnUnitLeftTile(CogUnitController unit)
	{
		return true;
	}
	
	public void SetSpawnPointSprite()
	{
		if(player != null)
		{
			string factionName = player.Faction.ToString().ToLower();
			string capturableState = String.Empty;
			if(capturable) {
				capturableState = "Neutral";
			}
			string altState = String.Empty;
			if(CogCombatController.Instance.ShouldPlayerUseAltVisuals(player)) {
				altState = "Alt";
			}
			
			// The sprite name is the lowercased faction plus Spawn, then Neutral for capturable
			// tiles and Alt for alt visuals; e.g. a capturable alt-visual tile ends in
			// SpawnNeutralAlt. Without an owner, neutralSpawn is used.
			sprite.spriteId = sprite.GetSpriteIdByName(factionName + "Spawn" + capturableState + altState);
		}
		else
		{
			sprite.spriteId = sprite.GetSpriteIdByName("neutralSpawn");
		}
	}
	
	
	
	private void EnemyOnSpawnDebuff(CogUnitController unit)
	{
		// Checked first so repeated entries don't stack the debuff.
		if(!unit.HasCondition("SpawnDebuff")) {
			CogCombatController.Instance.ApplyConditionToUnit("SpawnDebuff", unit, 1, false);
		}
	}
	
	public void SpawnRequest(CogUnitController unit = null)
	{
		// Returns silently when nothing is pending, the tile has no owner, or any target is found
		// at range 0 of this tile.
		if(unitToSpawn == null)
		{
			return;
		}
		if(player == null)
		{
			return;
		}
		//  check if there is a unit on the spawn point
		List<ICogTargetable> targets = CogCombatUtil.GetUnitsInRange(currentTile, 0, true, false);
		if(targets.Count > 0)
		{
			return;
		}
		
		CogCardInstance cardInstance = null;
		// With a unit, its card instance comes from the active player's deck; otherwise
		// unitCardToSpawn must be set.
		if(unit != null)
			cardInstance = CogGamePhaseController.Instance.activePlayer.deckController.GetCardInstanceForCardInstanceId(unit.CardInstanceId);
		else
			cardInstance = unitCardToSpawn.CardInstance;
		
		// spawn the unit.
		CogSoldierController spawnedUnit = CogCombatController.Instance.SpawnUnit(player, unit, cardInstance, -1, currentTile, CogConstants.SpawnType.Deployment) as CogSoldierController;
		// The drop animation runs only for card spawns, and only if the spawned unit is a
		// CogSoldierController, since the as-cast gives null otherwise.
		if(unit == null && spawnedUnit != null)
		{
			spawnedUnit.Invoke("AnimateDrop", 0.1f);
			spawnedUnit.Invoke("AnimateStandStill", 1.1f);
		}
		// The pending spawn is cleared even when SpawnUnit returns null.
		unitToSpawn = null;
		unitCardToSpawn = null;
	}
	
	private void OnUnitChangedControl(Dictionary<string, object> notificationData)
	{
		if(notificationData.ContainsKey("unit"))
		{
			CogUnitController unit = (CogUnitController)notificationData["unit"];
			if(CurrentTile == unit.GetTile())
			{
				OnUnitEntersTile(unit);
			}
		}
	}
	
	private void OnUnitSpawned(Dictionary<string, object> notificationData)
	{
		if(notificationData.ContainsKey("unit"))
		{
			CogUnitController unit = (CogUnitController)notificationData["unit"];
			if(CurrentTile == unit.GetTile())
			{
				OnUnitEntersTile(unit);
			}
		}
	}
	
	private void OnAssaultPhaseStarted(Dictionary <string, object> notificationData)
	{
		unitToSpawn = null;
		unitCardToSpawn = null;
		
		if(highlightTile != null)
			DestroyImmediate(highlightTile);
	}
	
	private void OnSpawned(Dictionary <string, object> notificationData)
	{
		// if it is opponents spawntile that spawned a unit (activePlayer checking in case of online battle, temporarty
		if(CogGamePhaseController.Instance.activePlayer != player) 
			return;
		
		unitToSpawn = null;
		unitCardToSpawn = null;
		
		if(highlightTile != null)
			DestroyImmediate(highlightTile);
		
	}
	
	protected override void UpdateScale()
	{
		Vector3 newScale = CogMapController.Instance.GetScaleForLayer(gameObject.layer, baseScale);
		
		// Replaces the base column rule: only tiles owned by playerTwo are mirrored. The tile is
		// then rotated about the X axis by the map's tangent angle for its position.
		if(player != null && player == CogCombatController.Instance.playerTwo) {
			newScale.x *= -1;
		}
		
		scaleBehavior.SetLocalScale(newScale);
		transform.rotation = Quaternion.AngleAxis(CogMapController.Instance.GetTangentAngleForEntry(GetAdjustedPosition()), Vector3.right);
	}
	
	public bool IsOccupied() {
		List<Vector2> occupiedTiles = new List<Vector2>();
		// Occupied means either player has a unit covering this tile; the node's Unit property
		// isn't consulted.
		occupiedTiles.AddRange(CogCombatController.Instance.playerOne.GetOccupiedTiles());
		occupiedTiles.AddRange(CogCombatController.Instance.playerTwo.GetOccupiedTiles());
		
		return occupiedTiles.Contains(currentTile);
	}
	
	protected override void OnDestroy() {
		base.OnDestroy();
		// Removes the four listeners added in Start.
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitChangedControl", OnUnitChangedControl);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitSpawned", OnUnitSpawned);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAssaultStarted", OnAssaultPhaseStarted);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitEnteringPlay", OnSpawned);
	}
}
