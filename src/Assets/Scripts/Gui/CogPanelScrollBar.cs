/*
 * Drives a vertical scroll bar for a CogScrollPanel that is a sibling found by name under the same
 * parent. Each frame it shows or hides the bar according to CanScroll. While the indicator is
 * being dragged, the indicator's clamped position is turned into a scroll position. Otherwise the
 * panel's current position is turned back into an indicator position. Dragging begins on the
 * indicator button's down event and ends when mouse button 0 is released.
 */
using UnityEngine;

public class CogPanelScrollBar : CogMonoBehaviour {
	/// <summary>
	/// Name of the sibling object that holds the CogScrollPanel; if it is missing, Update does
	/// nothing.
	/// </summary>
	public string ScrollPanelObject = "BattleLogList";
	/// <summary>
	/// Track length in local units; the indicator's local y stays within plus or minus half of it.
	/// </summary>
	public float barHeight = 1960f;
	
	private CogScrollPanel _myScrollPanel = null;
	
	private CogScaleTransformBehavior indicatorScaleBehavior;
	private CogButton indicatorButton;

	private GameObject _barObject;
	
	private bool dragging = false;
	
	protected override void Awake() {
		base.Awake();
		Transform t = CogTransform.parent.FindChild(ScrollPanelObject);
		if ( t != null){
			_myScrollPanel = t.GetComponent<CogScrollPanel>();
		} else {
			Debug.LogWarning("Scrollbar could not find drag area! "+CogTransform.name);
		}
		
		indicatorScaleBehavior = CogTransform.FindChild("Indicator").GetComponent<CogScaleTransformBehavior>();
		indicatorButton = CogTransform.FindChild("Indicator").GetComponent<CogButton>();
		indicatorButton.ButtonDownEvent += OnButtonDown;
		
		if (CogTransform != null && CogTransform.FindChild("Bar") != null) {
			_barObject = CogTransform.FindChild("Bar").gameObject;
		}
	}
	
	protected override void Update () {
		base.Update();
		
		if (_myScrollPanel == null) {
			return;
		}
		
		if (!_myScrollPanel.CanScroll) {
			HideBar();
		} else {
			ShowBar();
		}
		
		// Ends dragging once the mouse button is released, wherever the release happens.
		if(Input.GetMouseButton(0) == false) {
			dragging = false;
		}
		
		if(dragging) {
			indicatorScaleBehavior.SetPositionY(Input.mousePosition.y);

			Vector3 temp = indicatorScaleBehavior.GetLocalPosition();
			temp.y = Mathf.Clamp(temp.y, -0.5f * barHeight, 0.5f * barHeight);
			indicatorScaleBehavior.SetLocalPosition(temp);

			// The top of the track maps to 0 (MinPositionY) and the bottom maps to 1. Example:
			// barHeight 1960 and indicator y 490 give 1 - (490 + 980) / 1960 = 0.25.
			float percent = 1.0f - (indicatorScaleBehavior.localPosition.y + (0.5f * barHeight)) / barHeight;
			percent = Mathf.Clamp(percent, 0.0f, 1.0f);
			
			float displacement = (_myScrollPanel.MaxPositionY - _myScrollPanel.MinPositionY) * percent + _myScrollPanel.MinPositionY;
			
			// MoveByAmount takes a relative amount, so the gap from the current position is
			// passed.
			float moveBy = displacement - _myScrollPanel.CurrentPosition;
			_myScrollPanel.MoveByAmount(moveBy);
			
		} else {
			// update the indicator position
			float percent = 1f;
			// When the content fits the view, percent stays 1 and the indicator sits at the bottom
			// of the track.
			if (_myScrollPanel.ContentHeight >= _myScrollPanel.ViewableAreaDimensions.y) {
				percent = (_myScrollPanel.CurrentPosition - _myScrollPanel.MinPositionY) / (_myScrollPanel.MaxPositionY - _myScrollPanel.MinPositionY);
			}

			percent = Mathf.Clamp(percent, 0.0f, 1.0f);
			// This is the inverse of the drag mapping: percent 0.25 gives y = -(1960 × -0.25) =
			// 490.
			indicatorScaleBehavior.SetLocalPositionY((-1)*(barHeight * (percent - 0.5f)));

		}
		
	}
	
	private void HideBar() {
		// The active checks avoid calling SetActive every frame when the state is already right.
		if (_barObject != null && _barObject.activeInHierarchy) {
			_barObject.SetActive(false);
		}
		if (indicatorScaleBehavior != null && indicatorScaleBehavior.gameObject.activeInHierarchy) {
			indicatorScaleBehavior.gameObject.SetActive(false);
		}
	}
	
	private void ShowBar() {
		if (_barObject != null && !_barObject.activeInHierarchy) {
			_barObject.SetActive(true);
		}
		if (indicatorScaleBehavior != null && !indicatorScaleBehavior.gameObject.activeInHierarchy) {
			indicatorScaleBehavior.gameObject.SetActive(true);
		}
	}
	
	protected void OnButtonDown(CogButton myButton) {
		// A drag can only begin when the content is taller than the viewable area.
		if(_myScrollPanel.ContentHeight > _myScrollPanel.ViewableAreaDimensions.y) {
			dragging = true;
		}
	}
}
