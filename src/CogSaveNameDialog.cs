/*
 * Takes a username. If the session's check accepts it, the name is stored on the player, the
 * save-data dialog opens, and two OK dialogs follow. Otherwise an invalid-username message is
 * shown. The lookups and the button subscription happen in Awake, and OnDestroy removes the
 * subscription.
 */
using UnityEngine;
using CogServer;
using CogServerClient;
using CogNetwork;
using CogNetwork.Shared;

public class CogSaveNameDialog : CogDialog 
{
	private CogButton _actionButton;
	private CogInputBox _usernameInput;
	
	public CogSaveNameDialog(){}
	
	protected override void Awake()
	{
		base.Awake();
		
		_actionButton = CogTransform.FindChild("DialogBox").FindChild("OKButton").GetComponent<CogButton>();
		_usernameInput = CogTransform.FindChild("DialogBox").FindChild("Username").FindChild("UsernameInput").GetComponent<CogInputBox>();
		
		_actionButton.ButtonPressedEvent += OnActionPressed;
	}
	
	private void OnActionPressed(CogButton source)
	{
		if (CogSession.IsValidUsername(_usernameInput.text))
		{
			// Only the local player's name is set here. No request is sent and this dialog is not
			// closed.
			CogPlayerController.Instance.Player.Username = _usernameInput.text;
			CogWindowController.Instance.OpenWindow("Menus/Dialogs/SaveDataDialog", true, true);

			CogWindowController.Instance.DisplayOKDialog("CONGRATS","You just completed all of the challenges and won something neat.");
			CogWindowController.Instance.DisplayOKDialog("CHALLENGES!","You will now do a bunch of challenges. First challenge, click the COMPLETE button.","complete");
		}
		else
		{
			CogWindowController.Instance.DisplayOKDialog("INVALID USERNAME", "Usernames are required to be at least X characters. You entered: "+_usernameInput.text);
		}
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		_actionButton.ButtonPressedEvent -= OnActionPressed;
	}
}
