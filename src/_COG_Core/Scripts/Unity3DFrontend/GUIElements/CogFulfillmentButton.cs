using UnityEngine;

/// <summary>
/// The store's claim button for a gift (entitlement): pressed, it asks the server to fulfill the entitlement.
/// </summary>
public class CogFulfillmentButton : CogButton
{
    protected CogEntitlement myEntitlement;
    protected CogStoreController.SuccessfulPurchaseDelegate myDelegate;

    protected override void OnSelfPressed(CogButton source)
    {
        base.OnSelfPressed(source);
        if (myEntitlement == null)
            return;

        CogStoreController.Instance.RequestFulfillment(myEntitlement, myDelegate);
    }

    public void SetEntitlement(CogEntitlement newEntitlement, CogStoreController.SuccessfulPurchaseDelegate newDelegate = null)
    {
        gameObject.SetActive(newEntitlement != null);
        myEntitlement = newEntitlement;
        myDelegate = newDelegate;
    }
}
