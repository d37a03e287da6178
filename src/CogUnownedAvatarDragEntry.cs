/*
 * Shows an avatar the player does not own as a draggable entry: it displays locked or unlocked
 * content, finds the matching avatar product in the store and hands it to the purchase button.
 * Setup has to run first: it finds the child objects, applies the lock state, listens for
 * "cogProductsRetrieved", derives the product id and tries the store at once. When avatar products
 * arrive later, the lookup repeats. A purchase opens a loading dialog and refreshes the checklist,
 * and OnDestroy closes that dialog and removes the listener.
 */
using UnityEngine;
using System.Collections.Generic;

using Object = UnityEngine.Object;

public class CogUnownedAvatarDragEntry : CogAvatarDragEntry
{
    private const float blackLevel = 0.4f;
    private Color lockedColor = new Color(blackLevel, blackLevel, blackLevel, 1.0f);
    private GameObject lockedContent;
    private GameObject unlockedContent;

    /// <summary>
    /// The store product id is the avatar's content id plus this offset; for example, content 12
    /// maps to product 50012.
    /// </summary>
    private const long productIdOffset = 50000;
    private long productId;
    private CogProduct myProduct;

    private GameObject loadingDialog;

    public override void Setup(string name, CogChecklistItem.AvatarData data)
    {
        base.Setup(name, data);

        // Setup depends on children named LockedContent and UnlockedContent under a child named
        // Offset.
        lockedContent = CogTransform.FindChild("Offset").FindChild("LockedContent").gameObject;
        unlockedContent = CogTransform.FindChild("Offset").FindChild("UnlockedContent").gameObject;

        SetLocked(data.locked);

        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogProductsRetrieved", OnProductsRetrieved);

        productId = data.contentId + productIdOffset;

        GetProduct();
    }

    // Callback for when all products are retrieved from the store.
    private void OnProductsRetrieved(Dictionary<string, object> notificationData)
    {
        bool success = (bool)notificationData["success"];
        // Only a successful retrieval of the AVATARS group triggers a new lookup; other groups are
        // ignored.
        int group = (int)notificationData["group"];

        if (success == true && group == (int)CogNetwork.EProductGroup.AVATARS)
        {
            GetProduct();
        }
    }

    private void GetProduct()
    {
        // Set product from store.
        foreach (CogProduct product in CogStoreController.Instance.GetProducts(CogNetwork.EProductGroup.AVATARS))
        {
            // There is no break here, so if several products share the id the last one wins; if
            // none matches, myProduct keeps its earlier value, which starts as null, and the label
            // is not rewritten.
            if (product.id == productId)
            {
                SetProduct(product);
            }
        }

        // Forward on product to purchase button.
        unlockedContent.transform.FindChild("PurchaseButton").GetComponent<CogPurchaseButton>().SetProduct(myProduct, AvatarPurchasedDelegate);
    }

    private void SetProduct(CogProduct newProduct)
    {
        myProduct = newProduct;

        // A null product gives an empty description; unlockLevel 5 with description "Gold"
        // produces "Level 5 Gold Required".
        string description = myProduct != null ? myProduct.description : string.Empty;
        string labelText = "Level " + myData.unlockLevel + " " + description + " Required";
        lockedContent.transform.FindChild("Label").GetComponent<CogTextMesh>().SetPreParsedText(labelText);
    }

    private void SetLocked(bool locked)
    {
        lockedContent.SetActive(locked);
        unlockedContent.SetActive(!locked);

        // Locked entries tint the avatar and frame to 40% grey at full opacity.
        if (locked)
        {
            avatarSprite.color = lockedColor;
            frameSprite.color = lockedColor;
        }
    }

    public void AvatarPurchasedDelegate(CogFulfillmentPack purchasedPack)
    {
        // The dialog is kept in a field so that OnDestroy can close it if this entry goes away
        // first.
        loadingDialog = CogWindowController.Instance.OpenWindow("Menus/Dialogs/LoadingDialog", true, true);
        loadingDialog.GetComponent<CogLoadingDialog>().SetMessage("Updating Collection...");
        CogChecklistController.Refresh();
    }

    protected override void OnDestroy()
    {
        try
        {
            // Closing the dialog is wrapped so that a failure there still lets the listener
            // removal and the base cleanup run.
            if (loadingDialog != null)
            {
                CogWindowController.Instance.CloseWindow(loadingDialog);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error while destroying avatar drag entry: " + e.Message);
        }

        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogProductsRetrieved", OnProductsRetrieved);

        base.OnDestroy();
    }

    public override int CompareTo(CogDraggableObject obj)
    {
        // -1 if obj is not an CogUnownedAvatarDragEntry
        if (!(obj is CogUnownedAvatarDragEntry))
        {
            // Any entry of another type makes this entry sort before it.
            return -1;
        }

        // Compare
        CogUnownedAvatarDragEntry compareObj = obj as CogUnownedAvatarDragEntry;
        CogChecklistItem.AvatarData objData = compareObj.myData;

        // Each entry scores its lock state as ±1000, plus unlockLevel × 10, plus faction, and a
        // negative difference sorts this entry first. An unlocked level 3 entry of faction 2
        // scores -968 against a locked level 1 entry of faction 0 at 1010, giving -1978, so
        // unlocked entries come first while level and faction differences stay below 2000.
        int myLockedVal = myData.locked ? 1000 : -1000;
        int objLockedVal = objData.locked ? 1000 : -1000;

        int myUnlockedVal = myData.unlockLevel * 10;
        int objUnlockedVal = objData.unlockLevel * 10;

        int myFaction = myData.faction;
        int objFaction = objData.faction;

        int myTotalVal = myLockedVal + myUnlockedVal + myFaction;
        int objTotalVal = objLockedVal + objUnlockedVal + objFaction;

        return myTotalVal - objTotalVal;
    }
}
