/*
 * StartShake records the target's local position and angles, then Update jitters it each frame on
 * x, y and z-rotation within the current intensities. Each frame the intensities shrink by their
 * decay values, never below zero. After ShakeDuration, StopShake restores the recorded pose and
 * destroys the component. When PreventMapMovement is set, a map movement stopper is added at the
 * start and removed at the stop, so the two calls come in pairs.
 */
using UnityEngine;

/// <summary>
/// Shakes a transform (a unit, or the camera for a map shake) with decaying intensity, then puts it back and removes itself.
/// </summary>
public class CogShakeBehavior : CogMonoBehaviour
{
	public float ShakeMoveDecay;
	public float ShakeRotationDecay;
	public float ShakeMoveIntensity;
	public float ShakeRotationIntensity;
	public float ShakeDuration;

	public bool PreventMapMovement;

	private Transform _target;
	private Vector3 _startPosition;
	private Vector3 _startAngles;
	private float _moveIntensity;
	private float _rotationIntensity;

	public void StartShake(Transform target)
	{
		_target = target;
		_startPosition = target.localPosition;
		_startAngles = target.localEulerAngles;
		_moveIntensity = ShakeMoveIntensity;
		_rotationIntensity = ShakeRotationIntensity;

		if (PreventMapMovement)
		{
			CogMapController.Instance.AddedMovementStopper();
		}
		Invoke("StopShake", ShakeDuration);
	}

	protected override void Update()
	{
		base.Update();
		if (_target == null)
		{
			return;
		}

		_target.localPosition = _startPosition + new Vector3(Random.Range(-_moveIntensity, _moveIntensity), Random.Range(-_moveIntensity, _moveIntensity), 0);
		_target.localEulerAngles = _startAngles + new Vector3(0, 0, Random.Range(-_rotationIntensity, _rotationIntensity));
		// Decay is applied per frame, not per second. An intensity of 0.5 with a decay of 0.1
		// reaches zero after five frames.
		_moveIntensity = Mathf.Max(0, _moveIntensity - ShakeMoveDecay);
		_rotationIntensity = Mathf.Max(0, _rotationIntensity - ShakeRotationDecay);
	}

	private void StopShake()
	{
		_target.localPosition = _startPosition;
		_target.localEulerAngles = _startAngles;
		_target = null;

		if (PreventMapMovement)
		{
			CogMapController.Instance.RemovedMovementStopper();
		}
		Destroy(this);
	}
}
