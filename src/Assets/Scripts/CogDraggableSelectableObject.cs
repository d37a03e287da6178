/*
 * Gives a draggable object the same selection behaviour as selectable cards. A button press plays
 * the selection sound, marks it selected and broadcasts cogDragObjectSelected with SelectedData.
 * Each listening object or card in the same drag area that is not the sender then deselects.
 * Selection tweens the scale modifier read by BaseScale and toggles the highlight. The listener is
 * added in Start and removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogDraggableSelectableObject : CogDraggableObject
{
	/// <summary>
	/// Its CogButton becomes myButton in Awake; defaults to this GameObject when left unassigned.
	/// </summary>
	public GameObject buttonObject;
	
	public GameObject highlightObject;	
	public bool showHighlight = true;

	private bool _selected = false;
	private float _currentScaleModifier = 0f;

	/// <summary>
	/// Same blend as on selectable cards: a modifier of 0 gives baseScale, and 1 gives baseScale ×
	/// selectedEntryBaseScale.
	/// </summary>
	public override float BaseScale
	{
		get { return baseScale * (1f + _currentScaleModifier * (myDragArea.selectedEntryBaseScale - 1f)); }
	}
	
	private Dictionary<string, object> _selectedData = new Dictionary<string, object>();
	public Dictionary<string, object> SelectedData
	{
		get
		{
			// Only the object key is set, so cards receiving this broadcast see no card key and
			// deselect.
			_selectedData["object"] = this;
			
			return _selectedData;
		}
		set
		{
			_selectedData = value;
		}
	}
	
	public void AddSelectedData(string key, object val)
	{
		_selectedData[key] = val;
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		// Activates the highlight but hides it, leaving its visibility to SetSelected.
		if (highlightObject != null)
		{
			highlightObject.SetActive(true);
			CogUtil.SetRecursiveVisible(highlightObject, false);
		}
		
		if (buttonObject == null)
		{
			buttonObject = this.gameObject;
		}

		myButton = buttonObject.GetComponent<CogButton>();
		
		if (_selected)
		{
			SetSelected(true, true, true);
		}
	}
	
	protected override void Start()
	{
		base.Start();
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, 
		                                                                           "cogDragObjectSelected",
	                                                                           OnDragObjectSelected);	
	}
	
	protected override void SetOpacity(float opacity)
	{
		// do nothing
	}
	
	protected override void OnButtonPressed(CogButton source)
	{
		SelectThis();
	}
		
	public void SelectThis()
	{
		SelectThis(false);
	}
	
	public void SelectThis(bool forceUpdate)
	{
		CogSoundController.PlaySound(CogSoundController.Instance.selection);
		SetSelected(true, forceUpdate);
	}
	
	private void OnDragObjectSelected(Dictionary<string, object> notificationData)
	{
		// Inactive objects ignore broadcasts and keep their selection state.
		if (gameObject.activeInHierarchy == false)
		{
			return;
		}
		
		CogDraggableObject obj = null;
		
		if (notificationData.ContainsKey("object"))
		{
			obj = ((CogDraggableObject) notificationData["object"]);
		}
		
		if (notificationData.ContainsKey("card"))
		{
			obj = ((CogDraggableObject) notificationData["card"]);
		}
		
		if (obj == null || obj.myDragArea != myDragArea)
		{
			return;
		}
		
		// Any other sender in the same area, including a card, clears this object's selection.
		bool isCurrentObject = notificationData.ContainsKey("object") && (CogDraggableSelectableObject)notificationData["object"] == this;
		
		if (isCurrentObject == false)
		{
			SetSelected(false, false, true);
		}
	}
	
	protected void SetSelected(bool selected, bool forceUpdate = false, bool dispatchEvent = true)
	{
		// Returns early when nothing would change, unless forceUpdate is set.
		if (forceUpdate == false && selected == _selected)
		{
			return;
		}

		_selected = selected;
		
		if (_selected == true && dispatchEvent == true)
		{
			CogNotificationController.Instance.SendNotification("cogDragObjectSelected", SelectedData);
		}
		
		// Restarts the tween from the current modifier toward 1 or 0 over the area's
		// selectedTweenLength; it is skipped while inactive.
		StopAllCoroutines();
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(CogUtil.TweenFloat(SetScaleModifier, _currentScaleModifier, (_selected) ? 1 : 0, myDragArea.selectedTweenLength, 0));
		}
		
		if (showHighlight == true && highlightObject != null)
		{
			CogUtil.SetRecursiveVisible(highlightObject, _selected);
		}
	}
	
	public void SetScaleModifier(float input)
	{
		_currentScaleModifier = input;
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();	
		
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDragObjectSelected", OnDragObjectSelected);
	}

}
