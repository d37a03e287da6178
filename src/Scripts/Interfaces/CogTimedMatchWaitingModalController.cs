/*
 * Shows a waiting dialog for a timed match challenge and reacts to its outcome. The caller sets
 * GameQueueId, and Start subscribes to the accepted and rejected challenge notifications. Each
 * handler acts only on an entry whose gameQueueId matches. Acceptance closes this dialog and opens
 * a loading dialog for the new game. Rejection changes the message and turns the exit button from
 * rescinding the challenge into just closing. OnDestroy drops any listeners still registered.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogTimedMatchWaitingModalController : CogMonoBehaviour {

    private long _gameQueueId;
    private CogTextMesh _label;
    private GameObject _loadingModal;

    /// <summary>
    /// Write-only. It must be set before a notification arrives, because entries are matched
    /// against it and the exit button rescinds by it.
    /// </summary>
    public long GameQueueId {
        set { _gameQueueId = value; }
    }

    #region MonoBehaviours

    protected override void Awake()
    {
        base.Awake();

        _label = CogTransform.FindChild("DialogBox/MessageLabel").GetComponent<CogTextMesh>();
        CogTransform.FindChild("DialogBox/ExitButton").GetComponent<CogButton>().ButtonPressedEvent += OnRescindChallenge;
    }

    protected override void Start()
    {
        base.Start();
        
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNotificationChallengesAccepted", OnChallengeAccepted);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNotificationChallengesRejected", OnChallengeRejected);
    }

    #endregion

    #region Notification Handlers

    private void OnChallengeAccepted(Dictionary<string, object> notificationData)
    {
        // The payload must hold a "challenges" list of exactly this type; a missing key or another
        // type throws here.
        List<CogNetwork.MatchmakingService.ChallengeAcceptedNotification> challenges = (List<CogNetwork.MatchmakingService.ChallengeAcceptedNotification>)notificationData["challenges"];

        foreach(CogNetwork.MatchmakingService.ChallengeAcceptedNotification challenge in challenges)
        {
            // Only the first matching entry is handled, because the return ends the loop.
            if(challenge.gameQueueId == _gameQueueId)
            {
                // Clear the current player
                CogGameManager.Instance.CurrentPlayer = false;
                CogWindowController.Instance.CloseWindow(gameObject);

                GameObject loadingModal = CogWindowController.Instance.OpenWindow("Menus/Dialogs/LoadingDialog", true, true);
                // A CogLoadGameDialog is added to the loading window at runtime and given the game
                // id to load.
                CogLoadGameDialog loadGameDialog = loadingModal.AddComponent<CogLoadGameDialog>();

                loadGameDialog.GameId = challenge.gameId;

                return;
            }
        }
    }

    private void OnChallengeRejected(Dictionary<string, object> notificationData)
    {
        List<CogNetwork.MatchmakingService.ChallengeRejectedNotification> challenges = (List<CogNetwork.MatchmakingService.ChallengeRejectedNotification>)notificationData["challenges"];

        foreach(CogNetwork.MatchmakingService.ChallengeRejectedNotification challenge in challenges)
        {
            if(challenge.gameQueueId == _gameQueueId)
            {
                _label.SetText("current.ChallengeRejected", LocalizationSettings.LanguageFiles.Menus);

                // Both listeners are removed so later notifications for this queue no longer reach
                // the dialog.
                CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNotificationChallengesAccepted", OnChallengeAccepted);
                CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNotificationChallengesRejected", OnChallengeRejected);

                // The rescind handler is swapped for CloseModal once the challenge is rejected, so
                // the exit button now only closes the dialog.
                CogTransform.FindChild("DialogBox/ExitButton").GetComponent<CogButton>().ButtonPressedEvent -= OnRescindChallenge;
                CogTransform.FindChild("DialogBox/ExitButton").GetComponent<CogButton>().ButtonPressedEvent += CloseModal;
                return;
            }
        }
    }

    #endregion

    #region Button Delegates

    private void OnRescindChallenge(CogButton source)
    {
        CogGameQueueController.Instance.RescindChallenge(_gameQueueId);
        CogWindowController.Instance.CloseWindow(gameObject);
    }

    private void CloseModal(CogButton source)
    {
        CogWindowController.Instance.CloseWindow(gameObject);
    }

    #endregion

    #region Other

    protected override void OnDestroy()
    {
        base.OnDestroy();
        CogNotificationController.Instance.RemoveAll(this);
    }

    #endregion
}
