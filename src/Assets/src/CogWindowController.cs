/*
 * Manages the game's menu windows and dialog windows as a singleton, and handles scene changes.
 * Menus and modals are kept in separate ordered lists. Opening one hides the current top of its
 * kind, and removing the top shows the last remaining entry again. The Menus and Modals values map
 * to prefab paths through their Description attributes, and those prefabs are instantiated on
 * demand. Callers choose where the menu scene starts by calling SetInitialMenu and
 * SetSubPageToLoad before LoadLevel; ShowInitialMenu and the one-shot getters then read those
 * values. LoadLevel fades the music, destroys root objects except those with protected tags, and
 * loads the new scene additively.
 */
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class CogWindowController : CogMonoBehaviour {
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so Instance is null before the controller wakes and
	/// after it is destroyed.
	/// </summary>
	private static CogWindowController instance;
	public static CogWindowController Instance {
		get {
			return instance;
		}
	}

	/// <summary>
	/// OpenWindow(Menus) passes each value through CogUtil.GetDescription and loads the result as a
	/// prefab path; None returns null before any lookup.
	/// </summary>
	public enum Menus {
		[Description("None")]
		None = 0,

		[Description("Menus/MainMenuContents")]
		MainMenu = 1,
		
		[Description("Menus/DeckManagement/DeckManagementMenuContents")]
		DeckManagement = 2,
		
		[Description("Menus/CurrentGames/CurrentGamesMenu")]
		CurrentGames = 3,
		
		[Description("Menus/SettingsMenu")]
		Settings = 4,
		
		[Description("Menus/PlayerProfile/PlayerProfile")]
		Profile = 5,

		[Description("Menus/Store/StoreMenu")]
		Store = 6,
		
		[Description("Menus/ChatMenu")]
		Chat = 7,
		
		[Description("Menus/InviteMenu")]
		Invite = 8,
		
		[Description("Menus/CardFusion/CardFusion")]
		CardFusion = 9,
		
		[Description("Menus/CardList/CardListMenu")]
		CardList = 10,
		
		[Description("Menus/ComponentCrafting/ComponentCraftingMenu")]
		ComponentCrafting = 11,
	}
	
	/// <summary>
	/// Opened through OpenWindow(Modals), always as modals; None returns null without building
	/// anything.
	/// </summary>
	public enum Modals {
		[Description("None")]
		None = 0,
		
		[Description("Menus/Dialogs/LoginDialog")]
		Login = 1,
		
		[Description("Menus/Dialogs/DemoLoginDialog")]
		DemoLogin = 2,
		
		[Description("Menus/Dialogs/WalletUpdatedDialog")]
		WalletUpdated = 3,
	}
	
	/// <summary>
	/// Newest entry is last; when the current top is removed, the last remaining entry becomes the
	/// visible top.
	/// </summary>
	private List<GameObject> _activeWindows;
	private List<GameObject> _activeModals;
	
	/// <summary>
	/// Holds every window built through OpenWindow, keyed by instance; RemoveWindow only updates
	/// state for windows found here.
	/// </summary>
	private Dictionary<GameObject, bool> _isModalMap;
	/// <summary>
	/// Only non-modal windows are recorded, and OpenWindow uses this map to refuse reopening the
	/// menu already on top.
	/// </summary>
	private Dictionary<GameObject, string> _windowPrefabMap;

	private GameObject _activeModal;
	private GameObject _topWindow;
	
	/// <summary>
	/// Read by ShowInitialMenu and reset to MainMenu after each use.
	/// </summary>
	private Menus _initialMenu = Menus.MainMenu;
	/// <summary>
	/// Updated only when MainMenu, Profile or CardList is opened; OpenPreviousMenu reopens it.
	/// </summary>
	private Menus _previousMenu = Menus.MainMenu;
	
	/// <summary>
	/// One-shot values: the getters restore 0 and -1 after each read.
	/// </summary>
	private int _initialSubPage = 0;
	private int _secondarySubPage = -1;
	
	/// <summary>
	/// Non-null only while the blocker modal is shown, which makes ClearBlockerOn and
	/// ClearBlockerOff idempotent.
	/// </summary>
	private GameObject _clearBlocker = null;

	/// <summary>
	/// Starts at zero, so the first Update always sees a change and sends the resize notification
	/// once.
	/// </summary>
	Vector2 _lastResolution = Vector2.zero; 
	
	private string _previousSceneName;

	protected override void Awake() {
		base.Awake();
		instance = this;
		
		_activeModal = null;
		_activeWindows = new List<GameObject>();
		_activeModals = new List<GameObject>();
		
		_isModalMap = new Dictionary<GameObject, bool>();
		_windowPrefabMap = new Dictionary<GameObject, string>();
	}
	
	protected override void Update() {
		Vector2 currentResolution = new Vector2(Screen.width, Screen.height);
		if (currentResolution != _lastResolution) {
			CogCommonController.RefreshDevice();
			CogNotificationController.Instance.SendNotification("cogScreenResized");
			_lastResolution = currentResolution;
		}
	}

	/// <summary>
	/// Logs the player out, clears every modal and loading overlay, then shows a dialog whose OK
	/// button reloads the menu scene on the main menu.
	/// </summary>
	public void DisplayUpdateRequiredModal() {
		CogPlayerController.Instance.Logout();
		CloseAllModals();
		CloseLoadingModal();
		GameObject window = OpenWindow("Menus/Dialogs/UpdateRequiredDialog", true);
		window.transform.FindChild("DialogBox/OKButton").GetComponent<CogButton>().ButtonPressedEvent += ReturnToMainMenu;
	}

	private void CloseLoadingModal() {
		// Objects are found by tag, so this also destroys loading overlays that were never opened
		// through OpenWindow.
		List<GameObject> loadingModals = new List<GameObject>(GameObject.FindGameObjectsWithTag("Loading"));
		foreach (GameObject loadingModal in loadingModals) {
			Object.Destroy(loadingModal);
		}
	}

	/// <summary>
	/// Shows a loading message first, then reloads the Menu scene with MainMenu as the initial menu
	/// and with animation and pool teardown.
	/// </summary>
	private void ReturnToMainMenu(CogButton source) {
		GameObject window = OpenWindow("Menus/Dialogs/LoadingGameDialog", true);
		string message = Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Menus, "common.loadMenu");
		window.transform.FindChild("DialogBox/MessageLabel").GetComponent<CogTextMesh>().SetPreParsedText(message);
		Instance.SetInitialMenu(Menus.MainMenu);
		Instance.LoadLevel("Menu", true, true, true);
	}
	
	public void SetInitialMenu(Menus menu) {
		_initialMenu = menu;
	}

	public void SetSubPageToLoad(int enumPosition, int secondaryPage = -1) {
		_initialSubPage = enumPosition;
		_secondarySubPage = secondaryPage;
	}

	/// <summary>
	/// Resets after reading, so the value applies to one load only; after SetSubPageToLoad(3) the
	/// first call returns 3 and the next returns 0.
	/// </summary>
	public int GetSubPageToLoad() {
		int value = _initialSubPage;
		_initialSubPage = 0;
		return value;
	}
	
	public int GetSecondaryPageToLoad() {
		int value = _secondarySubPage;
		_secondarySubPage = -1;
		return value;
	}
	
	public void ResetInitialMenu() {
		_initialMenu = Menus.MainMenu;
	}
	
	public void ResetInitialSubPage() {
		_initialSubPage = 0;
	}
	
	/// <summary>
	/// Resets afterwards so that a later ShowInitialMenu opens MainMenu unless SetInitialMenu is
	/// called again.
	/// </summary>
	public void ShowInitialMenu() {
		Instance.OpenWindow(_initialMenu);
		ResetInitialMenu();
	}
	
	/// <summary>
	/// Only non-modal instances get a prefab entry; modal instances are tracked in _isModalMap
	/// alone.
	/// </summary>
	private GameObject BuildWindow(string targetPrefab, bool isModal) {
		GameObject prefab = (GameObject)Resources.Load(targetPrefab);
		GameObject instance = (GameObject)Object.Instantiate(prefab);
		if (!isModal && instance != null) {
			_windowPrefabMap[instance] = targetPrefab;
		}
		
		return instance;
	}
	
	/// <summary>
	/// Only one modal is visible at a time. The previous one is hidden, not destroyed, and stays in
	/// _activeModals.
	/// </summary>
	protected void SetTopModal(GameObject window) {
		if (_activeModal != null) {
			_activeModal.SetActive(false);
		}
		_activeModal = window;
		if (_activeModal != null) {
			_activeModal.SetActive(true);
		}
	}
	
	protected void SetTopWindow(GameObject window) {
		if (_topWindow != null) {
			_topWindow.SetActive(false);
		}
		
		_topWindow = window;
		if( _topWindow != null ) {
			_topWindow.SetActive( true );
		}
	}
	
	public GameObject OpenPreviousMenu() {
		GameObject window = OpenWindow(_previousMenu);
		return window;
	}

	public GameObject OpenWindow(Modals modal) {
		if (modal == Modals.None) {
			return null;
		}
		
		string targetPrefab = CogUtil.GetDescription(modal);
		return OpenWindow(targetPrefab, true);
	}
	
	/// <summary>
	/// Only these three menus become the target of OpenPreviousMenu.
	/// </summary>
	public GameObject OpenWindow(Menus menu) {
		if (menu == Menus.None) {
			return null;
		}
		switch (menu) {
		case Menus.MainMenu:
		case Menus.Profile:
		case Menus.CardList:
			_previousMenu = menu;
			break;
		}

		string targetPrefab = CogUtil.GetDescription(menu);
		return OpenWindow(targetPrefab, false);
	}

	/// <summary>
	/// A non-modal request for the prefab already on top returns null without building anything, so
	/// repeated taps on the same menu are ignored. Modals never close anything. A new menu becomes
	/// top before the old one is closed; with closePriorWindow false, the old menu stays hidden in
	/// _activeWindows and reappears when the new one is removed.
	/// </summary>
	public GameObject OpenWindow(string targetPrefab, bool isModal, bool closePriorWindow=true) {
		if (!isModal && _topWindow != null && _windowPrefabMap.ContainsKey(_topWindow)) {
			string topPrefab = _windowPrefabMap[_topWindow];
			if (topPrefab != null && topPrefab == targetPrefab) {
				return null;
			}
		}

		GameObject window = BuildWindow(targetPrefab, isModal);
		if (window != null) {
			if(isModal) {
				SetTopModal(window);
				_activeModals.Add(window);
			} else {
				// Captured before SetTopWindow replaces _topWindow. Because closing happens after
				// the swap, RemoveWindow sees that the old window is no longer top and reactivates
				// nothing.
				GameObject oldWindow = _topWindow;
				
				SetTopWindow(window);
				_activeWindows.Add(window);
				
				if (closePriorWindow && oldWindow != null) {
					CloseWindow(oldWindow);
				}
			}
			
			_isModalMap[window] = isModal;
		} else {
			Debug.LogWarning("Failed to build window '" + targetPrefab + "'");
		}
		
		return window;
	}

	/// <summary>
	/// Drops the window from the maps and from whichever list holds it. If it was the visible modal
	/// or the top window, the last remaining entry of that list is shown; for example, with modals
	/// [A, B] and B visible, removing B leaves [A] and reactivates A, while removing A only drops
	/// it.
	/// </summary>
	private void RemoveWindow(GameObject window) {
		if (window != null) {
			if (_isModalMap.ContainsKey(window)) {
				_isModalMap.Remove(window);
				if (_windowPrefabMap.ContainsKey(window)) {
					_windowPrefabMap.Remove(window);
				}
				
				if(_activeModals.Contains(window)) {
					_activeModals.Remove(window);
				} else if(_activeWindows.Contains(window)) {
					_activeWindows.Remove(window);
				}
				
				if (window == _activeModal) {
					// Cleared before SetTopModal so that the window being removed is not toggled
					// again.
					_activeModal = null;
					
					if (_activeModals.Count > 0) {
						int index = _activeModals.Count - 1;
						SetTopModal(_activeModals[index]);
					}
				} else if (window == _topWindow) {
					_topWindow = null;
					if (_activeWindows.Count > 0) {
						int index = _activeWindows.Count - 1;
						SetTopWindow(_activeWindows[index]);
					}
				}
			} else {
				print ("[WARN] " + window.name + " was requested to be removed but was not in modal map");
			}
		}
	}

	/// <summary>
	/// Untracked windows are still destroyed, after RemoveWindow prints its warning.
	/// </summary>
	public void CloseWindow(GameObject window) {
		RemoveWindow(window);
		
		if (window != null) {
			Object.Destroy(window);
		}
	}
	
	public void CloseAllModals() {
		// Iterates over a copy because CloseWindow removes entries from _activeModals during the
		// loop.
		List<GameObject> allModals = new List<GameObject>(_activeModals);
		foreach (GameObject modal in allModals) {
			CloseWindow(modal);
		}
	}
	
	public GameObject UpdateOKDialog(GameObject window, string title, string message, string actionLabel=null, bool hideOKButton=false, bool hideCloseButton=false) {
		if (window == null) {
			Debug.LogError("[MG] Invalid OK Dialog: " + window);
			return window;
		}

		CogOkDialog okDialog = window.GetComponent<CogOkDialog>();
		if (okDialog != null) {
			okDialog.SetTitle(title);
			okDialog.SetMessage(message);
			// A null label keeps whatever action label the prefab already has.
			if (actionLabel != null) {
				okDialog.SetActionLabel(actionLabel);
			}
			
			okDialog.SetActionButtonEnabled(!hideOKButton);
			okDialog.SetCloseButtonEnabled(!hideCloseButton);
		} else {
			print("[WARN] No OK Dialog Found on Modal");
		}
		return window;
	}
	
	public GameObject DisplayOKDialog(string title, string message, string actionLabel=null, bool hideOKButton=false, bool hideCloseButton=false) {
		GameObject window = OpenWindow("Menus/Dialogs/OkDialog", true);
		if (window == null) {
			Debug.LogError("[ERROR] Could not open OKDialog");
			return null;
		}
		
		return UpdateOKDialog(window, title, message, actionLabel, hideOKButton, hideCloseButton);
	}
	
	public GameObject ShowFatalGameErrorDialog(string message) {
		Debug.LogError("Fatal error: " + message);
		// The close button is hidden, so Exit is the only way out, and OnOkExit then reloads the
		// menu scene on CurrentGames.
		GameObject window = Instance.DisplayOKDialog("Error", message, "Exit", false, true);
		window.GetComponent<CogOkDialog>().AddButtonAction(OnOkExit);
		return window;
	}

	private void OnOkExit(CogButton button) {
		GoToMenuPage( CogWindowController.Menus.CurrentGames );
	}

	public GameObject ClearBlockerOn() {
		if (_clearBlocker != null) {
			return _clearBlocker;
		}

		_clearBlocker = OpenWindow("Menus/Dialogs/ClearBlocker", true);
		return _clearBlocker;
	}

	public void ClearBlockerOff() {
		if (_clearBlocker == null) {
			return;
		}
		CloseWindow(_clearBlocker);
		_clearBlocker = null;
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		instance = null;
	}

	/// <summary>
	/// Reuses the caller's dialog if one exists. The ref parameter hands the new instance back so
	/// the same handle can later go to CloseLoadingDialog.
	/// </summary>
	public void ShowLoadingDialog(ref GameObject existingDialog, string message = "Loading... Please Wait...") {
		if (existingDialog == null) {
			existingDialog = OpenWindow("Menus/Dialogs/LoadingDialog", true);
		}
		existingDialog.GetComponent<CogScaleTransformBehavior>().Refresh();
		ChangeLoadingDialogText(ref existingDialog, message);
	}

	public void CloseLoadingDialog(ref GameObject existingDialog) {
		if (existingDialog != null) {
			CloseWindow(existingDialog);
			existingDialog = null;
		}
	}

	protected void ChangeLoadingDialogText(ref GameObject existingDialog, string text) {
		if (existingDialog != null) {
			CogLoadingDialog loadingDialog = existingDialog.GetComponent<CogLoadingDialog>();
			loadingDialog.SetMessage(text);
		}
	}

	/// <summary>
	/// Loads the level with given name.
	/// </summary>
	/// <param name="levelName">The name of the level to be loaded.</param>
	/// <param name="fadeMusic">If set to <c>true</c> fade the music out completely over 0.3 seconds before loading the scene.</param>
	/// <param name="teardownAnimations">If set to <c>true</c> destroy all SmoothMoves animations.</param>
	/// <param name="teardownPooledUnits">If set to <c>true</c> destroy all pooled prefabs.</param>
	public void LoadLevel(string levelName, bool fadeMusic=true, bool teardownAnimations=false, bool teardownPooledUnits=false) {
		// Recorded even when levelName is null, in which case nothing is loaded; LoadPreviousLevel
		// uses this name.
		_previousSceneName = Application.loadedLevelName;
		
		if (levelName != null) {
			float delay = 0.0f;
			if (CogSoundController.Instance != null && fadeMusic) {
				// The coroutine delay equals the fade time, so teardown starts only after the
				// music has faded out.
				delay = 0.3f;
				CogSoundController.Instance.FadeMusic(0f, delay);
			}
			StartCoroutine(LoadLevelAndDestroyOld(levelName, delay, teardownAnimations, teardownPooledUnits));
		}
	}

	/// <summary>
	/// Waits for the fade, despawns units, destroys old root objects, optionally tears down
	/// animations and pools, then loads the scene additively. The old camera and loading overlay
	/// stay alive until the load is done.
	/// </summary>
	private System.Collections.IEnumerator LoadLevelAndDestroyOld(string levelName, float delay = 0f, bool teardownAnimations = false, bool teardownPooledUnits = false) {
		Debug.Log("Loading scene '" + levelName + "' teardownAnimations=" + teardownAnimations + " teardownPooledUnits=" + teardownPooledUnits);
		if (delay > 0f) {
			yield return new WaitForSeconds(delay);
		}

		CogUnitController[] units = FindObjectsOfType<CogUnitController>();
		// Active units are returned to the asset controller before their roots are destroyed.
		foreach (CogUnitController unit in units) {
			if (unit.gameObject.activeSelf) {
				CogAssetController.Instance.Despawn(unit.gameObject);
			}
		}

		GameObject[] gameObjects = FindObjectsOfType<GameObject>();

		GameObject loadingDialog = null;
		GameObject camera = null;
		foreach (GameObject go in gameObjects) {
			// Objects with these names or tags survive the scene change. Loading overlays and root
			// cameras are remembered instead of destroyed. A camera that has a parent falls
			// through and dies with its root.
			if (go.name == "_SmoothMoves_Manager" || 
			    go.tag == "Persistence" || 
			    go.tag == "Asset" || 
			    go.tag == "Animation" || 
			    go.tag == "PooledPrefab") {
				continue;
			} else if (go.tag == "Loading") {
				loadingDialog = go;
				continue;
			} else if (go.tag == "MainCamera" || go.name == "tk2dCamera") {
				if (go.transform.parent == null) {
					camera = go;
					continue;
				}
			}

			// Only root objects are destroyed; children go with their roots.
			if (go.transform.parent == null) {
				CogUtil.Destroy(go);
			}
		}
		
		if (teardownAnimations) {
			gameObjects = FindObjectsOfType<GameObject>();
			foreach (GameObject go in gameObjects) {
				if (go.tag == "Animation") {
					CogUtil.Destroy(go);
				}
			}
			
			CogAssetController.Instance.ClearAnimations();
		}

		if (teardownPooledUnits) {
			gameObjects = FindObjectsOfType<GameObject>();
			foreach (GameObject go in gameObjects) {
				if (go.tag == "PooledPrefab") {
					CogUtil.Destroy(go);
				}
			}
			
			CogAssetController.Instance.ClearPools();
		}

		// Windows are instantiated without a parent, so they were among the roots destroyed above;
		// the lists are emptied to match.
		_activeModals.Clear();
		_activeWindows.Clear();
		// Loaded additively, so the objects kept above remain alongside the new scene.
		UnityEngine.AsyncOperation async = Application.LoadLevelAdditiveAsync(levelName);

		while (!async.isDone) {
			GameObject[] loadingModals = GameObject.FindGameObjectsWithTag("Loading");
			// More than one Loading-tagged object means the new scene has added its own overlay,
			// so the old one is destroyed early.
			if (loadingModals.Length > 1) {
				CogUtil.Destroy(loadingDialog);
				loadingDialog = null;
			}
			yield return 1;
		}

		// The old camera is destroyed only now, after the new scene has finished loading.
		if (camera != null) {
			CogUtil.Destroy(camera);
		}
		if (loadingDialog != null) {
			CogUtil.Destroy(loadingDialog);
		}
	}
	
	public void LoadPreviousLevel() {
		LoadLevel(_previousSceneName);
	}

	/// <summary>
	/// Reloads the menu scene on CurrentGames with sub-page 3 and no secondary page.
	/// </summary>
	public static void ReturnToTutorialScreen() {
		GoToMenuPage(Menus.CurrentGames, 3, -1);
	}

	/// <summary>
	/// Same as ReturnToTutorialScreen, but with sub-page 4.
	/// </summary>
	public static void ReturnToCampaignScreen() {
		GoToMenuPage(Menus.CurrentGames, 4, -1);
	}

    /// <summary>
    /// Stores the sub-pages before the load so that they are in place when the menu scene starts.
    /// </summary>
    public static void GoToMenuPage(Menus targetMenu, int targetPage, int secondaryPage=-1) {
		Instance.SetSubPageToLoad(targetPage, secondaryPage);
		GoToMenuPage(targetMenu);
	}

    /// <summary>
    /// Always reloads the Menu scene with music fade and with both animation and pool teardown.
    /// </summary>
    public static void GoToMenuPage(Menus target)
    {
        Instance.SetInitialMenu(target);
		Instance.LoadLevel("Menu", true, true, true);
	}
}
