//! \file CogMapTile.cs
//! \defgroup CogRTS-GameLogic-Tiles
//! \{

using System.Collections.Generic;
using UnityEngine;

//!
//! \brief Map Tile
//!
//! Generic particles for a position on the map
public class CogMapTile : CogMapObject
{
	/// <summary>
	/// Assigning this field directly skips UpdatePosition; the CurrentTile setter repositions the
	/// tile on every write.
	/// </summary>
	public UnityEngine.Vector2 currentTile = new Vector2();
	public Vector2 CurrentTile {
		get { return currentTile; }
		set { 
			currentTile = value; 
			UpdatePosition();
		}
	}
	/// <summary>
	/// The unit isn't stored on the tile; both accessors go through the map node at CurrentTile, so
	/// moving the tile changes which unit is seen.
	/// </summary>
	public CogUnitController Unit {
		get { return CogMapController.Instance.GetNode(CurrentTile).Unit; }
		set { CogMapController.Instance.GetNode(CurrentTile).Unit = value; }
	}
	
	public float baseScale = 1f;
	
	//
	// State Controls
	//
	private Vector2 _priorTile;
	protected bool _isDirty = true;
	
	//
	// Components
	//
	protected tk2dBaseSprite sprite;
	
	#region Setup
	public CogMapTile() : base()
	{
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		sprite = GetComponent<tk2dBaseSprite>();
		
		// Unit Tracking
		_priorTile = new Vector2(-Screen.width, -Screen.height);
		scaleBehavior.SetPosition(new Vector3(_priorTile.x, _priorTile.y, 0));
		
		// Register for Notifications
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitEnteredLocation", OnUnitEnteredLocation);
		// Both listeners are removed in OnDestroy under the same names; changing one name without
		// the other leaves a stale listener.
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitLeftLocation", OnUnitLeftLocation);
	}
	#endregion
	
	#region Positioning
	protected Vector3 GetAdjustedPosition()
	{
		return CurrentTile;
	}
	
	/// <summary>
	/// Order matters: UpdateScale calls SetLocalScale and overwrites any earlier scale, so the x/y
	/// modifiers come after it, and the per-row Y scale multiplies the final value last.
	/// </summary>
	protected virtual void UpdatePosition()
	{
		//
		// Basic Positioning
		//
		scaleBehavior.SetPosition(GetPositionFromMapForTile(GetAdjustedPosition()));
		if(_xOffset != 0 || _yOffset != 0) {
			scaleBehavior.AddToLocalPosition(new Vector3(_xOffset, _yOffset, 0));
		}
		
		//
		// Scale Adjustment
		//
		UpdateScale();
		if(_xScaleModifier != 1 || _yScaleModifier != 1) {
			scaleBehavior.ScaleBy(new Vector2(_xScaleModifier, _yScaleModifier));
		}
		
		// Per-row adjustments are indexed by the row; e.g. row 3 needs at least four entries,
		// otherwise that adjustment is skipped.
		if(CogMapController.Instance.tileOffsets.Count > CurrentTile.y) {
			scaleBehavior.AddToLocalPosition(CogMapController.Instance.tileOffsets[(int)CurrentTile.y]);
		}
		if(CogMapController.Instance.tileScales.Count > CurrentTile.y) {
			scaleBehavior.SetLocalScaleY(scaleBehavior.GetLocalScale().y * CogMapController.Instance.tileScales[(int)CurrentTile.y]);
		}
	}
	
	private void OnUnitEnteredLocation(Dictionary<string, object> notificationData)
	{
		// Every tile receives every unit event; only events whose location matches this tile reach
		// the overridable handlers.
		if((Vector2)notificationData["location"] == currentTile)
		{
			OnUnitEntersTile((CogUnitController)notificationData["unit"]);
		}
	}
	
	private void OnUnitLeftLocation(Dictionary<string, object> notificationData)
	{
		if((Vector2)notificationData["location"] == currentTile)
		{
			OnUnitLeftTile((CogUnitController)notificationData["unit"]);
		}
	}
	
	/// <summary>
	/// The default accepts the unit and does nothing; subclasses override to react.
	/// </summary>
	public virtual bool OnUnitEntersTile(CogUnitController unit)
	{
		return true;
	}
	
	public virtual bool OnUnitLeftTile(CogUnitController unit)
	{
		return true;
	}
	#endregion
	
	#region Update
	protected virtual void UpdateScale()
	{
		Vector3 newScale = CogMapController.Instance.GetScaleForLayer(gameObject.layer, baseScale);
		
		// Tiles in columns 8 and above get a negative X scale, mirroring them horizontally.
		if(currentTile.x > 7) {
			newScale.x = -Mathf.Abs(newScale.x);
		}
		scaleBehavior.SetLocalScale(newScale);
	}
	
	protected virtual void UpdateColor()
	{
		CogCommonController.Instance.UpdateColorAtPosition(sprite, scaleBehavior.GetLocalPosition());
	}
	#endregion
	
	#region Utility
	protected virtual Vector3 GetPositionFromMapForTile(Vector2 tile)
	{
		// Subclasses override this to place the tile using another map entry or an added offset.
		return CogMapController.Instance.GetPositionForEntry(tile, 2);
	}
	#endregion
	
	#region Destroy
	protected override void OnDestroy()
	{
		base.OnDestroy();
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitEnteredLocation", OnUnitEnteredLocation);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitLeftLocation", OnUnitLeftLocation);
	}
	#endregion
}
//! \}
