/*
 * Shows the three faction cards and lets the player inspect one or choose one. Pressing a card
 * opens a detail dialog whose select button calls the same selection handler as that faction's own
 * button. Selecting a faction sets it on the session player, dispatches events and saves its
 * server ID locally. FinishedPicking then either opens account creation for a new user, or asks
 * the player controller to save the faction and waits for cogFactionChosen. Update redraws each
 * card's glow and shadow every frame from mouse hover.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CogServer;
using CogServerClient;
using CogNetwork;
using Holoville.HOTween;
using SmoothMoves;


public class CogPickFaction : CogDialog 
{
	/// <summary>
	/// Set only through UserAlreadyLoggedIn, whose setter also shows or hides the returning-player
	/// login button.
	/// </summary>
	[HideInInspector]
	protected bool _userAlreadyLoggedIn;
	private CogButton _loginButton;
	private CogButton _stoneCard;
	private CogButton _stoneSelect;
	private CogButton _emberCard;
	private CogButton _emberSelect;
	private CogButton _briarCard;
	private CogButton _briarSelect;
	private GameObject _stoneShadow;
	private GameObject _stoneGlow;
	private GameObject _briarShadow;
	private GameObject _briarGlow;
	private GameObject _emberShadow;
	private GameObject _emberGlow;
	private BoneAnimation _stoneAnimation;
	private BoneAnimation _briarAnimation;
	private BoneAnimation _emberAnimation;

	/// <summary>
	/// Public fields are serialized by Unity, so these defaults can be overridden on the prefab.
	/// </summary>
	public string StoneholdHeroId = "daggan_hammerhold";
	public string BriarwoodHeroId = "declan_ravenshoe";
	public string EmbercultHeroId = "skorn_blackheart";

	
	public CogPickFaction(){}
	
	/// <summary>
	/// The setter may run before Start, so it looks up the login button itself when the field is
	/// still null. Start repeats the same null check, so whichever runs first does the lookup.
	/// </summary>
	public bool UserAlreadyLoggedIn
	{
		set
		{
			_userAlreadyLoggedIn = value;
			
			if (_loginButton == null)
			{
				_loginButton = CogTransform.FindChild("Returning").FindChild("LoginButton").GetComponent<CogButton>();
			}
			
			// True hides the returning-player login button and false shows it, so the button
			// follows the flag on every assignment.
			if (_userAlreadyLoggedIn == true)
			{
				_loginButton.gameObject.SetActive(false);
			}
			else
			{
				_loginButton.gameObject.SetActive(true);
			}
		}
		
		get
		{
			return _userAlreadyLoggedIn;
		}
	}
	
	protected override void Start()
	{
		base.Start();

		// Dispatched each time this dialog starts, before any child lookups.
		CogEventController.Instance.DispatchLocalMilestone("ViewPickFaction");
		
		if (_loginButton == null)
		{
			_loginButton = CogTransform.FindChild("Returning").FindChild("LoginButton").GetComponent<CogButton>();
		}
		
		// Each faction has two buttons. The card background opens the details, and the ButtonImage
		// under the faction button selects that faction directly.
		_stoneCard = CogTransform.FindChild("StoneCard").FindChild("CardBlackBg").GetComponent<CogButton>();
		_stoneSelect = CogTransform.FindChild("StoneButton").FindChild("ButtonImage").GetComponent<CogButton>();
		_emberCard = CogTransform.FindChild("EmberCard").FindChild("CardBlackBg").GetComponent<CogButton>();
		_emberSelect = CogTransform.FindChild("EmberButton").FindChild("ButtonImage").GetComponent<CogButton>();
		_briarCard = CogTransform.FindChild("BriarCard").FindChild("CardBlackBg").GetComponent<CogButton>();
		_briarSelect = CogTransform.FindChild("BriarButton").FindChild("ButtonImage").GetComponent<CogButton>();
		
		_stoneCard.ButtonPressedEvent += OnStoneCardPressed;
		_stoneSelect.ButtonPressedEvent += OnStoneSelected;
		_emberCard.ButtonPressedEvent += OnEmberCardPressed;
		_emberSelect.ButtonPressedEvent += OnEmberSelected;
		_briarCard.ButtonPressedEvent += OnBriarCardPressed;
		_briarSelect.ButtonPressedEvent += OnBriarSelected;
		
		_loginButton.ButtonPressedEvent += OnLoginPressed;
		
		// Update toggles these objects. Unity first calls Update after Start, so they are assigned
		// before it reads them.
		_stoneShadow = CogTransform.FindChild("StoneCard").FindChild("CardShadow").gameObject;
		_briarShadow = CogTransform.FindChild("BriarCard").FindChild("CardShadow").gameObject;
		_emberShadow = CogTransform.FindChild("EmberCard").FindChild("CardShadow").gameObject;
		_stoneGlow = CogTransform.FindChild("StoneCard").FindChild("Glow").gameObject;
		_briarGlow = CogTransform.FindChild("BriarCard").FindChild("Glow").gameObject;
		_emberGlow = CogTransform.FindChild("EmberCard").FindChild("Glow").gameObject;
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
	}
	
	private void FinishedPicking()
	{
		// A player who is not logged in continues to account creation and this dialog closes at
		// once. The selection handler has already stored the faction locally.
		if (UserAlreadyLoggedIn == false)
		{
			CogWindowController.Instance.OpenWindow("Menus/Dialogs/CreateUserDialog", true, true);
			Close();	
		}
		else
		{
			// The listener is added only on this path, right before PickFaction, so that the
			// cogFactionChosen reply reaches OnFactionPicked.
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogFactionChosen", OnFactionPicked);
			CogPlayerController.Instance.PickFaction();
		}
	}
	
	private void OnFactionPicked(Dictionary<string, object> notificationData)
	{		
		// Cast without a key check, so the notification must carry a boolean success entry.
		bool success = (bool)notificationData["success"];
		
		if (success == false)
		{
			string errorString = "An unknown error occurred trying to save your faction. Please try again.";
			// error takes precedence over status, and with neither present the generic text stays.
			// For example, success false with only status "x" set shows "x".
			if (notificationData.ContainsKey("error") && notificationData["error"] != null)
			{
				errorString = (string)notificationData["error"];
			}
			else if (notificationData.ContainsKey("status") && notificationData["status"] != null)
			{
				errorString = (string)notificationData["status"];
			}
			
			CogWindowController.Instance.DisplayOKDialog("Faction Error", errorString, "Okay", false, false);
		}
		else
		{
			CogEventController.Instance.DispatchLocalMilestone("OnFactionSaved");
			CogPlayerController.Instance.OnFactionPicked(notificationData);
		}
		
		// Closes on both outcomes, so after a failure only the error dialog remains.
		Close();
	}
	
	private void ShowDetails(CogConstants.Faction faction)
	{
		// Unlike the other routes here, this one does not call Close, so this dialog stays open
		// behind the detail window.
		GameObject factionDetail = CogWindowController.Instance.OpenWindow("Menus/Dialogs/FactionDetailDialog", true, false);
		
		Transform dialogbox = factionDetail.transform.FindChild("DialogBox");
		CogTextMesh title = dialogbox.transform.FindChild("FactionLabel").GetComponent<CogTextMesh>();
		CogTextMesh details = dialogbox.transform.FindChild("FactionTextLabel").GetComponent<CogTextMesh>();
		CogButton _selectButton = dialogbox.transform.FindChild("SelectButton").GetComponent<CogButton>();
		
		// The title is the faction's description in upper case, while the body text comes from a
		// localization key.
		title.SetPreParsedText(CogUtil.GetDescription(faction).ToUpper());
		
		// Any faction other than Stonehold and Embercult falls through to the Briarwood branch.
		if (faction == CogConstants.Faction.Stonehold)
		{
			// The detail dialog's select button calls this dialog's own handler, so choosing from
			// the details behaves the same as the faction's main button.
			_selectButton.ButtonPressedEvent += OnStoneSelected;
			details.SetText("login.PickFaction.Stonehold", LocalizationSettings.LanguageFiles.Menus);
		}
		else if (faction == CogConstants.Faction.Embercult)
		{
			_selectButton.ButtonPressedEvent += OnEmberSelected;
			details.SetText("login.PickFaction.Embercult", LocalizationSettings.LanguageFiles.Menus);
		}
		else
		{
			_selectButton.ButtonPressedEvent += OnBriarSelected;
			details.SetText("login.PickFaction.Briarwood", LocalizationSettings.LanguageFiles.Menus);
		}
		
	}
	
	protected override void Update()
	{	
		base.Update();
		
		// Stays false only when the mouse is over none of the six buttons, and that triggers the
		// all-dim reset below.
		bool enableCard = false;
		
		// The three checks are independent, so if the pointer counts as over two cards, the last
		// matching block wins. Over both Briar and Ember, only Ember is left glowing.
		if (CogUtil.MouseIsOver(_stoneCard, true) || CogUtil.MouseIsOver(_stoneSelect, true))
		{
			_stoneGlow.SetActive(true);
			_stoneShadow.SetActive(false);
			_briarGlow.SetActive(false);
			_briarShadow.SetActive(true);
			_emberGlow.SetActive(false);
			_emberShadow.SetActive(true);
			enableCard = true;
		}
		
		if(CogUtil.MouseIsOver(_briarCard, true) || CogUtil.MouseIsOver(_briarSelect, true))
		{
			_stoneGlow.SetActive(false);
			_stoneShadow.SetActive(true);
			_briarGlow.SetActive(true);
			_briarShadow.SetActive(false);
			_emberGlow.SetActive(false);
			_emberShadow.SetActive(true);
			enableCard = true;
		}
		
		if (CogUtil.MouseIsOver(_emberCard, true) || CogUtil.MouseIsOver(_emberSelect, true))
		{
			_stoneGlow.SetActive(false);
			_stoneShadow.SetActive(true);
			_briarGlow.SetActive(false);
			_briarShadow.SetActive(true);
			_emberGlow.SetActive(true);
			_emberShadow.SetActive(false);
			enableCard = true;
		}
		
		if(enableCard == false)
		{
			_stoneGlow.SetActive(false);
			_stoneShadow.SetActive(true);
			_briarGlow.SetActive(false);
			_briarShadow.SetActive(true);
			_emberGlow.SetActive(false);
			_emberShadow.SetActive(true);
		}
	}
	
	private void OnStoneCardPressed(CogButton source)
	{
		ShowDetails(CogConstants.Faction.Stonehold);
	}
	
	private void OnBriarCardPressed(CogButton source)
	{
		ShowDetails(CogConstants.Faction.Briarwood);
	}
	
	private void OnEmberCardPressed(CogButton source)
	{
		ShowDetails(CogConstants.Faction.Embercult);
	}

	/// <summary>
	/// Every selection handler does the same steps for its faction: look up the server ID, set
	/// StartingFaction on the session player, send a ChoseFaction event and milestone, store the
	/// ID, then call FinishedPicking.
	/// </summary>
	private void OnStoneSelected(CogButton source)
	{
		long factionID;
		factionID = CogUtil.GetServerIDForFaction(CogConstants.Faction.Stonehold);
		CogSession.GetPlayer().StartingFaction = CogConstants.Faction.Stonehold;

		CogEventController.Instance.DispatchEvent("Player.CreateAccount.ChoseFaction", CogUtil.GetDescription(CogConstants.Faction.Stonehold));
		CogEventController.Instance.DispatchLocalMilestone("ChoseFaction", CogUtil.GetDescription(CogConstants.Faction.Stonehold));


		// Stored as the decimal string of the long server ID rather than the enum, so anything
		// reading the PickFaction key gets that number as text.
		CogUtil.WriteSaveDataString("PickFaction", factionID.ToString());
		
		FinishedPicking();
	}
	
	private void OnBriarSelected(CogButton source)
	{
		long factionID;
		factionID = CogUtil.GetServerIDForFaction(CogConstants.Faction.Briarwood);
		CogSession.GetPlayer().StartingFaction = CogConstants.Faction.Briarwood;

		CogEventController.Instance.DispatchEvent("Player.CreateAccount.ChoseFaction", CogUtil.GetDescription(CogConstants.Faction.Briarwood));
		CogEventController.Instance.DispatchLocalMilestone("ChoseFaction", CogUtil.GetDescription(CogConstants.Faction.Briarwood));


		CogUtil.WriteSaveDataString("PickFaction", factionID.ToString());
		
		FinishedPicking();
	}

	private void OnEmberSelected(CogButton source)
	{
		long factionID;
		factionID = CogUtil.GetServerIDForFaction(CogConstants.Faction.Embercult);
		CogSession.GetPlayer().StartingFaction = CogConstants.Faction.Embercult;

		CogEventController.Instance.DispatchEvent("Player.CreateAccount.ChoseFaction", CogUtil.GetDescription(CogConstants.Faction.Embercult));
		CogEventController.Instance.DispatchLocalMilestone("ChoseFaction", CogUtil.GetDescription(CogConstants.Faction.Embercult));


		CogUtil.WriteSaveDataString("PickFaction", factionID.ToString());
		
		FinishedPicking();
	}
	
	private void OnLoginPressed(CogButton source)
	{
		// Returning players are sent to the main login dialog, and this dialog closes.
		CogWindowController.Instance.OpenWindow("Menus/Dialogs/LoginDialog", true, true);
		Close();
	}
	
	protected override void OnDestroy()
	{
		// Removed before base.OnDestroy, unlike the other dialogs here. This listener is only
		// added on FinishedPicking's logged-in path.
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogFactionChosen", OnFactionPicked);
		base.OnDestroy();
	}
}
