/*
 * Profile screen that shows the login state and offers login, logout and new-user buttons. Start
 * registers RefreshLoginStatus for cogUserLoggedOut and cogUserLoggedIn, finds its buttons and
 * status label under Content, hides the lobby chat tab when one exists, then draws the state once.
 * OnDestroy removes both listeners. Login and logout presses do not redraw the screen themselves,
 * so the view changes when the matching notification arrives.
 */
using CogNetwork.Monetization;
using System.Collections.Generic;
using UnityEngine;

public class CogProfileMenuController : CogMonoBehaviour
{
    private CogButton _loginCogButton;
    private CogButton _logoutCogButton;
    private CogButton _newUserCogButton;

    private CogTextMesh _loginStatus;

    public Color UnselectedTabTextColor = new Color(255f, 233f, 158f, 255f);
    public Color SelectedTabTextColor = new Color(0, 0, 0, 255f);

    /// <summary>
    /// The null default lets this act both as a notification handler and as a direct call; the
    /// payload is never read.
    /// </summary>
    private void RefreshLoginStatus(Dictionary<string, object> notificationData = null)
    {
        if (CogNetwork.CogSession.IsLoggedIn())
        {
            // The status label is shown in both branches; only its text and which of login or
            // logout is visible differ.
            _loginStatus.gameObject.SetActive(true);

            _logoutCogButton.gameObject.SetActive(true);
            _loginCogButton.gameObject.SetActive(false);

            // The upper-cased username is passed as an argument to the profile.LoggedIn text.
            _loginStatus.SetText("profile.LoggedIn", LocalizationSettings.LanguageFiles.Menus, CogNetwork.CogSession.GetUsername().ToUpper());
        }
        else
        {
            _loginStatus.gameObject.SetActive(true);
            _loginStatus.SetText("profile.LoggedOut", LocalizationSettings.LanguageFiles.Menus);

            _logoutCogButton.gameObject.SetActive(false);
            _loginCogButton.gameObject.SetActive(true);
        }
    }


    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();

        //Add Listeners for player login/logout
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedOut", RefreshLoginStatus);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedIn", RefreshLoginStatus);

        _logoutCogButton = CogTransform.FindChild("Content").FindChild("LogoutButton").GetComponent<CogButton>();
        _loginCogButton = CogTransform.FindChild("Content").FindChild("LoginButton").GetComponent<CogButton>();
        _newUserCogButton = CogTransform.FindChild("Content").FindChild("NewUserButton").GetComponent<CogButton>();

        _loginStatus = CogTransform.FindChild("Content").FindChild("LoginStatus").GetComponent<CogTextMesh>();

        _logoutCogButton.ButtonPressedEvent += OnLogoutPressed;
        _loginCogButton.ButtonPressedEvent += OnLoginPressed;
        _newUserCogButton.ButtonPressedEvent += OnNewUserPressed;

        // The lobby chat tab is hidden only when a lobby chat instance exists.
        if (CogLobbyChatGUIController.Instance != null)
        {
            CogLobbyChatGUIController.Instance.HideTab();
        }

        // Draws the current state now, since the notifications only cover later changes.
        RefreshLoginStatus();
    }

    private void OnNewUserPressed(CogButton source)
    {
        // Deletes the stored username and password before logging out, then redraws at once
        // instead of waiting for a notification, and opens the PickFaction dialog.
        CogUtil.DeleteSaveData("cogUsername");
        CogUtil.DeleteSaveData("cogPassword");
        CogPlayerController.Instance.Logout();
        RefreshLoginStatus();

        CogWindowController.Instance.OpenWindow("Menus/Dialogs/PickFaction", true, true);
    }

    private void OnLoginPressed(CogButton source)
    {
        CogWindowController.Instance.OpenWindow("Menus/Dialogs/LoginDialog", true, true);
    }

    private void OnLogoutPressed(CogButton source)
    {
        // No redraw here; RefreshLoginStatus runs when cogUserLoggedOut arrives.
        CogPlayerController.Instance.Logout();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUserLoggedOut", RefreshLoginStatus);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUserLoggedIn", RefreshLoginStatus);
    }
}
