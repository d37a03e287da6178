/*
 * Button that opens the store's currency selection page in a new browser window when pressed.
 */
using UnityEngine;
using CogNetwork;

public class CogPurchaseCrystalsButton : CogButton
{
    private const string STORE_URL = "http://www.store.example/store/choose";
    
    protected override void OnSelfPressed(CogButton source)
    {
        base.OnSelfPressed(source);
		Application.ExternalEval("window.open('" + STORE_URL + "')");
    }
}
