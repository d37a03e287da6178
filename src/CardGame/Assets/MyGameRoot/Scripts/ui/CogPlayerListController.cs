/*
 * Button for one chat user. Initialize shows the shortened name and rank icons, and pressing it
 * opens a direct message unless the user is the local one. CompareTo supplies the order used by
 * the player list.
 */
using UnityEngine;

public class CogChatPlayerButtonController : CogDraggableObject 
{
	private CogChatUser _user;
	
	public CogChatUser User
	{
		get { return _user; }
	}
	
	private CogButton _myButton;
	
	public float LabelWidth = 200f;
	
	protected override void Awake ()
	{
		base.Awake ();
		_myButton = CogTransform.FindChild("Button").GetComponent<CogButton>();
		_myButton.ButtonPressedEvent += this.OnButtonPressed;
	}
	
	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
	}
	
	protected override void OnButtonPressed (CogButton source)
	{
		// The local user is recognized by name, so any user with the same name is treated as self.
		if (_user.name != CogLobbyChatNetworkController.Instance.MyUser.name && CogLobbyChatGUIController.Instance != null)
		{
			CogLobbyChatGUIController.Instance.PopulateDirectMessage(_user);
		}
	}
	
	public void Initialize(CogChatUser user)
	{
		_user = user;
		
		CogUtil.SetShortenedStringOnMesh(CogTransform.FindChild("PlayerName").GetComponent<CogTextMesh>(), _user.name, LabelWidth);
		
		
		string spriteName = CogUtil.GetRankIconFromRank(user.ranking);
		tk2dSprite sprite;
		sprite = CogTransform.FindChild("Rank").FindChild("RankIcon").GetComponent<tk2dSprite>();
		sprite.spriteId = sprite.GetSpriteIdByName(spriteName);
	
		spriteName = CogUtil.GetDivisionIconFromId(5);
		sprite = CogTransform.FindChild("Rank").FindChild("DivisionIcon").GetComponent<tk2dSprite>();
		sprite.spriteId = sprite.GetSpriteIdByName(spriteName);
		
		
	}
	
	/// <summary>
	/// Ranked users (ranking above 0) come before unranked ones. Among ranked users a lower ranking
	/// comes first, and ties fall back to name. Example: rankings 3, 0 and 1 sort as 1, 3, then 0.
	/// Objects of other types compare equal.
	/// </summary>
	public override int CompareTo (CogDraggableObject obj)
	{
		if (obj is CogChatPlayerButtonController)
		{
			CogChatPlayerButtonController otherObject = ((CogChatPlayerButtonController)obj);
			
			if (otherObject.User.ranking == 0 && User.ranking > 0)
			{
				return -1;
			}
			else if (otherObject.User.ranking > 0 && User.ranking == 0)
			{
				return 1;
			}
			else if (otherObject.User.ranking != User.ranking)
			{
				return User.ranking.CompareTo(otherObject.User.ranking);
			}
			return User.name.CompareTo(otherObject.User.name);
		}
		return 0;
	}
	
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
	}
}
