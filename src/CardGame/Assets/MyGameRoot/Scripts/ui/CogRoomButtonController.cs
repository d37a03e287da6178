/*
 * Ribbon button for one chat room. Selecting it disables the button, swaps to the selected sprite,
 * slides right by SelectedXPos over 0.125 seconds, notifies the list controller and sends a join
 * message with the room name. Deselect reverses the visual changes and sends nothing.
 */
using UnityEngine;

public class CogChatRoomButtonController : CogMonoBehaviour
{
	private tk2dSprite _mySprite;
	
	private CogButton _myButton;
	private bool _selected = false;
	
	private CogChatRoomListController _listController;
	
	private CogChatRoom _room;
	public CogChatRoom Room
	{
		get { return _room; }
		set { _room = value; }
	}
	
	public float NamePixelWidth = 200f;
	
	public const int MAX_CHARACTERS_IN_NAME = 12;
	
	public float SelectedXPos = 30f;
	
	protected override void Awake ()
	{
		base.Awake ();
		_mySprite = GetComponent<tk2dSprite>();
		_myButton = GetComponent<CogButton>();
		_myButton.ButtonPressedEvent += this.OpenRoom;
	}
	
	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
	}
	
	public void Initialize(CogChatRoom room, CogChatRoomListController controller)
	{
		_room = room;
		_listController = controller;
		CogUtil.SetShortenedStringOnMesh(CogTransform.FindChild("Label").GetComponent<CogTextMesh>(), room.name, NamePixelWidth);
	}
	
	private void OpenRoom(CogButton source)
	{
		Select();
	}
	
	public void Select()
	{
		// The _selected guard makes repeated calls no-ops, so slides do not stack. Example: a
		// ribbon at x 10 moves to 40 on select and back to 10 on deselect.
		if (!_selected)
		{

			_myButton.UseMouseOver = false;
			_myButton.SetEnabled(false,false);

			
			_selected = true;
			_mySprite.spriteId = _mySprite.GetSpriteIdByName("chat_room_ribbon_selected");
			
			StartCoroutine(CogUtil.TweenFloat(SetLocalX, scaleBehavior.localPosition.x, scaleBehavior.localPosition.x + SelectedXPos, .125f, 0f));
			// Needs Initialize to have set _listController first.
			_listController.SelectingRoom(_room.id);
			CogLobbyChatNetworkController.Instance.SendJoinMessage(_room.name);
		}
	}
	
	public void Deselect()
	{
		if (_selected)
		{
			
			_myButton.UseMouseOver = true;
			_myButton.SetEnabled(true, false);
			
			_selected = false;
			_mySprite.spriteId = _mySprite.GetSpriteIdByName("chat_room_ribbon_unselected");
			
			StartCoroutine(CogUtil.TweenFloat(SetLocalX, scaleBehavior.localPosition.x, scaleBehavior.localPosition.x - SelectedXPos, .125f, 0f));
		}
	}
	
	/// <summary>
	/// Callback that the tween uses to move the ribbon on each step.
	/// </summary>
	public void SetLocalX(float x)
	{
		scaleBehavior.SetLocalPositionX(x);
	}

}
