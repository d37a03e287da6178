/*
 * Signs the player up with an email address. Pressing the save button checks the email, shows a
 * waiting dialog and sends a create-user request with the session username and this dialog's
 * generated password. The account-created notification closes the waiting dialog and, on success,
 * logs in with that same password. The login notification then closes this dialog. Both listeners
 * are added in Awake and removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using CogServer;
using CogServerClient;
using CogNetwork;
using CogNetwork.Shared;

public class CogSaveDataDialog : CogDialog {

	private CogButton _fbLoginButton;
	private CogButton _actionButton;
	
	private CogInputBox _emailInput;
	private GameObject _waitingDialog;
	/// <summary>
	/// A new GUID written as 32 hex digits without hyphens. It is fixed for the dialog's lifetime,
	/// so the later login reuses the exact password sent in the request.
	/// </summary>
	private string _password = System.Guid.NewGuid().ToString("N");
	
	public CogSaveDataDialog()
	{
	}
	
	protected override void Start()
	{
		base.Start();
		
		_actionButton = CogTransform.FindChild("DialogBox").FindChild("SaveButton").GetComponent<CogButton>();
		_fbLoginButton = CogTransform.FindChild("DialogBox").FindChild("FacebookButton").GetComponent<CogButton>();
		
		_emailInput = CogTransform.FindChild("DialogBox").FindChild("UsingEmailTextBox").FindChild("EmailInput").GetComponent<CogInputBox>();
		
		_actionButton.ButtonPressedEvent += OnActionPressed;
		_fbLoginButton.ButtonPressedEvent += OnFBLoginPressed;
	}
	
	protected override void Awake()
	{
		base.Awake();
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedIn", OnLogin);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogAccountCreated", OnAccountCreated);
	}
	
	private void OnFBLoginPressed(CogButton source)
	{	
	}
	
	private void OnActionPressed(CogButton source)
	{	
		// An invalid email only shows an error dialog and sends nothing.
		if (CogSession.IsValidEmail(_emailInput.text))
		{
			// The returned dialog is kept so OnAccountCreated can close it when the reply arrives.
			_waitingDialog = CogWindowController.Instance.DisplayOKDialog("Creating Account", "Creating your new user account",null, true, true);
			CreateUserRequest message = new CreateUserRequest();
			message.name = CogSession.GetUsername();
			message.password = _password;
			message.email = _emailInput.text;
			message.version = "1";
			message.facebookId = null;
			message.facebookToken = null;
		
			CogNetworkController.Instance.Send(message);
		}
		else
		{
			CogWindowController.Instance.DisplayOKDialog("Invalid Email", "Valid E-mail is required. You entered: "+_emailInput.text);
		}
	}
	
	private void OnNoThanksPressed(CogButton source)
	{
		CogWindowController.Instance.OpenWindow("Menus/Dialogs/SavePasswordDialog", true, true);
		Close();
	}
	
	private void OnLogin(Dictionary<string, object> notificationData)
	{
		Close();
	}
	
	private void OnAccountCreated(Dictionary<string, object> notificationData)
	{
		// This runs before the success check, so the waiting dialog closes on both outcomes.
		CogWindowController.Instance.CloseWindow(_waitingDialog);
		
		// The notification must carry a boolean "success" entry, or this lookup or cast throws.
		bool success = (bool)notificationData["success"];
		if (success == true)
		{
			// No Close here: OnLogin closes the dialog once the login notification arrives.
			CogSession.Instance.RequestLogin(CogSession.GetUsername(), _password, false);
		}
		else
		{
			string error = "UnknownError";
			// "error" wins over "status". If neither holds a value, the message shows
			// "UnknownError".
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
