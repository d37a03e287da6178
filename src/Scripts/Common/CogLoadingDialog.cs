/*
 * Dialog that shows a message in its label and returns it. The label is found in Awake, so
 * SetMessage and GetMessage depend on Awake having run.
 */
using UnityEngine;
using CogNetwork;
using CogNetwork.GameService;

public class CogLoadingDialog : CogDialog 
{
    private CogTextMesh _message;

    protected override void Awake()
    {
        base.Awake();
        _message = (CogTextMesh)CogTransform.FindChild("DialogBox").FindChild("MessageLabel").GetComponent<CogTextMesh>();
    }


    public void SetMessage(string msg)
    {
        Debug.LogWarning("[WARN] Ensure Loading Dialog  msg/title is localized");
        // The text is shown as given, not looked up as a localization key.
        _message.SetPreParsedText(msg);
    }

    public string GetMessage()
    {
        return this._message.text;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }            
}
