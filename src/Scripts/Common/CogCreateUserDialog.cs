/*
 * Validates sign-up fields, creates an account, logs in with the same credentials and saves the
 * faction, chaining three server notifications. Awake subscribes to the account-created, logged-in
 * and faction-chosen notifications, and Start looks up the inputs and wires the save button. After
 * a submit, OnAccountCreated requests a login with the saved credentials, OnLogin asks the player
 * controller to pick a faction, and OnFactionPicked finishes the flow. One waiting dialog is
 * reused across these steps through UpdateOKDialog.
 */
using UnityEngine;
using System.Collections.Generic;
using CogNetwork;
using CogNetwork.Shared;

public class CogCreateUserDialog : CogDialog
{
    private CogButton _actionButton;
    private CogInputBox _emailInput;
    private CogInputBox _passwordInput;
    private CogInputBox _confirmPasswordInput;
    private CogInputBox _usernameInput;
    /// <summary>
    /// Waiting dialog opened on submit. Each step stores the return value of UpdateOKDialog here so
    /// the last step can close it.
    /// </summary>
    private GameObject _waitingDialog;
    /// <summary>
    /// Credentials captured at submit time and reused by OnAccountCreated for the login request.
    /// </summary>
    private string _savedUser;
    private string _savedPassword;

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        CogEventController.Instance.DispatchEvent("Player.CreateAccount.CreateUserDialog");
        CogEventController.Instance.DispatchLocalMilestone("CreateUserDialog");
        _actionButton = (CogButton)CogTransform.FindChild("DialogBox").FindChild("SaveButton").GetComponent<CogButton>();
        _emailInput = (CogInputBox)CogTransform.FindChild("DialogBox").FindChild("Email").FindChild("EmailInput").GetComponent<CogInputBox>();
        _usernameInput = (CogInputBox)CogTransform.FindChild("DialogBox").FindChild("AUsername").FindChild("UsernameInput").GetComponent<CogInputBox>();
        _passwordInput = (CogInputBox)CogTransform.FindChild("DialogBox").FindChild("Password").FindChild("PasswordInput").GetComponent<CogInputBox>();
        _confirmPasswordInput = (CogInputBox)CogTransform.FindChild("DialogBox").FindChild("PasswordConfirm").FindChild("PasswordInput").GetComponent<CogInputBox>();

        _actionButton.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(OnActionPressed);
    }

    protected override void Awake()
    {
        base.Awake();
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedIn", new CogNotificationController.RespondingFunc(OnLogin));
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogAccountCreated", new CogNotificationController.RespondingFunc(OnAccountCreated));
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogFactionChosen", new CogNotificationController.RespondingFunc(OnFactionPicked));
    }

    /// <summary>
    /// Checks run in order: email, password, username, then confirmation. Only the first failure is
    /// shown, and nothing is sent until all of them pass.
    /// </summary>
    private void OnActionPressed(CogButton source)
    {
        if (!CogSession.IsValidEmail(_emailInput.text))
        {
            CogWindowController.Instance.DisplayOKDialog("Invalid Email", "Valid E-mail is required. You entered: " + _emailInput.text, null, false);
        }
        else if (!CogSession.IsValidPassword(_passwordInput.text))
        {
            CogWindowController.Instance.DisplayOKDialog("Invalid Password", "Valid Password is required. You entered: " + _passwordInput.text, null, false);
        }
        else if (!CogSession.IsValidUsername(_usernameInput.text))
        {
            CogWindowController.Instance.DisplayOKDialog("Invalid Username", "Valid Username is required. You entered: " + _usernameInput.text, null, false);
        }
        else if (_confirmPasswordInput.text != _passwordInput.text)
        {
            CogWindowController.Instance.DisplayOKDialog("Invalid Password", "Your password and password confirmation do not match.", null, false);
        }
        else
        {
            this._waitingDialog = CogWindowController.Instance.DisplayOKDialog("Creating Account", "Creating your new user account", null, true, true);

            CreateUserRequest request = new CreateUserRequest();
            request.name = _usernameInput.text;
            request.password = _passwordInput.text;
            request.email = _emailInput.text;
            request.version = "1";
            request.facebookId = null;
            request.facebookToken = null;

            _savedUser = _usernameInput.text;
            _savedPassword = _passwordInput.text;

            CogNetwork.CogNetworkController.Instance.Send(request);

        }
    }

    /// <summary>
    /// Does not inspect notificationData. Any logged-in notification received while this dialog
    /// exists updates the waiting dialog and starts PickFaction.
    /// </summary>
    private void OnLogin(Dictionary<string, object> notificationData)
    {
        this._waitingDialog = CogWindowController.Instance.UpdateOKDialog(this._waitingDialog, "Login Successful", "Saving your Faction", null, true, true);

        CogPlayerController.Instance.PickFaction();
    }

    private void OnAccountCreated(Dictionary<string, object> notificationData)
    {
        // "success" must be present as a bool, or the cast throws.
        bool success = (bool)notificationData["success"];

        if (success)
        {

            this._waitingDialog = CogWindowController.Instance.UpdateOKDialog(this._waitingDialog, "Account Created", "Logging in", null, true, true);

            CogEventController.Instance.DispatchLocalMilestone("OnAccountCreated");

            CogNetwork.CogSession.Instance.RequestLogin(_savedUser, _savedPassword, true);
        }
        else
        {
            // The error text falls back from "error" to "status" to this default. A key that is
            // present but null counts as absent.
            string errorMessage = "An unknown error occurred trying to create your account. Please try again.";
            if (notificationData.ContainsKey("error") && notificationData["error"] != null)
            {
                errorMessage = (string)notificationData["error"];
            }
            else if (notificationData.ContainsKey("status") && notificationData["status"] != null)
            {
                errorMessage = (string)notificationData["status"];
            }
            this._waitingDialog = CogWindowController.Instance.UpdateOKDialog(this._waitingDialog, "Account Creation Failed", errorMessage, "Okay", false);
        }
    }

    /// <summary>
    /// On success it records the milestone, closes the waiting dialog, passes the notification to
    /// the player controller and closes this dialog.
    /// </summary>
    private void OnFactionPicked(Dictionary<string, object> notificationData)
    {
        bool success = (bool)notificationData["success"];

        if (success)
        {
            CogEventController.Instance.DispatchLocalMilestone("OnFactionSaved");
            CogWindowController.Instance.CloseWindow(this._waitingDialog);
            CogPlayerController.Instance.OnFactionPicked(notificationData);
            Close();
        }
        else
        {
            // Uses the same "error", "status", default fallback as OnAccountCreated.
            string errorMessage = "An unknown error occurred trying to save your faction. Please try again.";
            if (notificationData.ContainsKey("error") && notificationData["error"] != null)
            {
                errorMessage = (string)notificationData["error"];
            }
            else if (notificationData.ContainsKey("status") && notificationData["status"] != null)
            {
                errorMessage = (string)notificationData["status"];
            }
            this._waitingDialog = CogWindowController.Instance.UpdateOKDialog(this._waitingDialog, "Faction Error", errorMessage
                , "Okay", false);
            // On failure this dialog closes as well, leaving only the error dialog.
            Close();
        }
    }
    /// <summary>
    /// Removes the three subscriptions made in Awake.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogFactionChosen", new CogNotificationController.RespondingFunc(OnFactionPicked));
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUserLoggedIn", new CogNotificationController.RespondingFunc(OnLogin));
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAccountCreated", new CogNotificationController.RespondingFunc(OnAccountCreated));
    }
}
