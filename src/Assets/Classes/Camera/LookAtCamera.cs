/*
 * Each frame, the camera is rebuilt from the pose captured in Start, using the map controller's
 * movement and zoom. MoveCamera adds each frame's movement into a running 2D position, while
 * ZoomCamera replaces the zoom level outright. Both then call UpdateCamera, which works out the
 * field of view, the position and an orbit around the target from those values alone.
 */
using UnityEngine;

namespace CogCamera
{
public class LookAtCamera : CogMonoBehaviour
{


	//fov variables
	float currentZoom= 0;
	protected float initialFov;
	public float FOVAllowedToAdd=-2f;

	// rotational variables
	public float CameraRotationOffset= -2f;
	public float DegreesAllowedToRotate = 20f;

	//positional variables
	private Vector2 currentPosition = Vector2.zero;
	protected Vector3 initialPosition, initialRotation;
	public Transform target;
	
	
	// Use this for initialization
	protected override void Start() 
	{
		base.Start();
		
      initialFov = camera.fieldOfView;
      initialPosition = transform.position;
      initialRotation = transform.eulerAngles;
    
	}
	
	// Update is called once per frame
	protected override void Update() 
	{
		base.Update();
      MoveCamera(CogMapController.Instance.movementAmount);
      ZoomCamera(CogMapController.Instance.currentZoom);
	}

/// <summary>
/// Moves the camera.
/// </summary>
/// <param name="amount">Amount.</param>
	protected void MoveCamera(Vector2 amount)
	{
	  currentPosition.x+= amount.x;
	  currentPosition.y += amount.y;
	  UpdateCamera();
	}
	
	protected void ZoomCamera(float total)
	{
		currentZoom = total;
		UpdateCamera();
	}
	
	protected void UpdateCamera()
	{
		// Resetting to the stored pose first keeps rotations from piling up across frames.
		transform.position = initialPosition;
		transform.rotation = Quaternion.Euler(initialRotation);
		
		// With initialFov 60 and y at 1, fov becomes 60 + (-2 × 1) = 58.
		float fov = initialFov+FOVAllowedToAdd*currentPosition.y;
		float rotationAmount = DegreesAllowedToRotate*currentPosition.y;
		float cameraOffset = CameraRotationOffset*currentPosition.y;
		
		// At zero or negative zoom the camera stays at its initial position.
		if(currentZoom >0)
		{
			fov-=7*currentZoom;
			float xAmount = currentZoom*600*currentPosition.x;
			float yAmount = currentZoom*(-250 *(1-(currentPosition.y)));
			float zAmount= currentZoom*(550*currentPosition.y);

			// X is set outright, not added to the initial x: zoom 1 and x 0.5 give 300, and y 0.5
			// gives yAmount -125 and zAmount 275.
			transform.position = new Vector3(xAmount, transform.position.y + yAmount, transform.position.z + zAmount);
		}
		
		camera.fieldOfView = fov;
        // target must be assigned, or reading its position throws.
        transform.RotateAround(target.position, Vector3.right, rotationAmount);
		transform.Rotate(Vector3.right, cameraOffset);
	}
}
}
