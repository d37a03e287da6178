/*
 * Drives the combat screen's HUD as a scene-wide singleton. Awake resolves fixed child paths into
 * cached widgets. Start opens the game-over modal and subscribes to combat notifications. Update
 * polls the phase and combat controllers every frame to refresh action points, resources, health
 * bars, card counts, the turn timer and the extra-action buttons. Selecting a spell, unit or card
 * fills three sliding panels (cast, unit info, ability), tracked by castPanelOpen, infoPanelOpen,
 * abilityPanelStatus and the three _selected fields, and coroutines wait 0.2 seconds so a close
 * tween finishes before reopening. Button handlers open modals with short-lived confirm/cancel
 * listeners, and OnDestroy removes what Start registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CogCombatGuiController : CogMonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy. The Instance property returns it, so it is null
	/// before Awake has run and after the controller is destroyed.
	/// </summary>
	private static CogCombatGuiController instance;

	/// <summary>
	/// True while an ability cannot be cancelled. DisableAbilityCancellation sets it and
	/// EnableAbilityCancellation clears it, and it is public so other combat code can read the
	/// lock.
	/// </summary>
	public bool InLockedAbilityState;

	/// <summary>
	/// Full width of the unit-info health bar. UpdatePanelInfo writes the same 7.8 value as a
	/// literal and scales it by the unit's health fraction.
	/// </summary>
	public const float HEALTH_BAR_SIZE = 7.8f;

	/// <summary>
	/// Hand scroller found in Awake. Update reads its entryOffToLeft and entryOffToRight flags to
	/// show and enable the deck arrows, and the arrow handlers page it.
	/// </summary>
	public CogDragArea dragArea;

	/// <summary>
	/// Reused buffer filled by the SetAbilities overloads, with activated abilities first and
	/// passives after. UpdateAbilityPanelWithAbilityInfo and ToggleAbilityPanel read it later, so
	/// it always describes the most recent selection.
	/// </summary>
	private List<CogAbilityData> sortedAbilities;

	private tk2dBaseSprite leftDeckArrow;

	private tk2dBaseSprite rightDeckArrow;

	public CogButton leftDeckArrowButton;

	public CogButton rightDeckArrowButton;

	public tk2dBaseSprite leftDeckArrowAccent;

	public tk2dBaseSprite rightDeckArrowAccent;

	/// <summary>
	/// Ten icons named ApIcon0 to ApIcon9. Update shows the first actionPoints of them.
	/// </summary>
	private List<tk2dBaseSprite> apIcons = new List<tk2dBaseSprite>();

	/// <summary>
	/// Ten hero resource slots. Update shows as many as the local hero's total resource count, so
	/// at most ten are visible.
	/// </summary>
	private List<tk2dBaseSprite> heroResources = new List<tk2dBaseSprite>();

	/// <summary>
	/// Maps each resource type to its count label, which Update fills from resourcesToSpend.
	/// Amethyst is bound to the child named RubyIcon.
	/// </summary>
	private Dictionary<CogConstants.ResourceType, CogTextMesh> resourceLabels = new Dictionary<CogConstants.ResourceType, CogTextMesh>();

	private tk2dClippedSpriteSample healthBarP1;

	private tk2dClippedSpriteSample healthBarP2;

	/// <summary>
	/// Cached maximum hit points per player for the top health bars. Zero means not yet computed,
	/// so GetMaxHitPointsForHealthBar keeps recomputing until it stores a non-zero total.
	/// </summary>
	private int _player1MaxHp;

	private int _player2MaxHP;

	private CogTextMesh p1HandLabel;

	private CogTextMesh p1DeckLabel;

	private CogTextMesh p2HandLabel;

	private CogTextMesh p2DeckLabel;

	private CogButton nextButton;

	private CogButton replayButton;

	/// <summary>
	/// Duration in seconds of every panel tween. The toggle coroutines wait this same 0.2 seconds
	/// before reopening a panel.
	/// </summary>
	public const float ABILITY_PANEL_OPEN_CLOSE_SPEED = 0.2f;

	/// <summary>
	/// guiPosition.y of the closed unit-info panel. SetInfoPanelState tweens between 0 (open) and
	/// 0.25.
	/// </summary>
	public const float INFO_PANEL_ClOSED_POSITION = 0.25f;

	/// <summary>
	/// Closed y offset of the ability panel. SetCastPanelState also adds this 0.15 to the cast
	/// panel's current y when closing it.
	/// </summary>
	public const float ABILITY_PANEL_ClOSED_POSITION = 0.15f;

	/// <summary>
	/// Local x of a lone ability button. SetAbilities centers a single ability here, and when more
	/// abilities share the row it moves a centered button to 562 (activated) or 348 (first
	/// passive).
	/// </summary>
	public const float BUTTON_CENTERED_POSITION = 450f;

	public const float ACTIVE_BUTTON_POSITION = 562f;

	public const float PASSIVE_BUTTON_POSITION = 348f;

	private Transform _castPanelTransform;

	private Transform _abilityInfoTransform;

	private Transform _abilitiyCastButtonTransform;

	private CogButton _castButton;

	private CogTextMesh _actionDescription;

	private CogTextMesh selectedName;

	private CogTextMesh selectedDescription;

	private CogButton _cancelButton;

	private GameObject infoPanel;

	/// <summary>
	/// Stat label colors chosen by UpdateTextRelativeToBase. The over color is used when a current
	/// stat beats its base, the under color when it falls short, and the normal color when they are
	/// equal or no base exists.
	/// </summary>
	public Color attributeOverColor = new Color(0.1764706f, 1f, 0.44705883f, 1f);

	public Color attributeUnderColor = new Color(1f, 0f, 0f, 1f);

	public Color attributeNormalColor = new Color(1f, 0.84313726f, 0.60784316f, 1f);

	/// <summary>
	/// Sprite names in the attribute atlas. SetDamageIcon and SetMovementIcon pass the same strings
	/// as literals.
	/// </summary>
	public const string DAMAGE_ICON_PHYSICAL = "attribute_damage_sword";

	public const string DAMAGE_ICON_FIRE = "attribute_damage_fire";

	public const string DAMAGE_ICON_MAGIC = "attribute_damage_magic";

	public const string MOVEMENT_ICON_WALK = "attribute_move_walk";

	public const string MOVEMENT_ICON_TELEPORT = "attribute_move_teleport";

	public const string MOVEMENT_ICON_JUMP = "attribute_move_jump";

	public const string MOVEMENT_ICON_FLY = "attribute_move_fly";

	/// <summary>
	/// Selection state. The Show* methods set at most one of unit and card and clear the others.
	/// _selectedAbility is set while a spell or activated ability is being targeted, and
	/// CancelAbility uses it to decide what to undo.
	/// </summary>
	private CogActivatedAbility _selectedAbility;

	private CogUnitController _selectedUnit;

	private CogCardInstance _selectedCard;

	/// <summary>
	/// Open flags written by SetCastPanelState and SetInfoPanelState. The toggle coroutines briefly
	/// force them back to true while a reopen is pending.
	/// </summary>
	private bool castPanelOpen;

	private bool infoPanelOpen;

	/// <summary>
	/// Which ability content the ability panel shows, or Closed. The toggle coroutine and the
	/// ability button handlers read it to decide whether a press opens, switches or closes the
	/// panel.
	/// </summary>
	private CogCombatGuiController.AbilityPanelStatus abilityPanelStatus;

	/// <summary>
	/// One lazily created discard popup per player. OnCardDiscarded reuses it across discards until
	/// RemoveDiscardedCardPopup destroys it.
	/// </summary>
	private CogDiscardedCardPopupBehavior _p1DiscardedCardPopup;

	private CogDiscardedCardPopupBehavior _p2DiscardedCardPopup;

	/// <summary>
	/// Realtime of the last SignalNoActionPoints call, used to space out the red ribbon flash.
	/// </summary>
	private float _lastNoAPSignalTime;

	private CogWaitingModalController _waitingModal;

	private CogGameOverModalController _gameOverModal;

	private CogScaleTransformBehavior _battleLogTransform;

	private CogBattleLogController _battleLog;

	private CogButton _battleLogButton;

	public bool battleLogActive;

	public CogScenario.TutorialGUI tutorialGui;

	private GameObject _newChatIcon;

	private GameObject _newDirectChatIcon;

	private tk2dBaseSprite _lobbyChatSpriteIcon;

	private Color _lobbyChatSpriteDefaultColor;

	private CogInGameChatController _chat;

	private CogButton _battleLogTab;

	private CogButton _chatTab;

	private CogButton _extraAPButton;

	private CogButton _extraCardButton;

	private GameObject _timerObject;

	private CogTextMesh _timerMinutesLabel;

	private CogTextMesh _timerSecondsLabel;

	private CogButton _exitButton;

	private CogButton _tutorialRetryButton;

	private GameObject neutralCostMenuPrefab;

	/// <summary>
	/// Set by OnAssaultPhaseStarted and cleared by OnTurnEnded. Update only enables the replay
	/// button while it is true.
	/// </summary>
	private bool assaultPhaseStarted;

	/// <summary>
	/// Set while an ability locks cancellation. These flags override Update's enable rules for the
	/// extra card and extra AP buttons until EnableAbilityCancellation clears them.
	/// </summary>
	private bool _forceDisableExtraCard;

	private bool _forceDisableExtraAp;

	public CogButton HandButton;

	public CogButton GraveyardButton;

	public CogButton BattlelogButton;

	public CogButton InGameChatButton;

	public CogButton ChatButton;

	public float currentPhaseTextScale = 1.2f;

	/// <summary>
	/// Both start true, so the extra buttons stay disabled until OnAssaultPhaseStarted clears them
	/// for the local player's turn or a tutorial. OnExtraAPUsed and OnExtraCardUsed set them again,
	/// which allows one use of each per assault phase.
	/// </summary>
	private bool _hasUsedExtraApButton = true;

	private bool _hasUsedExtraCardButton = true;

	/// <summary>
	/// Campaign number of a bot game's level, looked up in Start. It stays -1 if the level or
	/// campaign lookup fails, and LoadCampaignsScreen passes it on unchanged.
	/// </summary>
	private int _currentCampaignNumber = -1;

	public static CogCombatGuiController Instance
	{
		get
		{
			return instance;
		}
	}

	public CogInGameChatController ChatController
	{
		get
		{
			return this._chat;
		}
	}

	protected override void Awake()
	{
		// Every lookup below follows a fixed child path. If a child is renamed in the prefab,
		// FindChild returns null and the chained GetComponent call throws.
		base.Awake();
		instance = this;
		Transform deckTransform = CogTransform.FindChild("Deck");
		this.dragArea = deckTransform.FindChild("DragArea").GetComponent<CogDragArea>();
		this.sortedAbilities = new List<CogAbilityData>(2);
		// Relies on exactly ten children named ApIcon0 to ApIcon9. Update indexes apIcons over the
		// same 0 to 9 range.
		for (int i = 0; i < 10; i++)
		{
			this.apIcons.Add(deckTransform.FindChild("LowerLeft").FindChild("ApIcons").FindChild("ApIcon" + i).GetComponent<tk2dBaseSprite>());
		}
		// The same ten-slot layout is needed for the hero resource slots Resource0 to Resource9,
		// which Update and SetupHeroResourceImage index 0 to 9.
		for (int j = 0; j < 10; j++)
		{
			this.heroResources.Add(deckTransform.FindChild("LowerRight").FindChild("TransendHero").FindChild("HeroResources").FindChild("Resource" + j).GetComponent<tk2dBaseSprite>());
		}
		this.resourceLabels.Add(CogConstants.ResourceType.Emerald, deckTransform.FindChild("LowerLeft").FindChild("Resources").FindChild("EmeraldIcon").FindChild("Label").GetComponent<CogTextMesh>());
		this.resourceLabels.Add(CogConstants.ResourceType.Amethyst, deckTransform.FindChild("LowerLeft").FindChild("Resources").FindChild("RubyIcon").FindChild("Label").GetComponent<CogTextMesh>());
		this.resourceLabels.Add(CogConstants.ResourceType.Gold, deckTransform.FindChild("LowerLeft").FindChild("Resources").FindChild("GoldIcon").FindChild("Label").GetComponent<CogTextMesh>());
        Transform fpsText = CogTransform.FindChild("FPSText");
        fpsText.gameObject.SetActive(false);
		// Both arrows start disabled, and Update enables each one while the drag area reports
		// entries off that side. Each accent sprite's own button is wired to the same handler, so
		// pressing either the arrow or its accent pages the hand.
		this.leftDeckArrowButton.SetEnabled(false, false);
		this.leftDeckArrowButton.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.OnLeftArrowPressed);
		this.leftDeckArrow = this.leftDeckArrowButton.GetComponent<tk2dBaseSprite>();
		this.leftDeckArrowAccent.GetComponent<CogButton>().ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.OnLeftArrowPressed);
		this.rightDeckArrowButton.SetEnabled(false, false);
		this.rightDeckArrowButton.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.OnRightArrowPressed);
		this.rightDeckArrow = this.rightDeckArrowButton.GetComponent<tk2dBaseSprite>();
		this.rightDeckArrowAccent.GetComponent<CogButton>().ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.OnRightArrowPressed);
		this.healthBarP1 = CogTransform.FindChild("UpperLeft").FindChild("HealthBarFront").GetComponent<tk2dClippedSpriteSample>();
		this.healthBarP2 = CogTransform.FindChild("UpperRight").FindChild("HealthBarFront").GetComponent<tk2dClippedSpriteSample>();
		this.p1HandLabel = CogTransform.FindChild("UpperLeft").FindChild("HandAmount").FindChild("NumberLabel").GetComponent<CogTextMesh>();
		this.p1DeckLabel = CogTransform.FindChild("UpperLeft").FindChild("DeckAmount").FindChild("NumberLabel").GetComponent<CogTextMesh>();
		this.p2HandLabel = CogTransform.FindChild("UpperRight").FindChild("HandAmount").FindChild("NumberLabel").GetComponent<CogTextMesh>();
		this.p2DeckLabel = CogTransform.FindChild("UpperRight").FindChild("DeckAmount").FindChild("NumberLabel").GetComponent<CogTextMesh>();
		this.nextButton = CogTransform.FindChild("Deck").FindChild("LowerRight").FindChild("NextPhaseButton").GetComponent<CogButton>();
		this.replayButton = CogTransform.FindChild("Deck").FindChild("LowerRight").FindChild("ReplayButton").GetComponent<CogButton>();
		this.replayButton.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.OnReplayButtonPressed);
		// Timed games never show the replay button.
		if (CogGameManager.Instance.TimedGame)
		{
			this.replayButton.gameObject.SetActive(false);
		}
		// The exit button stays hidden until SetupTutorial reveals it, or until Start reveals it
		// for bot games and swaps its handler to LoadCampaignsScreen.
		this._exitButton = CogTransform.FindChild("Deck").FindChild("LowerRight").FindChild("ExitButton").FindChild("ExitButton").GetComponent<CogButton>();
		this._exitButton.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.LoadMainMenu);
		this._exitButton.gameObject.SetActive(false);
		this._tutorialRetryButton = CogTransform.FindChild("Deck").FindChild("LowerRight").FindChild("TutorialRetryButton").GetComponent<CogButton>();
		this._tutorialRetryButton.gameObject.SetActive(false);
		this._castPanelTransform = CogTransform.FindChild("UpperCenter").FindChild("CastPanel");
		this._actionDescription = this._castPanelTransform.FindChild("ActionDescription").GetComponent<CogTextMesh>();
		this.selectedName = this._castPanelTransform.FindChild("CardName").GetComponent<CogTextMesh>();
		this.selectedDescription = this._castPanelTransform.FindChild("CardDescription").GetComponent<CogTextMesh>();
		this._cancelButton = this._castPanelTransform.FindChild("CancelButton").GetComponent<CogButton>();
		this._cancelButton.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.OnAbilityCancelButtonPressed);
		this.infoPanel = CogTransform.FindChild("UpperCenter").FindChild("UnitInfo").gameObject;
		this.infoPanel.transform.FindChild("CardButton").FindChild("CardButtonBg").FindChild("Bg").GetComponent<CogButton>().ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.OnCardButtonPressed);
		this.infoPanel.transform.FindChild("Abilities").FindChild("PassiveAbilityButton1").GetComponent<CogButton>().ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.OnPassiveAbilityButtonPressed);
		this.infoPanel.transform.FindChild("Abilities").FindChild("PassiveAbilityButton2").GetComponent<CogButton>().ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.OnPassiveAbilityButtonPressed);
		this.infoPanel.transform.FindChild("Abilities").FindChild("ActivatedAbilityButton").GetComponent<CogButton>().ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.OnAbilityButtonPressed);
		this._abilityInfoTransform = this.infoPanel.transform.FindChild("AbilityPanel");
		this._abilitiyCastButtonTransform = this._abilityInfoTransform.transform.FindChild("CastButton").FindChild("CastButton");
		this._castButton = this._abilitiyCastButtonTransform.GetComponent<CogButton>();
		this._castButton.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.OnCastPressed);
		// Hidden at once, so the waiting overlay only appears when ShowWaitingModal or one of the
		// game-over methods shows it.
		this._waitingModal = CogTransform.FindChild("WaitingModal").GetComponent<CogWaitingModalController>();
		this._waitingModal.Hide();
		this._battleLog = CogTransform.FindChild("BattleLog").FindChild("BattleLogGui").GetComponent<CogBattleLogController>();
		this._battleLogTransform = CogTransform.FindChild("BattleLog").GetComponent<CogScaleTransformBehavior>();
		CogButton button = CogTransform.FindChild("Deck").FindChild("LowerRight").FindChild("OptionsButton").GetComponent<CogButton>();
		button.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.OnOptionsButtonPressed);
		this._extraAPButton = CogTransform.FindChild("Deck").FindChild("LowerLeft").FindChild("ExtraAPButton").GetComponent<CogButton>();
		this._extraAPButton.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.OnExtraAPButtonPressed);
		this._extraCardButton = CogTransform.FindChild("Deck").FindChild("ExtraCardButton").GetComponent<CogButton>();
		this._extraCardButton.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.OnExtraCardButtonPressed);
		this._battleLogTab = CogTransform.FindChild("BattleLog").FindChild("UpperTabs").FindChild("BattleLogTab").GetComponent<CogButton>();
		this._chatTab = CogTransform.FindChild("BattleLog").FindChild("UpperTabs").FindChild("ChatTab").GetComponent<CogButton>();
		// The log/chat sub-tabs are hidden. Switching between battle log and chat goes through the
		// deck tabs handled by OnBattleTab and OnChatTab.
		CogTransform.FindChild("BattleLog").FindChild("UpperTabs").gameObject.SetActive(false);
		this._chat = CogTransform.FindChild("BattleLog").FindChild("ChatGui").GetComponent<CogInGameChatController>();
		this._timerObject = CogTransform.FindChild("Timer").gameObject;
		this._timerMinutesLabel = this._timerObject.transform.FindChild("MinutesLabel").GetComponent<CogTextMesh>();
		this._timerSecondsLabel = this._timerObject.transform.FindChild("SecondsLabel").GetComponent<CogTextMesh>();
		this._newChatIcon = CogTransform.FindChild("Deck").FindChild("Chat").FindChild("NotificationIcon").gameObject;
		this._newDirectChatIcon = CogTransform.FindChild("Deck/LobbyChatTab/NotificationIcon").gameObject;
		this._lobbyChatSpriteIcon = CogTransform.FindChild("Deck/LobbyChatTab/LobbyChatButton/LobbyChatButtonIcon").GetComponent<tk2dSprite>();
		// Kept so ShowLobbyChatActivity can tween the icon back to its prefab color after flashing
		// it blue.
		this._lobbyChatSpriteDefaultColor = this._lobbyChatSpriteIcon.color;
		this._newChatIcon.SetActive(false);
		this._newDirectChatIcon.SetActive(false);
	}

	/// <summary>
	/// Opens the game-over modal for a winner and tells it whether the game status is
	/// PENDING_FORFEITED. ShowWaitingModal(false) then shows the waiting modal in
	/// player-versus-player games and hides it in bot games, and the modal's exit option is shown.
	/// _gameOverModal is created in Start, so Start must have run first.
	/// </summary>
	public void SetWinner(CogCombatPlayerController winningPlayer)
	{
		this._gameOverModal.GameOverViaWinner(winningPlayer, CogGameManager.Instance.GameStatus == CogNetwork.EGameStatus.PENDING_FORFEITED);
		this.ShowWaitingModal(false);
		this._waitingModal.ShowExit();
	}

	/// <summary>
	/// Bot games go straight to the modal's bot variant and leave the waiting modal alone.
	/// </summary>
	public void SetBotGameWinner(CogCombatPlayerController winningPlayer)
	{
		this._gameOverModal.BotGameOver(winningPlayer);
	}

	/// <summary>
	/// Shows the forfeit variant of the game-over modal for the named opponent and the number of
	/// completed turns, then the waiting modal with its exit option.
	/// </summary>
	public void SetOpponentForfeited(long gameId, long opponentId, string opponentName, CogConstants.Faction winnerFaction, int completedTurns)
	{
		this._gameOverModal.GameOverViaForfeit(gameId, opponentId, opponentName, completedTurns);
		this.ShowWaitingModal(false);
		this._waitingModal.ShowExit();
	}

	/// <summary>
	/// Forwards the server result and fulfillments to the game-over modal. The waiting modal is
	/// shown only on success, so a failed submission leaves it in its current state.
	/// </summary>
	public void SetTurnSubmitted(bool success, List<CogNetwork.Shared.Fulfillment> fulfillments)
	{
		this._gameOverModal.SetTurnSubmitted(success, fulfillments);
		if (success)
		{
			this.ShowWaitingModal(false);
		}
	}

	public void SubmitTurn(CogNetwork.GameService.SubmitTurnRequest request)
	{
		this._gameOverModal.ShowSubmittingTurn(request);
	}

	/// <summary>
	/// Shows the waiting modal in any non-bot game, or in a bot game only when botGameOver is true.
	/// For example, a bot game called with the default false hides it.
	/// </summary>
	public void ShowWaitingModal(bool botGameOver = false)
	{
		if (botGameOver || !CogGameManager.Instance.BotGame)
		{
			this._waitingModal.Show();
		}
		else if (CogGameManager.Instance.BotGame)
		{
			this._waitingModal.Hide();
		}
	}

	public void ShowTimedSubmitting()
	{
		this._waitingModal.ShowSubmitting();
	}

	/// <summary>
	/// Tutorial layout: the exit button is shown, the replay and both extra buttons are hidden, and
	/// the chat tab and in-game chat button are disabled.
	/// </summary>
	public void SetupTutorial()
	{
		this._exitButton.gameObject.SetActive(true);
		this.replayButton.gameObject.SetActive(false);
		this._extraAPButton.gameObject.SetActive(false);
		this._extraCardButton.gameObject.SetActive(false);
		this._chatTab.SetEnabled(false, false);
		this.InGameChatButton.SetEnabled(false, false);
	}

	/// <summary>
	/// Swaps the next-phase button for the tutorial retry button, or back again. It returns the
	/// retry button so the caller can attach its own handler.
	/// </summary>
	public CogButton EnableRetryButton(bool enable)
	{
		this.nextButton.gameObject.SetActive(!enable);
		this._tutorialRetryButton.gameObject.SetActive(enable);
		return this._tutorialRetryButton;
	}

	/// <summary>
	/// Exit handler for non-bot games, subscribed in Awake; it returns to the tutorial screen.
	/// </summary>
	private void LoadMainMenu(CogButton source)
	{
        CogWindowController.ReturnToTutorialScreen();
	}

	/// <summary>
	/// Exit handler that Start installs for bot games. It opens the current-games menu with the
	/// campaign number found in Start.
	/// </summary>
	private void LoadCampaignsScreen(CogButton source)
	{
		CogWindowController.GoToMenuPage(CogWindowController.Menus.CurrentGames, 4, this._currentCampaignNumber);
	}

    protected override void Start()
	{
		// Start runs after every Awake in the scene, so the widgets resolved there exist. The
		// game-over modal is opened as a window and hidden until a result arrives. The next and
		// replay buttons start disabled and wait for OnAssaultPhaseStarted and Update.
		base.Start();
		GameObject gameOverModal = CogWindowController.Instance.OpenWindow("Menus/EndGame/GameOverModal", true, true);
		this._gameOverModal = gameOverModal.GetComponent<CogGameOverModalController>();
		this._gameOverModal.Hide();
		CogLobbyChatGUIController.Instance.HideButtonWhenClosed = true;
		this.nextButton.SetEnabled(false, false);
		this.replayButton.SetEnabled(false, false);
		// Both panels are tweened to their closed positions. SetCastPanelState does nothing while
		// the cast panel's GameObject is inactive.
		this.SetCastPanelState(false);
		this.SetInfoPanelState(false);
		this._chat.gameObject.SetActive(false);
		this._battleLog.transform.parent.gameObject.SetActive(false);
		// In bot games the Awake subscription is removed before adding LoadCampaignsScreen, so
		// exactly one exit handler fires. Replay is hidden and in-game chat disabled.
		if (CogGameManager.Instance.BotGame)
		{
			this._exitButton.ButtonPressedEvent -= new CogButton.ButtonHandlerDelegate(this.LoadMainMenu);
			this._exitButton.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.LoadCampaignsScreen);
			this._exitButton.gameObject.SetActive(true);
			this.replayButton.gameObject.SetActive(false);
			this.InGameChatButton.SetEnabled(false, false);
			// Goal.contentId must hold a value in bot games, since .Value is read directly. A
			// missing level or campaign leaves _currentCampaignNumber at -1.
			CogLevelData level = CogDataManager.GetLevel(CogGameManager.Instance.Goal.contentId.Value);
			if (level != null)
			{
				CogCampaignData campaign = CogDataManager.GetCampaign(level.CampaignId);
				if (campaign != null)
				{
					this._currentCampaignNumber = campaign.Number;
				}
			}
		}
		// Each subscription here has a matching removal in OnDestroy. OnTurnEnded answers three
		// notifications: turn end, hero resources phase start and retry mode start.
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "ShowChatTab", new CogNotificationController.RespondingFunc(this.OnChatTab));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "ShowLobbyTab", new CogNotificationController.RespondingFunc(this.OnLobbyTab));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "ShowBattleTab", new CogNotificationController.RespondingFunc(this.OnBattleTab));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "ShowHandTab", new CogNotificationController.RespondingFunc(this.OnHandTab));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "ShowGraveTab", new CogNotificationController.RespondingFunc(this.OnGraveTab));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGameOver", new CogNotificationController.RespondingFunc(this.OnGameOver));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogTurnEnded", new CogNotificationController.RespondingFunc(this.OnTurnEnded));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogHeroResourcesPhaseStarted", new CogNotificationController.RespondingFunc(this.OnTurnEnded));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogReButtonPressed", new CogNotificationController.RespondingFunc(this.OnResetPressed));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogAssaultStarted", new CogNotificationController.RespondingFunc(this.OnAssaultPhaseStarted));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogActivatedAbilityUsed", new CogNotificationController.RespondingFunc(this.ActivatedAbilityUsed));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogActivatedAbilitySetup", new CogNotificationController.RespondingFunc(this.ActivatedAbilitySetup));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogEmptyNodeTouched", new CogNotificationController.RespondingFunc(this.OnBackgroundTouched));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDiscardDeckRequest", new CogNotificationController.RespondingFunc(this.OnCardDiscarded));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogRetryModeStarted", new CogNotificationController.RespondingFunc(this.OnTurnEnded));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDisableAbilityCancellation", new CogNotificationController.RespondingFunc(this.DisableAbilityCancellation));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogEnableAbilityCancellation", new CogNotificationController.RespondingFunc(this.EnableAbilityCancellation));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogLobbyChatClosed", new CogNotificationController.RespondingFunc(this.OnLobbyChatClosed));
	}

	public void SetPlayers(string playerOneName, string playerTwoName, long playerOneId, long playerTwoId)
	{
        // Stores the usernames on both combat players. It fills the name label and avatar on the
        // upper left for player one and the upper right for player two.
        CogCombatController.Instance.playerOne.Username = playerOneName;
        CogCombatController.Instance.playerTwo.Username = playerTwoName;
		CogTextMesh playerOneNameLabel = CogTransform.FindChild("UpperLeft").FindChild("PlayerName").GetComponent<CogTextMesh>();
		CogTextMesh playerTwoNameLabel = CogTransform.FindChild("UpperRight").FindChild("PlayerName").GetComponent<CogTextMesh>();
		playerOneNameLabel.SetPreParsedText(playerOneName);
		playerTwoNameLabel.SetPreParsedText(playerTwoName);
		CogAvatarDisplay playerOneAvatar = CogTransform.FindChild("UpperLeft").FindChild("AvatarContent").FindChild("DisplayAvatar").GetComponent<CogAvatarDisplay>();
		CogAvatarDisplay playerTwoAvatar = CogTransform.FindChild("UpperRight").FindChild("AvatarContent").FindChild("DisplayAvatar").GetComponent<CogAvatarDisplay>();
		playerOneAvatar.SetupWithPlayer(playerOneId);
		playerTwoAvatar.SetupWithPlayer(playerTwoId);
	}

	protected override void Update()
	{
		// Nothing below runs until the phase controller exists. After that, every HUD value is
		// rewritten each frame rather than only when it changes.
		base.Update();
		if (CogGamePhaseController.Instance == null)
		{
			return;
		}
		// Icons whose index is below actionPoints are shown. For example, 4 AP shows ApIcon0 to
		// ApIcon3 and hides 4 to 9, and any value above ten shows all ten.
		for (int i = 0; i < 10; i++)
		{
			if (CogGamePhaseController.Instance.actionPoints > i)
			{
				this.apIcons[i].gameObject.SetActive(true);
			}
			else
			{
				this.apIcons[i].gameObject.SetActive(false);
			}
		}
		// Slot j is shown only when the local player and hero exist and the hero's total resource
		// count exceeds j; otherwise it falls through to being hidden. Each visible slot reassigns
		// the faction sprite on all ten slots.
		for (int j = 0; j < 10; j++)
		{
			if (CogCombatController.Instance.LocalPlayer != null && CogCombatController.Instance.LocalPlayer.hero != null)
			{
				// Once the hero has transcended, the elite label is set to the heroResourceBank
				// text on every frame.
				if (CogCombatController.Instance.LocalPlayer.hero.HasTranscended)
				{
					CogTextMesh heroResLabel = CogTransform.FindChild("Deck").FindChild("LowerRight").FindChild("TransendHero").FindChild("EliteHeroLabel").GetComponent<CogTextMesh>();
					heroResLabel.SetText("heroResourceBank", LocalizationSettings.LanguageFiles.Game, new object[0]);
				}
				if (CogCombatController.Instance.LocalPlayer.hero.GetTotalResourceCount() > j)
				{
					this.SetupHeroResourceImage(CogCombatController.Instance.LocalPlayer.Faction);
					this.heroResources[j].gameObject.SetActive(true);
					continue;
				}
			}
            heroResources[j].gameObject.SetActive(false);				
		}
		// Keeps a selected unit's move stat current as it spends moves.
		this.SetMovementInfo();
		// During playback the resource labels keep their last values. Otherwise each label shows
		// resourcesToSpend for its type, or 0 when the dictionary is null or lacks that key.
		if (!CogGamePhaseController.Instance.InPlayback)
		{
			foreach (KeyValuePair<CogConstants.ResourceType, CogTextMesh> kvPair in this.resourceLabels)
			{
				int resourceAmount = (CogGamePhaseController.Instance.resourcesToSpend != null && CogGamePhaseController.Instance.resourcesToSpend.ContainsKey(kvPair.Key)) ? CogGamePhaseController.Instance.resourcesToSpend[kvPair.Key] : 0;
				kvPair.Value.SetPreParsedText(resourceAmount.ToString());
			}
		}
		// Unity's bool conversion of a component is false when it is null or destroyed, so the
		// arrow buttons are only touched while they still exist.
		bool leftDeckArrowButton = this.leftDeckArrowButton;
		if (leftDeckArrowButton)
		{
			this.leftDeckArrowButton.SetEnabled(this.dragArea.entryOffToLeft, false);
		}
		bool rightDeckArrowButton = this.rightDeckArrowButton;
		if (rightDeckArrowButton)
		{
			this.rightDeckArrowButton.SetEnabled(this.dragArea.entryOffToRight, false);
		}
		// Each arrow is fully opaque and its accent partly transparent only while the hand has
		// entries off that side; otherwise both are invisible.
		CogUtil.SetToOpacity(this.leftDeckArrow, this.dragArea.entryOffToLeft ? 1f : 0f);
		CogUtil.SetToOpacity(this.leftDeckArrowAccent, this.dragArea.entryOffToLeft ? 0.5098039f : 0f);
		CogUtil.SetToOpacity(this.rightDeckArrow, this.dragArea.entryOffToRight ? 1f : 0f);
		CogUtil.SetToOpacity(this.rightDeckArrowAccent, this.dragArea.entryOffToRight ? 0.5098039f : 0f);
		// The health bars update once shrines are initiated in a new game, or once player one
		// exists and loading has finished. Player one's bar is clipped from the right by
		// current/max, and player two's from the left by the same fraction, so the two bars drain
		// toward opposite sides. For example, 30 of 40 gives clipTopRight.x 0.75 for player one
		// and clipBottomLeft.x 0.25 for player two.
		if ((CogGameManager.Instance.NewGame && CogMapController.Instance.ShrinesInitiated) || (CogCombatController.Instance.playerOne != null && !CogGamePhaseController.Instance.Loading))
		{
			this.healthBarP1.clipTopRight = new Vector2((float)this.GetCurrentHitPointsForHealthBar(1) / (float)this.GetMaxHitPointsForHealthBar(1), 1f);
			this.healthBarP2.clipBottomLeft = new Vector2(1f - (float)this.GetCurrentHitPointsForHealthBar(2) / (float)this.GetMaxHitPointsForHealthBar(2), 0f);
		}
		if (CogCombatController.Instance.playerOne != null && CogCombatController.Instance.playerOne.deckController != null)
		{
			this.p1HandLabel.SetPreParsedText(CogCombatController.Instance.playerOne.deckController.GetHand().Count.ToString());
			this.p1DeckLabel.SetPreParsedText(CogCombatController.Instance.playerOne.deckController.Deck.Count.ToString());
		}
		if (CogCombatController.Instance.playerTwo != null && CogCombatController.Instance.playerTwo.deckController != null)
		{
			this.p2HandLabel.SetPreParsedText(CogCombatController.Instance.playerTwo.deckController.GetHand().Count.ToString());
			this.p2DeckLabel.SetPreParsedText(CogCombatController.Instance.playerTwo.deckController.Deck.Count.ToString());
		}
		// The configured cancel key clears ability, unit and card selection through CancelAll.
		if (Input.GetKeyDown(CogKeyBindingsController.Instance.GetKey("cogCancelKey")))
		{
			this.CancelAll();
		}
		// Extra-button rules. The card button needs at least one resource, a non-empty active
		// deck, no playback, no use this phase and no lock. The AP button needs more than one
		// resource and at most 7 action points. These thresholds match the 1 and 2 resources the
		// confirm handlers spend, so with 1 resource and 5 AP only the card button is enabled.
		if (CogGamePhaseController.Instance.ResourceCount() >= 1)
		{
			if (!CogGamePhaseController.Instance.InPlayback && CogGamePhaseController.Instance.activePlayer.deckController.Deck.Count > 0 && !this._hasUsedExtraCardButton && !this._forceDisableExtraCard)
			{
				this._extraCardButton.SetEnabled(true, false);
			}
			else
			{
				this._extraCardButton.SetEnabled(false, false);
			}
			if (!CogGamePhaseController.Instance.InPlayback && CogGamePhaseController.Instance.ResourceCount() > 1 && CogGamePhaseController.Instance.actionPoints <= 7 && !this._hasUsedExtraApButton && !this._forceDisableExtraAp)
			{
				this._extraAPButton.SetEnabled(true, false);
			}
			else
			{
				this._extraAPButton.SetEnabled(false, false);
			}
		}
		else
		{
			this._extraCardButton.SetEnabled(false, false);
			this._extraAPButton.SetEnabled(false, false);
		}
		// Replay is enabled only outside playback, in non-tutorial games, after the assault phase
		// has started, and while the active player's retryModeCount is still 0.
		if (!CogGamePhaseController.Instance.InPlayback && CogGamePhaseController.Instance.activePlayer != null && CogGamePhaseController.Instance.activePlayer.retryModeCount < 1 && !CogGameManager.Instance.TutorialGame && this.assaultPhaseStarted)
		{
			this.replayButton.SetEnabled(true, false);
		}
		else
		{
			this.replayButton.SetEnabled(false, false);
		}
		// The countdown appears only during the local player's assault phase in timed games
		// outside playback; in every other case the timer object is hidden.
		if (CogGameManager.Instance.TimedGame && CogGamePhaseController.Instance.currentPhase == CogGamePhaseController.Phase.Assault && !CogGamePhaseController.Instance.InPlayback && CogGamePhaseController.Instance.IsLocalPlayersTurn())
		{
			if (!this._timerObject.activeSelf)
			{
				this._timerObject.SetActive(true);
			}
			float secondsLeft = CogGamePhaseController.Instance.SecondsLeftInTurn();
			// For example, 75.5 seconds gives minutes 1 and seconds 15, shown as "1" and "15"; 5.2
			// seconds gives "0" and "05" through the D2 format. Mathf.Max clamps negative time to
			// zero.
			int minutes = (int)Mathf.Max(secondsLeft / 60f, 0f);
			int seconds = (int)Mathf.Max(secondsLeft % 60f, 0f);
			this._timerMinutesLabel.SetPreParsedText(minutes.ToString());
			this._timerSecondsLabel.SetPreParsedText(seconds.ToString("D2"));
			// In the last ten seconds the labels pulse once per second. blinkPhase is the tenths
			// digit folded into 0 to 5: 7.34 s gives 73 % 10 = 3, so green and blue are (5-3)/5 =
			// 0.4; 7.8 s gives 8, folded to 2, so 0.6. Phase 0 is white and phase 5 is pure red.
			if (secondsLeft <= 10f)
			{
				int blinkPhase = (int)(secondsLeft * 10f) % 10;
				if (blinkPhase > 5)
				{
					blinkPhase = 10 - blinkPhase;
				}
				this._timerMinutesLabel.ChangeColor(new Color(1f, (float)(5 - blinkPhase) / 5f, (float)(5 - blinkPhase) / 5f, 1f), false);
				this._timerSecondsLabel.ChangeColor(new Color(1f, (float)(5 - blinkPhase) / 5f, (float)(5 - blinkPhase) / 5f, 1f), false);
			}
			else
			{
				this._timerMinutesLabel.ChangeColor(Color.white, false);
				this._timerSecondsLabel.ChangeColor(Color.white, false);
			}
		}
		else
		{
			bool activeSelf = this._timerObject.activeSelf;
			if (activeSelf)
			{
				this._timerObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Sums the current hit points of the player's living essential units, keyed by player number.
	/// It returns 0 when no essential units are registered for that player, which draws an empty
	/// bar.
	/// </summary>
	public int GetCurrentHitPointsForHealthBar(int player)
	{
		int HitPoints = 0;
		if (CogCombatController.Instance.EssentialUnits != null && CogCombatController.Instance.EssentialUnits.ContainsKey(player))
		{
			List<CogUnitController> essentialUnits = CogCombatController.Instance.EssentialUnits[player];
			foreach (CogUnitController essentialUnit in essentialUnits)
			{
				if (!essentialUnit.IsDead())
				{
					HitPoints += essentialUnit.GetCurrentHitPoints();
				}
			}
		}
		return HitPoints;
	}

	/// <summary>
	/// Denominator for the top health bars: the hero's max HP plus one shrine's max HP for each of
	/// that player's shrine locations on the map. For example, a 20 HP hero and a 10 HP shrine with
	/// three locations gives 50, which is then cached. A missing player, hero or hero data returns
	/// 1, which keeps the division in Update finite; a total found without shrine data is returned
	/// but not cached.
	/// </summary>
	public int GetMaxHitPointsForHealthBar(int playerNum)
	{
		int result;
		if (playerNum == 1 && this._player1MaxHp != 0)
		{
			result = this._player1MaxHp;
		}
		else
		{
			if (playerNum == 2 && this._player2MaxHP != 0)
			{
				result = this._player2MaxHP;
			}
			else
			{
				int maxHitPoints = 0;
				long heroId = -1L;
				CogCombatPlayerController player;
				if (playerNum == 1)
				{
					player = CogCombatController.Instance.playerOne;
				}
				else
				{
					player = CogCombatController.Instance.playerTwo;
				}
				if (player == null)
				{
					result = 1;
				}
				else
				{
					// A live hero is preferred, and its shrine id comes from its unit data.
					// Otherwise the hero's static data is looked up by HeroId; if both are
					// missing, the method returns 1.
					CogHeroController hero = player.hero;
					heroId = player.HeroId;
					if (heroId == -1L && hero == null)
					{
						result = 1;
					}
					else
					{
						long shrineId = -1L;
						if (hero != null)
						{
							maxHitPoints += hero.GetMaxHitPoints();
							shrineId = ((CogHeroData)hero.UnitData).ShrineId;
						}
						else
						{
							CogHeroData hData = (CogHeroData)CogDataManager.GetUnitData(heroId, null);
							if (hData == null)
							{
								result = 1;
								return result;
							}
							maxHitPoints += hData.MaxHitPoints;
							shrineId = hData.ShrineId;
						}
						CogUnitData sData = CogDataManager.GetUnitData(shrineId, null);
						if (sData == null)
						{
							result = maxHitPoints;
						}
						else
						{
							// The shrine count comes from the map's per-player shrine location
							// arrays. The result is cached in player one's slot only for playerNum
							// 1, and in player two's slot otherwise.
							int shrineCount = 0;
							if (playerNum == 1)
							{
								shrineCount = CogMapController.Instance.MapData.ShrineLocationsP1.Length;
							}
							if (playerNum == 2)
							{
                                shrineCount = CogMapController.Instance.MapData.ShrineLocationsP2.Length;
							}
							for (int i = 0; i < shrineCount; i++)
							{
								maxHitPoints += sData.MaxHitPoints;
							}
							if (playerNum == 1)
							{
								this._player1MaxHp = maxHitPoints;
							}
							else
							{
								this._player2MaxHP = maxHitPoints;
							}
							result = maxHitPoints;
						}
					}
				}
			}
		}
		return result;
	}

	public void LoadingNextTurn()
	{
		// Hides the waiting modal when the reference has been set.
		bool waitingModal = this._waitingModal != null;
		if (waitingModal)
		{
			this._waitingModal.Hide();
		}
	}

	private void OnRightArrowPressed(CogButton source)
	{
		// Both arrow handlers move the hand's drag area one page. The accent buttons share these
		// handlers.
		Debug.LogWarning("right");
		this.dragArea.PageRight();
	}

	private void OnLeftArrowPressed(CogButton source)
	{
		Debug.LogWarning("left");
		this.dragArea.PageLeft();
	}

	public void SignalNoActionPoints()
	{
		// The sound plays on every call, with a warning when it is not configured.
		if (CogSoundController.Instance.noAP != null)
		{
			CogSoundController.PlaySound(CogSoundController.Instance.noAP, default(Vector3), 1f);
		}
		else
		{
			Debug.LogWarning("Sound for noAP not configured");
		}
		// The flash runs only when more than 1.2 seconds have passed since the previous call. The
		// timestamp is updated on every call, so rapid repeats keep suppressing it. Six 0.2 s
		// tweens with delays from 0 to 1.0 s make three red pulses over 1.2 s, each returning to
		// the color the ribbon had when the flash began.
		if (this._lastNoAPSignalTime + 1.2f < Time.realtimeSinceStartup)
		{
			tk2dBaseSprite apIcon = CogTransform.FindChild("Deck").FindChild("LowerLeft").FindChild("RibbonReverse").GetComponent<tk2dBaseSprite>();
			Color originalColor = apIcon.color;
			base.StartCoroutine(CogUtil.TweenColor(new CogUtil.SetColorMethod(this.SetAPColor), originalColor, Color.red, 0.2f, 0f));
			base.StartCoroutine(CogUtil.TweenColor(new CogUtil.SetColorMethod(this.SetAPColor), Color.red, originalColor, 0.2f, 0.2f));
			base.StartCoroutine(CogUtil.TweenColor(new CogUtil.SetColorMethod(this.SetAPColor), originalColor, Color.red, 0.2f, 0.4f));
			base.StartCoroutine(CogUtil.TweenColor(new CogUtil.SetColorMethod(this.SetAPColor), Color.red, originalColor, 0.2f, 0.6f));
			base.StartCoroutine(CogUtil.TweenColor(new CogUtil.SetColorMethod(this.SetAPColor), originalColor, Color.red, 0.2f, 0.8f));
			base.StartCoroutine(CogUtil.TweenColor(new CogUtil.SetColorMethod(this.SetAPColor), Color.red, originalColor, 0.2f, 1f));
		}
		this._lastNoAPSignalTime = Time.realtimeSinceStartup;
	}

	public void SetAPColor(Color c)
	{
		// Color setter used by the tweens; it looks the ribbon sprite up again on each call.
		tk2dBaseSprite apIcon = CogTransform.FindChild("Deck").FindChild("LowerLeft").FindChild("RibbonReverse").GetComponent<tk2dBaseSprite>();
		apIcon.color = c;
	}

	private void SetActivationText(string activatingName, string descriptionText, string actionKey)
	{
		// The name and description are shown as given, and only the action hint is looked up as a
		// localization key in the Game file.
		Debug.LogWarning("[WARN] Activing Text needs to be localized");
		this.selectedName.SetPreParsedText(activatingName);
		this.selectedDescription.SetPreParsedText(descriptionText);
		this._actionDescription.SetText(actionKey, LocalizationSettings.LanguageFiles.Game, new object[0]);
	}

	public void ShowSpellCardSelected(CogCombatCardSpell spell)
	{
		// Picks the hint key from the spell's targeter. Enhancement cards ask to equip. A disabled
		// spell, or one without an ability, has no targeter and shows the not-enough-resources
		// hint. Otherwise the global, area, mine or single-target hint is chosen in that order, so
		// a targeter matching an earlier type never reaches a later check.
		string actionKey = string.Empty;
		if (((CogSpellData)spell.CardData).CardType == CogConstants.CardType.Enhancement)
		{
			actionKey = "actionSelectToEquip";
		}
		else
		{
			CogAbilityTargeter targeter = (spell.isEnabled && !(spell.ability == null)) ? spell.ability.gameObject.GetComponent<CogAbilityTargeter>() : null;
			if (targeter == null)
			{
				actionKey = "actionNotEnoughRes";
			}
			else
			{
				if (targeter is CogAbilityGlobalTargeter)
				{
					actionKey = "actionDragSpellToCast";
				}
				else
				{
					if (targeter is CogAbilityAoeTargeter)
					{
						actionKey = "actionSelectAreaToCast";
					}
					else
					{
						if (targeter is CogAbilityMineTargeter)
						{
							actionKey = "actionSelectMine";
						}
						else
						{
							actionKey = "actionSelectTarget";
						}
					}
				}
			}
		}
		// A spell selection replaces any unit or card selection. The cancel button is shown so
		// CancelAbility can undo the targeting.
		this._selectedAbility = spell.ability;
		this._selectedUnit = null;
		this._selectedCard = null;
		this.SetActivationText(spell.CardData.DisplayName, ((CogSpellData)spell.CardData).Description, actionKey);
		base.StartCoroutine(this.ToggleCastPanel(true, false));
		this._cancelButton.gameObject.SetActive(true);
	}

	public void ShowUnitSelected(CogUnitController unit)
	{
		// Ignored for null or for the unit already shown. When both the ability panel and info
		// panel are open, the text refresh waits 0.2 s so the contents change after the panels
		// start closing; otherwise it updates at once. Both panel toggles then run concurrently.
		if (unit != null && this._selectedUnit != unit)
		{
			this._selectedUnit = unit;
			this._selectedCard = null;
			this._selectedAbility = null;
			if (this.abilityPanelStatus != CogCombatGuiController.AbilityPanelStatus.Closed && this.infoPanelOpen)
			{
				base.StartCoroutine(this.UpdatePanelInfo(unit, 0.2f));
			}
			else
			{
				base.StartCoroutine(this.UpdatePanelInfo(unit, 0f));
			}
			base.StartCoroutine(this.ToggleInfoPanel(true, false));
			base.StartCoroutine(this.ToggleAbilityPanel(true));
		}
	}

	public void ShowUnitCardSelected(CogCombatCardBehavior unitCard)
	{
		// Same flow as ShowUnitSelected, compared by card instance, so selecting the same card
		// again does nothing.
		if (unitCard.CardInstance != null && this._selectedCard != unitCard.CardInstance)
		{
			this._selectedCard = unitCard.CardInstance;
			this._selectedUnit = null;
			this._selectedAbility = null;
			if (this.abilityPanelStatus != CogCombatGuiController.AbilityPanelStatus.Closed && this.infoPanelOpen)
			{
				base.StartCoroutine(this.UpdatePanelInfo(this._selectedCard, 0.2f));
			}
			else
			{
				base.StartCoroutine(this.UpdatePanelInfo(this._selectedCard, 0f));
			}
			base.StartCoroutine(this.ToggleInfoPanel(true, false));
			base.StartCoroutine(this.ToggleAbilityPanel(true));
		}
	}

	public void DeselectCard()
	{
		// Force-closes the cast and info panels unless _quitting is set, then clears all three
		// selections. The forceClose path does not read the selection, so clearing it right after
		// starting the coroutines is harmless.
		if (!this._quitting)
		{
			base.StartCoroutine(this.ToggleCastPanel(false, true));
		}
		if (!this._quitting)
		{
			base.StartCoroutine(this.ToggleInfoPanel(false, true));
		}
		this._selectedAbility = null;
		this._selectedUnit = null;
		this._selectedCard = null;
	}

	private IEnumerator UpdatePanelInfo(CogCardInstance cardInstance, float delay = 0f)
	{
		// Fills the info panel from card data rather than a live unit. Stats come from
		// CogUtil.GetLeveledStat at the card's level, and colors reset to normal because there is
		// no base to compare against. The mine line is hidden, the avatar never uses the alternate
		// look, and the health bar is drawn full at 7.8. The card data is treated as CogUnitData
		// throughout.
		if (cardInstance == null)
		{
			Debug.LogWarning("Attempted to update panel info with null card instance");
			yield break;
		}
		// The optional delay lets the panel's close tween run before its contents change.
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
        this.infoPanel.transform.FindChild("UnitNameLabel").GetComponent<CogTextMesh>().SetPreParsedText(cardInstance.CardData.DisplayName);
        CogUnitData unitData = cardInstance.CardData as CogUnitData;
        this.SetDamageIcon(unitData.DamageType);
		this.SetMovementIcon(unitData.MovementType);
		this.infoPanel.transform.FindChild("Attributes").FindChild("MineProgress").transform.gameObject.SetActive(false);
		CogTextMesh damageAmount = this.infoPanel.transform.FindChild("Attributes").FindChild("Damage").FindChild("DamageAmount").GetComponent<CogTextMesh>();
		CogTextMesh defenseAmount = this.infoPanel.transform.FindChild("Attributes").FindChild("Defense").FindChild("DefenseAmount").GetComponent<CogTextMesh>();
		CogTextMesh moveAmount = this.infoPanel.transform.FindChild("Attributes").FindChild("Move").FindChild("MoveAmount").GetComponent<CogTextMesh>();
		CogTextMesh hpAmount = this.infoPanel.transform.FindChild("Attributes").FindChild("HP").FindChild("HPAmount").GetComponent<CogTextMesh>();
		CogTextMesh rangeAmount = this.infoPanel.transform.FindChild("Attributes").FindChild("Range").FindChild("RangeAmount").GetComponent<CogTextMesh>();
		this.infoPanel.transform.FindChild("AvatarContent").FindChild("DisplayAvatar").GetComponent<CogAvatarDisplay>().SetupWithAvatarName(unitData.name, false);
		damageAmount.SetPreParsedText(CogUtil.GetLeveledStat(cardInstance.CardLevel, CogConstants.UnitAttribute.Damage, (CogUnitData)cardInstance.CardData).ToString());
		defenseAmount.SetPreParsedText(CogUtil.GetLeveledStat(cardInstance.CardLevel, CogConstants.UnitAttribute.Defense, (CogUnitData)cardInstance.CardData).ToString());
		moveAmount.SetPreParsedText(CogUtil.GetLeveledStat(cardInstance.CardLevel, CogConstants.UnitAttribute.Move, (CogUnitData)cardInstance.CardData).ToString());
		hpAmount.SetPreParsedText(CogUtil.GetLeveledStat(cardInstance.CardLevel, CogConstants.UnitAttribute.MaximumHitPoints, (CogUnitData)cardInstance.CardData).ToString());
		rangeAmount.SetPreParsedText(CogUtil.GetLeveledStat(cardInstance.CardLevel, CogConstants.UnitAttribute.Range, (CogUnitData)cardInstance.CardData).ToString());
		this.ResetTextColor(damageAmount);
		this.ResetTextColor(defenseAmount);
		this.ResetTextColor(moveAmount);
		this.ResetTextColor(hpAmount);
		this.ResetTextColor(rangeAmount);
		this.SetAbilities((CogUnitData)cardInstance.CardData);
		CogScale9TransformBehavior healthBarTransform = this.infoPanel.transform.FindChild("HealthBar").FindChild("HealthBarFront").GetComponent<CogScale9TransformBehavior>();
		healthBarTransform.SetLocalScale(new Vector3(7.8f, 1f, 1f));
	}

	private IEnumerator UpdatePanelInfo(CogUnitController unit, float delay = 0f)
	{
		// Fills the info panel from a live unit. Each stat shows its current value colored against
		// the base attribute. Hit points compare current HP with base maximum HP, so a damaged
		// unit shows red even without modifiers.
		if (unit == null)
		{
			Debug.LogWarning("Attempted to update panel info with a null unit");
			yield break;
		}
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		this.infoPanel.transform.FindChild("UnitNameLabel").GetComponent<CogTextMesh>().SetPreParsedText(unit.UnitData.DisplayName);
		CogTextMesh damageAmount = this.infoPanel.transform.FindChild("Attributes").FindChild("Damage").FindChild("DamageAmount").GetComponent<CogTextMesh>();
		CogTextMesh defenseAmount = this.infoPanel.transform.FindChild("Attributes").FindChild("Defense").FindChild("DefenseAmount").GetComponent<CogTextMesh>();
		CogTextMesh hpAmount = this.infoPanel.transform.FindChild("Attributes").FindChild("HP").FindChild("HPAmount").GetComponent<CogTextMesh>();
		CogTextMesh rangeAmount = this.infoPanel.transform.FindChild("Attributes").FindChild("Range").FindChild("RangeAmount").GetComponent<CogTextMesh>();
		// The avatar uses the alternate look when the combat controller says the owning player
		// should.
		bool useAltAvatar = CogCombatController.Instance.ShouldPlayerUseAltVisuals(unit.OwningPlayer);
		this.infoPanel.transform.FindChild("AvatarContent").FindChild("DisplayAvatar").GetComponent<CogAvatarDisplay>().SetupWithAvatarName(unit.UnitData.name, useAltAvatar);
		this.SetDamageIcon(unit.UnitData.DamageType);
		this.SetMovementIcon(unit.UnitData.MovementType);
		int damage = unit.GetAttribute(CogConstants.UnitAttribute.Damage);
		int baseDamage = unit.GetBaseAttribute(CogConstants.UnitAttribute.Damage);
		damageAmount.SetPreParsedText(damage.ToString());
		this.UpdateTextRelativeToBase(damageAmount.GetComponent<CogTextMesh>(), damage, baseDamage);
		int defense = unit.GetAttribute(CogConstants.UnitAttribute.Defense);
		int baseDefense = unit.GetBaseAttribute(CogConstants.UnitAttribute.Defense);
		defenseAmount.SetPreParsedText(defense.ToString());
		this.UpdateTextRelativeToBase(defenseAmount.GetComponent<CogTextMesh>(), defense, baseDefense);
		this.SetMovementInfo();
		int hp = unit.GetCurrentHitPoints();
		int baseHp = unit.GetBaseAttribute(CogConstants.UnitAttribute.MaximumHitPoints);
		hpAmount.SetPreParsedText(hp.ToString());
		this.UpdateTextRelativeToBase(hpAmount.GetComponent<CogTextMesh>(), hp, baseHp);
		int range = unit.GetAttribute(CogConstants.UnitAttribute.Range);
		int baseRange = unit.GetBaseAttribute(CogConstants.UnitAttribute.Range);
		rangeAmount.SetPreParsedText(range.ToString());
		this.UpdateTextRelativeToBase(rangeAmount.GetComponent<CogTextMesh>(), range, baseRange);
		Transform mineProgressTransform = this.infoPanel.transform.FindChild("Attributes").FindChild("MineProgress");
		// Mines replace the avatar and name and show a progress line. Progress 2 with an upgrade
		// uses the upgraded texts with argument 4; progress 2 without one uses the completed
		// texts; any other value uses the in-progress texts with the progress number.
		if (unit is CogMineController)
		{
			CogMineController mine = (CogMineController)unit;
			this.infoPanel.transform.FindChild("AvatarContent").FindChild("DisplayAvatar").GetComponent<CogAvatarDisplay>().SetupWithAvatarName(mine.AvatarName(), false);
			int mineProgress = mine.Progress;
			if (mineProgress == 2 && mine.Upgraded)
			{
				this.infoPanel.transform.FindChild("UnitNameLabel").GetComponent<CogTextMesh>().SetText("combatGui.MineUpgradedName", LocalizationSettings.LanguageFiles.Menus, new object[0]);
				mineProgressTransform.GetComponent<CogTextMesh>().SetText("combatGui.MineUpgraded", LocalizationSettings.LanguageFiles.Menus, new object[]
				{
					4
				});
			}
			else
			{
				if (mineProgress == 2)
				{
					this.infoPanel.transform.FindChild("UnitNameLabel").GetComponent<CogTextMesh>().SetText("combatGui.MineCompleteName", LocalizationSettings.LanguageFiles.Menus, new object[0]);
					mineProgressTransform.GetComponent<CogTextMesh>().SetText("combatGui.MineComplete", LocalizationSettings.LanguageFiles.Menus, new object[]
					{
						mineProgress
					});
				}
				else
				{
					this.infoPanel.transform.FindChild("UnitNameLabel").GetComponent<CogTextMesh>().SetText("combatGui.MineProgressName", LocalizationSettings.LanguageFiles.Menus, new object[0]);
					mineProgressTransform.GetComponent<CogTextMesh>().SetText("combatGui.MineProgress", LocalizationSettings.LanguageFiles.Menus, new object[]
					{
						mineProgress
					});
				}
			}
			mineProgressTransform.gameObject.SetActive(true);
		}
		else
		{
			mineProgressTransform.gameObject.SetActive(false);
		}
		this.SetAbilities(unit);
		// The bar width is 7.8 times current over current maximum HP. For example, 6 of 10 gives
		// 4.68.
		CogScale9TransformBehavior healthBarTransform = this.infoPanel.transform.FindChild("HealthBar").FindChild("HealthBarFront").GetComponent<CogScale9TransformBehavior>();
		healthBarTransform.SetLocalScale(new Vector3(7.8f * ((float)unit.GetCurrentHitPoints() / (float)unit.GetAttribute(CogConstants.UnitAttribute.MaximumHitPoints)), 1f, 1f));
	}

	private void SetMovementInfo()
	{
		// Acts only for a selected unit, showing its remaining moves colored against the base Move
		// attribute. Because Update calls this every frame, a card selection keeps the leveled
		// move value set by UpdatePanelInfo.
		if (this._selectedUnit != null)
		{
			CogTextMesh moveAmount = this.infoPanel.transform.FindChild("Attributes").FindChild("Move").FindChild("MoveAmount").GetComponent<CogTextMesh>();
			int currentMoves = this._selectedUnit.GetCurrentMoves();
			int baseMoves = this._selectedUnit.GetBaseAttribute(CogConstants.UnitAttribute.Move);
			moveAmount.SetPreParsedText(currentMoves.ToString());
			this.UpdateTextRelativeToBase(moveAmount.GetComponent<CogTextMesh>(), currentMoves, baseMoves);
		}
	}

	private void SetDamageIcon(CogConstants.DamageType damageType)
	{
		tk2dSprite damageIconSprite = this.infoPanel.transform.FindChild("Attributes").FindChild("Damage").GetComponent<tk2dSprite>();
		// Unknown damage types fall back to the sword icon with a warning. SetMovementIcon below
		// falls back to the walk icon the same way.
		switch (damageType)
		{
		case CogConstants.DamageType.Physical:
			damageIconSprite.spriteId = damageIconSprite.GetSpriteIdByName("attribute_damage_sword");
			break;
		case CogConstants.DamageType.Fire:
			damageIconSprite.spriteId = damageIconSprite.GetSpriteIdByName("attribute_damage_fire");
			break;
		case CogConstants.DamageType.Magic:
			damageIconSprite.spriteId = damageIconSprite.GetSpriteIdByName("attribute_damage_magic");
			break;
		default:
			damageIconSprite.spriteId = damageIconSprite.GetSpriteIdByName("attribute_damage_sword");
			Debug.LogWarning("No icon for damage type " + damageType + ". Using physical damage icon");
			break;
		}
	}

	private void SetMovementIcon(CogConstants.MovementType movementType)
	{
		tk2dSprite moveIconSprite = this.infoPanel.transform.FindChild("Attributes").FindChild("Move").GetComponent<tk2dSprite>();
		switch (movementType)
		{
		case CogConstants.MovementType.Walk:
			moveIconSprite.spriteId = moveIconSprite.GetSpriteIdByName("attribute_move_walk");
			break;
		case CogConstants.MovementType.Jump:
			moveIconSprite.spriteId = moveIconSprite.GetSpriteIdByName("attribute_move_jump");
			break;
		case CogConstants.MovementType.Fly:
			moveIconSprite.spriteId = moveIconSprite.GetSpriteIdByName("attribute_move_fly");
			break;
		case CogConstants.MovementType.Teleport:
			moveIconSprite.spriteId = moveIconSprite.GetSpriteIdByName("attribute_move_teleport");
			break;
		default:
			moveIconSprite.spriteId = moveIconSprite.GetSpriteIdByName("attribute_move_walk");
			Debug.LogWarning("No icon for movement type " + movementType + ". Using walk movement icon");
			break;
		}
	}

	private void UpdateTextRelativeToBase(CogTextMesh textBehavior, int currentStat, int baseStat)
	{
		// Strictly greater uses the over color, strictly less the under color, and equal the
		// normal color. For example, current 3 with base 5 is shown in the under color.
		if (currentStat > baseStat)
		{
			textBehavior.ChangeColor(this.attributeOverColor, false);
		}
		else
		{
			if (currentStat < baseStat)
			{
				textBehavior.ChangeColor(this.attributeUnderColor, false);
			}
			else
			{
				textBehavior.ChangeColor(this.attributeNormalColor, false);
			}
		}
	}

	private void ResetTextColor(CogTextMesh textBehavior)
	{
		textBehavior.ChangeColor(this.attributeNormalColor, false);
	}

	private void SetAbilities(CogUnitData unitData)
	{
		// Builds the ordered list from static data for a card. Unknown or hidden ability ids are
		// skipped, each activated ability is inserted at the front, and passives keep their order
		// at the back. For example, [P1, A, P2] becomes [A, P1, P2]. With null data the list stays
		// empty and the button row is left as it was.
		this.sortedAbilities.Clear();
		if (unitData == null)
		{
			Debug.LogWarning("Attempting to set abilities with null unit data");
		}
		else
		{
            foreach (string abilityId in unitData.Abilities)
			{
				CogAbilityData abilityData = CogDataManager.GetAbilityData(abilityId, null);
				if (!(abilityData == null || abilityData.Hidden))
				{
					bool isActivated = abilityData.IsActivated;
					if (isActivated)
					{
						this.sortedAbilities.Insert(0, abilityData);
					}
					else
					{
						this.sortedAbilities.Add(abilityData);
					}
				}
			}
			this.SetAbilities(this.sortedAbilities, null);
		}
	}

	private void SetAbilities(CogUnitController unit)
	{
		// Same ordering as the card overload, built from the unit's current ability objects.
		// Objects without a CogAbility, enhancement abilities and hidden abilities are skipped.
		this.sortedAbilities.Clear();
		foreach (GameObject abilityObject in unit.CurrentAbilities)
		{
			CogAbility ability = abilityObject.GetComponent<CogAbility>();
			if (!(ability == null))
			{
				if (!(ability.type == CogAbility.AbilityType.Enhancement))
				{
					CogAbilityData abilityData = ability.AbilityData;
					if (!abilityData.Hidden)
					{
						bool isActivated = abilityData.IsActivated;
						if (isActivated)
						{
							this.sortedAbilities.Insert(0, abilityData);
						}
						else
						{
							this.sortedAbilities.Add(abilityData);
						}
					}
				}
			}
		}
		this.SetAbilities(this.sortedAbilities, unit);
	}

	private void SetAbilities(List<CogAbilityData> sortedAbilities, CogUnitController unit = null)
	{
		// Lays out the ability row. An empty list hides the row. Otherwise all three buttons are
		// hidden first, then the activated button and up to two passive buttons are revealed in
		// list order. An activated ability sets abilityPanelStatus to ActiveAbilityShowing and
		// fills the panel; a passive fills it only if no activated ability came first.
		Transform abilitiesTransform = this.infoPanel.transform.FindChild("Abilities");
		if (sortedAbilities.Count == 0)
		{
			abilitiesTransform.gameObject.SetActive(false);
		}
		else
		{
			abilitiesTransform.gameObject.SetActive(true);
			int passiveButtonCount = 1;
			bool showingActivatedAbility = false;
			abilitiesTransform.FindChild("ActivatedAbilityButton").gameObject.SetActive(false);
			abilitiesTransform.FindChild("PassiveAbilityButton1").gameObject.SetActive(false);
			abilitiesTransform.FindChild("PassiveAbilityButton2").gameObject.SetActive(false);
			foreach (CogAbilityData abilityData in sortedAbilities)
			{
				bool isActivated = abilityData.IsActivated;
				if (isActivated)
				{
					GameObject abilityButton = abilitiesTransform.FindChild("ActivatedAbilityButton").gameObject;
					abilityButton.SetActive(true);
					this.abilityPanelStatus = CogCombatGuiController.AbilityPanelStatus.ActiveAbilityShowing;
					abilityButton.transform.FindChild("ActivatedLabel").GetComponent<CogTextMesh>().SetPreParsedText(abilityData.DisplayName);
					abilityButton.GetComponent<CogButton>().SetEnabled(true, false);
					this._abilityInfoTransform.FindChild("AbilityDescription").GetComponent<CogTextMesh>().SetPreParsedText(abilityData.Description);
					this.UpdateAbilityPanelWithAbilityInfo(true);
					showingActivatedAbility = true;
					CogScale9TransformBehavior activateAbilityPositionScript = abilityButton.GetComponent<CogScale9TransformBehavior>();
					// A lone ability button is centered at 450. With more abilities, a button that
					// sits centered shifts to its side position, and one already off-center is
					// left where it is.
					if (sortedAbilities.Count == 1)
					{
						activateAbilityPositionScript.SetLocalPositionX(450f);
					}
					else
					{
						if (activateAbilityPositionScript.localPosition.x == 450f)
						{
							activateAbilityPositionScript.SetLocalPositionX(562f);
						}
					}
				}
				else
				{
					// A third passive is not shown. The warning is logged only when a unit was
					// passed, so card selections drop it silently.
					if (passiveButtonCount > 2)
					{
						if (unit != null)
						{
							Debug.LogWarning("Unit " + unit.UnitData.CardID + " has too many passive abilities (" + abilityData.CardID + " not being shown)");
						}
					}
					else
					{
						GameObject abilityButton2 = abilitiesTransform.FindChild("PassiveAbilityButton" + passiveButtonCount).gameObject;
						abilityButton2.SetActive(true);
						abilityButton2.transform.FindChild("PassiveLabel").GetComponent<CogTextMesh>().SetPreParsedText(abilityData.DisplayName);
						if (!showingActivatedAbility)
						{
							this.UpdateAbilityPanelWithAbilityInfo(false);
						}
						passiveButtonCount++;
					}
				}
			}
			// The first passive button follows the same centering rule and moves to 348 beside the
			// activated button. The second passive button is forced hidden when the list holds a
			// single ability.
			CogScale9TransformBehavior positionScript = abilitiesTransform.FindChild("PassiveAbilityButton1").GetComponent<CogScale9TransformBehavior>();
			if (sortedAbilities.Count == 1)
			{
				abilitiesTransform.FindChild("PassiveAbilityButton2").gameObject.SetActive(false);
				positionScript.SetLocalPositionX(450f);
			}
			else
			{
				if (positionScript.localPosition.x == 450f)
				{
					positionScript.SetLocalPositionX(348f);
				}
			}
		}
	}

	public void UpdateAbilityPanelWithAbilityInfo(bool isActivated)
	{
		// Fills the ability panel. The hero resource icon is hidden first and turned back on only
		// for a hero's cast button.
		this.SetHeroActivatedAbilityIconsOff();
		if (isActivated)
		{
			CogAbility unitAbility = null;
			CogAbilityData abilityData = null;
			// A selected unit supplies its own activated ability. A selected card supplies the
			// last activated entry among its ability ids, because the loop keeps overwriting
			// abilityData.
			if (this._selectedUnit != null)
			{
				unitAbility = this._selectedUnit.GetActivatedAbility();
				abilityData = unitAbility.AbilityData;
			}
			else
			{
				if (this._selectedCard != null)
				{
					CogUnitData unitData = this._selectedCard.CardData as CogUnitData;
					foreach (string abilityCode in unitData.Abilities)
					{
						CogAbilityData availAbilityData = CogDataManager.GetAbilityData(abilityCode, null);
						if (availAbilityData != null && availAbilityData.IsActivated)
						{
							abilityData = availAbilityData;
						}
					}
				}
			}
			if (abilityData != null)
			{
				this._abilityInfoTransform.gameObject.SetActive(true);
				this._abilityInfoTransform.FindChild("AbilityDescription").GetComponent<CogTextMesh>().SetPreParsedText(abilityData.Description);
				this._abilityInfoTransform.FindChild("AbilityName").GetComponent<CogTextMesh>().SetPreParsedText(abilityData.DisplayName);
				this._abilitiyCastButtonTransform.gameObject.SetActive(true);
				// The cast button appears only when the selected unit belongs to the active
				// player. Card selections and enemy units see the description without it.
				if (this._selectedUnit != null && this._selectedUnit.ControllingPlayer == CogGamePhaseController.Instance.activePlayer)
				{
					this._abilitiyCastButtonTransform.gameObject.SetActive(true);
					// Ready when the ability is active and it is the local player's turn. The
					// button is green, labeled with the hero resource cost for heroes or the
					// localized Use text for other units.
					if (unitAbility != null && unitAbility.IsActive && CogGamePhaseController.Instance.IsLocalPlayersTurn())
					{
						this._castButton.SetEnabled(true, false);
						tk2dSlicedSprite castSpriteRenderer = this._castButton.GetComponent<tk2dSlicedSprite>();
						int spriteId = castSpriteRenderer.GetSpriteIdByName("action_button_green");
						castSpriteRenderer.spriteId = spriteId;
						CogTextMesh abilityCastLabel = this._abilitiyCastButtonTransform.transform.FindChild("CastLabel").GetComponent<CogTextMesh>();
						if (this._selectedUnit is CogHeroController)
						{
							this.SetHeroActivatedAbilityIconsOn(abilityCastLabel, unitAbility);
						}
						else
						{
							abilityCastLabel.SetText("combatGui.Use", LocalizationSettings.LanguageFiles.Menus, new object[0]);
						}
					}
					else
					{
						this._castButton.SetEnabled(false, false);
						CogTextMesh abilityCastLabel2 = this._abilitiyCastButtonTransform.transform.FindChild("CastLabel").GetComponent<CogTextMesh>();
						// When unavailable, heroes still show their cost on a green but disabled
						// button. Other units get a red button showing the cooldown count, or 1
						// when the cooldown is 0.
						if (this._selectedUnit is CogHeroController)
						{
							this.SetHeroActivatedAbilityIconsOn(abilityCastLabel2, unitAbility);
							tk2dSlicedSprite castSpriteRenderer2 = this._castButton.GetComponent<tk2dSlicedSprite>();
							int spriteId2 = castSpriteRenderer2.GetSpriteIdByName("action_button_green");
							castSpriteRenderer2.spriteId = spriteId2;
						}
						else
						{
							tk2dSlicedSprite castSpriteRenderer3 = this._castButton.GetComponent<tk2dSlicedSprite>();
							int spriteId3 = castSpriteRenderer3.GetSpriteIdByName("action_button_red");
							castSpriteRenderer3.spriteId = spriteId3;
							if (unitAbility.CurrentCooldown > 0)
							{
								abilityCastLabel2.SetText(unitAbility.CurrentCooldown.ToString(), LocalizationSettings.LanguageFiles.Game, new object[0]);
							}
							else
							{
								abilityCastLabel2.SetText((unitAbility.CurrentCooldown + 1).ToString(), LocalizationSettings.LanguageFiles.Game, new object[0]);
							}
						}
					}
				}
				else
				{
					this._abilitiyCastButtonTransform.gameObject.SetActive(false);
				}
				// Removing before adding keeps exactly one subscription, however many times the
				// panel is refreshed.
				this._abilityInfoTransform.FindChild("CancelButton").GetComponent<CogButton>().ButtonPressedEvent -= new CogButton.ButtonHandlerDelegate(this.OnAbilityCancelButtonPressed);
				this._abilityInfoTransform.FindChild("CancelButton").GetComponent<CogButton>().ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(this.OnAbilityCancelButtonPressed);
			}
		}
		else
		{
			// Picks the first passive, or, when PassiveAbility2Showing is set, a passive at the
			// last list index. For example, with [A, P1, P2] and PassiveAbility2Showing, P1 is
			// skipped and P2 at index 2 (Count - 1) is chosen.
			bool getFirstPassive = true;
			if (this.abilityPanelStatus == CogCombatGuiController.AbilityPanelStatus.PassiveAbility2Showing)
			{
				getFirstPassive = false;
			}
			CogAbilityData passiveAbilityData = null;
			foreach (CogAbilityData passiveAData in this.sortedAbilities)
			{
				if (!passiveAData.IsActivated)
				{
					if (getFirstPassive)
					{
						passiveAbilityData = passiveAData;
						break;
					}
					if (this.sortedAbilities.IndexOf(passiveAData) == this.sortedAbilities.Count - 1)
					{
						passiveAbilityData = passiveAData;
					}
				}
			}
			this._abilityInfoTransform.FindChild("AbilityDescription").GetComponent<CogTextMesh>().SetPreParsedText(passiveAbilityData.Description);
			this._abilityInfoTransform.FindChild("AbilityName").GetComponent<CogTextMesh>().SetPreParsedText(passiveAbilityData.DisplayName);
			this._abilityInfoTransform.FindChild("AbilityName").GetComponent<CogTextMesh>().SetPreParsedText(passiveAbilityData.DisplayName);
			this._abilitiyCastButtonTransform.gameObject.SetActive(false);
		}
	}

	private void OnCardButtonPressed(CogButton source)
	{
		// Opens the full card view for whichever is selected, the card instance or the unit.
		if (this._selectedCard != null)
		{
			CogCardGUIController.BuildCard(this._selectedCard, null, true, false);
		}
		if (this._selectedUnit != null)
		{
			CogUnitCardGUIController.BuildCard(this._selectedUnit);
		}
	}

	private void OnAbilityButtonPressed(CogButton source)
	{
		// Pressing the activated button while its content is showing closes the panel. Otherwise
		// the content switches to the activated ability and the panel closes and reopens if it was
		// showing something else, or opens if it was closed.
		if (this.abilityPanelStatus == CogCombatGuiController.AbilityPanelStatus.ActiveAbilityShowing)
		{
			base.StartCoroutine(this.ToggleAbilityPanel(false));
		}
		else
		{
			this.abilityPanelStatus = CogCombatGuiController.AbilityPanelStatus.ActiveAbilityShowing;
			this.UpdateAbilityPanelWithAbilityInfo(true);
			base.StartCoroutine(this.ToggleAbilityPanel(true));
		}
	}

	private void OnPassiveAbilityButtonPressed(CogButton source)
	{
		// The two passive buttons are told apart by GameObject name. Pressing the one whose
		// passive is already showing closes the panel.
		if (source.name == "PassiveAbilityButton1")
		{
			if (this.abilityPanelStatus == CogCombatGuiController.AbilityPanelStatus.PassiveAbility1Showing)
			{
				base.StartCoroutine(this.ToggleAbilityPanel(false));
				return;
			}
			this.abilityPanelStatus = CogCombatGuiController.AbilityPanelStatus.PassiveAbility1Showing;
		}
		else
		{
			if (source.name == "PassiveAbilityButton2")
			{
				if (this.abilityPanelStatus == CogCombatGuiController.AbilityPanelStatus.PassiveAbility2Showing)
				{
					base.StartCoroutine(this.ToggleAbilityPanel(false));
					return;
				}
				this.abilityPanelStatus = CogCombatGuiController.AbilityPanelStatus.PassiveAbility2Showing;
			}
		}
		this.UpdateAbilityPanelWithAbilityInfo(false);
		base.StartCoroutine(this.ToggleAbilityPanel(true));
	}

	private void OnCastPressed(CogButton source)
	{
		// Casting is ignored while the selected unit is moving. Spells have no selected unit, so
		// this does nothing for them.
		if (this._selectedUnit != null)
		{
			if (this._selectedUnit.IsMoving())
			{
				Debug.LogWarning("[WARN] Unit is moving. Ignore Cast.");
			}
			else
			{
				this._selectedUnit.UseActivatedAbility();
			}
		}
	}

	private IEnumerator ToggleAbilityPanel(bool closeAndOpen = true)
	{
		// If the panel is showing something, it tweens closed, waits the 0.2 s tween, then reopens
		// when closeAndOpen is set and the list is not empty, or else marks itself Closed. A
		// closed panel opens and becomes ActiveAbilityShowing when abilities exist. A reopen
		// leaves the status unchanged, so callers set it before starting the coroutine.
		if (this.abilityPanelStatus != CogCombatGuiController.AbilityPanelStatus.Closed)
		{
			this.SetAbilityPanelState(false);
			yield return new WaitForSeconds(0.2f);
			if (closeAndOpen && this.sortedAbilities.Count > 0)
			{
				this.SetAbilityPanelState(true);
			}
			else
			{
				this.abilityPanelStatus = CogCombatGuiController.AbilityPanelStatus.Closed;
			}
		}
		else
		{
			if (this.sortedAbilities.Count > 0)
			{
				this.SetAbilityPanelState(true);
				this.abilityPanelStatus = CogCombatGuiController.AbilityPanelStatus.ActiveAbilityShowing;
			}
			else
			{
				this.SetAbilityPanelState(false);
			}
		}
		yield break;
	}

	private void SetAbilityPanelState(bool open)
	{
		// The panel is open at y 0 and closed at y 0.15, tweened over 0.2 s from its current
		// position.
		CogScaleTransformBehavior abilityInfoPanel = this._abilityInfoTransform.GetComponent<CogScaleTransformBehavior>();
		if (open)
		{
			abilityInfoPanel.TweenGuiPosition(abilityInfoPanel.guiPosition, new Vector2(abilityInfoPanel.guiPosition.x, 0f), 0.2f, 0f);
		}
		else
		{
			abilityInfoPanel.TweenGuiPosition(abilityInfoPanel.guiPosition, new Vector2(abilityInfoPanel.guiPosition.x, 0.15f), 0.2f, 0f);
		}
	}

	private IEnumerator ToggleInfoPanel(bool closeAndOpen = true, bool forceClose = false)
	{
		// forceClose closes an open panel and never opens a closed one. Otherwise an open panel is
		// cycled only when _selectedUnit differs from the phase controller's lastSelectedUnit: it
		// closes, the flag is set back to true for the 0.2 s wait when a reopen is pending, and
		// then it reopens. A closed panel opens at once.
		if (this.infoPanelOpen)
		{
			if (forceClose)
			{
				this.SetInfoPanelState(false);
			}
			else
			{
				if (this._selectedUnit != CogGamePhaseController.Instance.lastSelectedUnit)
				{
					this.SetInfoPanelState(false);
					if (closeAndOpen)
					{
						this.infoPanelOpen = true;
					}
					yield return new WaitForSeconds(0.2f);
					if (closeAndOpen)
					{
						this.SetInfoPanelState(true);
					}
				}
			}
		}
		else
		{
			if (!forceClose)
			{
				this.SetInfoPanelState(true);
			}
		}
		yield break;
	}

	private void SetInfoPanelState(bool open)
	{
		CogScaleTransformBehavior unitInfoPanel = this.infoPanel.GetComponent<CogScaleTransformBehavior>();
		// Opening is suppressed during non-realtime playback, but infoPanelOpen still records the
		// requested value. Opening closes the cast panel, so the two never show together; that
		// nested call passes false, which never calls back here.
		if (open && (CogGameManager.Instance.RealtimePlayback || !CogGamePhaseController.Instance.InPlayback))
		{
			this.SetCastPanelState(false);
			unitInfoPanel.TweenGuiPosition(unitInfoPanel.guiPosition, new Vector2(unitInfoPanel.guiPosition.x, 0f), 0.2f, 0f);
		}
		else
		{
			unitInfoPanel.TweenGuiPosition(unitInfoPanel.guiPosition, new Vector2(unitInfoPanel.guiPosition.x, 0.25f), 0.2f, 0f);
		}
		this.infoPanelOpen = open;
	}

	private IEnumerator ToggleCastPanel(bool closeAndOpen = true, bool forceClose = false)
	{
		// Same cycle as ToggleInfoPanel, except an open cast panel is always closed and reopened
		// when not forced, with no check on which unit is selected.
		if (this.castPanelOpen)
		{
			if (forceClose)
			{
				this.SetCastPanelState(false);
			}
			else
			{
				this.SetCastPanelState(false);
				if (closeAndOpen)
				{
					this.castPanelOpen = true;
				}
				yield return new WaitForSeconds(0.2f);
				if (closeAndOpen)
				{
					this.SetCastPanelState(true);
				}
			}
		}
		else
		{
			if (!forceClose)
			{
				this.SetCastPanelState(true);
			}
		}
		yield break;
	}

	private void SetCastPanelState(bool open)
	{
		// Does nothing while the cast panel GameObject is inactive, including leaving
		// castPanelOpen unchanged. Closing offsets y by 0.15 from its current value rather than
		// moving to a fixed position.
		bool activeSelf = this._castPanelTransform.gameObject.activeSelf;
		if (activeSelf)
		{
			this.castPanelOpen = open;
			CogScaleTransformBehavior castPanel = this._castPanelTransform.GetComponent<CogScaleTransformBehavior>();
			if (open && (CogGameManager.Instance.RealtimePlayback || !CogGamePhaseController.Instance.InPlayback))
			{
				this.SetInfoPanelState(false);
				castPanel.TweenGuiPosition(castPanel.guiPosition, new Vector2(castPanel.guiPosition.x, 0f), 0.2f, 0f);
			}
			else
			{
				castPanel.TweenGuiPosition(castPanel.guiPosition, new Vector2(castPanel.guiPosition.x, castPanel.guiPosition.y + 0.15f), 0.2f, 0f);
			}
		}
	}

	private void ActivatedAbilitySetup(Dictionary<string, object> notificationData)
	{
		// The notification data must carry the ability under "ability", and the ability's object
		// must have a targeter. The cancel button follows the targeter's allowCancel.
		// Deck-targeted abilities close the cast panel; the others show it with the ability's name
		// and description and an empty hint key.
		CogActivatedAbility castingAbility = (CogActivatedAbility)notificationData["ability"];
		this._selectedAbility = castingAbility;
		CogAbilityTargeter targeter = castingAbility.gameObject.GetComponent<CogAbilityTargeter>();
		bool allowCancel = targeter.allowCancel;
		if (allowCancel)
		{
			this._cancelButton.gameObject.SetActive(true);
		}
		else
		{
			this._cancelButton.gameObject.SetActive(false);
		}
		if (!(targeter is CogAbilityDeckTargeter))
		{
			base.StartCoroutine(this.ToggleCastPanel(true, false));
			this.SetActivationText(castingAbility.AbilityData.DisplayName, castingAbility.AbilityData.Description, string.Empty);
		}
		else
		{
			base.StartCoroutine(this.ToggleCastPanel(false, true));
		}
	}

	private void ActivatedAbilityUsed()
	{
		// Deferred refresh after an ability is used. It re-reads the selected unit into the info
		// panel, or closes the cast panel when no unit is selected.
		this._selectedAbility = null;
		if (this._selectedUnit != null)
		{
			base.StartCoroutine(this.UpdatePanelInfo(this._selectedUnit, 0f));
			base.StartCoroutine(this.ToggleInfoPanel(true, false));
		}
		else
		{
			base.StartCoroutine(this.ToggleCastPanel(false, true));
		}
	}

	private void ActivatedAbilityUsed(Dictionary<string, object> notificationData)
	{
		// Notification entry, acting only on the local player's live turn. It schedules
		// ActivatedAbilityUsed by name 1.5 s later through MonoBehaviour.Invoke.
		if (!(CogGamePhaseController.Instance.InPlayback || !CogGamePhaseController.Instance.IsLocalPlayersTurn()))
		{
			base.Invoke("ActivatedAbilityUsed", 1.5f);
		}
	}

	private void OnAbilityCancelButtonPressed(CogButton source)
	{
		this.CancelAbility();
	}

	private void OnBackgroundTouched(Dictionary<string, object> notificationData)
	{
		// A tap on an empty node clears every selection and returns to the hand tab if the battle
		// log was showing.
		this.CancelAll();
		if (this.battleLogActive)
		{
			this.OnHandTab(null);
		}
	}

	private void CancelAll()
	{
		// The ability is cancelled first, while _selectedUnit is still set, so CancelAbility can
		// restore the info panel and reselect the unit. CancelUnit then clears the unit.
		this.CancelAbility();
		this.CancelUnit();
		this.CancelCard();
	}

	private void CancelAbility()
	{
		// With an ability pending, the info panel is restored for a unit or the cast panel closed
		// for a spell, the ability is cancelled, and the unit's selection is ended and started
		// again. The ability panel is then closed if open, unless _quitting is set.
		if (this._selectedAbility != null)
		{
			if (this._selectedUnit != null)
			{
				base.StartCoroutine(this.ToggleInfoPanel(true, false));
			}
			else
			{
				base.StartCoroutine(this.ToggleCastPanel(false, true));
			}
			this._selectedAbility.Cancel();
			if (this._selectedUnit != null)
			{
				CogUnitController unitSelected = this._selectedUnit;
				unitSelected.SelectedEnd(false, false);
				unitSelected.Select(false);
			}
		}
		if (!this._quitting && this.abilityPanelStatus != CogCombatGuiController.AbilityPanelStatus.Closed)
		{
			base.StartCoroutine(this.ToggleAbilityPanel(false));
		}
	}

	public void CancelUnit()
	{
		// Ends the selected unit's selection, if any, and always clears the reference.
		if (this._selectedUnit != null)
		{
			this._selectedUnit.SelectedEnd();
		}
		this._selectedUnit = null;
	}

	private void CancelCard()
	{
		// Deselects any card on the combat controller and sends cogEnableUnits.
		CogCombatController.Instance.DeselectCard();
		CogNotificationController.Instance.SendNotification("cogEnableUnits");
	}

	private void OnResetPressed(Dictionary<string, object> notificationData)
	{
	}

	private void OnTurnEnded(Dictionary<string, object> notificationData)
	{
		// Shared handler for turn end, hero resources phase start and retry mode start. It clears
		// selections, disables the next, extra card and replay buttons, and resets
		// assaultPhaseStarted so Update keeps replay disabled until the next assault.
		this.CancelAll();
		this.nextButton.SetEnabled(false, false);
		this._extraCardButton.SetEnabled(false, false);
		this.replayButton.SetEnabled(false, false);
		this.assaultPhaseStarted = false;
	}

	private void OnGameOver(Dictionary<string, object> notificationData)
	{
		// Disables the turn buttons. The extra AP button is left to Update, which still applies
		// its resource and use rules.
		this._extraCardButton.SetEnabled(false, false);
		this.nextButton.SetEnabled(false, false);
		this.replayButton.SetEnabled(false, false);
	}

	private void OnAssaultPhaseStarted(Dictionary<string, object> notificationData)
	{
		// The next and replay buttons are enabled on the local player's live turn outside
		// tutorials. Tutorials disable both, and other cases (playback or the opponent's turn)
		// enable only replay. Update re-evaluates the replay button every frame.
		if (!CogGamePhaseController.Instance.InPlayback && CogGamePhaseController.Instance.IsLocalPlayersTurn() && !CogGameManager.Instance.TutorialGame)
		{
			this.nextButton.SetEnabled(true, false);
			this.replayButton.SetEnabled(true, false);
		}
		else
		{
			bool tutorialGame = CogGameManager.Instance.TutorialGame;
			if (tutorialGame)
			{
				this.nextButton.SetEnabled(false, false);
				this.replayButton.SetEnabled(false, false);
			}
			else
			{
				this.nextButton.SetEnabled(false, false);
				this.replayButton.SetEnabled(true, false);
			}
		}
		// The one-use flags for the extra buttons reset only on the local player's turn or in a
		// tutorial, which is what later lets Update enable them.
		if (CogGamePhaseController.Instance.IsLocalPlayersTurn() || CogGameManager.Instance.TutorialGame)
		{
			this._hasUsedExtraApButton = false;
			this._hasUsedExtraCardButton = false;
		}
		this.assaultPhaseStarted = true;
	}

	private void OnCardDiscarded(Dictionary<string, object> notificationData)
	{
		// Expects "owner" whenever "card" is present. Each player's popup is created on first
		// discard from the DiscardedCardPopup resource and reused afterwards. Player two's popup
		// is placed at gui x 0.8.
		if (notificationData.ContainsKey("card"))
		{
			CogCardInstance card = notificationData["card"] as CogCardInstance;
			CogCombatPlayerController player = notificationData["owner"] as CogCombatPlayerController;
			if (card != null)
			{
				CogDiscardedCardPopupBehavior cardPopup = null;
				if (player.number == 1 && this._p1DiscardedCardPopup != null)
				{
					cardPopup = this._p1DiscardedCardPopup;
				}
				if (player.number == 2 && this._p2DiscardedCardPopup != null)
				{
					cardPopup = this._p2DiscardedCardPopup;
				}
				if (cardPopup == null)
				{
					GameObject popupObject = (GameObject)UnityEngine.Object.Instantiate(CogAssetController.LoadResource("Gui/DiscardedCardPopup", string.Empty, true));
					cardPopup = popupObject.GetComponent<CogDiscardedCardPopupBehavior>();
					cardPopup.SetPlayer(player);
					if (player.number == 1)
					{
						this._p1DiscardedCardPopup = cardPopup;
					}
					if (player.number == 2)
					{
						this._p2DiscardedCardPopup = cardPopup;
						popupObject.GetComponent<CogScaleTransformBehavior>().SetGuiPositionX(0.8f);
					}
				}
				cardPopup.AddDiscardedCard(card.CardData);
			}
		}
	}

	public void RemoveDiscardedCardPopup(CogCombatPlayerController player)
	{
		// Destroys the player's popup and clears the slot, so the next discard creates a fresh
		// one. The popup for that player is expected to exist.
		if (player.number == 1)
		{
			CogUtil.DestroyWithNotification(this._p1DiscardedCardPopup.gameObject, true);
			this._p1DiscardedCardPopup = null;
		}
		if (player.number == 2)
		{
			CogUtil.DestroyWithNotification(this._p2DiscardedCardPopup.gameObject, true);
			this._p2DiscardedCardPopup = null;
		}
	}

	public void HideTabs()
	{
		// Resets all five deck tab sprites to unselected and hides both the battle log and the
		// hand. Every tab handler calls this first and then selects its own tab.
		tk2dBaseSprite battleTab = CogTransform.FindChild("Deck/BattleLogTab/BattleLogButton").GetComponent<tk2dBaseSprite>();
		battleTab.spriteId = battleTab.GetSpriteIdByName("ingame_tab_unselected");
		tk2dBaseSprite graveTab = CogTransform.FindChild("Deck/GraveyardTab/GraveyardButton").GetComponent<tk2dBaseSprite>();
		graveTab.spriteId = graveTab.GetSpriteIdByName("ingame_tab_unselected");
		tk2dBaseSprite handTab = CogTransform.FindChild("Deck/HandTab/HandButton").GetComponent<tk2dBaseSprite>();
		handTab.spriteId = handTab.GetSpriteIdByName("ingame_tab_unselected");
		tk2dBaseSprite chatTab = CogTransform.FindChild("Deck/Chat/ChatButton").GetComponent<tk2dBaseSprite>();
		chatTab.spriteId = chatTab.GetSpriteIdByName("ingame_tab_unselected");
		tk2dBaseSprite lobbyChatTab = CogTransform.FindChild("Deck/LobbyChatTab/LobbyChatButton").GetComponent<tk2dBaseSprite>();
		lobbyChatTab.spriteId = lobbyChatTab.GetSpriteIdByName("ingame_tab_unselected");
		this.ShowBattleLog(false);
		this.ShowHand(false);
	}

	private void ShowHand(bool state)
	{
		// The hand is the deck background together with the drag area.
		CogTransform.FindChild("Deck/DeckBackground").gameObject.SetActive(state);
		CogTransform.FindChild("Deck/DragArea").gameObject.SetActive(state);
	}

	private void OnLobbyChatClosed(Dictionary<string, object> notificationData)
	{
		// When the lobby chat closes, its notification dot is cleared and the hand tab becomes
		// current.
		this.ShowNewDirectChatIcon(false);
		this.OnHandTab(null);
	}

	private void OnChatTab(Dictionary<string, object> notificationData)
	{
		// The chat and the battle log share one container. Chat is activated only if not already
		// active, the log is hidden, and scrolling is enabled only for the visible one while the
		// container is showing.
		this.HideTabs();
		this.ShowBattleLog(true);
		tk2dBaseSprite chatTab = CogTransform.FindChild("Deck/Chat/ChatButton").GetComponent<tk2dBaseSprite>();
		chatTab.spriteId = chatTab.GetSpriteIdByName("ingame_tab_selected");
		if (!this._chat.gameObject.activeSelf)
		{
			this._chat.gameObject.SetActive(true);
			this._battleLog.gameObject.SetActive(false);
			this.RefreshBattleLogTabs(this._chatTab);
			this._battleLog.EnableScroll(this.battleLogActive && this._battleLog.gameObject.activeSelf);
			this._chat.EnableScroll(this.battleLogActive && this._chat.gameObject.activeSelf);
		}
	}

	private void OnLobbyTab(Dictionary<string, object> notificationData)
	{
		// Opens the lobby chat window and clears its notification dot. The hand and log stay
		// hidden from HideTabs.
		this.HideTabs();
		tk2dBaseSprite lobbyChatTab = CogTransform.FindChild("Deck/LobbyChatTab/LobbyChatButton").GetComponent<tk2dBaseSprite>();
		lobbyChatTab.spriteId = lobbyChatTab.GetSpriteIdByName("ingame_tab_selected");
		CogLobbyChatGUIController.Instance.Open();
		this.ShowNewDirectChatIcon(false);
	}

	private void OnHandTab(Dictionary<string, object> notificationData)
	{
		// Switches the deck area back to the hand.
		this.HideTabs();
		tk2dBaseSprite handTab = CogTransform.FindChild("Deck/HandTab/HandButton").GetComponent<tk2dBaseSprite>();
		handTab.spriteId = handTab.GetSpriteIdByName("ingame_tab_selected");
		this.ShowHand(true);
	}

	private void OnGraveTab(Dictionary<string, object> notificationData)
	{
		// Only marks the graveyard tab as selected; the hand and log stay hidden from HideTabs.
		this.HideTabs();
		tk2dBaseSprite graveTab = CogTransform.FindChild("Deck/GraveyardTab/GraveyardButton").GetComponent<tk2dBaseSprite>();
		graveTab.spriteId = graveTab.GetSpriteIdByName("ingame_tab_selected");
	}

	private void OnBattleTab(Dictionary<string, object> notificationData)
	{
		// Mirror of OnChatTab: it shows the log, hides the chat and refreshes the sub-tab sprites.
		this.HideTabs();
		this.ShowBattleLog(true);
		tk2dBaseSprite battleTab = CogTransform.FindChild("Deck/BattleLogTab/BattleLogButton").GetComponent<tk2dBaseSprite>();
		battleTab.spriteId = battleTab.GetSpriteIdByName("ingame_tab_selected");
		if (!this._battleLog.gameObject.activeSelf)
		{
			this._chat.gameObject.SetActive(false);
			this._battleLog.gameObject.SetActive(true);
			this.RefreshBattleLogTabs(this._battleLogTab);
			this._battleLog.EnableScroll(this.battleLogActive && this._battleLog.gameObject.activeSelf);
			this._chat.EnableScroll(this.battleLogActive && this._chat.gameObject.activeSelf);
		}
	}

	public void ShowBattleLog(bool state)
	{
		// Showing the log adds a movement stopper on the map and refreshes masking for both the
		// log and the chat; hiding it removes one. HideTabs calls this with false on every tab
		// switch.
		this.battleLogActive = state;
		this._battleLog.transform.parent.gameObject.SetActive(this.battleLogActive);
		if (this.battleLogActive)
		{
			CogMapController.Instance.AddedMovementStopper();
			this._battleLog.UpdateMasking();
			this._chat.UpdateMasking();
		}
		else
		{
			CogMapController.Instance.RemovedMovementStopper();
		}
	}

	public void AddBattleLogAction(string message)
	{
		// Appends a line to the battle log's current turn.
		this._battleLog.AddActionToCurrentTurn(message);
	}

	private void RefreshBattleLogTabs(CogButton tabToSelect)
	{
		// Gives the chosen tab the selected sprite and the other tab the plain one; any button
		// other than the battle log tab selects chat.
		string battlelogTabSprite = string.Empty;
		string chatTabSprite = string.Empty;
		tk2dSlicedSprite battlelogTabSpriteRenderer = this._battleLogTab.GetComponent<tk2dSlicedSprite>();
		tk2dSlicedSprite chatTabSpriteRenderer = this._chatTab.GetComponent<tk2dSlicedSprite>();
		if (tabToSelect == this._battleLogTab)
		{
			battlelogTabSprite = "filter_btn_left_selected";
			chatTabSprite = "filter_btn_right";
		}
		else
		{
			battlelogTabSprite = "filter_btn_left";
			chatTabSprite = "filter_btn_right_selected";
		}
		battlelogTabSpriteRenderer.spriteId = battlelogTabSpriteRenderer.GetSpriteIdByName(battlelogTabSprite);
		chatTabSpriteRenderer.spriteId = chatTabSpriteRenderer.GetSpriteIdByName(chatTabSprite);
	}

	public void ShowNewDirectChatIcon(bool show)
	{
		this._newDirectChatIcon.SetActive(show);
	}

	public void ShowLobbyChatActivity(bool show)
	{
		// Flashes the lobby icon blue and tweens it back to its default color over one second.
		// Passing false snaps it to the default color at once.
		if (show)
		{
			this._lobbyChatSpriteIcon.color = Color.blue;
			Holoville.HOTween.TweenParms tp = new Holoville.HOTween.TweenParms().Prop("color", this._lobbyChatSpriteDefaultColor);
			Holoville.HOTween.HOTween.To(this._lobbyChatSpriteIcon, 1f, tp);
		}
		else
		{
			this._lobbyChatSpriteIcon.color = this._lobbyChatSpriteDefaultColor;
		}
	}

	public void ShowNewChatIcon(bool show)
	{
		this._newChatIcon.SetActive(show);
	}

	private void OnOptionsButtonPressed(CogButton source)
	{
		CogWindowController.Instance.OpenWindow("Menus/Dialogs/InGameOptionsDialog", true, true);
	}

	private void OnExtraAPButtonPressed(CogButton source)
	{
		// Opens the confirmation modal and listens for its answer. Both listeners are removed
		// after either answer.
		CogWindowController.Instance.OpenWindow("Menus/ExtraAPModal", true, true);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogConfirmExtraAP", new CogNotificationController.RespondingFunc(this.OnExtraAPConfirmed));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogCancelExtraAP", new CogNotificationController.RespondingFunc(this.OnExtraAPCanceled));
	}

	private void OnExtraAPConfirmed(Dictionary<string, object> notificationData)
	{
		// Confirming spends 2 of the faction's main resource, which matches Update's rule of more
		// than one resource. On failure the use is not recorded and an error is logged.
		if (CogCombatUtil.SpendNeutralResources(2, CogUtil.GetMainResourceType(CogGamePhaseController.Instance.activePlayer.Faction), null, "Extra AP"))
		{
			this.OnExtraAPUsed();
		}
		else
		{
			Debug.LogError("[ERROR] Unable to spend resources for extra AP");
		}
		this.RemoveExtraAPListeners();
	}

	private void OnExtraAPCanceled(Dictionary<string, object> notificationData)
	{
		this.RemoveExtraAPListeners();
	}

	public void OnExtraAPUsed()
	{
		// Public so the extra AP can also be recorded from outside the modal flow. It grants the
		// AP through the phase controller and blocks the button for the rest of the phase.
		CogGamePhaseController.Instance.ExtraAPConfirmed();
		this._hasUsedExtraApButton = true;
	}

	private void RemoveExtraAPListeners()
	{
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogConfirmExtraAP", new CogNotificationController.RespondingFunc(this.OnExtraAPConfirmed));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogCancelExtraAP", new CogNotificationController.RespondingFunc(this.OnExtraAPCanceled));
	}

	private void OnExtraCardButtonPressed(CogButton source)
	{
		// Same modal flow as extra AP, but the confirmation spends 1 main resource.
		CogWindowController.Instance.OpenWindow("Menus/ExtraCardModal", true, true);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogConfirmExtraCard", new CogNotificationController.RespondingFunc(this.OnExtraCardConfirmed));
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogCancelExtraCard", new CogNotificationController.RespondingFunc(this.OnExtraCardCanceled));
	}

	private void OnExtraCardConfirmed(Dictionary<string, object> notificationData)
	{
		if (CogCombatUtil.SpendNeutralResources(1, CogUtil.GetMainResourceType(CogGamePhaseController.Instance.activePlayer.Faction), null, "Extra Card"))
		{
			this.OnExtraCardUsed();
		}
		else
		{
			Debug.LogError("[ERROR] Unable to spend resources for extra card");
		}
		this.RemoveExtraCardListeners();
	}

	private void OnExtraCardCanceled(Dictionary<string, object> notificationData)
	{
		this.RemoveExtraCardListeners();
	}

	private void RemoveExtraCardListeners()
	{
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogConfirmExtraCard", new CogNotificationController.RespondingFunc(this.OnExtraCardConfirmed));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogCancelExtraCard", new CogNotificationController.RespondingFunc(this.OnExtraCardCanceled));
	}

	public void OnExtraCardUsed()
	{
		// Requests the extra card through the phase controller and blocks the button for the rest
		// of the phase.
		CogGamePhaseController.Instance.ExtraCardButtonPressed();
		this._hasUsedExtraCardButton = true;
	}

	private void OnReplayButtonPressed(CogButton source)
	{
		// With no retries used, retry mode starts immediately and announces itself. With one retry
		// used, a confirmation modal is instantiated and its answer awaited. Any other count does
		// nothing.
		if (CogGamePhaseController.Instance.activePlayer.retryModeCount == 0)
		{
			CogNotificationController.Instance.SendNotification("cogRetryModeStarted", null);
			CogCombatController.Instance.StartRetryMode();
		}
		else
		{
			if (CogGamePhaseController.Instance.activePlayer.retryModeCount == 1)
			{
				GameObject retryModal = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Menus/RetryModal"));
				CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogConfirmReplay", new CogNotificationController.RespondingFunc(this.OnRetryConfirmed));
				CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogCancelReplay", new CogNotificationController.RespondingFunc(this.OnRetryCanceled));
			}
		}
	}

	private void OnRetryConfirmed(Dictionary<string, object> notificationData)
	{
		// Starts retry mode after confirmation, in the same order as the immediate path, then
		// drops the listeners.
		CogNotificationController.Instance.SendNotification("cogRetryModeStarted", null);
		CogCombatController.Instance.StartRetryMode();
		this.RemoveRetryListeners();
	}

	private void OnRetryCanceled(Dictionary<string, object> notificationData)
	{
		this.RemoveRetryListeners();
	}

	private void RemoveRetryListeners()
	{
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogConfirmReplay", new CogNotificationController.RespondingFunc(this.OnRetryConfirmed));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogCancelReplay", new CogNotificationController.RespondingFunc(this.OnRetryCanceled));
	}

	private void SetupHeroResourceImage(CogConstants.Faction faction)
	{
		// Points all ten hero resource slots at resource_ plus the faction's image name.
		for (int i = 0; i < 10; i++)
		{
			int spriteId = this.heroResources[i].GetSpriteIdByName("resource_" + this.GetResourceImageNameForFaction(faction));
			this.heroResources[i].spriteId = spriteId;
		}
	}

	private string GetResourceImageNameForFaction(CogConstants.Faction faction)
	{
		// Briarwood maps to emerald, Embercult to ruby, and Stonehold and any other faction to
		// gold.
		CogConstants.Faction faction2 = faction;
		string result;
		if (faction2 != CogConstants.Faction.Briarwood)
		{
			if (faction2 != CogConstants.Faction.Embercult)
			{
				if (faction2 != CogConstants.Faction.Stonehold)
				{
					result = "gold";
				}
				else
				{
					result = "gold";
				}
			}
			else
			{
				result = "ruby";
			}
		}
		else
		{
			result = "emerald";
		}
		return result;
	}

	private void SetHeroActivatedAbilityIconsOn(CogTextMesh text, CogAbility activatedAbility)
	{
		// Shows the cast button's resource icon in the selected unit's faction sprite, and labels
		// the button with the ability's hero resource deploy cost.
		Transform resources = this._abilityInfoTransform.transform.FindChild("CastButton").FindChild("ResourceIcon");
		resources.gameObject.SetActive(true);
		tk2dBaseSprite resourceImage = resources.FindChild("Resource").GetComponent<tk2dBaseSprite>();
		int spriteId = resourceImage.GetSpriteIdByName("resource_" + this.GetResourceImageNameForFaction(this._selectedUnit.UnitData.Faction));
		resourceImage.spriteId = spriteId;
		text.SetText(activatedAbility.AbilityData.DeployCostHeroResources.ToString(), LocalizationSettings.LanguageFiles.Game, new object[0]);
	}

	private void SetHeroActivatedAbilityIconsOff()
	{
		// Hides the cast button's resource icon.
		Transform resources = this._abilityInfoTransform.transform.FindChild("CastButton").FindChild("ResourceIcon");
		resources.gameObject.SetActive(false);
	}

	private void EnableAbilityCancellation(Dictionary<string, object> notificationData)
	{
		// Unlocks after an ability resolves. The buttons are enabled at once and the force flags
		// are cleared, so Update's normal rules take over for the extra buttons from the next
		// frame.
		this.nextButton.SetEnabled(true, false);
		this._extraAPButton.SetEnabled(true, false);
		this._extraCardButton.SetEnabled(true, false);
		this.InLockedAbilityState = false;
		this._forceDisableExtraAp = false;
		this._forceDisableExtraCard = false;
	}

	private void DisableAbilityCancellation(Dictionary<string, object> notificationData)
	{
		// Locks while an ability resolves. The force flags keep Update from re-enabling the extra
		// buttons, and the next button stays disabled because Update never sets it.
		this.InLockedAbilityState = true;
		this.nextButton.SetEnabled(false, false);
		this._extraAPButton.SetEnabled(false, false);
		this._extraCardButton.SetEnabled(false, false);
		this._forceDisableExtraAp = true;
		this._forceDisableExtraCard = true;
	}

	protected override void OnDestroy()
	{
		// Clears the singleton and removes the notification listeners registered in Start, plus
		// one more for cogAbilityCanceled.
		base.OnDestroy();
		instance = null;
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "ShowChatTab", new CogNotificationController.RespondingFunc(this.OnChatTab));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "ShowLobbyTab", new CogNotificationController.RespondingFunc(this.OnLobbyTab));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "ShowBattleTab", new CogNotificationController.RespondingFunc(this.OnBattleTab));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "ShowHandTab", new CogNotificationController.RespondingFunc(this.OnHandTab));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "ShowGraveTab", new CogNotificationController.RespondingFunc(this.OnGraveTab));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGameOver", new CogNotificationController.RespondingFunc(this.OnGameOver));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogTurnEnded", new CogNotificationController.RespondingFunc(this.OnTurnEnded));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogHeroResourcesPhaseStarted", new CogNotificationController.RespondingFunc(this.OnTurnEnded));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogReButtonPressed", new CogNotificationController.RespondingFunc(this.OnResetPressed));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAssaultStarted", new CogNotificationController.RespondingFunc(this.OnAssaultPhaseStarted));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogActivatedAbilityUsed", new CogNotificationController.RespondingFunc(this.ActivatedAbilityUsed));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAbilityCanceled", new CogNotificationController.RespondingFunc(this.ActivatedAbilityUsed));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogActivatedAbilitySetup", new CogNotificationController.RespondingFunc(this.ActivatedAbilitySetup));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogEmptyNodeTouched", new CogNotificationController.RespondingFunc(this.OnBackgroundTouched));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDiscardDeckRequest", new CogNotificationController.RespondingFunc(this.OnCardDiscarded));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogRetryModeStarted", new CogNotificationController.RespondingFunc(this.OnTurnEnded));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDisableAbilityCancellation", new CogNotificationController.RespondingFunc(this.DisableAbilityCancellation));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogEnableAbilityCancellation", new CogNotificationController.RespondingFunc(this.EnableAbilityCancellation));
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogLobbyChatClosed", new CogNotificationController.RespondingFunc(this.OnLobbyChatClosed));
	}

	/// <summary>
	/// Ability panel content: Closed, one of the two passive buttons, or the activated ability.
	/// </summary>
	public enum AbilityPanelStatus
	{
		Closed,
		PassiveAbility1Showing,
		PassiveAbility2Showing,
		ActiveAbilityShowing
	}
}
