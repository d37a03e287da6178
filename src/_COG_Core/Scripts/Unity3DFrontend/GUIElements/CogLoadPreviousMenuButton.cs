/*
 * Button that asks the window controller to reopen the previous menu when pressed.
 */
using UnityEngine;

public class CogLoadPreviousMenuButton: CogButton
{
    protected override void OnSelfPressed(CogButton source)
    {
        base.OnSelfPressed(source);

        CogWindowController.Instance.OpenPreviousMenu();
    }
}
