/*
 * Loads a scenario for a tutorial or bot game in two steps. First it collects every card id the
 * scenario uses that has no local card data, shows a loading modal and asks the data manager to
 * fetch them, or goes straight on if nothing is missing. The content notification then builds both
 * players' deck instances, hands the scenario and heroes to the game manager and loads the game
 * level. A failure notification instead removes the modal and shows an error. The two handlers
 * unregister both listeners when they run, and a loading flag blocks a second level-data load
 * while one is in progress.
 */
using UnityEngine;
using System.Collections.Generic;
using CogNetwork.DeckService;

public class CogScenarioController : CogMonoBehaviour
{
    /// <summary>
    /// Set in Awake; the object persists across scene loads, so this stays valid after the game
    /// level loads.
    /// </summary>
    private static CogScenarioController instance;
    private CogLevelData _levelData;
    private ScenarioAsset _scenario;
    /// <summary>
    /// True from the start of a load until either content handler finishes it.
    /// </summary>
    private bool _loadingScenario;
    private bool _botGame;
    private GameObject _loadingModal;

    public CogLevelData CurrentLevelData { get { return _levelData; } }

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        DontDestroyOnLoad(this);
        _loadingScenario = false;
    }

    public void LoadScenario(CogLevelData scenarioData, bool botGame = false)
    {
        if (_loadingScenario)
        {
            Debug.LogError("[ERROR] Already loading Tutorial. Ignore Request: " + scenarioData);
            return;
        }

        _levelData = scenarioData;
        // The asset is looked up from Resources by folder and scenario name and is expected to be
        // a ScenarioAsset.
        _scenario = Resources.Load(_levelData.ScenarioFolder + "/" + _levelData.ScenarioName) as ScenarioAsset;
        // Copies the level number onto the loaded asset before the shared load path runs.
        _scenario.TutorialNumber = scenarioData.Number;

        LoadScenario(_scenario, botGame);
    }

    public void LoadScenario(ScenarioAsset scenarioAsset, bool botGame = false)
    {
        // Can also be called directly with an asset; this path does not check the loading flag
        // itself.
        _scenario = scenarioAsset;
        CogGameManager.Instance.NewGame = true;
        _loadingScenario = true;
        _botGame = botGame;

        // The modal message is updated from fetching to loading in OnContentReceived and the modal
        // is destroyed only on failure.
        _loadingModal = Instantiate(Resources.Load("Gui/LoadingGameModal")) as GameObject;
        _loadingModal.transform.FindChild("Background").FindChild("MessageLabel").GetComponent<CogTextMesh>().SetText("current.Tutorial.Fetching", LocalizationSettings.LanguageFiles.Menus);

        //build the list of IDs that need to be fetched, so we can download those cards
        List<long> idsToFetch = new List<long>();

        //player 1 cards
        if (_scenario.player1.UseHero)
        {
            // Heroes are only checked when the side uses one, because otherwise its Hero entry is
            // not needed.
            if (CogDataManager.GetCardData(_scenario.player1.Hero.DBId) == null)
            {
                idsToFetch.Add(_scenario.player1.Hero.DBId);
            }
        }

        //player 2 cards
        if (_scenario.player2.UseHero)
        {
            if (CogDataManager.GetCardData(_scenario.player2.Hero.DBId) == null)
            {
                idsToFetch.Add(_scenario.player2.Hero.DBId);
            }
        }

        // Units on the board for both players and the neutral side need card data too, not just
        // deck cards.
        foreach (CogScenario.ScenarioUnit unitKVP in _scenario.player1.units)
        {
            if (CogDataManager.GetCardData(unitKVP.DBId) == null)
            {
                idsToFetch.Add(unitKVP.DBId);
            }
        }

        foreach (CogScenario.ScenarioUnit unitKVP in _scenario.player2.units)
        {
            if (CogDataManager.GetCardData(unitKVP.DBId) == null)
            {
                idsToFetch.Add(unitKVP.DBId);
            }
        }

        foreach (CogScenario.ScenarioUnit unitKVP in _scenario.neutral.units)
        {
            if (CogDataManager.GetCardData(unitKVP.DBId) == null)
            {
                idsToFetch.Add(unitKVP.DBId);
            }
        }

        foreach (CogScenario.ScenarioCard card in _scenario.player1.deck)
        {
            if (CogDataManager.GetCardData(card.DBId) == null)
            {
                idsToFetch.Add(card.DBId);
            }
        }

        foreach (CogScenario.ScenarioCard card in _scenario.player2.deck)
        {
            if (CogDataManager.GetCardData(card.DBId) == null)
            {
                idsToFetch.Add(card.DBId);
            }
        }

        //shrines
        if (CogDataManager.GetCardData(_scenario.player1.ShrineId) == null)
        {
            idsToFetch.Add(_scenario.player1.ShrineId);
        }

        if (CogDataManager.GetCardData(_scenario.player2.ShrineId) == null)
        {
            idsToFetch.Add(_scenario.player2.ShrineId);
        }

        // Listeners are added before the fetch is sent so a reply cannot arrive unheard.
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentRequestFailed", OnContentFailed);

        if (idsToFetch.Count > 0)
        {
            CogDataManager.Fetch(idsToFetch);
        }
        else
        {
            // With nothing to fetch, the success path is run directly; the handler never reads its
            // argument, so null is accepted.
            OnContentReceived(null);    
        }
    }

    private void OnContentReceived(Dictionary<string, object> notificationData)
    {
        CogUnitData p1Hero = null;
        CogUnitData p2Hero = null;

        // Both listeners are removed first so neither handler fires again for this load.
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentRequestFailed", OnContentFailed);

        _loadingModal.transform.FindChild("Background").FindChild("MessageLabel").GetComponent<CogTextMesh>().SetText("current.Tutorial.Loading", LocalizationSettings.LanguageFiles.Menus);

        if (_scenario.player1.UseHero)
        {
            p1Hero = CogDataManager.GetUnitData(_scenario.player1.Hero.DBId);
        }

        if (_scenario.player2.UseHero)
        {
            p2Hero = CogDataManager.GetUnitData(_scenario.player2.Hero.DBId);
        } 

        // Temporary deck ids count down from -1 and continue across both players, so with 3 cards
        // for player 1 they get -1, -2, -3 and player 2 starts at -4, keeping every id unique.
        int tempDeckId = -1;       
        List<CogCardInstance> deckInstances01 = new List<CogCardInstance>();
        foreach (CogScenario.ScenarioCard card in _scenario.player1.deck)
        {
            CogCardData cardData = CogDataManager.GetCardData(card.DBId) as CogCardData;
            if (cardData != null)
            {
                // Hero cards are left out of the deck because heroes are passed separately to the
                // game manager.
                if (cardData.CardType != CogConstants.CardType.Hero)
                {
                    CogCardInstance instance = new CogCardInstance(card.DBId, tempDeckId, CogCardInstance.CardState.InDeck);
                    deckInstances01.Add(instance);
                    tempDeckId--;
                }
            }
        }

        List<CogCardInstance> deckInstances02 = new List<CogCardInstance>();
        foreach (CogScenario.ScenarioCard card in _scenario.player2.deck)
        {
            CogCardData cardData = CogDataManager.GetCardData(card.DBId) as CogCardData;
            if (cardData != null)
            {
                if (cardData.CardType != CogConstants.CardType.Hero)
                {
                    CogCardInstance instance = new CogCardInstance(card.DBId, tempDeckId, CogCardInstance.CardState.InDeck);
                    deckInstances02.Add(instance);
                    tempDeckId--;
                }
            }
        }
        
        CogGameManager.Instance.CurrentGameType = (_botGame ? CogConstants.GameType.Bot : CogConstants.GameType.Tutorial);

        CogGameManager.Instance.ScenarioToLoad = _scenario;
        // The game manager now holds the scenario, so the local reference is cleared for the next
        // load.
        _scenario = null;

        // -1 is passed as the hero id when a side has no hero.
        CogGameManager.Instance.SetHero_P1(p1Hero != null ? p1Hero.id : -1, deckInstances01);
        CogGameManager.Instance.SetHero_P2(p2Hero != null ? p2Hero.id : -1, deckInstances02);

        CogWindowController.Instance.LoadLevel("Briarwood", true);

        _loadingScenario = false;
    }

    private void OnContentFailed(Dictionary<string, object> notificationData)
    {
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentRequestFailed", OnContentFailed);

        DestroyImmediate(_loadingModal);
        _loadingModal = null;

        // The failure notification must carry the message under "error".
        CogWindowController.Instance.DisplayOKDialog("Error", (string)notificationData["error"], "OK", false, false);
        // Resetting the flag and scenario allows a new load after the error.
        _loadingScenario = false;
        _scenario = null;
    }



    //STATICS
    public static CogScenarioController Instance { get { return instance; } }

    //UNITY CALLBACKS
    protected override void OnDestroy()
    {
        // Listeners are removed again on destroy in case a load was still waiting for content.
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentRequestFailed", OnContentFailed);
        base.OnDestroy();
    }
}
