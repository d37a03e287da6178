// Stand-in for 2D Toolkit's tk2dCamera: the last one awoken, with the Camera of its object.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	public static tk2dCamera inst;

	public Camera mainCamera
	{
		get { return GetComponent<Camera>(); }
	}

	private void Awake()
	{
		inst = this;
	}
}
