/*
 * Scrolls the content transform on this GameObject vertically using a mouse drag and the scroll
 * wheel. The content's y is kept between the y recorded in Awake (the top) and MaxPositionY (the
 * bottom). MaxPositionY is recomputed only when ContentHeight is set, so callers must assign
 * ContentHeight for any scrolling to happen.
 */
using UnityEngine;

public class CogScrollPanel : CogMonoBehaviour
{
	public Vector2 ViewableAreaDimensions = new Vector2(600, 600);
	
	public bool EnableScroll = true;
	
	public GameObject touchObject = null;
	/// <summary>
	/// Zero by default, which disables wheel scrolling.
	/// </summary>
	public float mouseWheelScrollSpeed = 0;
	
	private CogScaleTransformBehavior _content = null;	
	private Vector2 _lastPoint = new Vector2();
	private bool _mouseDown = false;			
		
	private float _contentHeight = 0;
	
	private float _maxPositionY = 0;
	private float _initialContentY = 0;
	
	public float ContentHeight {
		get {
			return _contentHeight;
		}
		set {
			_contentHeight = value;
			RefreshMaxPosition();
		}
	}
	
	public float MaxPositionY {
		get {
			return _maxPositionY;
		}
	}
	
	public float MinPositionY {
		get {
			return _initialContentY;
		}
	}
	
	public float CurrentPosition {
		get {
			return _content.localPosition.y;
		}
	}
	
	public bool CanScroll {
		get {
			// False until ContentHeight exceeds the viewable height.
			return _maxPositionY != _initialContentY;
		}
	}
	
	protected override void Start ()
	{
		base.Start ();
	}
	
	protected override void Awake ()
	{
		base.Awake ();
		
		_content = gameObject.GetComponent<CogScaleTransformBehavior>();
		
		// The starting y becomes the fixed top limit; later scrolling only raises y above it.
		_initialContentY = _content.localPosition.y;
		_maxPositionY = _initialContentY;
	}
	
	protected override void Update ()
	{	
		base.Update();
		if (!Application.isPlaying || !EnableScroll) {
			return;
		}
		
		bool touchStartedInValidLocation = TouchStartingInValidLocation();
		// A drag can only begin inside the touch area, but releasing anywhere ends it.
		if (Input.GetMouseButtonDown(0) && touchStartedInValidLocation) {
			_mouseDown = true;
		}
		if (Input.GetMouseButtonUp(0)) {
			_mouseDown = false;
			_lastPoint = Vector2.zero;
		}
		
		float movementAmount = 0;
		if (_mouseDown) {
			Vector2 mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			// A zero last point marks the first frame of a drag, so that frame adds no movement
			// and only records the position.
			if (_lastPoint != Vector2.zero) {
				movementAmount += mousePos.y - _lastPoint.y;
			}
			
			_lastPoint = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		}
		
		// The wheel only scrolls while the cursor is over the touch area, or anywhere when there
		// is no touch object.
		if (touchStartedInValidLocation) {
			movementAmount += (mouseWheelScrollSpeed*Input.GetAxis("Mouse ScrollWheel"));
		}
		
		if (movementAmount != 0) {
			MoveByAmount(movementAmount);
		}
	}
	
	public void MoveByAmount (float movementAmount)
	{	
		//don't bother scrolling the guy if there's nothing to scroll
		if (ContentHeight < ViewableAreaDimensions.y) {
			return;
		}
		
		if (movementAmount < 0 ) {
			if (_content.localPosition.y > _initialContentY) {
				// Negative amounts scroll toward the top and are limited to the remaining
				// distance.
				movementAmount = Mathf.Min(movementAmount, _content.localPosition.y - _initialContentY);
				_content.AddToLocalPosition(new Vector3(0, movementAmount, 0));
			}
			else {
				movementAmount = 0;
				_content.SetLocalPositionY(_initialContentY);
			}
		}
		else if ( movementAmount > 0 ) {
			if (_content.localPosition.y < _maxPositionY) {				
				// For example, with the top at 0, a max of 400 and y at 350, a move of +100 is cut
				// to 50, so y lands exactly on 400.
				movementAmount = Mathf.Min(movementAmount, _maxPositionY - _content.localPosition.y);
				_content.AddToLocalPosition(new Vector3(0, movementAmount, 0));
			}
			else {
				movementAmount = 0;
				_content.SetLocalPositionY (_maxPositionY);
			}
		}
		
		// A final clamp keeps y in range even if it was already out of bounds before the call.
		float clampedY = Mathf.Clamp (_content.localPosition.y, _initialContentY, _maxPositionY);
		_content.SetLocalPositionY (clampedY);
	}
	
	public void ScrollToBottom ()
	{
		if (CurrentPosition < MaxPositionY) {
			MoveByAmount(MaxPositionY - CurrentPosition);
			// Tells children that their visibility may have changed; objects with no receiver are
			// ignored.
			gameObject.BroadcastMessage("UpdateVisibility", null, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public bool IsAtBottom ()
	{
		// Exact comparison works because scrolling and clamping set y to the bound value itself.
		return CurrentPosition == MaxPositionY;
	}
	
	public bool IsAtTop ()
	{
		return CurrentPosition == _initialContentY;
	}

	//can be public and called from a Respond method if a change is made to one of the menus on the ScrollPanel
	private void RefreshMaxPosition ()
	{		
		if (_contentHeight > ViewableAreaDimensions.y) {
			// For example, content 1000 tall with a 600-tall view and a top at 0 gives a max of
			// 400.
			_maxPositionY = _contentHeight - ViewableAreaDimensions.y + _initialContentY;
		}
		else {
			_maxPositionY = _initialContentY;
		}
	}
	
	public void SetToTop ()
	{
		_content.SetLocalPositionY(_initialContentY);
	}
	
	//clamps the currentY value to the max position
	public void SetCurrentY (float y)
	{
		scaleBehavior.SetLocalPositionY(Mathf.Clamp(y, _initialContentY, _maxPositionY));
	}
	
	public void ClampPosition ()
	{
		scaleBehavior.SetLocalPositionY(Mathf.Clamp (CurrentPosition, _initialContentY, _maxPositionY));
	}
	
	private bool TouchStartingInValidLocation ()
	{
		if (touchObject == null) {
			return true;
		}
		
		MonoBehaviour touchBehavior = touchObject.GetComponent<MonoBehaviour>();
		// The first MonoBehaviour found on the touch object is used for the hit test.
		return CogUtil.MouseIsOver(touchBehavior, false);
	}
}
