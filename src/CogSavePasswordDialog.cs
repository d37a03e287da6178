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
	
	public CogSavePasswordDialog(){}
	
	protected override void Start()
	{
		base.Start();
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedIn", OnLogin);
		
		_actionButton = CogTransform.FindChild("LoginContent").FindChild("OKButton").GetComponent<CogButton>();
		_passwordInput = CogTransform.FindChild("LoginContent").FindChild("Password").FindChild("Input").GetComponent<CogInputBox>();
		_repasswordInput = CogTransform.FindChild("LoginContent").FindChild("RePassword").FindChild("Input").GetComponent<CogInputBox>();
		
		_actionButton.ButtonPressedEvent += OnActionPressed;
	}
	
	private void OnActionPressed(CogButton source)
	{	
		if (_passwordInput.text != _repasswordInput.text)
		{
			CogWindowController.Instance.DisplayOKDialog("Typo?", "The passwords you entered do not match. Please try again.");
			_passwordInput.text = string.Empty;
			_repasswordInput.text = string.Empty;
			return;
		}
		
		if (CogSession.IsValidPassword(_passwordInput.text))
		{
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
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUserLoggedIn", OnLogin);
	}
}
