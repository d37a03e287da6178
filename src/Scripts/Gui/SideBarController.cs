/*
 * Drives the slide-out side bar: in Start it wires up child buttons under PositionNode, fills the
 * top portion with login, energy, experience and coin data, and highlights the button for the
 * current menu. RefreshPanel runs once in Start and again on each cogUserLoggedOut,
 * cogUserLoggedIn or cogBalancesRetrieved notification, and OnDestroy removes those three
 * listeners. SetMenu pairs DeselectButton with SelectButton through _currentButton, so at most one
 * button looks selected. The open/close button calls SetOpen, which tweens PositionNode vertically
 * and flips the arrow.
 */
using UnityEngine;

public class CogSideBarController : CogMonoBehaviour 
{
	/// <summary>
	/// Toggles the panel through OnOpenClose; SetOpen flips its child Arrow on each state change.
	/// </summary>
	private CogButton _openCloseButton;
	/// <summary>
	/// Component on PositionNode whose local position SetOpen tweens.
	/// </summary>
	private CogScaleTransformBehavior _positionTransform;
	
	/// <summary>
	/// Button highlighted by the last matching SetMenu call; it stays null until then and is not
	/// cleared when a later menu has no matching button.
	/// </summary>
	private CogButton _currentButton;
    private CogButton _playButton;
    private CogButton _customizeButton;
    private CogButton _storeButton;
    private CogButton _profileButton;
    private CogButton _inviteButton;
    private CogButton _settingsButton;
    private CogButton _chatButton;
	private CogButton _mainMenuButton;

    public Color buttonSelectedColor = new Color(1f, 1f, 1f, 1f);
    /// <summary>
    /// Label colour restored in DeselectButton; 0–255 channel values are scaled to Unity's 0–1
    /// range, e.g. 201 / 255 ≈ 0.788.
    /// </summary>
    public Color buttonUnselectedColor = new Color(201 / 255.0f, 203 / 255.0f, 205 / 255.0f, 1f);

    /// <summary>
    /// Starts true; SetOpen ignores a request equal to this value and otherwise stores the
    /// requested value.
    /// </summary>
    private  bool _closed = true;

    protected override void Start() 
	{
		base.Start();

        CheckForPersistence();

		// Every child is found by name, so a renamed prefab node makes the lookup return null and
		// the GetComponent call throw.
		_openCloseButton = CogTransform.FindChild("PositionNode").FindChild("OpenCloseButton").GetComponent<CogButton>();
		_positionTransform = CogTransform.FindChild("PositionNode").GetComponent<CogScaleTransformBehavior>();
        _playButton = CogTransform.FindChild("PositionNode").FindChild("Buttons").FindChild("Play").GetComponent<CogButton>();
        _customizeButton = CogTransform.FindChild("PositionNode").FindChild("Buttons").FindChild("Customize").GetComponent<CogButton>();
        _storeButton = CogTransform.FindChild("PositionNode").FindChild("Buttons").FindChild("Store").GetComponent<CogButton>();
        _profileButton = CogTransform.FindChild("PositionNode").FindChild("Buttons").FindChild("Profile").GetComponent<CogButton>();
        _inviteButton = CogTransform.FindChild("PositionNode").FindChild("Buttons").FindChild("Invite").GetComponent<CogButton>();
        _settingsButton = CogTransform.FindChild("PositionNode").FindChild("Buttons").FindChild("Settings").GetComponent<CogButton>();
		_chatButton = CogTransform.FindChild("PositionNode").FindChild("Buttons").FindChild("Chat").GetComponent<CogButton>();
		_mainMenuButton = CogTransform.FindChild("PositionNode").FindChild("Buttons").FindChild("MainMenu").GetComponent<CogButton>();

		// Only the open/close button gets a press handler here; the menu buttons change look only
		// through SetMenu.
		_openCloseButton.ButtonPressedEvent += OnOpenClose;

		// Draws the top portion once for the current session, since the listeners below only react
		// to later changes.
		RefreshPanel();

        //Add Listeners for player login/logout and refresh the panel when found
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedOut", OnPlayerUpdated);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedIn", OnPlayerUpdated);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogBalancesRetrieved", OnPlayerUpdated);
	}

    /// <summary>
    /// Verfies that the persistence exists across scene loads
    /// </summary>
    private void CheckForPersistence()
    {
        // Unity names an instantiated copy with a (Clone) suffix, so both names are checked;
        // without the second check a copy made earlier would go unseen and another would be
        // created.
        GameObject persistanceObj = GameObject.Find("Persistence");
        GameObject persistanceClone = GameObject.Find("Persistence(Clone)");

        if (persistanceObj == null && persistanceClone == null)
        {
            // Runs only when neither name is found; Resources.Load finds the prefab by path inside
            // a Resources folder.
            Object.Instantiate(Resources.Load("Persistence"));
        }
    }

    /// <summary>
    /// Called when login/logout event is detected
    /// </summary>
    private void OnPlayerUpdated(System.Collections.Generic.Dictionary<string, object> notificationData)
    {
        // The payload is ignored; every listened notification causes a full redraw.
        RefreshPanel();
    }

    /// <summary>
    /// Updates the panel data
    /// </summary>
    private void RefreshPanel()
    {
        //Update Coin and User Name
        Transform topPortion = transform.FindChild("PositionNode").FindChild("TopPortion");
        // Only the logged-in branch sets energy, experience and coins; when logged out they keep
        // whatever they last showed.
        if (CogNetwork.CogSession.IsLoggedIn())
        {
            CogTextMesh userName = topPortion.FindChild("LoggedInContent").FindChild("UserName").GetComponent<CogTextMesh>();
            userName.SetPreParsedText(CogNetwork.CogSession.GetUsername());

            //Update Energy chips
            int playerEnergy = 3;
            GameObject filledEnergy = topPortion.FindChild("Energy").FindChild("Filled").gameObject;

            // Chips must be children named Filled1 to FilledN, where N is the child count; chip i
            // is shown when i ≤ playerEnergy, so with 5 children Filled1–Filled3 are active and
            // Filled4–Filled5 hidden.
            for (int i = 1; i <= filledEnergy.transform.childCount; i++)
            {
                GameObject energyChip = filledEnergy.transform.FindChild("Filled" + i).gameObject;
                energyChip.SetActive(i <= playerEnergy);
            }

            //Update Exp
            float playerExpBarPercent = 0.6f;
            tk2dClippedSpriteSample filled_exp = topPortion.FindChild("LoggedInContent").FindChild("ExpFilled").GetComponent<tk2dClippedSpriteSample>();
            // Only the x of clipTopRight takes the fraction; y stays at 1.
            filled_exp.clipTopRight = new Vector2(playerExpBarPercent, 1f);

            //Update coins
            int totalCoinsFound = CogPlayerController.Instance.GetTotalCoins();
            string formattedCoin = CogUtil.GetFormattedString(totalCoinsFound);
            CogTextMesh coinLabel = topPortion.FindChild("Currency").FindChild("Label").GetComponent<CogTextMesh>();
            coinLabel.SetPreParsedText(formattedCoin);
        }
        else
        {
            //Show the Logged Out Text
            CogTextMesh userName = topPortion.FindChild("LoggedInContent").FindChild("UserName").GetComponent<CogTextMesh>();
            // Logged-out text comes from the common.LoggedOut key in the Menus language file,
            // while the username above is set as given.
            userName.SetText("common.LoggedOut", LocalizationSettings.LanguageFiles.Menus);
        }
    }

    /// <summary>
    /// Sets the menu to the selected button
    /// </summary>
    public void SetMenu(CogWindowController.Menus menu)
    {
        // Clears the old highlight first, so only one button looks selected afterwards.
        DeselectButton();

        switch (menu)
        {
            case CogWindowController.Menus.MainMenu:
                SelectButton(_mainMenuButton);
                break;
            // DeckManagement and CardFusion both highlight the Customize button.
            case CogWindowController.Menus.DeckManagement:
                SelectButton(_customizeButton);
                break;
            case CogWindowController.Menus.CurrentGames:
                SelectButton(_playButton);
                break;
            case CogWindowController.Menus.Settings:
                SelectButton(_settingsButton);
                break;
            case CogWindowController.Menus.Profile:
                SelectButton(_profileButton);
                break;
            case CogWindowController.Menus.Chat:
                SelectButton(_chatButton);
                break;
            case CogWindowController.Menus.Invite:
                SelectButton(_inviteButton);
                break;
            case CogWindowController.Menus.Store:
                SelectButton(_storeButton);
                break;
            case CogWindowController.Menus.CardFusion:
                SelectButton(_customizeButton);
                break;
            // Menus with no side bar button leave every button unhighlighted after the deselect
            // above.
            default:
                break;
        }

    }
	
	/// <summary>
	/// Called when Open/Close button is pressed
	/// </summary>
	private void OnOpenClose(CogButton source)
	{
		// Requests the opposite of _closed; from the initial true this calls SetOpen(false).
		SetOpen(!_closed);
	}

    public void SetOpen(bool open)
    {
        // Returns when open equals _closed, so a repeated request neither tweens nor flips the
        // arrow again.
        if (open == _closed)
        {
            return;
        }

        const float closeTime = 0.5f;

        // Both branches move by these 1240 units in opposite directions, so one call of each
        // brings the node back to its start.
        Vector3 deltaPosition = new Vector3(0f, 1240f, 0f);
        if (!open)
        {
            _closed = false;
            // false moves the node down by 1240 from its current position and stores _closed =
            // false.
            _positionTransform.TweenLocalPosition(_positionTransform.localPosition, _positionTransform.localPosition - deltaPosition, closeTime, 0f);
        }
        else
        {
            _closed = true;
            // true moves the node up by 1240 and stores _closed = true.
            _positionTransform.TweenLocalPosition(_positionTransform.localPosition, _positionTransform.localPosition + deltaPosition, closeTime, 0f);
        }

        //Flip open close button arrow
        CogScaleTransformBehavior arrow = _openCloseButton.transform.FindChild("Arrow").GetComponent<CogScaleTransformBehavior>();
        // Negating the y scale mirrors the arrow; it runs once per state change, keeping the arrow
        // in step with the position.
        arrow.SetLocalScale(new Vector3(arrow.localScale.x, arrow.localScale.y * -1, arrow.localScale.z));
    }

	
	/// <summary>
	/// Select the given button, update the menu
	/// </summary>
	private void SelectButton(CogButton button) 
	{
		// Must follow DeselectButton, because this overwrites _currentButton and the old button
		// would keep its highlight.
		_currentButton = button;

        //Disable Hover
        _currentButton.UseMouseOver = false;

        //This sets the highlighted panel for the selected button
        tk2dBaseSprite buttonSprite = _currentButton.GetComponent<tk2dBaseSprite>();
        // DeselectButton sets sidebar_btn back by the same name lookup.
        buttonSprite.spriteId = buttonSprite.GetSpriteIdByName("sidebar_btn_selected");

        //This sets the font color of the selected button text
        CogTextMesh buttonTextMesh = _currentButton.transform.FindChild("Label").GetComponent<CogTextMesh>();
        buttonTextMesh.ChangeColor(buttonSelectedColor, false);
	}

	/// <summary>
	/// Deselect the current button, update the menu
	/// </summary>
	private void DeselectButton() 
	{
		// Nothing to undo before the first selection.
		if (_currentButton == null)
		{
			return;
		}

        //This sets the panel to original non-highlight
        tk2dBaseSprite buttonSprite = _currentButton.GetComponent<tk2dBaseSprite>();
        buttonSprite.spriteId = buttonSprite.GetSpriteIdByName("sidebar_btn");

        //This sets the font color of the previous selected browser button
        CogTextMesh buttonTextMesh = _currentButton.transform.FindChild("Label").GetComponent<CogTextMesh>();
        buttonTextMesh.ChangeColor(buttonUnselectedColor, false);

        //Enable Hover
        _currentButton.UseMouseOver = true;
    }

    /// <summary>
    /// Cleans up listeners once the gameobject is destroyed
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Removes the same three notification and handler pairs added in Start.
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUserLoggedOut", OnPlayerUpdated);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUserLoggedIn", OnPlayerUpdated);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogBalancesRetrieved", OnPlayerUpdated);
    }
}
