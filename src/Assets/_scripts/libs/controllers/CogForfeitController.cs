/*
 * Runs a forfeit dialog with three panels: confirm, waiting and response. Start wires the confirm
 * OK button and hides the other two panels. Confirming sends a ForfeitGameRequest and listens for
 * "cogGameForfeited". The reply removes that listener, shows the response panel, and wires buttons
 * for failure or success. GameInfo selects the game: when it is null the game manager's current
 * game is used and success returns to the current-games menu. Otherwise its gameId is used, and
 * success sends "cogOnForfeit" and closes the window.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogForfeitController : CogMonoBehaviour
{
	private global::CogNetwork.GameService.Game _gameInfo;
	
	/// <summary>
	/// May be set before confirmation to forfeit a specific game instead of the game manager's
	/// current one.
	/// </summary>
	public global::CogNetwork.GameService.Game GameInfo
	{
		get
		{
			return _gameInfo;
		}
		set
		{
			_gameInfo = value;
		}
	}

    // Use this for initialization
	protected override void Start () 
	{
		base.Start();

		CogButton button = CogTransform.FindChild("DialogBox").FindChild("ConfirmContent").FindChild("OKButton").GetComponent<CogButton>();
		button.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(OnConfirmForfeit);

		CogTransform.FindChild("DialogBox").FindChild("WaitingContent").gameObject.SetActive(false);
		CogTransform.FindChild("DialogBox").FindChild("ResponseContent").gameObject.SetActive(false);
	}

    private void OnConfirmForfeit(CogButton source)
    {
        // The listener exists only between sending the request and the first reply, so this dialog
        // handles each reply once.
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGameForfeited", OnForfeitResponse);

        global::CogNetwork.GameService.ForfeitGameRequest request = new global::CogNetwork.GameService.ForfeitGameRequest();
        if (_gameInfo == null)
        {
            request.gameId = CogGameManager.Instance.GameId;
        }
        else
        {
            request.gameId = _gameInfo.gameId;
        }
        CogNetwork.CogNetworkController.Instance.Send(request);

        // Hiding the confirm panel removes the OK button, so the request cannot be sent twice from
        // this panel.
        CogTransform.FindChild("DialogBox").FindChild("ConfirmContent").gameObject.SetActive(false);
        CogTransform.FindChild("DialogBox").FindChild("WaitingContent").gameObject.SetActive(true);
    }

    private void OnForfeitResponse(Dictionary<string, object> notificationData)
    {
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGameForfeited", OnForfeitResponse);

        CogTransform.FindChild("DialogBox").FindChild("WaitingContent").gameObject.SetActive(false);
        CogTransform.FindChild("DialogBox").FindChild("ResponseContent").gameObject.SetActive(true);

        // The payload must hold a boxed bool "success". On failure it must also hold a string
        // "error", which is shown as is.
        bool success = (bool)notificationData["success"];
        if (!success)
        {
            string message = (string)notificationData["error"];
            CogTransform.FindChild("DialogBox").FindChild("ResponseContent").FindChild("Label").GetComponent<CogTextMesh>().SetPreParsedText(message);
            CogButton button = CogTransform.FindChild("DialogBox").FindChild("ResponseContent").FindChild("OKButton").GetComponent<CogButton>();
            button.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(OnForfeitedFailed);
        }
        else
        {
            CogButton button = CogTransform.FindChild("DialogBox").FindChild("ResponseContent").FindChild("OKButton").GetComponent<CogButton>();
            button.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(OnForfeitedSuccess);

            // On success, the close button is also routed to the success handler, so dismissing
            // still navigates or notifies. On failure the close button is not rewired here.
            CogButton closeButton = CogTransform.FindChild("DialogBox").FindChild("CloseButton").GetComponent<CogButton>();
            closeButton.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(OnForfeitedSuccess);
        }
    }

    private void OnForfeitedSuccess(CogButton source)
    {
        if (_gameInfo == null)
        {
            // With no GameInfo, the forfeited game is the current one, so the player is sent back
            // to the list of current games.
            CogWindowController.GoToMenuPage(CogWindowController.Menus.CurrentGames);
        }
        else
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("GameInfo", GameInfo);
            CogNotificationController.Instance.SendNotification("cogOnForfeit", data);
            // Closes the root object of this dialog's hierarchy, not just this component's object.
            CogWindowController.Instance.CloseWindow(gameObject.transform.root.gameObject);
        }
    }

    private void OnForfeitedFailed(CogButton source)
    {
        // On failure the window just closes, with no navigation or notification.
        CogWindowController.Instance.CloseWindow(gameObject.transform.root.gameObject);
    }
}
