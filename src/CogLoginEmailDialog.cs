/*
 * Collects a username and password and sends a login request, with the username prefilled from the
 * last login. _loggingIn and _OkDialog gate Login, so no request is sent while one is pending or
 * while the invalid-input dialog is open. Both the login button and the Return key reach Login.
 * cogUserLoggedIn closes the dialog and clears the flag, and cogUserLoggedOut clears the flag so
 * another attempt is allowed. The listeners are added in Awake, before Start wires the buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using CogServer;
using CogServerClient;
using CogNetwork;
using CogNetwork.Shared;

public class CogLoginEmailDialog : CogDialog
{
	private CogButton _loginButton;
	private CogButton _newUserButton;
	
	private CogInputBox _usernameInput;
	private CogInputBox _passwordInput;
	
	/// <summary>
	/// Handle of the invalid-input OK dialog. While it is non-null, Login does nothing; a destroyed
	/// Unity object compares equal to null, so closing the dialog reopens input.
	/// </summary>
	private GameObject _OkDialog;
	/// <summary>
	/// Set when RequestLogin is sent and cleared by either the logged-in or the logged-out
	/// notification, so repeat submits are ignored in between.
	/// </summary>
	private bool _loggingIn = false;
	
	public CogLoginEmailDialog(){}
	
	protected override void Start()
	{
		base.Start();
		
		_newUserButton = CogTransform.FindChild("DialogBox").FindChild("NewUserButton").GetComponent<CogButton>();
		_loginButton = CogTransform.FindChild("DialogBox").FindChild("LoginButton").GetComponent<CogButton>();
		
		_usernameInput = CogTransform.FindChild("DialogBox").FindChild("Username").FindChild("UsernameInput").GetComponent<CogInputBox>();
		_passwordInput = CogTransform.FindChild("DialogBox").FindChild("Password").FindChild("PasswordInput").GetComponent<CogInputBox>();
		
		GameObject prefabDialog = CogTransform.FindChild("DialogBox/BrowserInstruction").gameObject;
		prefabDialog.SetActive(true);
		
		// Null when no earlier login was recorded, in which case the field is emptied instead; the
		// password field is always emptied.
		string lastUsername = CogSession.GetLastLoginUsername();
		_passwordInput.text = string.Empty;
		if (lastUsername != null)
		{
			_usernameInput.text = lastUsername;
		}
		else
		{
			_usernameInput.text = string.Empty;
		}

		_loginButton.ButtonPressedEvent += OnLoginPressed;
		_newUserButton.ButtonPressedEvent += OnNewUserPressed;
	}
	
	protected override void Awake()
	{
		base.Awake();
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedOut", OnUserLoggedOut);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedIn", OnLogin);
	}
	
	private void OnUserLoggedOut(Dictionary<string, object> notificationData)
	{
		_loggingIn = false;
	}
	
	private void OnLogin(Dictionary<string, object> notificationData)
	{
		Close();
		_loggingIn = false;
	}
	
	private void OnNewUserPressed(CogButton source)
	{	
		CogPlayerController.Instance.Logout();
		CogWindowController.Instance.OpenWindow("Menus/Dialogs/PickFaction", true, true);
		Close();
	}
	
	private void OnCancelPressed(CogButton source)
	{
		Close();
	}
	
	
	private void OnLoginPressed(CogButton source)
	{	
		Login();
	}
	
	private void Login()
	{
		if (_OkDialog == null && _loggingIn == false)
		{
			// Both fields must pass the session's checks; if either fails, no request is sent and
			// the OK dialog is shown instead.
			if (CogSession.IsValidUsername(_usernameInput.text) && CogSession.IsValidPassword(_passwordInput.text))
			{
				_loggingIn = true;
				CogSession.Instance.RequestLogin(_usernameInput.text, _passwordInput.text, false);
			}
			else
			{
				_OkDialog = CogWindowController.Instance.DisplayOKDialog("Invalid Username", "Usernames are required to be at least X characters. You entered: "+_usernameInput.text, null, false, false);
			}
		}
	}
	
	private void OnGUI()
	{
		// Event.isKey is true for both the key-down and the key-up event, so one Return press
		// calls Login twice. After the first call sets _loggingIn or _OkDialog, the second call
		// does nothing.
		if(Event.current.isKey && Event.current.keyCode == KeyCode.Return)
		{
			Login();
		}
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUserLoggedIn", OnLogin);
	}
}
