/*
 * Base dialog whose Close asks the window controller to close this dialog's GameObject.
 */
using UnityEngine;

public class CogDialog : CogMonoBehaviour {

    public void Close()
    {
        CogWindowController.Instance.CloseWindow(gameObject);
    }
}
