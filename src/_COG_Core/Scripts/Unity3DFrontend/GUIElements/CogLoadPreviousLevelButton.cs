/*
 * Button that asks the window controller to load the previous level when pressed.
 */
using UnityEngine;

public class CogLoadPreviousLevelButton: CogButton
{
    protected override void OnSelfPressed(CogButton source)
    {
        base.OnSelfPressed(source);

        CogWindowController.Instance.LoadPreviousLevel();
    }
}
