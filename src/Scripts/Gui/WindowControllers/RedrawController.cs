using UnityEngine;

public class CogRedrawController : CogMonoBehaviour
{
    protected override void Start()
    {
        base.Start();

        CogButton keep = CogTransform.FindChild("DialogBox").FindChild("KeepButton").GetComponent<CogButton>();
        keep.ButtonPressedEvent += OnKeepButtonPressed;

        CogButton redraw = CogTransform.FindChild("DialogBox").FindChild("RedrawButton").GetComponent<CogButton>();
        redraw.ButtonPressedEvent += OnRedrawButtonPressed;
    }

    /// <summary>
    /// Called when the keep button is pressed
    /// </summary>
    private void OnKeepButtonPressed(CogButton source)
    {
        CogWindowController.Instance.CloseWindow(gameObject.transform.root.gameObject);
    }

    /// <summary>
    /// Called when the redraw button is pressed
    /// </summary>
    private void OnRedrawButtonPressed(CogButton source)
    {
        //Add mulligan action choice to serialize
        CogCombatSerializationController.Instance.AddAction(new CogSerializableMulliganAction(), false);
        CogGamePhaseController.Instance.activePlayer.deckController.Mulligan();
        CogWindowController.Instance.CloseWindow(gameObject.transform.root.gameObject);
    }

}
