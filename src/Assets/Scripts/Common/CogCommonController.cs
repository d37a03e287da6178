/*
 * Holds shared game-wide settings: the depth values for map layers, the target frame rate, the
 * screen-based scale factor with the map width derived from it, and map display switches. Its one
 * instance sets the frame rate when created and tints sprites and bone animations by a factor from
 * the map controller for the vertical position.
 */
using System;
using UnityEngine;
using SmoothMoves;
 
public class CogCommonController
{
	/// <summary>
	/// MapBackRows and MapSides share the value 2000, so they map to the same depth.
	/// </summary>
	public enum cogMapLayers {
		Background = 2500,
		MapBackRows = 2000,
		MapSides = 2000,
		MapSideObjects = 1500,
		Map = 1000,
		Projection = 0,
		UI = -1,
		Overlay = -900,
		Camera = -1000,
	}
	
	public enum RelativeLayer {
		Front,
		Back
	}
	
	/// <summary>
	/// Depth distance between map rows and the extra offset per tile.
	/// </summary>
	public const float zSpacePerRow = 10;
	public const float tileZOffset = 1;
	
	private static CogCommonController instance;
	
	public const string cogUnitActionNewMove = "cogUnitActionNewMove";
	public const string cogUnitActionContinueMove = "cogUnitActionContinueMove";
	public const string cogUnitActionAttack = "cogUnitActionAttack";
	public const string cogUnitActionInteract = "cogUnitActionInteract";
	
	/// <summary>
	/// Guards instance creation in Instance.
	/// </summary>
	private static System.Object lockObject = new System.Object();

	/// <summary>
	/// The constructor assigns instance itself and applies the frame rate, so the first Instance
	/// access is what sets Application.targetFrameRate.
	/// </summary>
	private CogCommonController()
	{		
		instance = this;
		SetTargetFPS();
	}
	
	public const float cogFramesPerSecond = 60f;
	/// <summary>
	/// One sixtieth of a second, about 0.0167.
	/// </summary>
	public const float SecondsPerFrame = 1f / cogFramesPerSecond;
	
	/// <summary>
	/// Uses the larger of the height ratio to 1536 and the width ratio to 2400; e.g. a 1024x768
	/// screen gives max(0.5, 0.427) = 0.5 and a map width of 1024.
	/// </summary>
	public static float deviceScale = Mathf.Max(Screen.height / 1536f, Screen.width / 2400f);
	public static Vector2 assignedDeviceResolution = new Vector2(Screen.width, Screen.height);
	public static float mapImagesWidth = 2048 * deviceScale;
	public static bool scaleTransforms = false;
	
	public static bool scaleMapRows = true;
	public static bool colorMapRows = true;
	public static bool showMapExtras = true;
	public static bool showMapSideRows = true;
	public static bool showMapSideObjects = true;
	public static bool showMapBackObjects = true;
	
	public static CogConstants.Faction selectedDeckFaction = CogConstants.Faction.None;
		
	public static CogCommonController Instance
	{
		get
		{
			if(instance == null)
			{
				lock(lockObject)
				{
					instance = new CogCommonController();
					// Recomputes the screen values if the scale read from the screen was zero.
					if(deviceScale == 0) RefreshDevice();
				}
				
			}
			return instance;
		}
	}
	
	/// <summary>
	/// Recomputes scale, resolution and map width together from the current screen, so these three
	/// stay consistent.
	/// </summary>
	public static void RefreshDevice() {
		deviceScale = Mathf.Max(Screen.height / 1536f, Screen.width / 2400f);
		assignedDeviceResolution = new Vector2(Screen.width, Screen.height);
		mapImagesWidth = 2048 * deviceScale;
	}
	
	public static bool DeviceHasSmallScreen() {
        return false;
	}
	
	public void SetTargetFPS() {
		Application.targetFrameRate = (int)cogFramesPerSecond;
	}
	
	Color _defaultColor = new Color(1,1,1);
	
	public void UpdateColorAtPosition(tk2dBaseSprite sprite, Vector2 position) {
		UpdateColorAtPosition(sprite, _defaultColor, position);
	}
	
	/// <summary>
	/// Scales red, green and blue by the map's factor for the y position and keeps alpha; the
	/// colour is only assigned when it changes.
	/// </summary>
	public void UpdateColorAtPosition(tk2dBaseSprite sprite, Color color, Vector2 position) {
		if(sprite == null) return;
		
		float depth = CogMapController.Instance.GetColorAtPosition(position.y);
		Color newColor = new Color(depth*color.r,depth*color.g,depth*color.b,color.a);
		if(newColor != sprite.color) {
			sprite.color = newColor;
		}
	}
	
	public void UpdateColorAtPosition(BoneAnimation animation, Vector2 position) {
		// Passes the animation's current mesh colour, so repeated calls multiply the factor onto
		// an already tinted colour.
		UpdateColorAtPosition(animation, animation.mMeshColor, position);
	}
	
	public void UpdateColorAtPosition(BoneAnimation animation, Color color,  Vector2 position) {
		float depth = CogMapController.Instance.GetColorAtPosition(position.y);
		Color newColor = new Color(depth*color.r,depth*color.g,depth*color.b,color.a);
		if(newColor != animation.mMeshColor) {
			animation.SetMeshColor(newColor);
		}
	}
}
