/*
 * Lays out draggable entries in named groups along one axis and turns mouse drags, the scroll
 * wheel and release inertia into per-frame moves of those entries. It also keeps each entry's
 * numbering consistent as entries are added, removed, sorted or dragged out. Update reads input,
 * moves the first enabled group through MoveChildrenByAmountWithScale and invalidates entry
 * positions, then refreshes the arrow flags and positions. Groups live in draggableObjects with
 * matching enableFlags. ReIndexEntries recomputes each entry's logical number, its display slot
 * (currentEntry) and the group's drag bounds, and GetPositionForEntry turns a slot into a
 * position. Between StartDragAndDrop and StopDragAndDrop, _dragInterrupted stops scrolling.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Represents an area that can handle dragging 
/// </summary>
public class CogDragArea : CogMonoBehaviour 
{
    public bool AutoAlignToLeftSide = false;
    public PositionType myPositionType = PositionType.Relative;
    public DragDirection myDirection = DragDirection.x;

    /// <summary>
    /// Group name matching the "none" default used by the group parameters below.
    /// </summary>
    public static string DEFAULT_GROUP = "none";
    /// <summary>
    /// Number of entry steps that one PageRight or PageLeft call moves.
    /// </summary>
    protected static int _entriesToPaginate = 7;

    public bool disableOffscreenObjects = true;

    public Vector3 initialEntryPosition = Vector3.zero;

    public Vector3 offsetEntryPosition = Vector3.zero;
    public bool centerEntries = false;

    /// <summary>
    /// Fractions of screen width and height, x the lower bound and y the upper; a press starts a
    /// drag only strictly inside both ranges, e.g. (0.1, 0.9) on a 1920-wide screen accepts x
    /// between 192 and 1728.
    /// </summary>
    public Vector2 touchBoundsX = new Vector2(0, 1);
    public Vector2 touchBoundsY = new Vector2(0, 1);

    public bool SnapToLocation = true;

    public float fadeWidth = 0.0f;
    public float scaleWidth = 0.0f;

    public bool entryOffToLeft = false;
    public bool entryOffToRight = false;

    public bool stackRight = false;
    public bool stackLeft = false;
    /// <summary>
    /// Per-slot step for entries past effectLastVisibleEntry when stackRight is set, used by
    /// GetPositionForEntry instead of offsetEntryPosition.
    /// </summary>
    public Vector3 stackRightOffset = new Vector3(50.0f, 0.0f, 0.2f);
    public Vector3 stackLeftOffset = new Vector3(50.0f, 0.0f, -0.2f);
    public float effectFirstVisibleEntry = 0.0f;
    public float effectLastVisibleEntry = 0.0f;

    /// <summary>
    /// Slot index of the last on-screen entry, read by ShowDeckArrows, ReIndexEntries and
    /// UpdateDragAmountAllowed; Awake derives it in pixel mode with left alignment.
    /// </summary>
    public float lastVisibleEntry = 0.0f;

    /// <summary>
    /// Per-group drag limits written by UpdateDragAmountAllowed and read through GetBounds.
    /// </summary>
    protected Dictionary<string, Vector2> bounds = new Dictionary<string, Vector2>();

    private bool _locked = false;
    public bool EnableScrollWheel = false;

    public float ScrollSpeed = -100.0f;

    public float selectedEntryBaseScale = 1.0f;
    public float selectedTweenLength = 0.1f;

    public bool MouseDown
    {
        get
        {
            return _mouseDown;
        }
    }

    public bool UsingInertia
    {
        get
        {
            // Only the x component is tested, so in y mode, where _inertia.x is kept at zero, this
            // is false; the 0.02 threshold ends the 0.6 decay in Update.
            return Mathf.Abs(_inertia.x) >= 0.0200f;
        }
    }

    /// <summary>
    /// Per-group start position set by ReIndexEntries when centering; GetPositionForEntry falls
    /// back to initialEntryPosition for groups missing here.
    /// </summary>
    public Dictionary<string, Vector3> activeInitialEntryPosition = new Dictionary<string, Vector3>();

    /// <summary>
    /// Create a dictionary of all objects for this area - this is a dictionary so you can switch at runtime from one set to another (i.e. card collection screen from card/cardupgrade types)
    /// </summary>
	protected Dictionary<string, List<CogDraggableObject>> draggableObjects = new Dictionary<string, List<CogDraggableObject>>();
    /// <summary>
    /// Enabled state per group; the first enabled key in enumeration order is the active group that
    /// scrolling, UpdatePositions and ShowDeckArrows use.
    /// </summary>
    protected Dictionary<string, bool> enableFlags = new Dictionary<string, bool>();

    /// <summary>
    /// Drag velocity in pixels per frame, 1.25 times the last delta while dragging and multiplied
    /// by 0.6 each frame after release.
    /// </summary>
    private Vector2 _inertia = new Vector2();

    /// <summary>
    /// Pointer position from the previous drag frame; Vector2.zero marks that no drag frame has
    /// been recorded yet.
    /// </summary>
    private Vector2 lastPoint = new Vector2();

    private bool _mouseDown = false;

    /// <summary>
    /// Set between StartDragAndDrop and StopDragAndDrop to freeze scrolling and position
    /// invalidation in Update.
    /// </summary>
    protected bool _dragInterrupted = false;

    /// <summary>
    /// Slots that ReIndexEntries adds to the visible count for entries expected later; each
    /// AddEntry consumes one.
    /// </summary>
    private int _reservedEntries = 0;

    public Vector2 dragAndDropMinimumMove = Vector2.zero;

    public bool entriesCanDragAndDrop = false;

    public bool Locked
    {
        get { return _locked; }
        set { _locked = value; }
    }

    protected override void Awake()
    {
        base.Awake();

        if (Application.isPlaying)
        {
            // In relative mode x and y of both vectors are screen fractions turned into pixels,
            // e.g. offset x 0.2 on a 1000-wide screen becomes 200; z is kept.
            if (myPositionType == PositionType.Relative)
            {
                // Convert these to real numbers
                initialEntryPosition = new Vector3(initialEntryPosition.x * Screen.width, initialEntryPosition.y * Screen.height, initialEntryPosition.z);
                offsetEntryPosition = new Vector3(offsetEntryPosition.x * Screen.width, offsetEntryPosition.y * Screen.height, offsetEntryPosition.z);
            }
            else if (AutoAlignToLeftSide && scaleBehavior != null)
            {
                // Puts the first entry half a step in from the left edge in scaled units:
                // Screen.width 1080, total scale x 1 and offset x 200 give 100 - 540 = -440.
                float offsetValue = (offsetEntryPosition.x * 0.5f - ((Screen.width / scaleBehavior.GetTotalScale().x) * 0.5f));

                initialEntryPosition = new Vector3(offsetValue, initialEntryPosition.y, initialEntryPosition.z);

                // Whole entries that fit across the screen, e.g. floor(1080 / 200) = 5, so
                // lastVisibleEntry becomes 4.
                float entriesVisible = Mathf.Floor(Screen.width / (offsetEntryPosition.x * scaleBehavior.GetTotalScale().x));

                lastVisibleEntry = entriesVisible - 1;
            }
        }
    }

    protected override void Update()
    {
        base.Update();

        if (!Application.isPlaying)
        {
            return;
        }

        // Locked areas ignore input and skip the position refresh below.
        if (this._locked)
        {
            return;
        }

        float moveDistance = 0f;

        #region Mouse Position Check

        //checks if the mouse is within the touch bounds we have defined for this area.
        if (Input.GetMouseButtonDown(0))
        {
            if (Input.mousePosition.x > touchBoundsX.x * Screen.width)
            {
                if (Input.mousePosition.x < touchBoundsX.y * Screen.width)
                {
                    if (Input.mousePosition.y > touchBoundsY.x * Screen.height)
                    {
                        if (Input.mousePosition.y < touchBoundsY.y * Screen.height)
                        {
                            this._mouseDown = true;
                        }
                    }
                }
            }
        }
        // Release ends the drag wherever the pointer is.
        if (Input.GetMouseButtonUp(0))
        {
            this._mouseDown = false;
        }

        // Marks entries as moving in every enabled group, not only the active one.
        foreach (KeyValuePair<string, bool> pair in enableFlags)
        {
            if (pair.Value == true && draggableObjects.ContainsKey(pair.Key))
            {
                foreach (var obj in draggableObjects[pair.Key])
                {
                    obj.moving = this._mouseDown;
                }
            }            
        }
        #endregion

        #region Scroll Input

        // Process scroll inputs
        if (EnableScrollWheel)
        {
            // The drag and inertia branches below assign moveDistance instead of adding to it.
            moveDistance += ScrollSpeed * Input.GetAxis("Mouse ScrollWheel");
        }

        #endregion

        if (this._mouseDown)
        {
            // The first drag frame only records the start point and clears _dragInterrupted, so
            // nothing moves until the next frame.
            if (lastPoint == Vector2.zero)
            {
                lastPoint = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

                _dragInterrupted = false;
            }
            else
            {
                Vector2 lastMouse = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

                if (myDirection == DragDirection.y)
                {
                    moveDistance = (offsetEntryPosition.y != 0) ? (lastMouse.y - lastPoint.y) / offsetEntryPosition.y : 0;

                    _inertia = new Vector2(0, (lastMouse.y - lastPoint.y) * 1.25f);
                }
                else
                {
                    // Pixel delta divided by the entry step gives a move in entries: from 300 to
                    // 340 with offset 100 this is 0.4, and inertia becomes 50.
                    moveDistance = (offsetEntryPosition.x != 0) ? (lastMouse.x - lastPoint.x) / offsetEntryPosition.x : 0;

                    _inertia = new Vector2((lastMouse.x - lastPoint.x) * 1.25f, 0);
                }

                lastPoint = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            }

            if (!_dragInterrupted)
            {
                InvalidateAllChildrenPositions();
            }
        }
        else
        {
            // Clearing lastPoint makes the next press start fresh instead of jumping from the old
            // point.
            lastPoint = Vector2.zero;

            // A release with no real velocity settles the entries at once; otherwise the release
            // frame and later frames coast on inertia.
            if (Input.GetMouseButtonUp(0) && !UsingInertia)
            {
                // If the mouse is up, and the movement hasn't started, snap to the actual location
                InvalidateAllChildrenPositions();
                lastPoint = Vector2.zero;
            }
            else
            {
                if (myDirection == DragDirection.y)
                {
                    moveDistance = (offsetEntryPosition.y != 0) ? _inertia.y / offsetEntryPosition.y : 0;

                    _inertia = new Vector2(0, _inertia.y * 0.6f);
                }
                else
                {
                    // Coasting: inertia 50 with offset 100 moves 0.5 and leaves 30, then 0.3 and
                    // 18, and so on until UsingInertia turns false.
                    moveDistance = (offsetEntryPosition.x != 0) ? _inertia.x / offsetEntryPosition.x : 0;

                    _inertia = new Vector2(_inertia.x * 0.6f, 0);
                }

                if (UsingInertia && !_dragInterrupted)
                {
                    InvalidateAllChildrenPositions();
                }
            }
        }
       
        if (!_dragInterrupted)
        {
            MoveChildrenByAmountWithScale(moveDistance);
        }

        // Arrow flags and positions refresh every unlocked frame, even while a drag-and-drop holds
        // scrolling.
        ShowDeckArrows();
        UpdatePositions();
	}

	/// <summary>
	/// Runs each active-group entry's own update, skipping hidden ones; with
	/// disableOffscreenObjects, off-screen entries are deactivated unless ShowDragAndDrop keeps
	/// them shown.
	/// </summary>
	public void UpdatePositions()
    {
        List<CogDraggableObject> features = GetObjectsForActiveGroup();
        foreach (CogDraggableObject feature in features)
		{
			if (feature.IsHidden())
				continue;

            feature.UpdatePosition();

            if (disableOffscreenObjects)
            {
				bool includeDraggingObjects = !feature.IsOffScreen() || feature.ShowDragAndDrop;
                feature.SetActive(includeDraggingObjects);
            }
        }
	}

    /// <summary>
    /// Maps a slot to a position from the group's start: normally start + n * offsetEntryPosition,
    /// but slots past effectLastVisibleEntry (stackRight) or before effectFirstVisibleEntry
    /// (stackLeft) advance by the stack offset instead.
    /// </summary>
    public Vector3 GetPositionForEntry(float entryNumber, string groupName)
    {
        Vector3 start = this.activeInitialEntryPosition.ContainsKey(groupName) ? activeInitialEntryPosition[groupName] : initialEntryPosition;

        Vector3 overridePosition = Vector3.zero;

        Vector3 offsetValue = Vector3.zero;

        if (stackRight && entryNumber > effectLastVisibleEntry)
        {
            offsetValue = stackRightOffset;

            // Example: effectLastVisibleEntry 4, offset (200,0,0), entry 6 gives 800 + 2 *
            // (50,0,0.2) = (900,0,0.4) before the start is added.
            overridePosition = effectLastVisibleEntry * offsetEntryPosition + ((entryNumber - effectLastVisibleEntry) * offsetValue);
        }
        else if (stackLeft && entryNumber < effectFirstVisibleEntry)
        {
            offsetValue = stackLeftOffset;

            // Example: effectFirstVisibleEntry 0, entry -2 gives -2 * (50,0,-0.2) = (-100,0,0.4).
            overridePosition = effectFirstVisibleEntry * offsetEntryPosition + ((entryNumber - effectFirstVisibleEntry) * offsetValue);
        }
        else
        {
            overridePosition = entryNumber * offsetEntryPosition;
        }

        overridePosition += start;

        return overridePosition;
    }

	public void PageRight()
	{
        // Passes minus seven x steps, then invalidates so entries re-target their positions.
        MoveChildrenByAmountWithScale(-offsetEntryPosition.x * _entriesToPaginate);	
		InvalidateAllChildrenPositions();	
	}

	public void PageLeft()
	{	
		MoveChildrenByAmountWithScale(offsetEntryPosition.x * _entriesToPaginate);		
		InvalidateAllChildrenPositions();	
	}

    /// <summary>
    /// Divides by the total x scale first, so 0.4 at scale 2 moves 0.2.
    /// </summary>
    public void MoveChildrenByAmountWithScale(float movementAmount)
    {
        MoveChildrenByAmount(movementAmount / scaleBehavior.GetTotalScale().x);
    }

	public void MoveChildrenByAmount(float movementAmount)
	{
        // Zero moves return early, so idle frames touch no entry.
        if (movementAmount == 0.0f)
        {
            return;
        }

        List<CogDraggableObject> features = GetObjectsForActiveGroup();
		foreach (CogDraggableObject feature in features)
		{
			if (feature.IsHidden())
				continue;

			feature.MoveByAmount(movementAmount);
		}
	}

	/// <summary>
	/// Freezes scrolling, then renumbers the dragged entry's group and invalidates all positions.
	/// </summary>
	public void StartDragAndDrop(CogDraggableObject draggingObject)
	{
		_dragInterrupted = true;

		ReIndexEntries(draggingObject.GroupName);

        InvalidateAllChildrenPositions();
	}

	/// <summary>
	/// Unfreezes scrolling and renumbers the group again.
	/// </summary>
	public void StopDragAndDrop(CogDraggableObject draggingObject)
	{
		_dragInterrupted = false;

		ReIndexEntries(draggingObject.GroupName);

		InvalidateAllChildrenPositions();
	}

	/// <summary>
	/// Walks every group that has a flag, true or false, so disabled groups are invalidated too.
	/// </summary>
	public void InvalidateAllChildrenPositions()
	{
        foreach (var pair in enableFlags)
        {
            if (!draggableObjects.ContainsKey(pair.Key))
            {
                continue;
            }

            foreach (CogDraggableObject child in draggableObjects[pair.Key])
            {
                child.InvalidatePosition();
            }
        }
	}

	/// <summary>
	/// Flags entryOffToLeft when any active-group entry sits before slot 0 and entryOffToRight when
	/// any sits past lastVisibleEntry; hidden entries count too.
	/// </summary>
	private void ShowDeckArrows()
	{
		entryOffToLeft = false;
		entryOffToRight = false;

        List<CogDraggableObject> features = GetObjectsForActiveGroup();
		foreach (CogDraggableObject feature in features)
		{
			if (feature.currentEntry < 0)
			{				
				entryOffToLeft = true;
			}

			if (feature.currentEntry > lastVisibleEntry)
			{
				entryOffToRight = true;
			}						
		}
	}

    /// <summary>
    /// The group must exist, or the indexer throws; entries go off-screen and return staggered,
    /// with spacing 0.5 after 0, 0.5, 1.0 seconds.
    /// </summary>
    public void MoveEntriesOnscreenFromRight(string groupName = "none", float spacing = 0.5f)
    {
        float start = 0.0f;

        foreach (CogDraggableObject entry in draggableObjects[groupName])
        {  
            // Push entries off to the right
            entry.SetOffscreen(true);

            // Move them back onscreen
            StartCoroutine(MoveEntryOnscreen(entry, start));
            start += spacing;
        }
    }

    /// <summary>
    /// After the delay, plays the deal sound and invalidates the entry so it moves back to its
    /// slot.
    /// </summary>
    protected IEnumerator MoveEntryOnscreen(CogDraggableObject entry, float wait)
    {
        yield return new WaitForSeconds(wait);

        CogSoundController.PlaySound(CogSoundController.Instance.dealCards);

        entry.InvalidatePosition();
    }

    /// <summary>
    /// Appends, then starts a drag-and-drop of the new entry at the given position.
    /// </summary>
    public void AddEntryAtPosition(GameObject newEntry, Vector3 position, string groupName = "none")
    {
        AddEntry(newEntry, groupName, -1, true);
        CogDraggableObject entry = newEntry.GetComponent<CogDraggableObject>();

        entry.StartDragAndDropAndReturnImmediately(position);
    }

    /// <summary>
    /// A GameObject without a CogDraggableObject gets an error log and nothing is added.
    /// </summary>
    public void AddEntry(GameObject newEntry, string groupName = "none", int index = -1, bool forceUpdateAllPositions = true)
    {
        CogDraggableObject entry = newEntry.GetComponent<CogDraggableObject>();
        if (entry == null)
        {
            Debug.LogError("Could not find draggable component on GameObject: " + newEntry);

            return;
        }

        AddEntry(entry, groupName, index, forceUpdateAllPositions);
    }

    /// <summary>
    /// Missing groups count as zero and are not created.
    /// </summary>
    public int GetCount(string groupName = "none")
    {
        if (!draggableObjects.ContainsKey(groupName))
        {
            return 0;
        }

        return draggableObjects[groupName].Count;
    }

	/// <summary>
	/// A missing group is created here and enabled.
	/// </summary>
	public void AddEntry(CogDraggableObject newEntry, string groupName = "none", int index = -1, bool forceUpdateAllPositions = true)
	{        
        if (!draggableObjects.ContainsKey(groupName))
        {
            draggableObjects[groupName] = new List<CogDraggableObject>();

            SetGroupEnabled(groupName, true, false);
        }

        int count = draggableObjects[groupName].Count;

        // Get last object for comparison later
        CogDraggableObject comparisonObject = count > 0 ? draggableObjects[groupName][count - 1] : null;

        // Parents the entry under this area's transform.
        newEntry.scaleBehavior.SetParent(transform);

        // The logical number is the insert index or, when appending, the current count, which is
        // the new last index.
        newEntry.SetEntryNumber(index != -1 ? index : draggableObjects[groupName].Count);

        if (index == -1)
        {
            draggableObjects[groupName].Add(newEntry);
        }
        else
        {
            // List.Insert throws for an index greater than the count.
            draggableObjects[groupName].Insert(index, newEntry);
        }

        newEntry.myDragArea = this;

        newEntry.GroupName = groupName;

        // Check reserved entries
        if (_reservedEntries > 0)
        {
            // Each add consumes one reserved slot if any are left.
            _reservedEntries--;
        }

        // Re-Index all entries
        ReIndexEntries(groupName);

        // Force current entry number if inserted into index
        if (comparisonObject != null && index != -1)
        {
            // After an insert, the display slot becomes one past that of the entry that was last
            // before the insert, overriding ReIndexEntries.
            newEntry.currentEntry = comparisonObject.currentEntry + 1;
        }

        //position the new entry correctly
        if (!forceUpdateAllPositions)
        {
            // Snaps either the new entry alone or every entry in the group.
            newEntry.ForceCurrentPosition();
        }
        else
        {
            foreach (CogDraggableObject entryToIndex in draggableObjects[groupName])
            {
                entryToIndex.ForceCurrentPosition();
            }
        }

        // A group that is not enabled keeps the new entry inactive.
        if (!enableFlags.ContainsKey(groupName) || !enableFlags[groupName])
        {
            newEntry.gameObject.SetActive(false);
        }
	}

	/// <summary>
	/// Sorts with the entries' CompareTo and renumbers consecutively; unless reset, numbering keeps
	/// the first entry's values from before sorting, e.g. currentEntry -3 gives -3, -2, -1 and so
	/// on; reset starts at 0 and snaps each entry.
	/// </summary>
	public void Sort(bool reset = false, string groupName = "none")
	{
        // A missing group is only created and enabled, with nothing to sort.
        if (!draggableObjects.ContainsKey(groupName))
        {
            draggableObjects[groupName] = new List<CogDraggableObject>();

            SetGroupEnabled(groupName, true, false);
        }
        else
        {
            float start = 0.0f;
            float beginIndex = 0.0f;

            if (!reset && draggableObjects[groupName].Count > 0)
            {
                start = draggableObjects[groupName][0].currentEntry;
                beginIndex = draggableObjects[groupName][0].initialEntry;
            }

            draggableObjects[groupName].Sort();

            foreach (CogDraggableObject newEntry in draggableObjects[groupName])
            {
                newEntry.currentEntry = start;
                newEntry.initialEntry = beginIndex;

                if (reset)
                {
                    newEntry.ForceCurrentPosition();
                }

                ++start;
                ++beginIndex;
            }

            InvalidateAllChildrenPositions();
        }        
	}

    public void AddReservedEntry()
    {
        _reservedEntries++;
    }

    public void AddReservedEntries(int amount)
    {
        _reservedEntries += amount;
    }

    /// <summary>
    /// Puts newEntry at oldEntry's index without destroying oldEntry; if oldEntry is absent,
    /// IndexOf gives -1 and newEntry is appended; every entry then snaps.
    /// </summary>
    public void SwapEntries(CogDraggableObject oldEntry, CogDraggableObject newEntry)
    {
        string groupName = oldEntry.GroupName;

        // Get index of oldEntry;
        int index = draggableObjects[groupName].IndexOf(oldEntry);

        RemoveEntry(oldEntry, false);

        AddEntry(newEntry, groupName, index);

        ReIndexEntries(groupName);

        foreach (CogDraggableObject entry in draggableObjects[groupName])
        {
            entry.ForceCurrentPosition();
        }
    }

    /// <summary>
    /// Removes the entry from its own group's list, optionally destroys its GameObject, then
    /// renumbers and invalidates.
    /// </summary>
    public void RemoveEntry(CogDraggableObject toRemove, bool destroyObj = true)
    {
        string groupName = toRemove.GroupName;

        if (draggableObjects.ContainsKey(groupName))
        {
            draggableObjects[groupName].Remove(toRemove);
        }        

        if (destroyObj && toRemove != null)
        {
            Destroy(toRemove.gameObject);
        }

        ReIndexEntries(groupName);

        InvalidateAllChildrenPositions();
    }

    public void RemoveAllEntries()
    {
        // Iterates a copy because RemoveGroup deletes keys from draggableObjects.
        var copyDict = new Dictionary<string, List<CogDraggableObject>>(draggableObjects);

        foreach (var keyValue in copyDict)
        {
            RemoveGroup(keyValue.Key);
        }
    }

    /// <summary>
    /// The group must exist; counts entries that are not hidden.
    /// </summary>
    protected int VisibleCountForGroup(string groupName)
    {
        int count = 0;

        foreach (CogDraggableObject entry in draggableObjects[groupName])
        {
            if (!entry.IsHidden())
            {
                ++count;
            }
        }

        return count;
    }

	/// <summary>
	/// Gives visible entries consecutive logical numbers (counter) and display slots
	/// (indexCounter), then recomputes bounds; reserved slots enlarge the count used for centering
	/// and clamping.
	/// </summary>
	public void ReIndexEntries(string groupName)
	{
        if (!draggableObjects.ContainsKey(groupName))
        {
            return;
        }

        int count = VisibleCountForGroup(groupName) + _reservedEntries;
		// When all entries fit in lastVisibleEntry + 1 slots, shifts the start by half a step when
		// parities need it to stay centered.
		if (centerEntries)
		{
			if (count < lastVisibleEntry + 1)
			{
				float centeringOffset = 0.0f;
				if (lastVisibleEntry % 2 != 0 && count % 2 != 0)
				{
					centeringOffset = -0.5f;
				}

				if (lastVisibleEntry % 2 == 0 && count % 2 == 0)
				{
					centeringOffset = 0.5f;
				}

                activeInitialEntryPosition[groupName] = initialEntryPosition + (centeringOffset * offsetEntryPosition);
			}
			else
			{
                activeInitialEntryPosition[groupName] = initialEntryPosition;
			}
		}

		int counter = 0;
		float indexCounter = 0.0f;	

		if (centerEntries)
		{
			if (count < lastVisibleEntry + 1)
			{
				// With lastVisibleEntry 4 and count 2: offset +0.5 and counter floor(2.5) - 1 = 1,
				// so slots 1.5 and 2.5 centre on 2; count 3 gives no offset and slots 1 to 3. If
				// entries don't fit, both counters stay 0.
				counter = (int)(Mathf.Floor((lastVisibleEntry + 1) / 2) - Mathf.Floor(count/2));
				indexCounter = counter;
			}
		}
		else
		{
            // Keeps the scroll position via the lowest visible slot; the seed is the number of
            // groups, which an empty or all-hidden group keeps.
            float minimumPosition = draggableObjects.Count;
			foreach (CogDraggableObject draggableObject in draggableObjects[groupName])
			{
                if (!draggableObject.IsHidden())
                {
                    minimumPosition = Mathf.Min(minimumPosition, draggableObject.currentEntry);
                }
			}

			indexCounter = minimumPosition;

			// Clamps into [lastVisibleEntry - count, 0]: lastVisibleEntry 4, count 10 and lowest
			// slot -8 give -6; lowest slot 2 gives 0.
			if (indexCounter < lastVisibleEntry - count)
			{
				indexCounter = lastVisibleEntry - count;
			}

			if (indexCounter > 0)
			{
				indexCounter = 0;			
			}
		}

        foreach (CogDraggableObject entry in draggableObjects[groupName])
		{
            if (!entry.IsHidden())
            {
                // Both numbers advance by one per visible entry; hidden entries keep their old
                // values.
                entry.SetEntryNumber(counter++);
                entry.currentEntry = indexCounter++;
            }
		}

        UpdateDragAmountAllowed(groupName);
	}

    /// <summary>
    /// The total count, hidden entries included, decides whether bounds are zero; otherwise they
    /// are (lastVisibleEntry - (visible - 1), 0), e.g. (4 - 9, 0) = (-5, 0) for 10 visible entries.
    /// </summary>
    private void UpdateDragAmountAllowed(string groupName)
    {
        if (draggableObjects[groupName].Count <= lastVisibleEntry)
        {
            bounds[groupName] = Vector2.zero;
        }
        else
        {
            int visibleObjects = 0;

            float minimumPosition = draggableObjects.Count;
            float maximumPosition = 0.0f;
            foreach (CogDraggableObject obj in draggableObjects[groupName])
            {
                if (!obj.IsHidden())
                {
                    minimumPosition = Mathf.Min(minimumPosition, obj.initialEntry);

                    maximumPosition = Mathf.Max(maximumPosition, obj.initialEntry);

                    visibleObjects++;
                }
            }

            float dragMaximum = (lastVisibleEntry - (visibleObjects == 0 ? 0 : visibleObjects - 1));
            float dragMinimum = 0.0f;

            bounds[groupName] = new Vector2(dragMaximum, dragMinimum);
        }
    }

    /// <summary>
    /// Unknown groups get zero bounds, which are stored.
    /// </summary>
    public Vector2 GetBounds(string groupName)
    {
        if (!bounds.ContainsKey(groupName))
        {
            bounds[groupName] = Vector2.zero;
        }

        return bounds[groupName];
    }

    public bool ContainsGroup(string groupName)
    {
        return this.draggableObjects.ContainsKey(groupName);
    }

    /// <summary>
    /// An existing group keeps its entries and flag.
    /// </summary>
    public void CreateGroup(string groupName, bool enabled = true)
    {
        if (!draggableObjects.ContainsKey(groupName))
        {
            draggableObjects[groupName] = new List<CogDraggableObject>();

            SetGroupEnabled(groupName, enabled, false);
        }
    }

    /// <summary>
    /// The flag is stored even for a group not created yet; entries change activation only with
    /// updateEntries.
    /// </summary>
    public void SetGroupEnabled(string groupName, bool enable, bool updateEntries = false)
    {
        enableFlags[groupName] = enable;

        if (updateEntries && draggableObjects.ContainsKey(groupName))
        {
            foreach (CogDraggableObject entry in draggableObjects[groupName])
            {
                entry.gameObject.SetActive(enable);
            }
        }
    }

    /// <summary>
    /// Returns the first enabled key in Dictionary enumeration order, or null when none is enabled.
    /// </summary>
    public string GetFirstEnabledGroup()
    {
        foreach (var pair in enableFlags)
        {
            if (IsGroupEnabled(pair.Key))
            {
                return pair.Key;
            }
        }

        return null;
    }

    public bool IsGroupEnabled(string groupName)
    {
        return enableFlags.ContainsKey(groupName) ? enableFlags[groupName] : false;
    }

    /// <summary>
    /// Returns a new list, so callers may change it without touching the group.
    /// </summary>
    public List<CogDraggableObject> GetObjectsForActiveGroup()
    {
        List<CogDraggableObject> objects = new List<CogDraggableObject>();

        string firstEnabledGroup = GetFirstEnabledGroup();
        if (firstEnabledGroup != null)
        {
            objects.AddRange(GetObjectsForGroup(firstEnabledGroup));
        }

        return objects;
    }

    /// <summary>
    /// Returns the live list of an existing group, so changes alter the group; unknown groups get a
    /// fresh list that is not stored.
    /// </summary>
    public List<CogDraggableObject> GetObjectsForGroup(string groupName)
    {
        if (draggableObjects.ContainsKey(groupName))
        {
            return draggableObjects[groupName];
        }

        return new List<CogDraggableObject>();
    }

    /// <summary>
    /// Copies the list because RemoveEntry edits it; each entry is destroyed, then the key and flag
    /// go.
    /// </summary>
    public void RemoveGroup(string groupName)
    {
        if (draggableObjects.ContainsKey(groupName))
        {
            var entries = new List<CogDraggableObject>(draggableObjects[groupName]);

            foreach (CogDraggableObject entry in entries)
            {
                RemoveEntry(entry);
            }

            draggableObjects.Remove(groupName);
            enableFlags.Remove(groupName);
        }
    }

	// Classes
	public enum DragDirection
    {
        /// <summary>
        /// Update treats any value but y, both included, as x.
        /// </summary>
        x, y, both
    }

    public enum PositionType
    {
        /// <summary>
        /// Relative values are screen fractions that Awake scales to pixels.
        /// </summary>
        Relative, Pixel
    }
}
