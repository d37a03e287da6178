/*
 * Places one entry of a drag area, easing it toward the position its fractional entry index maps
 * to and fading or shrinking it outside the area's visible band, and lets a press-and-drag lift it
 * into a drag-and-drop that follows the mouse. Update only runs the drag-and-drop state machine;
 * UpdatePosition, which does the easing, fade and scale, is not called here and must be driven
 * from outside. A press on the attached CogButton arms mouse monitoring, moving past the area's
 * minimum distance starts the drag, and on release the registered drop delegates are asked; if
 * none accepts, the item eases back to its slot before the drag state is cleared. A static count
 * of drags in progress is shared by all instances and blocks new drags while any is running.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CogDraggableObject : CogMonoBehaviour, IComparable<CogDraggableObject>
{
	public CogDragArea myDragArea;
	
	public virtual float XScale
	{		
		get { return 1; }
	}
	
	public virtual float BaseScale
	{
		get { return baseScale; }
	}
	
	/// <summary>
	/// Copied into _ease in Awake and restored each time a move settles.
	/// </summary>
	public float defaultEase = 50f;
	
	private string _groupName = "none";
	/// <summary>
	/// Starts at -1 so the first SetOpacity call with any opacity from 0 to 1 is applied rather
	/// than skipped by the cache.
	/// </summary>
	private float _currentOpacity = -1;
	private Vector3 _currentScale;
	
	/// <summary>
	/// initialEntry anchors the bounds clamp in MoveByAmount, while currentEntry is the possibly
	/// fractional slot the item eases toward.
	/// </summary>
	public float initialEntry;
	public float currentEntry;
	
	/// <summary>
	/// Starts true so the first UpdatePosition moves the item; cleared once MoveTowardsCurrentEntry
	/// reports arrival.
	/// </summary>
	private bool _invalidPosition = true;
	/// <summary>
	/// SetActive calls made before Awake are stored here and replayed in Awake.
	/// </summary>
	private bool _setActiveOnAwake = false;
	private bool _activeStateForAwake = true;
	
	/// <summary>
	/// While inactive, movement accumulates in _inactivePosition instead of the transform and is
	/// written back on reactivation.
	/// </summary>
	private bool _inactive = false;
	private Vector3 _inactivePosition;
	
	/// <summary>
	/// Screen margin in IsOffScreen: the item counts as off screen only once its x is more than
	/// this far past either edge.
	/// </summary>
	private static float PixelAmountBeforeHidden = 150.0f;
	
	protected float _ease;
	public bool moving;
	
	/// <summary>
	/// Fraction of the remaining gap covered per step, so 0.5 halves the distance each move.
	/// </summary>
	private static float moveSpeed = 0.5f;
	public float baseScale = 1f;
	/// <summary>
	/// Per-step distance limits, multiplied by the device scale in MoveTowardsPosition.
	/// </summary>
	protected float minSpeed = 20f;
	protected float maxSpeed = 1200f;
	
	protected float opacity = 1f;
	
	protected Vector2 initialMousePosition = Vector2.zero;
		
	protected bool _hidden;
	
	protected bool haltDragAndDropUpdates = false;
	/// <summary>
	/// Shared by every instance; OnButtonDown refuses to arm a new drag while it is above zero.
	/// </summary>
	protected static int dragAndDropsInProgress = 0;
	/// <summary>
	/// Set only by StartDragAndDropAndReturnImmediately; while true, a mouse release does not end
	/// the drag.
	/// </summary>
	protected bool inVisualDragAndDrop = false;
	/// <summary>
	/// Latches the first frame the mouse button is seen up so the release is handled once per
	/// press.
	/// </summary>
	protected bool heardMouseUp = false;
	protected CogButton myButton;
	protected bool monitorMouseForDragAndDrop = false;
	protected bool hideWhileInDragAndDrop = true;
	
	protected float originalBaseScale;
	
	protected bool inDragAndDrop = false;
	protected bool dragAndDropCopy = false;
	protected GameObject _dragAndDropObject;
	protected CogScaleTransformBehavior dragAndDropScaleBehavior;
	protected bool returningFromDragAndDrop = false;
	
	public string GroupName 
	{
		get
		{
			return _groupName;
		}
		set
		{
			_groupName = value;
		}
	}
	
	public bool ShowDragAndDrop
	{
		get
		{
			return inDragAndDrop || dragAndDropCopy;
		}
	}
	
	/// <summary>
	/// A delegate returns true to accept the drop; if none does, the item returns to its slot.
	/// </summary>
	public delegate bool DropDelegate(Dictionary<string, object> dropData);
	
	protected List<DropDelegate> currentDropDelegates = new List<DropDelegate>();
	
	/// <summary>
	/// baseScale is captured as originalBaseScale after base.Awake, and a SetActive deferred before
	/// Awake is applied now.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		_ease = defaultEase;
		originalBaseScale = baseScale;
		
		myButton = GetComponent<CogButton>();
		
		if (_setActiveOnAwake)
		{
			SetActive(_activeStateForAwake);
		}
	}
	
	protected override void Start()
	{
		base.Start();
		if(myButton != null)
		{
			myButton.ButtonDownEvent += OnButtonDown;
			myButton.ButtonPressedEvent += OnButtonPressed;	
		}
	}

	/// <summary>
	/// Does not call base.Update; position easing runs only when UpdatePosition is invoked
	/// externally.
	/// </summary>
	protected override void Update()
	{
		UpdateDragAndDrop();
	}
	
	public void UpdatePosition()
	{
		if(IsAwake() == false)
		{
			return;
		}
		
		// When the item itself is the dragged object, positioning is skipped so the
		// mouse-following position is not overwritten.
		if (inDragAndDrop == true && _dragAndDropObject != null)
		{
			if(_dragAndDropObject == gameObject)
			{
				return;	
			}
		}
		
		float opacityScale = 1.0f;
		float scale = 1.0f;


		if (myDragArea != null && _hidden == false)
		{
			if (myDragArea.fadeWidth > 0)
				opacityScale = GetPercentShowingForCurrentEntry(myDragArea.fadeWidth);
			
			if (myDragArea.scaleWidth > 0)
				scale = GetPercentShowingForCurrentEntry(myDragArea.scaleWidth);
			
			// The button is disabled while the item is fully faded or fully scaled out so it
			// cannot be pressed while invisible.
			if (myButton != null)
			{
				if (scale == 0 || opacityScale == 0)
				{
					if (myButton.enabled)
					{
						myButton.SetEnabled(false);
					}
				}
				else if(myButton.enabled == false)
				{
					myButton.SetEnabled(true);
				}
			}
			
			SetOpacity(opacityScale * opacity);
			SetScale(scale);
		}
		// Snapping rounds the entry only when not moving, e.g. 2.6 becomes 3.
		if ((myDragArea.SnapToLocation == true) && (!moving) )
		{
			currentEntry = Mathf.Round(currentEntry);
		}
		
		// The short-circuit means the item moves only while invalid; once it arrives the flag
		// clears, DragCompleted runs and the ease resets.
		if (_invalidPosition == true && MoveTowardsCurrentEntry() == false)
		{
			_invalidPosition = false;
			DragCompleted();	
			_ease = defaultEase;
		}
	}
	
	public bool IsOffScreen()
	{
		float xPos;
		if (_inactive == true)
		{
			// While inactive, x comes from the parent position plus the stored local position
			// scaled by the parent's total scale.
			xPos = ((CogTransform.parent.position + CogUtil.Multiply(_inactivePosition, scaleBehavior.GetParentTotalScale())).x);
		}
		else
		{
			xPos = CogTransform.position.x;
		}

		// With a 1024-wide screen, x = 1200 gives 1050 > 1024 and is off screen, while x = -100
		// gives 50 and is not.
		if (xPos + PixelAmountBeforeHidden < 0)
		{
			return true;
		}
		
		if (xPos - PixelAmountBeforeHidden > Screen.width)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns 1 inside the band between entry 0 and lastVisibleEntry and falls off linearly to 0
	/// outside; a disabled group returns 0.
	/// </summary>
	private float GetPercentShowingForCurrentEntry(float width)
	{
		if (myDragArea.IsGroupEnabled(_groupName) == false)
			return 0f;
		
		float position = scaleBehavior.GetLocalPosition().x;
		float beginningPosition = GetPositionForEntry(0).x;
		float endPosition = GetPositionForEntry(myDragArea.lastVisibleEntry).x;
		
		if (myDragArea.myDirection == CogDragArea.DragDirection.y)
		{
			position = scaleBehavior.GetLocalPosition().y;
			beginningPosition = GetPositionForEntry(0).y;
			endPosition = GetPositionForEntry(myDragArea.lastVisibleEntry).y;
		}
		
		// Shifts both band edges by how far this group's active first position differs from the
		// area's initial entry position.
		if(myDragArea.activeInitialEntryPosition.ContainsKey(_groupName))
		{
			if (myDragArea.myDirection == CogDragArea.DragDirection.x)
			{
				beginningPosition -= myDragArea.activeInitialEntryPosition[_groupName].x - myDragArea.initialEntryPosition.x;
				endPosition -= myDragArea.activeInitialEntryPosition[_groupName].x - myDragArea.initialEntryPosition.x;
			}
			else
			{
				beginningPosition -= myDragArea.activeInitialEntryPosition[_groupName].y - myDragArea.initialEntryPosition.y;
				endPosition -= myDragArea.activeInitialEntryPosition[_groupName].y - myDragArea.initialEntryPosition.y;
			}
		}
		
		bool inCorrectArea = false;
		if (myDragArea.myDirection == CogDragArea.DragDirection.x)
		{
			inCorrectArea = (position >= beginningPosition && position <= endPosition);	
		}
		else
		{
			// Along y, entries run downward, so inside means between the beginning above and the
			// end below.
			inCorrectArea = (position <= beginningPosition && position >= endPosition);
		}
			
		if (inCorrectArea || inDragAndDrop == true)
			return 1f;
					
		// Along x the distance is to the nearer edge, along y to the farther one.
		float tempDistance = Mathf.Min(Mathf.Abs(beginningPosition - position), Mathf.Abs(endPosition - position));
		if (myDragArea.myDirection == CogDragArea.DragDirection.y)
			tempDistance = Mathf.Max(Mathf.Abs(beginningPosition - position), Mathf.Abs(endPosition - position));	
			
		float boundsX = (myDragArea.myDirection == CogDragArea.DragDirection.x) ? myDragArea.offsetEntryPosition.x : Mathf.Abs(myDragArea.offsetEntryPosition.y);
		// With entry spacing 100 and width 2, being 50 past the edge gives 1 - 50/200 = 0.75; 200
		// or more clamps to 0.
		return Mathf.Max(0, 1 - ( tempDistance / (width * boundsX) ));
	}
	
	protected virtual void SetOpacity(float opacity)
	{
		if (opacity != _currentOpacity)
		{
			CogUtil.SetRecursiveOpacity(gameObject, opacity);
			_currentOpacity = opacity;
		}
	}
	
	/// <summary>
	/// Applies a uniform scale clamped at zero and skips unchanged values; the cache updates even
	/// without a scaleBehavior.
	/// </summary>
	protected virtual void SetScale(float scale)
	{
		Vector3 newScale = new Vector3();
		newScale.x = Mathf.Max(BaseScale * scale, 0);
		newScale.y = Mathf.Max(BaseScale * scale, 0);
		newScale.z = Mathf.Max(BaseScale * scale, 0);
		
		if (_currentScale == newScale)
			return;
		
		_currentScale = newScale;
		
		if (scaleBehavior != null)
			scaleBehavior.SetLocalScale(newScale);
	}
	
	protected Vector3 GetPositionForEntry()
	{
		return GetPositionForEntry(currentEntry);	
	}
	
	protected Vector3 GetPositionForEntry(float entryNumber)
	{
		return myDragArea.GetPositionForEntry(entryNumber, _groupName);	
	}
	
	public void SetEntryNumber(float newNumber)
	{
		initialEntry = newNumber;
		currentEntry = newNumber;
	}

	/// <summary>
	/// Shifts both entries by the same amount, keeping the offset between them.
	/// </summary>
	public void ChangeEntryNumberBy(int change)
	{
		initialEntry += change;
		currentEntry += change;
	}
	
	public void InvalidatePosition()
	{
		_invalidPosition = true;
	}
	
	/// <summary>
	/// The move is rounded to three decimals, then clamped to the group's bounds around
	/// initialEntry. With initialEntry 4, bounds (-4, 2), currentEntry 5.5 and amount 1.2347, 6.735
	/// is clamped to 6.
	/// </summary>
	public void MoveByAmount(double amount)
	{
		float newEntryPoint = currentEntry + (float)Math.Round(amount, 3);
		
		Vector2 groupBounds = myDragArea.GetBounds(GroupName);
		newEntryPoint = Math.Max(newEntryPoint, initialEntry + groupBounds.x);
		newEntryPoint = Math.Min(newEntryPoint, initialEntry + groupBounds.y);
	
		currentEntry = newEntryPoint;
	}
	
	/// <summary>
	/// Also records the position as the inactive position, so a later reactivation restores this
	/// spot.
	/// </summary>
	public void ForceCurrentPosition()
	{
		scaleBehavior.SetLocalPosition(GetPositionForEntry());	
		_inactivePosition = scaleBehavior.GetLocalPosition();
	}
	
	private bool MoveTowardsCurrentEntry()
	{
		return MoveTowardsPosition(scaleBehavior, GetPositionForEntry());	
	}
	
	/// <summary>
	/// Returns false when there is no behavior or the target is already reached, otherwise takes
	/// one step and returns true.
	/// </summary>
	private bool MoveTowardsPosition(CogScaleTransformBehavior currentScaleBehavior, Vector3 targetPosition)
	{
		if (currentScaleBehavior == null)
			return false;
		
		Vector3 currentPosition = _inactivePosition;
		
		if (_inactive == false)
		{		
			currentPosition = currentScaleBehavior.GetLocalPosition();
		}
			
		if (targetPosition == currentPosition)
			return false;
		
		Vector3 direction = targetPosition - currentPosition;
		
		Vector3 change = moveSpeed * direction;

		// With device scale 1, a 300 gap steps 150, a 30 gap steps 15 raised to 20, and a 3000 gap
		// steps 1500 cut to 1200.
		float min = minSpeed * CogCommonController.deviceScale;
		if (change.magnitude < min)
			change = min / change.magnitude * change;
		
		float max = maxSpeed * CogCommonController.deviceScale;
		if (change.magnitude > max)
			change = max / change.magnitude * change;
		
		// During another item's drag, items other than the dragged object keep easing instead of
		// jumping.
		bool ignoreDirect = false;
		if (dragAndDropsInProgress > 0)
		{
			if (dragAndDropScaleBehavior != null && currentScaleBehavior == dragAndDropScaleBehavior)
			{
				ignoreDirect = false;
			}
			else
			{
				ignoreDirect = true;
			}
		}
		
		// While the mouse is down or inertia runs, or when the gap is under the minimum step, the
		// item lands on the target in one step.
		if ( ((myDragArea.MouseDown || myDragArea.UsingInertia) && ignoreDirect == false) || direction.magnitude < min)
			change = targetPosition - currentPosition;
	
		if (_inactive == true)
		{
			_inactivePosition += change;
		}
		else
		{
			currentScaleBehavior.AddToLocalPosition(change);
		}
		
		return true;
	}
	
	public void SwapWithEntry(CogDraggableObject newEntry)
	{
		if (myDragArea != null)
		{
			myDragArea.SwapEntries(this, newEntry);
		}
	}
	
	public void RemoveEntry(bool destroyThis = true)
	{
		if (myDragArea != null)
		{
			myDragArea.RemoveEntry(this, destroyThis);	
		}
	}
	
	/// <summary>
	/// Hook run once each time the item settles on its entry position.
	/// </summary>
	protected virtual void DragCompleted()
	{
	}

	/// <summary>
	/// After hiding, RefreshDragArea reindexes the group and invalidates every child position.
	/// </summary>
	public virtual void HideItem()
	{
		_hidden = true;
		CogUtil.SetRecursiveVisible(gameObject, !_hidden);
		
		RefreshDragArea();
	}
	
	public virtual void ShowItem()
	{
		_hidden = false;
		
		CogUtil.SetRecursiveVisible(gameObject, !_hidden);
		
		RefreshDragArea();
	}
	
	public bool IsHidden()
	{
		// While returning from a drag, the item is never reported hidden.
		return (_hidden || (hideWhileInDragAndDrop && inDragAndDrop) ) && returningFromDragAndDrop == false;
	}
	
	/// <summary>
	/// Runs when the request differs from the GameObject's own active flag or from the internal
	/// flag; a zero stored position counts as never captured and is not restored.
	/// </summary>
	public void SetActive(bool active)
	{
		if (active != gameObject.activeSelf || active == _inactive)
		{
			_inactive = !active;
			if (_inactive == true)
			{
				_inactivePosition = scaleBehavior.GetLocalPosition();
				monitorMouseForDragAndDrop = false;
			}
			else if (_inactivePosition != Vector3.zero)
			{
				scaleBehavior.SetLocalPosition(_inactivePosition);
			}
			
			_activeStateForAwake = active;
			if (IsAwake() == true)
			{
				gameObject.SetActive(active);
			}
			else
			{
				_setActiveOnAwake = true;
			}
		}
	}
	
	protected virtual void OnButtonDown(CogButton button)
	{
		if (myDragArea != null && myDragArea.entriesCanDragAndDrop == true && dragAndDropsInProgress == 0)
		{
			PrepareToStartDragAndDrop();	
		}
	}
	
	protected virtual void OnButtonPressed(CogButton source)
	{
		
	}
	
	/// <summary>
	/// Records the press position and resets the release latch so the coming release is detected.
	/// </summary>
	protected void PrepareToStartDragAndDrop()
	{
		initialMousePosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		monitorMouseForDragAndDrop = true;
		
		heardMouseUp = false;
	}
	
	/// <summary>
	/// Clears the delegate list before announcing the drag, so receivers register afresh for each
	/// drag.
	/// </summary>
	protected virtual void StartDragAndDrop()
	{
		monitorMouseForDragAndDrop = false;
		inDragAndDrop = true;
		++dragAndDropsInProgress;
		myButton.SetEnabled(false);
		
		CreateDragAndDropObject();
		dragAndDropScaleBehavior = _dragAndDropObject.GetComponent<CogScaleTransformBehavior>();
		
		if(_dragAndDropObject != gameObject)
		{
			// A separate drag object is moved under this item's parent.
			dragAndDropScaleBehavior.SetParent(transform.parent);
		}
		
		myDragArea.StartDragAndDrop(this);
		currentDropDelegates.Clear();
		
		Dictionary<string, object> notificationData = new Dictionary<string, object>();
		notificationData.Add("draggableObject", this);
		CogNotificationController.Instance.SendNotification("cogDragAndDropStart", notificationData);
	}
	
	/// <summary>
	/// A delegate already in the list is not added twice.
	/// </summary>
	public void RegisterDropDelegate(DropDelegate newDelegate)
	{
		if (currentDropDelegates.Contains(newDelegate) == false)
		{
			currentDropDelegates.Add(newDelegate);
		}
	}
	
	/// <summary>
	/// The base drags the item itself; overrides may create a separate copy.
	/// </summary>
	protected virtual void CreateDragAndDropObject()
	{
		_dragAndDropObject = gameObject;
	}
	
	public void SetAsDragAndDropCopy()
	{
		dragAndDropCopy = true;
		gameObject.SetActive(true);	
	}
	
	/// <summary>
	/// Returns true when halted or without an area, false when the area disallows dragging or is
	/// locked, otherwise whether a drag is in progress.
	/// </summary>
	protected bool UpdateDragAndDrop()
	{
		if (haltDragAndDropUpdates == true)
			return true;
		
		if (myDragArea == null)
		{
			return true;
		}
		
		if (myDragArea.entriesCanDragAndDrop == false || myDragArea.Locked == true)
		{
			return false;
		}
		
		if(monitorMouseForDragAndDrop == true)
		{
			Vector2 tempMousePosition = new Vector2(Mathf.Abs(Input.mousePosition.x - initialMousePosition.x), 
			                                        Mathf.Abs(Input.mousePosition.y - initialMousePosition.y));
			
			// Both axes must pass the minimum, so with a minimum of (10, 10), moving 30 right and
			// 2 up does not start a drag.
			if (tempMousePosition.x >= myDragArea.dragAndDropMinimumMove.x && tempMousePosition.y >= myDragArea.dragAndDropMinimumMove.y)
			{
				StartDragAndDrop();
			}
		}
		
		if(inDragAndDrop == true && returningFromDragAndDrop == false && dragAndDropScaleBehavior != null)
		{
			Vector3 positionForDragAndDropObject = new Vector3(Input.mousePosition.x,
			                                                   Input.mousePosition.y, 
			                                                   scaleBehavior.GetPosition().z);
			                                                   
			dragAndDropScaleBehavior.SetPosition(GetPositionForDragAndDropObject(positionForDragAndDropObject));
		}
		
		if(returningFromDragAndDrop == true)
		{
			// The return eases toward the slot's position, converted for the drag object, and ends
			// the drag on arrival.
			if(MoveTowardsPosition(dragAndDropScaleBehavior, GetPositionForDragAndDropObject(GetPositionForEntry())) == false)
			{
				StopDragAndDrop();
			}
		}
		
		bool mouseUpOccurred = false;
		
		if(Input.GetMouseButton(0) == false && heardMouseUp == false)
		{
			heardMouseUp = true;
			mouseUpOccurred = true;
		}
		
		if (mouseUpOccurred == true && inVisualDragAndDrop == false)
		{
			if (inDragAndDrop == true)
			{
				PrepareToStopDragAndDrop();
			}
			else if(monitorMouseForDragAndDrop == true)
			{
				StopDragAndDrop();
			}
		}
		
		return inDragAndDrop;
	}
	
	protected virtual Vector3 GetPositionForDragAndDropObject(Vector3 position)
	{
		return position;
	}
	
	protected void ReturnFromDragAndDrop()
	{
		if (inDragAndDrop == true)
		{
			returningFromDragAndDrop = true;
			myDragArea.StopDragAndDrop(this);
		}
	}
	
	protected void PrepareToStopDragAndDrop()
	{
		// HandleDrop returns true when no delegate accepted, which starts the return animation.
		bool returnFromDragAndDrop = HandleDrop();
		
		if (returnFromDragAndDrop == true)
		{			
			ReturnFromDragAndDrop();
		}
		else if(haltDragAndDropUpdates == false)
		{
			if (dragAndDropScaleBehavior != null)
			{
				dragAndDropScaleBehavior.SetParent(null);
			}
			
			myButton.SetEnabled(true);
			
			StopDragAndDrop();
		}
	}
	
	protected virtual Dictionary<string, object> GetDropData()
	{
		Dictionary<string, object> dropData = new Dictionary<string, object>();
		dropData.Add("draggableObject", this);
		return dropData;
	}

	/// <summary>
	/// Every non-null delegate is called even after one accepts; the result is true only when none
	/// accepted.
	/// </summary>
	protected virtual bool HandleDrop()
	{
		bool returnFromDragAndDrop = false;
		Dictionary<string, object> dropData = GetDropData();
		foreach (DropDelegate dropDelegate in currentDropDelegates)
		{
			if (dropDelegate != null)
			{
				if (dropDelegate(dropData) == true)
				{
					returnFromDragAndDrop = true;
				}
			}
		}
		
		return returnFromDragAndDrop == false;
	}
	
	protected virtual void StopDragAndDrop()
	{
		
		// Decrements only when a drag actually started, so cancelling a merely armed press keeps
		// the shared count balanced.
		if(inDragAndDrop == true)
		{
			--dragAndDropsInProgress;
		}
		
		inDragAndDrop = false;
		inVisualDragAndDrop = false;
		monitorMouseForDragAndDrop = false;
		returningFromDragAndDrop = false;
		
		if (myButton != null)
		{
			myButton.SetEnabled(true);
		}
		
		DestroyDragAndDropObject();
	}
	
	protected virtual void DestroyDragAndDropObject()
	{
		_dragAndDropObject = null;
		dragAndDropScaleBehavior = null;
	}
	
	/// <summary>
	/// Ignored while already dragging; otherwise puts the drag object at startPosition and begins
	/// the return at once, so it animates from there to its slot.
	/// </summary>
	public virtual void StartDragAndDropAndReturnImmediately(Vector3 startPosition)
	{
		if (inDragAndDrop == true)
		{
			return;
		}
		
		inDragAndDrop = true;
		++dragAndDropsInProgress;
		inVisualDragAndDrop = true;
					
		CreateDragAndDropObject();
		dragAndDropScaleBehavior = _dragAndDropObject.GetComponent<CogScaleTransformBehavior>();
		
		if(_dragAndDropObject != gameObject)
		{
			dragAndDropScaleBehavior.SetParent(transform.parent);
		}
		
		dragAndDropScaleBehavior.SetPosition(startPosition);
		
		myDragArea.StartDragAndDrop(this);
		
		ReturnFromDragAndDrop();
	}
	
	protected void RefreshDragArea()
	{
		myDragArea.ReIndexEntries(_groupName);
		myDragArea.InvalidateAllChildrenPositions();
	}

	/// <summary>
	/// Places the item 15 entries past its current one and clears the invalid flag so
	/// UpdatePosition will not ease it back until invalidated.
	/// </summary>
	public void SetOffscreen(bool validate = false)
	{
		_invalidPosition = false;
		scaleBehavior.SetLocalPosition(GetPositionForEntry(currentEntry + 15f));
	}
	
	/// <summary>
	/// Orders by instance ID only, independent of entry position.
	/// </summary>
	public virtual int CompareTo(CogDraggableObject obj) 
	{
		return gameObject.GetInstanceID().CompareTo(obj.gameObject.GetInstanceID());
	}
	
	/// <summary>
	/// Ranks Totem 4, Enhancement 3, Spell 2 and any other type 1.
	/// </summary>
	protected int GetSortedCardTypeNum(CogConstants.CardType cardType)
	{
		if (cardType == CogConstants.CardType.Totem)
		{
			return 4;
		}
		else if(cardType == CogConstants.CardType.Enhancement)
		{
			return 3;
		}
		else if (cardType == CogConstants.CardType.Spell)
		{
			return 2;
		}
		
		return 1;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		// Releases this item's share of the drag count so other items are not blocked after it is
		// destroyed.
		if (inDragAndDrop == true)
		{
			--dragAndDropsInProgress;
			inDragAndDrop = false;
		}
		
		try
		{
			// Removes the entry without destroying again; any exception is logged.
			RemoveEntry(false);
		}
		catch (Exception)
		{
			Debug.LogError("Error while destroying Draggable Object");
		}
	}
	
}
