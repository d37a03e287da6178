/*
 * Makes a draggable card selectable. Pressing it, or a SELECT_DRAGGABLE_CARD_INSTANCE notification
 * that names its card instance, marks it selected. A press also plays the selection sound.
 * Selecting broadcasts cogDragObjectSelected with SelectedData, and each listening card or object
 * in the same drag area that is not the sender deselects itself. Selection tweens a 0-to-1 scale
 * modifier that BaseScale reads, and it toggles the highlight child. Listeners are added in Start
 * and removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class CogDraggableSelectableCard : CogDraggableCard
{
	public GameObject highlightObject;
	
	public bool showHighlight = true;
	
	private bool _selected = false;
	private float _currentScaleModifier = 0f;
	
	/// <summary>
	/// Blends from baseScale toward baseScale × selectedEntryBaseScale as the modifier goes from 0
	/// to 1. For example, baseScale 2, selectedEntryBaseScale 1.5 and modifier 0.5 give 2 × (1 +
	/// 0.5 × 0.5) = 2.5.
	/// </summary>
	public override float BaseScale
	{
		get { return baseScale * (1f + _currentScaleModifier * (myDragArea.selectedEntryBaseScale - 1f)); }
	}
	
	/// <summary>
	/// Null when the GameObject has no CogUnitCardGUIController.
	/// </summary>
	public CogCardInstance MyInstance
	{
		get
		{
			CogUnitCardGUIController controller = gameObject.GetComponent<CogUnitCardGUIController>();
			if (controller != null)
			{
				return controller.CardInstance;
			}
			
			return null;
		}
	}
	
	private Dictionary<string, object> _selectedData = new Dictionary<string, object>();
	public Dictionary<string, object> SelectedData
	{
		// Writes the card and cardInstance keys on every read, so they are present even after the
		// setter replaces the dictionary; receivers use the card key to tell which card sent the
		// broadcast.
		get
		{
			_selectedData["card"] = this;
			_selectedData["cardInstance"] = MyInstance;
			
			return _selectedData;
		}
		set
		{
			_selectedData = value;
		}
	}
	
	public void AddSelectedData(string key, System.Object val)
	{
		_selectedData[key] = val;
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		// Keeps the SelectedCard child active but hidden, so SetSelected only has to switch its
		// visibility.
		Transform test = CogTransform.FindChild("CardContent").FindChild("SelectedCard");
		if (test != null)
		{
			highlightObject = test.gameObject;
			highlightObject.SetActive(true);
			
			CogUtil.SetRecursiveVisible(highlightObject, false);
		}
	}
	
	protected override void Start()
	{
		base.Start();
		// Both registrations use this card as responder, which is how OnDestroy removes them
		// again.
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, 
		                                                                           "SELECT_DRAGGABLE_CARD_INSTANCE",
	                                                                           OnSelectInstance);
	                                                                           
	   CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,
	                                                                              "cogDragObjectSelected",
	                                                                              OnDragObjectSelected);
	                                                                               
	}
	
	protected override void OnSinglePressed(CogButton source)
	{
		SelectThis();
	}
	
	/// <summary>
	/// Selects this card when the notification's instance equals its own and deselects it
	/// otherwise, without the sound that SelectThis plays; selecting still broadcasts
	/// cogDragObjectSelected.
	/// </summary>
	public void OnSelectInstance(Dictionary<string, object> notificationData)
	{
		SetSelected((CogCardInstance)notificationData["instance"] == MyInstance, false, true);
	}
	
	public void SelectThis()
	{
		SelectThis(false, true);
	}
	
	public void SelectThis(bool forceUpdate, bool dispatchEvent)
	{
		CogSoundController.PlaySound(CogSoundController.Instance.selection);
		SetSelected(true, forceUpdate, dispatchEvent);
	}
	
	public void OnDragObjectSelected(Dictionary<string, object> notificationData)
	{
		// Inactive cards ignore broadcasts and keep whatever selection state they had.
		if (gameObject.activeInHierarchy == false)
		{
			return;
		}
		
		CogDraggableObject obj = null;
		
		if (notificationData.ContainsKey("object"))
		{
			obj = ((CogDraggableObject) notificationData["object"]);
		}
		
		// A card key overrides an object key when both are present.
		if (notificationData.ContainsKey("card"))
		{
			obj = ((CogDraggableObject) notificationData["card"]);
		}
		
		// Only selections made in this card's own drag area matter.
		if (obj == null || obj.myDragArea != myDragArea)
		{
			return;
		}
		
		// Deselects on any other sender, including selectable objects, whose data carries an
		// object key but no card key.
		bool isCurrentCard = notificationData.ContainsKey("card") && (CogDraggableSelectableCard)notificationData["card"] == this;
		
		if (isCurrentCard == false)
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
		
		// Cancels a running tween first so two tweens never write the modifier at once. The new
		// tween starts from the current value, so a reversal mid-tween continues smoothly.
		// Inactive cards get no tween, leaving the modifier where it was.
		StopAllCoroutines();
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(CogUtil.TweenFloat(SetScaleModifier, _currentScaleModifier, (_selected) ? 1 : 0, myDragArea.selectedTweenLength, 0));
		}
		
		if (showHighlight && highlightObject != null)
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
		
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, 
		                                                                              "SELECT_DRAGGABLE_CARD_INSTANCE", 
	                                                                               OnSelectInstance);
                                                                           
	   CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, 
	                                                                                 "cogDragObjectSelected", 
	                                                                                 OnDragObjectSelected);
	}
}
