/*
 * Button that opens a window when pressed. If the button requires login and the session is not
 * logged in, it opens the login modal instead. Otherwise it opens a menu chosen by enum,
 * optionally with a sub-page, or else a prefab chosen by name, and can then close the top-level
 * window that holds the button.
 */
using UnityEngine;

public class CogLoadPrefabButton: CogButton
{
    public string targetPrefab;
    public CogWindowController.Menus targetWindow;
    public int subPageToLoad;
    public bool isModal;
    public bool closeRoot;
    public bool RequireLogin;

    protected override void OnSelfPressed(CogButton source)
    {
        base.OnSelfPressed(source);

        // The login redirect returns early, so no target is opened and closeRoot is not applied.
        if (RequireLogin && !CogNetwork.CogSession.IsLoggedIn())
        {
            CogWindowController.Instance.OpenWindow(CogWindowController.Modals.Login);
            return;
        }

        // A menu target takes precedence, and targetPrefab is used only when targetWindow is None.
        if (targetWindow != CogWindowController.Menus.None)
        {
            // Zero means no sub-page is requested, and the sub-page is recorded before the menu is
            // opened.
            if (subPageToLoad != 0)
            {
                Debug.LogError("[MG] Loading Sub Page: " + this.gameObject + " " + subPageToLoad);

                CogWindowController.Instance.SetSubPageToLoad(subPageToLoad, -1);
            }
            CogWindowController.Instance.OpenWindow(targetWindow);
        }
        else if (targetPrefab != null && targetPrefab != string.Empty)
        {
            CogWindowController.Instance.OpenWindow(this.targetPrefab, isModal, true);
        }
        // closeRoot is applied after either branch, including when neither target was set and
        // nothing opened.
        if (closeRoot)
        {
            if (this.gameObject.transform != null && this.gameObject.transform.root.gameObject != null)
            {
                CogWindowController.Instance.CloseWindow(this.gameObject.transform.root.gameObject);
            }
        }
    }
}
