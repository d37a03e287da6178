/*
 * Settings screen combining sound and music toggles with the same login controls as the profile
 * screen. Start registers RefreshLoginStatus for cogUserLoggedOut and cogUserLoggedIn, finds the
 * login buttons and status label under Content, subscribes the inspector-assigned MusicButton and
 * SoundButton, and draws the audio and login state once. Each audio press inverts a flag on
 * CogSoundController and redraws both labels from the controller's values. OnDestroy removes the
 * two notification listeners.
 */
using UnityEngine;
using CogNetwork.Monetization;
using System.Collections.Generic;

public class CogSettingsMenu : CogMonoBehaviour
{
    /// <summary>
    /// Assigned in the inspector; each needs a child named Label, which SetAudioStatus writes.
    /// </summary>
    public CogButton MusicButton;
    public CogButton SoundButton;

    private CogButton _loginCogButton;
    private CogButton _logoutCogButton;
    private CogButton _newUserCogButton;
    private CogButton _accountManagementButton;

    private CogTextMesh _loginStatus;

    /// <summary>
    /// The null default lets this act both as a notification handler and as a direct call; the
    /// payload is never read.
    /// </summary>
    private void RefreshLoginStatus(Dictionary<string, object> notificationData = null)
    {
        if (CogNetwork.CogSession.IsLoggedIn())
        {
            _loginStatus.gameObject.SetActive(true);

            _logoutCogButton.gameObject.SetActive(true);
            _loginCogButton.gameObject.SetActive(false);
            // The account management button is shown in both branches, unlike login and logout,
            // which swap.
            _accountManagementButton.gameObject.SetActive(true);

            _loginStatus.SetText("profile.LoggedIn", LocalizationSettings.LanguageFiles.Menus, CogNetwork.CogSession.GetUsername().ToUpper());
        }
        else
        {
            _loginStatus.gameObject.SetActive(true);
            _loginStatus.SetText("profile.LoggedOut", LocalizationSettings.LanguageFiles.Menus);

            _logoutCogButton.gameObject.SetActive(false);
            _loginCogButton.gameObject.SetActive(true);
            _accountManagementButton.gameObject.SetActive(true);
        }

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
        _accountManagementButton = CogTransform.FindChild("Content").FindChild("AccountManagementButton").GetComponent<CogButton>();

        _loginStatus = CogTransform.FindChild("Content").FindChild("LoginStatus").GetComponent<CogTextMesh>();

        _logoutCogButton.ButtonPressedEvent += OnLogoutPressed;
        _loginCogButton.ButtonPressedEvent += OnLoginPressed;
        _newUserCogButton.ButtonPressedEvent += OnNewUserPressed;
        SoundButton.ButtonPressedEvent += OnSoundChanged;
        MusicButton.ButtonPressedEvent += OnMusicChanged;

        // Sets the labels from CogSoundController before any press, so they match the stored
        // flags.
        SetAudioStatus();

        RefreshLoginStatus();
    }

    private void OnNewUserPressed(CogButton source)
    {
        // Deletes the stored username and password before logging out, then redraws at once and
        // opens the PickFaction dialog.
        CogUtil.DeleteSaveData("cogUsername");
        CogUtil.DeleteSaveData("cogPassword");
        CogPlayerController.Instance.Logout();
        RefreshLoginStatus();

        CogWindowController.Instance.OpenWindow("Menus/Dialogs/PickFaction", true, true);
    }

    private void OnLoginPressed(CogButton source)
    {
        // The screen redraws when cogUserLoggedIn reaches RefreshLoginStatus, not here.
        CogWindowController.Instance.OpenWindow("Menus/Dialogs/LoginDialog", true, true);
    }

    private void OnLogoutPressed(CogButton source)
    {
        // The screen redraws when cogUserLoggedOut reaches RefreshLoginStatus, not here.
        CogPlayerController.Instance.Logout();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUserLoggedOut", RefreshLoginStatus);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUserLoggedIn", RefreshLoginStatus);
    }

    private void SetAudioStatus()
    {
        // Each label reads its own flag, Muted for sound and MusicMuted for music, and shows
        // options.disabled when it is set and options.enabled otherwise.
        CogTextMesh soundLabel = SoundButton.CogTransform.FindChild("Label").GetComponent<CogTextMesh>();
        if (CogSoundController.Instance.Muted)
        {
            soundLabel.SetText("options.disabled", LocalizationSettings.LanguageFiles.Game);
        }
        else
        {
            soundLabel.SetText("options.enabled", LocalizationSettings.LanguageFiles.Game);
        }

        CogTextMesh musicLabel = MusicButton.CogTransform.FindChild("Label").GetComponent<CogTextMesh>();

        if (CogSoundController.Instance.MusicMuted)
        {
            musicLabel.SetText("options.disabled", LocalizationSettings.LanguageFiles.Game);
        }
        else
        {
            musicLabel.SetText("options.enabled", LocalizationSettings.LanguageFiles.Game);
        }
    }

    private void OnSoundChanged(CogButton source)
    {
        // Inverts the flag, then redraws from the controller, so the label shows the value the
        // controller now holds.
        CogSoundController.Instance.Muted = !CogSoundController.Instance.Muted;
        SetAudioStatus();
    }

    private void OnMusicChanged(CogButton source)
    {
        // Music toggles apart from sound; both labels are redrawn even though only one changed.
        CogSoundController.Instance.MusicMuted = !CogSoundController.Instance.MusicMuted;
        SetAudioStatus();
    }
}
