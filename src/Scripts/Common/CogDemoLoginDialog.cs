/*
 * Login dialog prefilled with the last username. Valid credentials are sent to the session, and a
 * logged-in notification opens the wait-for-game dialog and closes this one. Start finds the
 * inputs and wires the login and cancel buttons. Awake subscribes to the notification and
 * OnDestroy removes it.
 */
using UnityEngine;
using System.Collections.Generic;
using CogNetwork;
using CogNetwork.GameService;
using CogNetwork.Shared;

public class CogDemoLoginDialog : CogDialog 
{
    private CogButton _loginButton;
    private CogButton _cancelButton;
    private CogInputBox _usernameInput;
    private CogInputBox _passwordInput;

    protected override void Start()
    {
        base.Start();
        _cancelButton = (CogButton)CogTransform.FindChild("DialogBox").FindChild("CancelButton").GetComponent<CogButton>();
        _loginButton = (CogButton)CogTransform.FindChild("DialogBox").FindChild("LoginButton").GetComponent<CogButton>();
        _usernameInput = (CogInputBox)CogTransform.FindChild("DialogBox").FindChild("Username").FindChild("UsernameInput").GetComponent<CogInputBox>();
        _passwordInput = (CogInputBox)CogTransform.FindChild("DialogBox").FindChild("Password").FindChild("PasswordInput").GetComponent<CogInputBox>();
        // The password field starts empty. The username uses the last login name, or empty text
        // when there is none.
        string lastUser = CogSession.GetLastLoginUsername();
        _passwordInput.text = string.Empty;
        if (lastUser != null)
        {
            _usernameInput.text = lastUser;
        }
        else
        {
            _usernameInput.text = string.Empty;
        }
        _loginButton.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.OnLoginPressed);
        _cancelButton.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.OnCancelPressed);
    }

    protected override void Awake()
    {
        base.Awake();
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedIn", new CogNotificationController.RespondingFunc(OnLogin));
    }

    /// <summary>
    /// Reacts to any logged-in notification: it opens the wait dialog first, then Close removes
    /// this window.
    /// </summary>
    private void OnLogin(Dictionary<string, object> notificationData)
    {
        CogWindowController.Instance.OpenWindow("Menus/Dialogs/DemoWaitForGameDialog", true, true);
        Close();
    }

    private void OnCancelPressed(CogButton source)
    {
        Close();
    }

    /// <summary>
    /// Both username and password must pass the session validators, or an "Invalid Login" dialog
    /// with a help contact is shown and nothing is sent. The third RequestLogin argument is false
    /// here, while the account-creation dialog passes true.
    /// </summary>
    private void OnLoginPressed(CogButton source)
    {
        UnityEngine.Debug.LogError("[ERROR] Login Pressed!");
        if (CogSession.IsValidUsername(_usernameInput.text) && CogSession.IsValidPassword(_passwordInput.text))
        {
            CogNetwork.CogSession.Instance.RequestLogin(_usernameInput.text, _passwordInput.text, false);
        }
        else
        {
            CogWindowController.Instance.DisplayOKDialog("Invalid Login",
                "Request login help by emailing: help@studio.example", null, false);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        UnityEngine.Debug.LogError("[ERROR] Destroy in CogDemoLogin?");
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUserLoggedIn", new CogNotificationController.RespondingFunc(OnLogin));
    }
}
