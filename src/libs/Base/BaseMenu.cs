/*
 * Base for menu behaviours: holds single- and double-press tuning fields and, at Start, finds the
 * camera the menu is viewed through.
 */
using UnityEngine;

public abstract class BaseMenu : MonoBehaviour
{	
    protected bool unhandledPress = false;
	private Camera _viewCamera;

    public bool useSinglePressLimits = false;
	public float singlePressDistanceLimit = 50f;
	public float singlePressTimeLimit = 1f;
	protected Vector2 singlePressPreviousPosition = Vector2.zero;
	protected bool trackingSinglePress = false;
	protected float singlePressMoved = 0f;
	protected float singlePressStartTime = 0f;

	/// <summary>
	/// Static, so one window applies to all menus.
	/// </summary>
	protected static float doublePressWindow = 0.5f;
	
	protected void Start()
	{
		if (_viewCamera == null)
		{
			Transform tempTransform = transform;
			// Climbs the parents until a transform with a camera is found or the root is passed;
			// otherwise falls back to the tk2dCamera main camera, then Camera.main.
			while((tempTransform && tempTransform.camera == null) == true)
			{
				tempTransform = tempTransform.parent;
			}
			if((tempTransform && tempTransform.camera != null) == true)
			{
				_viewCamera = tempTransform.camera;
			}
			if(_viewCamera == null && tk2dCamera.inst)
			{
				_viewCamera = tk2dCamera.inst.mainCamera;
			}
			if(_viewCamera == null)
			{
				_viewCamera = Camera.main;
			}
		}
	}
}
