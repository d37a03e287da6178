using UnityEngine;
using System.Collections.Generic;

public class CogCurrentGamesJoinMatchController : CogMonoBehaviour 
{
    public long GameId;
    
    /// <summary>
    /// Use this for early initialization.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // Hide the waiting content on instantiation
        CogTransform.FindChild("DialogBox").FindChild("WaitingContent").gameObject.SetActive(false);

        // Register for game creation updates
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGameRetrieved", OnGameRetrieved);
    }

    /// <summary>
    /// Use this for initialization.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        Transform buttonTransform = CogTransform.FindChild("DialogBox/ConfirmContent/OKButton");
        if(buttonTransform != null)
        {
            CogButton okButton = buttonTransform.GetComponent<CogButton>();
            if(okButton != null)
            {
                okButton.ButtonPressedEvent += OnPlayPressed;
            }
        }
    }

    #region Button Events

    private void OnPlayPressed(CogButton source)
    {

        ((GameObject)CogTransform.FindChild("DialogBox").FindChild("ConfirmContent").gameObject).SetActive(false);
        ((GameObject)CogTransform.FindChild("DialogBox").FindChild("WaitingContent").gameObject).SetActive(true);

     	CogNetwork.GameService.GetGameRequest request = new CogNetwork.GameService.GetGameRequest();
        request.gameId = GameId;
        request.ordinal = -1;
        request.clientVersion = "1.0.10";
        CogNetwork.CogNetworkController.Instance.Send(request);
    }

    #endregion

    #region Event Listeners

    private void OnGameRetrieved(Dictionary<string, object> notificationData)
    {
        bool success = (bool)notificationData["success"];

        if (success)
        {
            if ((long)notificationData["gameId"] != GameId)
                return;

            Debug.Log("Loading into game " + GameId);
            this.gameObject.tag = "Loading";
            CogGameManager.Instance.LoadGameFromRetrievalNotification(notificationData);
            
        }
        else
        {

            string error = "UnknownError";

            if (notificationData.ContainsKey("error") && notificationData["error"] != null)
            {
                error = (string)notificationData["error"];
            }
            else if (notificationData.ContainsKey("status") && notificationData["status"] != null)
            {
                error = (string)notificationData["status"];
            }

            CogWindowController.Instance.DisplayOKDialog("Error", "An error occurred trying to load your game. Error: " + error, null, false, false);
        }
    }

    #endregion

    #region Clean up

    // Clean up member variables when object is destroyed.
    protected override void OnDestroy()
    {
        base.OnDestroy();
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGameRetrieved", OnGameRetrieved);
    }

    #endregion



}
