/*
 * Debug-draws and hit-tests a registered set of CogButton objects against the mouse, and exposes
 * one shared instance. Buttons join and leave the list through AddButton and RemoveButton. Every
 * Update projects the mouse to a world point, sets each button's MouseIsOver and stores the
 * front-most hit as Active. When debug is on, OnGUI tints each button's collider bounds in screen
 * space as idle, hover or active, and moves a marker sphere to the projected mouse point. Start
 * must resolve _viewCamera before Update or OnGUI run, since both project through it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogGuiController : CogMonoBehaviour{

	private static CogGuiController _instance;

	/// <summary>
	/// Set in Awake, so it holds whichever controller woke last and is null until one has.
	/// </summary>
	public static CogGuiController Instance {
		get {
			return _instance;
		}
	}
	
	private GameObject obj;
	private static Texture2D textureToDisplay;
	private static GUIStyle style;
	
	protected Camera _viewCamera;
	
	private CogButton _active;

	public CogButton Active {
		get {
			return _active;
		}
	}
	
	private List<CogButton> _buttons = new List<CogButton>();

	private static Color IDLE = new Color(0f, 0f, 1f, 0.2f);
	private static Color OVER = new Color(0f, 1f, 1f, 0.2f);
	private static Color HIT = new Color( 1f, 0f, 0f, 0.2f );

	public bool debug = false;
	
	public void OnGUI(){

		if (!this.debug){
			return;
		}

		string text = string.Empty;
		
		// One 1x1 texture and style are created on first use and shared by all controllers,
		// because both fields are static.
		if (textureToDisplay == null){
			textureToDisplay = new Texture2D (1, 1);
			textureToDisplay.wrapMode = TextureWrapMode.Repeat;
			style = new GUIStyle();
			style.normal.background = textureToDisplay;
		}

		int nullButtonCount = 0;		
		foreach (CogButton button in _buttons) {

			if (button == null){
				nullButtonCount ++;
				continue;
			}
			
			Color color = button.MouseIsOver ? OVER : IDLE;
			if (this.Active == button){
				color = HIT;	
			}

			// SetPixel changes only the CPU copy and Apply uploads it, so the label drawn next
			// takes this button's tint.
			textureToDisplay.SetPixel(0, 0, color);
			textureToDisplay.Apply();
			
			Rect clickArea = ToScreenSpace(button.collider.bounds, _viewCamera);
			GUI.Label( clickArea, GUIContent.none, style);
		
		}
		
		// Shows the total number of entries and how many of them are null or destroyed, e.g. "(5)
		// - 1".
		text = string.Format("({0}) - {1}", _buttons.Count, nullButtonCount);
	
		if (obj == null) {
			obj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			obj.transform.localScale = new Vector3(20,20,20);
			obj.GetComponent<Collider>().enabled = false;
		}
		
		Vector3 worldspace = ToWorldSpace( Input.mousePosition, _viewCamera);
		obj.transform.position = worldspace;
		

		GUI.Label( new Rect(10, 10, 300, 100), text);
		
	}

	protected override void Awake (){
		_instance = this;
		
		base.Awake();
	}
	
	protected override void Start (){
		base.Start();
		
	
		if (_viewCamera == null) {
			Transform t;
			// Walks up from this object through its parents until one carries a camera; the tk2d
			// main camera and then Camera.main are the fallbacks.
			for (t = transform; t && !t.camera; t = t.parent) { }
			if (t && t.camera) { _viewCamera = t.camera; }
			if (_viewCamera == null && tk2dCamera.inst) _viewCamera = tk2dCamera.inst.mainCamera;
			if (_viewCamera == null) { _viewCamera = Camera.main; }
		}
	}

	public void AddButton(CogButton button){
		this._buttons.Add(button);
	}
	
	public void RemoveButton(CogButton button){
		
		if (this._buttons.Count == 0){
			return;
		}
		
		if (this._buttons == null){
			return;
		}
		
		if (!this._buttons.Contains(button)){
			return;
		}
		
		this._buttons.Remove(button);
	}
	
	protected override void Update(){
		
		// Passing true makes the scan also write MouseIsOver on every button.
		this._active = GetActiveButtonAt(this.GetWorldspaceMouse(), true);

	}
	
	public Vector3 GetWorldspaceMouse(){
		return ToWorldSpace( Input.mousePosition, _viewCamera);
	}

	public CogButton GetActiveButtonAt(Vector3 worldspace, bool write){
		
		// Among buttons under the point, the one whose bounds have the smallest max z wins: with
		// maxima of 5 and 2, the button at 2 becomes active.
		float minZ = float.MaxValue;
		CogButton activeButton = null;
				
		foreach (CogButton button in _buttons) {

			if (button == null){
				continue;
			}
			
			bool isOver = IsPointOver (worldspace, button);
			
			if (write){
				button.MouseIsOver = isOver;
			}
			
			if (isOver) {
				if (minZ > button.collider.bounds.max.z){
					activeButton = button;
					minZ = button.collider.bounds.max.z;
				}
			}
		}
		
		return activeButton;
	}

	public bool IsPointOver(Vector3 worldspace, CogButton button){
		// Tests x and y only, with inclusive edges; z is ignored here and matters only when
		// GetActiveButtonAt picks between hits.
		Bounds r = button.collider.bounds;
		if (r.min.x <= worldspace.x){
			if (worldspace.x <= r.max.x){
				if (r.min.y <= worldspace.y){
					if (worldspace.y <= r.max.y){
						return true;	
					}
				}		
			}
		}
		return false;
	}
	
	public static Rect ToScreenSpace(Bounds bounds, Camera camera){
		Vector3 p1 = camera.WorldToScreenPoint( new Vector3(bounds.min.x, bounds.max.y, 0f) );
		Vector3 p2 = camera.WorldToScreenPoint( new Vector3(bounds.max.x, bounds.min.y, 0f) );
		// Screen points have y up but GUI rects have y down, so the top edge is flipped: on a
		// 600-high screen, a top at screen y 500 becomes rect y 100, and the height is top minus
		// bottom.
		return new Rect( 
		                p1.x, 
		                Screen.height - p1.y, 
		                p2.x - p1.x, 
		                p1.y - p2.y
		                );
	}
	
	public static Vector3 ToWorldSpace(Vector3 point, Camera camera){
		
		// Depth is a third of the far clip plane, so every mouse point lands on that plane; with
		// farClipPlane 300 it sits 100 units in front of the camera.
		Vector3 results = camera.ScreenToWorldPoint( new Vector3(point.x, point.y, camera.farClipPlane / 3) );
		
		return results;	
	}	
}
