/*
 * Base list that stacks instantiated copies of ButtonObject downward under this transform and
 * tracks them in _buttons.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogChatListController : CogMonoBehaviour 
{
	protected List<GameObject> _buttons = new List<GameObject>();
	public GameObject ButtonObject;
	public float YOffsetPerRow = 100f;
	protected float _currentYPosition;
	
	protected CogScrollPanel _scrollPanel;
	
	protected override void Awake ()
	{
		base.Awake ();
		_scrollPanel = GetComponent<CogScrollPanel>();
	}

	protected override void Start ()
	{
		base.Start ();
		
	}
	
	/// <summary>
	/// Places each item at the running Y, then moves it down one row; with the default 100, the
	/// first three items sit at 0, -100 and -200.
	/// </summary>
	protected virtual GameObject AddListItem(CogChatRoom room)
	{
		GameObject newObj = (GameObject)GameObject.Instantiate(ButtonObject);
	
		CogScaleTransformBehavior scaler = newObj.GetComponent<CogScaleTransformBehavior>();
		scaler.SetLocalPositionY(_currentYPosition);
		_currentYPosition -= YOffsetPerRow;
		scaler.SetParent(this.transform);
		
		_buttons.Add(newObj);
		
		return newObj;
	}
	
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		
	}
}
