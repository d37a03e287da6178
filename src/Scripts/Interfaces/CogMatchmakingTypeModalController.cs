/*
 * Lets the player pick asynchronous or timed matchmaking. Each button maps to a deck selection
 * type, and EnterQueue opens the deck selection window configured with that type.
 */
using UnityEngine;

public class CogMatchmakingTypeModalController : CogMonoBehaviour {

    // Inspector Assigned
    public CogButton AsyncButton;       // Assigned in the Inspector
    public CogButton SyncButton;        // Assigned in the Inspector

    #region MonoBehaviours

    protected override void Awake ()
    {
        base.Awake();
        AsyncButton.ButtonPressedEvent += OnAsyncQueue;
        SyncButton.ButtonPressedEvent += OnSyncQueue;
    }

    #endregion

    #region Button Delegates

    private void OnAsyncQueue(CogButton source)
    {
        EnterQueue(CogHeroSelectionController.DeckSelectionType.Matchmaking);
    }

    private void OnSyncQueue(CogButton source)
    {
        EnterQueue(CogHeroSelectionController.DeckSelectionType.MatchmakingTimed);
    }

    #endregion

    #region Helper Methods

    private void EnterQueue(CogHeroSelectionController.DeckSelectionType deckSelectionType)
    {
        // Closes this modal first, then opens the deck selection window and passes the chosen type
        // to its CogHeroSelectionController, with null as the second argument.
        CogWindowController.Instance.CloseWindow(gameObject);
        
        GameObject window = CogWindowController.Instance.OpenWindow("Menus/DeckSelection/DeckSelection", false, false);
        CogHeroSelectionController ctr = window.GetComponent<CogHeroSelectionController>();
        ctr.SetDeckSelectionType(deckSelectionType, null);
    }

    #endregion
}
