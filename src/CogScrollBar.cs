/*
 * Drives a horizontal scrollbar for a sibling drag area. Awake finds the parent's "DragArea" child
 * and this object's "Indicator" and "Bar" children, and hooks the indicator's button-down event.
 * Each frame, Update shows or hides the bar depending on how many entries the drag area's active
 * group holds. While the indicator is dragged, the mouse X is turned into an offset that moves the
 * drag area's children. Otherwise the indicator is placed according to the first entry's position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CogScrollBar : CogMonoBehaviour
{
	/// <summary>
	/// Full travel of the indicator in local units; it moves between -barWidth/2 and +barWidth/2.
	/// </summary>
	public float barWidth = 1960;
	
	CogDragArea myDragArea = null;
	CogScaleTransformBehavior indicatorScaleBehavior = null;
	CogButton indicatorButton = null;
	/// <summary>
	/// Set by the indicator's button-down event and cleared once the left mouse button is no longer
	/// held, so a drag continues even if the cursor leaves the indicator.
	/// </summary>
	bool dragging = false;
	private GameObject _barObject;
	
	protected override void Awake ()
	{
		base.Awake ();
		       
		Transform dragArea = CogTransform.parent.FindChild("DragArea");
		if (dragArea != null) {
			myDragArea = dragArea.GetComponent<CogDragArea>();
		}
		else {
			Debug.LogWarning("Scrollbar could not find drag area! "+CogTransform.name);
		}
		// Both lookups assume an "Indicator" child exists with both components on it.
		indicatorScaleBehavior = CogTransform.FindChild("Indicator").GetComponent<CogScaleTransformBehavior>();
		indicatorButton = CogTransform.FindChild("Indicator").GetComponent<CogButton>();
		indicatorButton.ButtonDownEvent += OnButtonDown;
		_barObject = CogTransform.FindChild("Bar").gameObject;
	}
	
	protected override void Update ()
	{
		base.Update();
		
		if (myDragArea == null) {
			return;
		}
		
		List<CogDraggableObject> visibleGroup = myDragArea.GetObjectsForActiveGroup();
		// Hides the bar when every entry fits; for example, lastVisibleEntry 4 means five entries
		// fit, so a group of five or fewer hides it.
		if (visibleGroup.Count <= myDragArea.lastVisibleEntry + 1) {
			HideBar();
		}
		else {
			ShowBar();
		}
		if (visibleGroup.Count <= 1) {
			//scrollbar is at the center
			indicatorScaleBehavior.SetLocalPositionX(0);
			dragging = false;
			return;
		}		
		// Offsets measured in entries: min is how far the first entry sits before zero, and max is
		// how far the last entry reaches past the last visible slot.
		float minChildPosition = -visibleGroup[0].currentEntry;
		float maxChildPosition = visibleGroup[visibleGroup.Count-1].currentEntry - myDragArea.lastVisibleEntry;
		
		if (!Input.GetMouseButton(0)) {
			dragging = false;
		}
		if (dragging) {
			indicatorScaleBehavior.SetPositionX(Input.mousePosition.x);
			
			//clamp the indicator X position between the full width of the bar
			Vector3 indicatorPosition = indicatorScaleBehavior.GetLocalPosition();
			indicatorPosition.x = Mathf.Clamp (indicatorPosition.x, -0.5f*barWidth, 0.5f*barWidth);
			indicatorScaleBehavior.SetLocalPosition (indicatorPosition);
			
			//0,0 to 1,1
			float normalizedIndicatorPosition = indicatorPosition.x / barWidth + 0.5f;
			float modifiedPosition = normalizedIndicatorPosition * (maxChildPosition + minChildPosition);
			
			// With min 0 and max 6, a value of 0.75 gives 4.5, so the children move by -4.5
			// entries.
			float movedByAmount = minChildPosition - modifiedPosition;
			myDragArea.MoveChildrenByAmount (movedByAmount);
			// Runs after the move so the drag area recomputes its children's positions.
			myDragArea.InvalidateAllChildrenPositions();
		}
		else {
			//base the x position off of the minChildPosition
			float normalizedAmount = Mathf.Clamp01(minChildPosition/(maxChildPosition + minChildPosition));
			indicatorScaleBehavior.SetLocalPositionX(barWidth*(normalizedAmount - 0.5f));
		}
	}
	
	private void HideBar ()
	{
		// The activeInHierarchy checks mean SetActive is only called when the state actually
		// changes.
		if (_barObject != null && _barObject.activeInHierarchy) {
			_barObject.SetActive(false);
		}
		if (indicatorScaleBehavior != null && indicatorScaleBehavior.gameObject.activeInHierarchy) {
			indicatorScaleBehavior.gameObject.SetActive(false);
		}
	}
	private void ShowBar ()
	{
		if (_barObject != null && !_barObject.activeInHierarchy) {
			_barObject.SetActive(true);
		}
		if (indicatorScaleBehavior != null && !indicatorScaleBehavior.gameObject.activeInHierarchy) {
			indicatorScaleBehavior.gameObject.SetActive(true);
		}
	}
	
	
	protected void OnButtonDown (CogButton myButton)
	{
		dragging = true;
	}
}
