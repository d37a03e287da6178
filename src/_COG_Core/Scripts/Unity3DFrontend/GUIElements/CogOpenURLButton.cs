/*
 * Button that passes its url through CogUtil.ParseURL and opens the result in a new browser window
 * by evaluating JavaScript in the host page; a null url only logs an error.
 */
using UnityEngine;

public class CogOpenURLButton: CogButton
{
    public string url;

    protected override void OnSelfPressed(CogButton source)
    {
        base.OnSelfPressed(source);

        if (url != null)
        {
			Application.ExternalEval("window.open('" + CogUtil.ParseURL(url) + "')");
        }
        else
        {
            Debug.LogError("[ERROR] URL not set on button: " + this.gameObject  );
        }
    }
}
