/*
 * Collects a password twice, creates an account for the session username with it, then logs in.
 * Mismatched entries clear both fields and stop. A matching, valid password shows a waiting dialog
 * and sends a CreateUserRequest. The cogAccountCreated reply closes the waiting dialog, then
 * either logs in with the session username and the password still in the field, or shows the
 * error. cogUserLoggedIn then closes this dialog. The listeners are added in Start rather than
 * Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using CogServer;
using CogServerClient;
using CogNetwork;
using CogNetwork.Shared;

public class CogSavePasswordDialog : CogDialog {
	private CogButton _actionButton;
	private CogInputBox _passwordInput;
	private CogInputBox _repasswordInput;
	private GameObject _waitingDialog;
	
	public CogSavePasswordDialog(){}
	
	protected override void Start()
	{
		base.Start();
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedIn", OnLogin);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogAccountCreated", OnAccountCreated);
		
		_actionButton = CogTransform.FindChild("LoginContent").FindChild("OKButton").GetComponent<CogButton>();
		_passwordInput = CogTransform.FindChild("LoginContent").FindChild("Password").FindChild("Input").GetComponent<CogInputBox>();
		_repasswordInput = CogTransform.FindChild("LoginContent").FindChild("RePassword").FindChild("Input").GetComponent<CogInputBox>();
		
		_actionButton.ButtonPressedEvent += OnActionPressed;
	}
	
	private void OnActionPressed(CogButton source)
	{	
		// The match is checked before validity, so a mismatch never reaches IsValidPassword. Both
		// fields are cleared so the player retypes both.
		if (_passwordInput.text != _repasswordInput.text)
		{
			CogWindowController.Instance.DisplayOKDialog("Typo?", "The passwords you entered do not match. Please try again.");
			_passwordInput.text = string.Empty;
			_repasswordInput.text = string.Empty;
			return;
		}
		
		if (CogSession.IsValidPassword(_passwordInput.text))
		{
			_waitingDialog = CogWindowController.Instance.DisplayOKDialog("Creating Account", "Creating your new user account",null, true, true);
			CreateUserRequest message = new CreateUserRequest();
			message.name = CogSession.GetUsername();
			// Unlike the save-data dialog, no email or Facebook fields are set here.
			message.password = _passwordInput.text;
			message.version = "1";
		
			CogNetworkController.Instance.Send(message);
		}
		else
		{
			CogWindowController.Instance.DisplayOKDialog("Invalid Password", "The passwords you entered needs to be X,Y, and Z.");
		}
	}
	
	private void OnLogin(Dictionary<string, object> notificationData)
	{
		Close();
	}
	
	private void OnAccountCreated(Dictionary<string, object> notificationData)
	{
		CogWindowController.Instance.CloseWindow(_waitingDialog);
		
		// success must be a boolean entry, or the cast throws.
		bool success = (bool)notificationData["success"];
		if (success == true)
		{
			// Reads the password back from the input field, so the field must not change between
			// sending the request and this reply.
			CogSession.Instance.RequestLogin(CogSession.GetUsername(), _passwordInput.text, false);
		}
		else
		{
			string error = "UnknownError";
			// error wins over status; with neither present, UnknownError is shown.
			if (notificationData.ContainsKey("error") && notificationData["error"] != null)
			{
				error = (string)notificationData["error"];
			}
			else if (notificationData.ContainsKey("status") && notificationData["status"] != null)
			{
				error = (string)notificationData["status"];
			}
			
			CogWindowController.Instance.DisplayOKDialog("Error", "An error occurred trying to create your account. Error: "+error);
		}
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUserLoggedIn", OnLogin);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAccountCreated", OnAccountCreated);
	}
}
