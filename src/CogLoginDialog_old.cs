/*
 * Presents the login choice screen and routes the player onward from it. The email button opens
 * the email login dialog. The create-account button logs the current player out and opens faction
 * picking. The Facebook button does nothing. Each route opens its next window before closing this
 * one. A cogUserLoggedIn notification also closes the dialog, so a login finished elsewhere
 * dismisses it.
 */
using System.Collections.Generic;
using UnityEngine;
using CogServer;
using CogServerClient;
using CogNetwork;
using CogNetwork.Shared;
using CogDataNode;
using Holoville.HOTween;
using SmoothMoves;

public class CogLoginDialog_old : CogDialog 
{
	private CogButton _newAcountButton;
	private CogButton _loginButton;
	private CogButton _fbLoginButton;
	private CogInputBox _usernameInput;
	private CogInputBox _passwordInput;
	
	public CogLoginDialog_old(){}
	
	protected override void Start()
	{
		base.Start();
		
		// Added in Start and removed in OnDestroy, the same pairing the button subscriptions below
		// follow.
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedIn", OnLogin);
		
		_newAcountButton = CogTransform.FindChild("DialogBox").FindChild("CreateAccountButton").GetComponent<CogButton>();
		_loginButton = CogTransform.FindChild("DialogBox").FindChild("EmailButton").GetComponent<CogButton>();
		_fbLoginButton = CogTransform.FindChild("DialogBox").FindChild("FacebookButton").GetComponent<CogButton>();
				
		_newAcountButton.ButtonPressedEvent += OnNewAccountPressed;
		_loginButton.ButtonPressedEvent += OnLoginPressed;
		_fbLoginButton.ButtonPressedEvent += OnFBLoginPressed;
	}
	
	
	private void OnLogin(Dictionary<string, object> notificationData)
	{
		Close();
	}
	
	
	private void OnFBLoginPressed(CogButton source)
	{	
	}
	
	
	private void OnLoginPressed(CogButton source)
	{
		CogWindowController.Instance.OpenWindow("Menus/Dialogs/LoginDialogEmail", true, true);
		Close();
	}
	
	private void OnNewAccountPressed(CogButton source)
	{	
		// The player is logged out before faction picking opens, the same order the email dialog's
		// new-user path uses.
		CogPlayerController.Instance.Logout();
		CogWindowController.Instance.OpenWindow("Menus/Dialogs/PickFaction", true, true);
		Close();
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUserLoggedIn", OnLogin);
		
		// Undoes the three subscriptions made in Start, which is the only place these fields are
		// assigned.
		_loginButton.ButtonPressedEvent -= OnLoginPressed;
		_fbLoginButton.ButtonPressedEvent -= OnFBLoginPressed;
		_newAcountButton.ButtonPressedEvent -= OnNewAccountPressed;
	}
}
