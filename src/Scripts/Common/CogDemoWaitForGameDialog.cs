/*
 * Polls for open games and enters the first one where it is the player's turn. Awake subscribes to
 * the game-list and game notifications and sends the first list request. OnRetrievedGamesList then
 * requests that game's full data, or schedules another list request 20 seconds later when none is
 * playable. OnGameRetrieved hands the data to the game manager or shows an error.
 */
using UnityEngine;
using System.Collections.Generic;
using CogNetwork;
using CogNetwork.GameService;

public class CogDemoWaitForGameDialog : CogDialog 
{
    protected override void Awake()
    {
        base.Awake();
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGamesListRetrieved", new CogNotificationController.RespondingFunc(OnRetrievedGamesList));
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGameRetrieved", new CogNotificationController.RespondingFunc(OnGameRetrieved));
        RequestGameList();
    }

    /// <summary>
    /// Called by name through MonoBehaviour.Invoke, so renaming this method breaks the retry.
    /// </summary>
    private void RequestGameList()
    {
        CogNetworkController.Instance.Send(CogCurrentGamesMenuController.CreateGameListRequest(EGameListFilter.OPEN));
    }

    private void OnRetrievedGamesList(Dictionary<string,object> notificationData)
    {
        // A null games list counts as no playable game and also leads to a retry.
        if (notificationData["games"] != null)
        {
            List<Game> games = (List<Game>)notificationData["games"];
            foreach (Game g in games)
            {
                if (g.currentTurn)
                {
                    CogNetworkController.Instance.Send(new GetGameRequest()
                    {
                        gameId = g.gameId,
                        clientVersion = "1.0.10"
                    });
                    // Returns without scheduling a retry, so polling stops once a game has been
                    // requested.
                    return;
                }
            }
        }
        this.Invoke("RequestGameList", 20);
    }

    private void OnGameRetrieved(Dictionary<string,object> notificationData)
    {
        // "success" must be present as a bool, or the cast throws.
        bool success = (bool)notificationData["success"];
        if (success)
        {
            Debug.Log("Loading into game " + notificationData["gameId"]);
            CogGameManager.Instance.LoadGameFromRetrievalNotification(notificationData);
        }
        else
        {
            // The error text falls back from "error" to "status" to this default. A failed
            // retrieval shows the error and does not restart polling.
            string errorMessage = "UnknownError";
            if (notificationData.ContainsKey("error") && notificationData["error"] != null)
            {
                errorMessage = (string)notificationData["error"];
            }
            else if (notificationData.ContainsKey("status") && notificationData["status"] != null)
            {
                errorMessage = (string)notificationData["status"];
            }
            CogWindowController.Instance.DisplayOKDialog("Error",
                "An error occurred trying to retrieve your game. Error: " + errorMessage, null, false);
        }
    }

    private void OnCancelPressed(CogButton source)
    {
        Close();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGamesListRetrieved", new CogNotificationController.RespondingFunc(OnRetrievedGamesList));
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGameRetrieved", new CogNotificationController.RespondingFunc(OnGameRetrieved));
    }
}
