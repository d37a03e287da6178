using UnityEngine;

/// <summary>
/// Base class for any MonoBehaviour used -- provides cached transform and more Init methods
/// </summary>
public class CogMonoBehaviour : MonoBehaviour
{
	protected bool _isAwake;
	protected bool _quitting;

	/// <summary>
	/// This is the ONLY access point to the Transform.  This base class pattern uses a cached Transform to
	/// prevent excessive lookups and memory consumption.
	/// </summary>
	public Transform CogTransform
	{
		get
		{
			if(_cogTransform == null)
				_cogTransform = transform;
			
			return _cogTransform;
		}
	}

	public CogScaleTransformBehavior scaleBehavior
	{
		get
		{
			if(_scaleBehavior == null)
				_scaleBehavior = CogTransform.GetComponent<CogScaleTransformBehavior>();
			
			return _scaleBehavior;
		}
	}

	public bool IsAwake()
	{
		return _isAwake;
	}

	#region Unity MonoBehavior Methods

	protected virtual void Awake()
	{
		_isAwake = true;
	}

	protected virtual void OnEnable()
	{
	}

	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
	}

	protected virtual void OnDestroy()
	{
		try
		{
			CogNotificationController.Instance.RemoveAll(this);
			StopAllCoroutines();
		}
		catch(System.Exception e)
		{
			Debug.LogError("Error destroying CogMonoBehavior: " + e.Message);
		}
	}

	#endregion

	#region Convenience Methods

	public void DestroyObject()
	{
		GameObject.Destroy(gameObject);
	}

	public void DisableObject()
	{
		gameObject.SetActive(false);
	}

	protected virtual void OnApplicationQuit()
	{
		_quitting = true;
	}

	#endregion

	#region Internal Variables

	private Transform _cogTransform;
	private CogScaleTransformBehavior _scaleBehavior;

	#endregion
}
