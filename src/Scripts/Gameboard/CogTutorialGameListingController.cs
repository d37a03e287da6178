/*
 * Drives one tutorial level entry in the gameboard list. Awake finds the title, play button,
 * completed banner and avatar display and hooks the play button. PopulateGameListing then fills
 * them from a CogLevelData and a completion flag. The stored level data is read by the play
 * handler, which passes it to the scenario controller, by GetScenarioPath and by CompareTo, so
 * PopulateGameListing must run before any of them.
 */
using System;
using UnityEngine;

public class CogTutorialGameListingController : CogDraggableObject {

    protected CogTextMesh _title;
    protected CogButton _playButton;
    protected GameObject _completedBanner;

    protected CogLevelData _levelData;

    protected CogNetwork.GameService.Game _game;
    protected bool _completed;
    protected CogAvatarDisplay _avatarDisplay;

    public int LevelNumber { get { return _levelData.Number; } }

    #region Intialization

    protected override void Awake()
    {
        base.Awake();

        _title = CogTransform.FindChild("Title").FindChild("TitleLabel").GetComponent<CogTextMesh>();
        _playButton = CogTransform.FindChild("PlayButton").GetComponent<CogButton>();
        _completedBanner = CogTransform.FindChild("CompletedBanner").gameObject;

        _avatarDisplay = CogTransform.FindChild("AvatarContent/DisplayAvatar").GetComponent<CogAvatarDisplay>();

        _playButton.ButtonPressedEvent += OnPlayButton;
    }

    public virtual void PopulateGameListing(CogLevelData data, bool completed, bool active = true, CogNetwork.GameService.Game game = null)
    {
        _levelData = data;
        _completed = completed;

        _title.SetText(_levelData.TitleKey, _levelData.TextFile);

        // A completed level shows the banner and relabels the play button with the localized
        // replay text; otherwise the banner is hidden.
        if (completed) {
            _completedBanner.SetActive(true);
            _playButton.transform.FindChild("PlayLabel").GetComponent<CogTextMesh>().SetText("current.SinglePlayer.Replay", LocalizationSettings.LanguageFiles.Menus);
        }
        else {
            _completedBanner.SetActive(false);
        }

        _game = game;
        
        // Setup avatar display
        if(data != null && _avatarDisplay != null && !String.IsNullOrEmpty(data.AvatarId)) {
            _avatarDisplay.SetupWithAvatarName(data.AvatarId, false);
        }
        else if(_avatarDisplay != null) {
            _avatarDisplay.SetupWithAvatarId(null);
        }
    }

    #endregion

    #region Button Delegates

    protected virtual void OnPlayButton(CogButton source)
    {
        CogScenarioController.Instance.LoadScenario(_levelData, false);
    }

    #endregion

    #region Helpers

    public string GetScenarioPath() {
        // Joins folder and name with a slash, e.g. folder "A" and name "B" give "A/B".
        return _levelData.ScenarioFolder + "/" + _levelData.ScenarioName;
    }

    #endregion

    #region Sorting

    /// <summary>
    /// Sorts listings by ascending level number, e.g. levels 3 and 7 give a negative result, so 3
    /// comes first; any other draggable object compares as equal (0).
    /// </summary>
    public override int CompareTo(CogDraggableObject obj) {
        CogTutorialGameListingController objController = obj as CogTutorialGameListingController;
        if (objController != null) {
            return LevelNumber.CompareTo(objController.LevelNumber);
        } else {
            return 0;
        }
    }

    #endregion
}
