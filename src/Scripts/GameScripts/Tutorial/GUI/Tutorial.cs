/*
 * Drives a tutorial as an ordered list of objectives built from the CogTutorialAbilityFunction
 * components on the same game object. SetupTutorial must run first to build the objectives and
 * their GUI rows; StartTutorial then resets them and starts the first. Each cogObjectiveComplete
 * notification marks the current objective complete and advances, and Do replaces the previous
 * CogPassiveAbility with a fresh one hosting the next objective's function. When the list runs
 * out, a completion dialog opens, a milestone is dispatched and a goal-completion request goes to
 * the server, whose cogGoalCompleted reply chooses the dialog content.
 */
using UnityEngine;
using System.Collections.Generic;
using CogNetwork;
using CogNetwork.AccountService;
using CogNetwork.Shared;
using System;

namespace CogScenario
{
	[Serializable]
	public class Tutorial : CogMonoBehaviour
	{
		public bool DelayPhaseStart = false;
		private Vector3 _bigScale = new Vector3(2.8f, 2.0f, 0.1f);
		private GameObject _completeModal;
		private CogPassiveAbility ability;
		List<Objective> objectives = new List<Objective>();
		/// <summary>
		/// This is -1 until Next is first called, and Next never moves it past the last index.
		/// </summary>
		private int _current = -1;
		/// <summary>
		/// It is compared with the count of tutorial levels to decide whether a next tutorial
		/// exists, and OnNext uses it as the index of the level to load.
		/// </summary>
		private int _tutorialNumber = -1;

		Objective Current
		{
			get
			{
				// Returns null both before the first Next and for any index beyond the list.
				if(_current < 0) return null;
				if(_current > objectives.Count - 1) return null;
				
				return objectives[_current] as Objective;
			}
			set
			{
				Current = value;
				
				if(Current != null)
					Current.Status = EObjectiveStatus.ACTIVE;
				
				gui.Refresh();
			}
		}
		
		TutorialGUI gui { get { return CogCombatGuiController.Instance.tutorialGui; } }
		/// <summary>
		/// Builds a new list on every access, in component order, and that order becomes the
		/// objective order.
		/// </summary>
		public List<CogTutorialAbilityFunction> ObjectiveFunctions { get { return new List<CogTutorialAbilityFunction>(base.gameObject.GetComponents<CogTutorialAbilityFunction>()); } }
		public int TutorialNumber { get { return _tutorialNumber; } set { _tutorialNumber = value; } }

		protected override void Awake ()
		{
			base.Awake ();

			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "TutorialExitRequest", OnMainMenuRequest);
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "CampaignRequest", OnCampaignRequest);
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogObjectiveComplete", ObjectiveComplete);
		}
		
		public void SetupTutorial()
		{
			CogCombatGuiController.Instance.SetupTutorial();
			gui.InitializeTutorialGui();
			gui.tutorial = this;
			
			objectives = new List<Objective>();
			
			List<CogTutorialAbilityFunction>  functions = ObjectiveFunctions;
			foreach(CogTutorialAbilityFunction function in functions)
			{
				Objective obj = new Objective(function);
				
				// Hidden objectives still join the list and run in sequence; they just get no GUI
				// row.
				if(obj.IsVisible())
					gui.AddObjective(ref obj);
				
				objectives.Add(obj);
			}
		}
		
		public Objective Next()
		{
			int len = objectives.Count;
			// With three objectives and _current at 2, next is 3, so null is returned and _current
			// stays at 2.
			int next = _current + 1;
			
			if(next > len - 1) return null;
			
			_current = next;
			
			return Current;
		}
		
		void Do(Objective obj)
		{
			// Only one tutorial ability exists at a time: the previous objective's component is
			// destroyed before a new one is added.
			if(ability != null)
			{
				Destroy(ability);
				ability = null;
			}
			
			// A null objective from Next means the list is exhausted.
			if(obj == null)
			{
				TutorialComplete();
				return;
			}
			
			ability = base.gameObject.AddComponent<CogPassiveAbility>();
			CogTutorialAbilityFunction function = obj.function as CogTutorialAbilityFunction;
			function.SetAbilityParent(ability);
			function.SetupAbilityFunction(null);
		}
		
		void TutorialComplete()
		{
			_completeModal = CogWindowController.Instance.OpenWindow("Scenarios/GUI/TutorialCompleteDialog", true, true);
			_completeModal.transform.FindChild ("NoRewardsContent").gameObject.SetActive (false);
			_completeModal.transform.FindChild ("RewardsContent").gameObject.SetActive (false);
			_completeModal.transform.FindChild ("CompleteContent").gameObject.SetActive (false);
			_completeModal.transform.FindChild ("FailedContent").gameObject.SetActive (false);

			List<CogLevelData> tutorialLevels = CogDataManager.GetTutorialData ();
			// With TutorialNumber at 2 and three tutorial levels, a next tutorial exists, so Next
			// and Exit are shown. Otherwise, only Ok is shown, and it switches the dialog to the
			// completion content.
			if(tutorialLevels.Count > TutorialNumber) {
				_completeModal.transform.FindChild("NoRewardsContent").FindChild("NextButton").gameObject.SetActive(true);
				_completeModal.transform.FindChild("RewardsContent").FindChild("NextButton").gameObject.SetActive(true);
				_completeModal.transform.FindChild("NoRewardsContent").FindChild("NextButton").GetComponent<CogButton>().ButtonPressedEvent += OnNext;
				_completeModal.transform.FindChild("RewardsContent").FindChild("NextButton").GetComponent<CogButton>().ButtonPressedEvent += OnNext;

				_completeModal.transform.FindChild("NoRewardsContent").FindChild("ExitButton").gameObject.SetActive(true);
				_completeModal.transform.FindChild("RewardsContent").FindChild("ExitButton").gameObject.SetActive(true);
				_completeModal.transform.FindChild("NoRewardsContent").FindChild("OkButton").gameObject.SetActive(false);
				_completeModal.transform.FindChild("RewardsContent").FindChild("OkButton").gameObject.SetActive(false);
			} else {
				_completeModal.transform.FindChild("NoRewardsContent").FindChild("NextButton").gameObject.SetActive(false);
				_completeModal.transform.FindChild("RewardsContent").FindChild("NextButton").gameObject.SetActive(false);
				_completeModal.transform.FindChild("RewardsContent").FindChild("ExitButton").gameObject.SetActive(false);
				_completeModal.transform.FindChild("RewardsContent").FindChild("OkButton").gameObject.SetActive(true);
				_completeModal.transform.FindChild("NoRewardsContent").FindChild("ExitButton").gameObject.SetActive(false);
				_completeModal.transform.FindChild("NoRewardsContent").FindChild("OkButton").gameObject.SetActive(true);
				_completeModal.transform.FindChild("RewardsContent").FindChild("OkButton").GetComponent<CogButton> ().ButtonPressedEvent += OnTutorialsFinished;
				_completeModal.transform.FindChild("NoRewardsContent").FindChild("OkButton").GetComponent<CogButton>().ButtonPressedEvent += OnTutorialsFinished;
			}

			_completeModal.transform.FindChild("NoRewardsContent").FindChild("ExitButton").GetComponent<CogButton>().ButtonPressedEvent += OnMainMenu;
			_completeModal.transform.FindChild("RewardsContent").FindChild("ExitButton").GetComponent<CogButton>().ButtonPressedEvent += OnMainMenu;
			_completeModal.transform.FindChild("FailedContent").FindChild("ExitButton").GetComponent<CogButton>().ButtonPressedEvent += OnMainMenu;

			string goalKey = "Tutorial." + CogScenarioController.Instance.CurrentLevelData.Number + ".Completed";
			CogEventController.Instance.DispatchPlayerMilestone (goalKey, CogScenarioController.Instance.CurrentLevelData.ScenarioName);

			// The listener is registered before the request is sent, and OnGoalCompleted removes
			// it after the first reply.
			CogNotificationController.Instance.AddListenerForNotificationWithResponder (this, "cogGoalCompleted", OnGoalCompleted);

			CompleteGoalsRequest request = new CompleteGoalsRequest ();
			request.goalIds = new List<long> ();
			request.goalIds.Add (CogGoalsController.Instance.GetIdForGoal (CogScenarioController.Instance.CurrentLevelData.GoalKey));
			request.factionId = (long)CogPlayerController.Instance.Player.favoriteFaction;
			CogNetworkController.Instance.Send (request);
		}

		private void OnGoalCompleted(Dictionary<string, object> notificationData) {
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder (this, "cogGoalCompleted", OnGoalCompleted);
			// The notification must carry 'success' as a bool. On success, a non-empty
			// 'fulfillments' list shows the rewards content with the background enlarged to
			// _bigScale; otherwise the no-rewards content is shown. On failure, the 'error' string
			// appears in the failed content.
			bool success = (bool)notificationData ["success"];

			_completeModal.transform.FindChild ("ProgressContent").gameObject.SetActive (false);
			if (success) {
				List<Fulfillment> fulfillments = (List<Fulfillment>)notificationData ["fulfillments"];
				if (fulfillments != null && fulfillments.Count > 0) {
					_completeModal.transform.FindChild ("RewardsContent").gameObject.SetActive (true);
					_completeModal.transform.FindChild ("Background").GetComponent<CogScale9TransformBehavior>().SetLocalScale(_bigScale);
					CogLootTray tray = _completeModal.transform.FindChild ("RewardsContent/LootTray/Loot/SlotContent").GetComponent<CogLootTray> ();
					tray.HideOkButton();
					tray.Populate (fulfillments);
				} else {
					_completeModal.transform.FindChild ("NoRewardsContent").gameObject.SetActive (true);
				}
			} else {
				_completeModal.transform.FindChild ("FailedContent").gameObject.SetActive (true);
				string message = (string)notificationData ["error"];
				_completeModal.transform.FindChild ("FailedContent").FindChild ("Label").GetComponent<CogTextMesh> ().SetPreParsedText (message);
			}
		}

		void OnNext(CogButton source)
		{
			List<CogLevelData> tutorialLevels = CogDataManager.GetTutorialData ();
			if(tutorialLevels.Count > TutorialNumber) {
				CogLevelData nextLevel = tutorialLevels[TutorialNumber];
				CogWindowController.Instance.CloseWindow (_completeModal);
				CogScenarioController.Instance.LoadScenario(nextLevel);
			} else {
				Debug.LogError("[Error] Could Not Find Tutorial to load.");
			}
		}

		void OnTutorialsFinished(CogButton source) {
			_completeModal.transform.FindChild("NoRewardsContent").gameObject.SetActive(false);
			_completeModal.transform.FindChild("RewardsContent").gameObject.SetActive(false);
			_completeModal.transform.FindChild("FailedContent").gameObject.SetActive(false);
			_completeModal.transform.FindChild("CompleteContent").gameObject.SetActive(true);
		}

		void OnCampaignRequest(Dictionary<string, object> notificationData) {
			CogWindowController.GoToMenuPage (CogWindowController.Menus.CurrentGames, 4, 1);
		}

		void OnMainMenuRequest(Dictionary<string, object> notificationData) {
			List<CogLevelData> tutorialLevels = CogDataManager.GetTutorialData ();
			// When another tutorial exists, the player returns to the tutorial screen; otherwise
			// the dialog is closed and the main menu opens.
			if(tutorialLevels.Count > TutorialNumber) {
				CogWindowController.ReturnToTutorialScreen ();
			} else {
				CogWindowController.Instance.CloseWindow (_completeModal);
				CogWindowController.GoToMenuPage (CogWindowController.Menus.MainMenu);
			}
		}

		void OnMainMenu(CogButton source)
		{
			// Button clicks reuse the notification handler, passing null because that handler
			// never reads its data.
			OnMainMenuRequest(null);
		}

		public void StartTutorial()
		{	
			// Every objective, visible or not, is reset to unavailable before the first one runs.
			foreach(Objective obj in objectives)
				obj.Status = EObjectiveStatus.UNAVAILABLE;
			
			Do(Next());
			gui.Refresh();

			string goalKey = "Tutorial." + CogScenarioController.Instance.CurrentLevelData.Number + ".Started";
			CogEventController.Instance.DispatchPlayerMilestone (goalKey, CogScenarioController.Instance.CurrentLevelData.ScenarioName);
		}
		
		public void ObjectiveComplete(Dictionary<string, object> notificationData)
		{
			// The current objective is marked done and the tutorial then advances. At the last
			// objective, Next returns null and Do opens the completion dialog.
			if(Current != null)
				Current.Status = EObjectiveStatus.COMPLETE;
			
			Do(Next());
			gui.Refresh();

			// By this point _current already points at the next objective, so _current - 1 is the
			// one just finished. For example, finishing index 2 moves _current to 3 and reports
			// Objective.2. Finishing index 0 sends no milestone.
			if (_current > 1) {
				string goalKey = "Tutorial." + CogScenarioController.Instance.CurrentLevelData.Number + ".Objective." + (_current - 1) + ".Completed";
				CogEventController.Instance.DispatchPlayerMilestone (goalKey, CogScenarioController.Instance.CurrentLevelData.ScenarioName);
			}
		}
	}
}
