/*
 * Keeps the client-side store state and drives buying and entitlement claims through notifications
 * from the network layer. Product lists per group and product details are cached from server
 * replies, and a request is sent only the first time a missing group is asked for. A purchase or
 * fulfillment opens a purchase dialog, sends one request and stores a single success callback. The
 * matching completion notification then either runs that callback and closes the dialog, or shows
 * a failure message inside it. When the player cannot afford an item, the dialog offers the
 * cheapest currency pack that covers the shortfall, once product details have arrived.
 */
using UnityEngine;
using System.Collections.Generic;
using CogNetwork;
using CogNetwork.Shared;
using CogNetwork.StoreService;
using CogNetwork.DeckService;

public class CogStoreController
{

    //Instance management
    static CogStoreController _instance;

    /// <summary>
    /// Created on first access, and the notification listeners are registered at that moment, so
    /// they are set up exactly once for each instance created here.
    /// </summary>
    public static CogStoreController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new CogStoreController();
                _instance.SetupListeners();
            }
            return _instance;
        }
    }


    //Types
    public enum FulfillmentType
    {
        None,
        Card,
        EliteToken,
        Experience,
        GoldCoins,
        Crystals,
        Component,
    }


    //Delegate
    public delegate void SuccessfulPurchaseDelegate(CogFulfillmentPack purchasedPack);


    //Variables

    //purchase dialog management
    private GameObject purchaseDialog;

    //suggested product management
    private GameObject suggestedProduct;
    /// <summary>
    /// Product the player failed to afford in the open dialog; set in ShowInsufficientFunds and
    /// read when details arrive later so a suggestion can still be shown.
    /// </summary>
    private CogProduct unaffordableProduct;

    //purchase management data
    private SuccessfulPurchaseDelegate successfulPurchaseDelegate;
    /// <summary>
    /// Groups with a product request in flight, so repeated GetProducts calls for the same missing
    /// group send only one request until RefreshProductsForGroup clears the entry.
    /// </summary>
    private List<CogNetwork.EProductGroup> pendingGroups = new List<CogNetwork.EProductGroup>();
    //all products data. More accurately, all products data we have asked for this session.
    Dictionary<CogNetwork.EProductGroup, List<CogProduct>> products = new Dictionary<CogNetwork.EProductGroup, List<CogProduct>>();
    //cached dictionary of store decks. The deck id will be the negative of the hero card id for store decks. SKU's are in the product's data field, in the CogDeck. Heroes are in the product's  CogUnitData
    protected Dictionary<long, CogDeck> _storeDecks = new Dictionary<long, CogDeck>();
    /// <summary>
    /// Details keyed by product id, filled by RefreshDetailsForProduct; a product missing here
    /// reads as having no details.
    /// </summary>
    Dictionary<long, List<CogProductDetail>> productDetails = new Dictionary<long, List<CogProductDetail>>();
    private List<long> idsToFetch = new List<long>();
    //all entitlement data we have
    private List<CogEntitlement> entitlements = new List<CogEntitlement>();

    /// <summary>
    /// Exposes the live cache, not a copy; entries are keyed by product id as written in
    /// GetDeckForHero.
    /// </summary>
    public Dictionary<long, CogDeck> StoreDecks { get { return _storeDecks; } }
	

    //Pseudo MonoBehavior callbacks (also behaviors)
    private void SetupListeners()
    {
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogPurchaseProductsCompleted", OnPurchaseCompleted);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyFulfillmentReceived", OnFulfillmentCompleted);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogProductDetailsRetrieved", OnDetailsRetrieved);
    }

    /// <summary>
    /// Unregisters the three listeners added in SetupListeners and clears the singleton, so the
    /// next Instance access builds a fresh controller.
    /// </summary>
    private void OnDestroy()
    {
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogPurchaseProductsCompleted", OnPurchaseCompleted);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyFulfillmentReceived", OnFulfillmentCompleted);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogProductDetailsRetrieved", OnDetailsRetrieved);
        _instance = null;
    }

    #region Data

    /// <summary>
    /// Returns the cached list when present, otherwise triggers a request and returns an empty
    /// list, so callers must expect no products until RefreshProductsForGroup fills the group.
    /// </summary>
    public List<CogProduct> GetProducts(CogNetwork.EProductGroup productGroup)
    {
        if (products.ContainsKey(productGroup))
        {
            return products[productGroup];
        }
        else
        {
            //we don't have the data, so let's request it
            if (!pendingGroups.Contains(productGroup))
            {
                pendingGroups.Add(productGroup);
                RequestProducts(productGroup);
            }

            return new List<CogProduct>();
        }
    }

    public List<CogProductDetail> GetProductDetails(CogProduct product)
    {
        return GetProductDetails(product.id);
    }

    /// <summary>
    /// Returns a new empty list when no details are cached, so callers can iterate without a null
    /// check.
    /// </summary>
    public List<CogProductDetail> GetProductDetails(long productId)
    {
        if (productDetails.ContainsKey(productId))
        {
            return productDetails[productId];
        }
        else
        {
            return new List<CogProductDetail>();
        }
    }

    #endregion

    #region Server Requests

    public void RequestProducts(CogNetwork.EProductGroup productGroup)
    {
        CogNetwork.Shared.GetProductsRequest request = new CogNetwork.Shared.GetProductsRequest();
        // The group enum's numeric value is sent as the server group id.
        request.groupId = ((long)productGroup);
        CogNetwork.CogNetworkController.Instance.Send(request);
    }

    public void RequestProductDetails(List<CogProduct> products)
    {
        GetProductDetailRequest request = new GetProductDetailRequest();
        request.productIds = new List<long>();

        //fill out ids
        foreach (CogProduct product in products)
        {
            request.productIds.Add(product.id);
        }

        //send request to server
        CogNetwork.CogNetworkController.Instance.Send(request);
    }

    /// <summary>
    /// Receiving a group's products ends its pending state, replaces the cached list, and for three
    /// groups immediately asks for their details, which the suggestion logic and deck building rely
    /// on.
    /// </summary>
    public void RefreshProductsForGroup(CogNetwork.EProductGroup productGroup, List<CogProduct> newProducts)
    {
        //remove the product group from the request queue.
        if (pendingGroups.Contains(productGroup))
        {
            pendingGroups.Remove(productGroup);
        }

        //update data
        products[productGroup] = newProducts;

        //request the details for the product.
        switch (productGroup)
        {
            // Only hero decks, crystals and coins need per-product details here: deck contents for
            // GetDeckForHero and currency amounts for GetSuggestedProduct.
            case CogNetwork.EProductGroup.HERO_DECKS:
            case CogNetwork.EProductGroup.CRYSTALS:
            case CogNetwork.EProductGroup.COINS:
                idsToFetch.Clear();
                RequestProductDetails(newProducts);
                break;
            default:
                break;
        }
    }

    public void RefreshDetailsForProduct(long productId, List<CogProductDetail> newDetails)
    {
        productDetails[productId] = newDetails;
    }

    /// <summary>
    /// Matches on contentId, not product id; returns null both when no product matches and while
    /// the hero deck group is still being fetched.
    /// </summary>
    public CogProduct GetProductForHero(long heroId)
    {
        List<CogProduct> products = GetProducts(CogNetwork.EProductGroup.HERO_DECKS);

        foreach (CogProduct product in products)
        {
            if (product.contentId == heroId)
            {
                return product;
            }
        }

        return null;
    }

    /// <summary>
    /// Builds a store deck whose id is the negated hero id, for example hero 57 gives deck id -57.
    /// Every detail other than the hero itself is expanded by quantity, so a detail with quantity 3
    /// for card 42 adds three entries with itemId 42. Each detail must have contentId set because
    /// it is read through Value.
    /// </summary>
    public CogDeck GetDeckForHero(long heroId)
    {
        CogProduct product = GetProductForHero(heroId);
        CogDeck deck = new CogDeck();
        deck.heroId = heroId;
        deck.deckId = -heroId;
        deck.deckCards = new List<DeckCardGame>();

        if (product != null)
        {
            List<CogProductDetail> details = GetProductDetails(product.id);

            foreach (CogProductDetail detail in details)
            {
                // The hero's own detail is skipped so the hero does not appear among the deck
                // cards.
                if (detail.contentId.Value != heroId)
                {
                    for (int i = 0; i < detail.quantity; i++)
                    {
                        DeckCardGame card = new DeckCardGame();
                        card.itemId = detail.contentId.Value;
                        deck.deckCards.Add(card);
                    }
                }
            }

            // Cached only when a product exists; without one, an empty deck with just hero and
            // deck ids is returned and not stored.
            _storeDecks[product.id] = deck;
        }

        return deck;
    }

    public void RequestEntitlements()
    {
        GetEntitlementsRequest request = new GetEntitlementsRequest();
        CogNetwork.CogNetworkController.Instance.Send(request);
    }

    public void RefreshEntitlements(List<CogEntitlement> newEntitlements)
    {
        entitlements = newEntitlements;
    }

    public List<CogEntitlement> GetEntitlements()
    {
        // A null entitlement list from the server still gives callers an empty list.
        return (entitlements != null) ? entitlements : new List<CogEntitlement>();
    }

    #endregion

    #region Purchase flow

    //this associates getting a pack with buying it.
    public void RequestPurchase(CogProduct product, SuccessfulPurchaseDelegate newDelegate)
    {
        //make sure no other purchase windows are open
        ClosePurchaseDialog();
        // Clears any earlier shortfall so a details notification cannot put a suggestion into this
        // new dialog for an old product.
        unaffordableProduct = null;

        //pop up a modal screen
        purchaseDialog = CogWindowController.Instance.OpenWindow("Menus/Dialogs/PurchaseDialog", true, true);

        //check if the player can afford the item first!
        if (!PlayerCanAfford(product))
        {
            // The dialog stays open showing the funds content, and no server request or callback
            // is registered.
            ShowInsufficientFunds(product);
            return;
        }

        //request process
        RequestPurchaseFromServer(product, newDelegate);
    }

    /// <summary>
    /// Stores the callback in the single slot, so a later purchase or fulfillment request replaces
    /// it before an earlier one completes.
    /// </summary>
    public void RequestPurchaseFromServer(CogProduct product, SuccessfulPurchaseDelegate newDelegate)
    {
        successfulPurchaseDelegate = newDelegate;
        //make the request
        PurchaseProductRequest purchaseRequest = new PurchaseProductRequest();
        purchaseRequest.currencyId = (int)product.currentCurrency;
        purchaseRequest.productId = (int)product.id;

        CogNetwork.CogNetworkController.Instance.Send(purchaseRequest);
    }

    /// <summary>
    /// The notification must carry a boolean under "success", and on success a fulfillment pack
    /// under "fulfillmentPack"; a missing key throws.
    /// </summary>
    protected void OnPurchaseCompleted(Dictionary<string, object> notificationData)
    {
        //show success
        if ((bool)notificationData["success"])
        {
            ShowPurchaseSuccess((CogFulfillmentPack)notificationData["fulfillmentPack"]);
        }
            //show failure
        else
        {
            ShowPurchaseFailure("store.PurchaseFail");
        }
    }

    /// <summary>
    /// The callback runs before the dialog closes, so it can still act while the dialog is on
    /// screen.
    /// </summary>
    protected void ShowPurchaseSuccess(CogFulfillmentPack pack)
    {
        if (successfulPurchaseDelegate != null)
        {
            successfulPurchaseDelegate(pack);
        }

        CogWindowController.Instance.CloseWindow(purchaseDialog);
    }

    /// <summary>
    /// Failure leaves the dialog open and reveals its fail section with the given localized
    /// message.
    /// </summary>
    protected void ShowPurchaseFailure(string messageKey)
    {
        purchaseDialog.transform.FindChild("DialogBox").FindChild("MessageLabel").GetComponent<CogTextMesh>().SetText(messageKey, LocalizationSettings.LanguageFiles.Menus);
        purchaseDialog.transform.FindChild("DialogBox").FindChild("FailContent").gameObject.SetActive(true);
    }

    protected void ShowInsufficientFunds(CogProduct product)
    {
        purchaseDialog.transform.FindChild("DialogBox").FindChild("MessageLabel").GetComponent<CogTextMesh>().SetText("empty", LocalizationSettings.LanguageFiles.Menus);
        // Stored before RefreshSuggestedProduct so the suggestion can be found now or on a later
        // details notification.
        unaffordableProduct = product;
        RefreshSuggestedProduct();
        purchaseDialog.transform.FindChild("DialogBox").FindChild("FundsContent").gameObject.SetActive(true);
    }

    protected void OnDetailsRetrieved(Dictionary<string, object> notificationData)
    {
        // Details for the currency packs may arrive after the shortfall was shown; this retries
        // the suggestion then.
        RefreshSuggestedProduct();
    }

    protected void RefreshSuggestedProduct()
    {
        // Runs only while a shortfall is pending, the dialog exists and no suggestion has been
        // placed yet, so at most one suggestion prefab is created.
        if (unaffordableProduct != null && purchaseDialog != null && suggestedProduct == null)
        {
            CogProduct product = GetSuggestedProduct(unaffordableProduct);
            ShowSuggestedProduct(product);
        }
    }

    protected CogProduct GetSuggestedProduct(CogProduct originalProduct)
    {
        //figure out what currency to work with.
        CogNetwork.ECurrencyType expectedCurrency = originalProduct.GetCostType();

        // Only crystal and gold coin costs can be topped up by a currency pack; any other cost
        // type gets no suggestion.
        if (expectedCurrency != ECurrencyType.CRYSTAL && expectedCurrency != ECurrencyType.GOLD_COIN)
        {
            return null;
        }

        //figure out how much currency the player should have
        int currentCurrency = (expectedCurrency == ECurrencyType.CRYSTAL) ? CogPlayerController.Instance.GetTotalCrystals() : CogPlayerController.Instance.GetTotalCoins();

        //figure out the difference.
        int deltaCurrency = originalProduct.GetCost() - currentCurrency;

        //get all the packs for that currency.
        CogProduct target = null;
        // The first product becomes the starting target; a later product replaces it only if it
        // covers the shortfall and either the target does not, or it gives less than the target.
        // Example with shortfall 150 and packs giving 100, 500, 200: target goes 100, then 500
        // because 100 is short, then 200 because it still covers and is smaller.
        int targetAmount = 0;
        CogNetwork.EProductGroup groupToFetch = (expectedCurrency == ECurrencyType.CRYSTAL) ? EProductGroup.CRYSTALS : EProductGroup.COINS;
        // May trigger a product request and return an empty list, in which case null is returned
        // and no suggestion is shown until a later retry.
        List<CogProduct> checkableProducts = GetProducts(groupToFetch);

        foreach (CogProduct product in checkableProducts)
        {
            // Reads 0 when the pack's details are not cached yet, which makes that pack count as
            // not covering the shortfall.
            int productCurrencyAmount = GetProductDetailCurrencyAmount(product.id, expectedCurrency);

            //if target has not been set, this is the first one we're comparing. Default it to what we're checking for now.            
            if (target == null)
            {
                target = product;
                targetAmount = productCurrencyAmount;
            }
            else
            {
                //target has been set. Don't replace it with this guy unless this guy works better.
                //If this product amount is larger than the needed amount:
                if (productCurrencyAmount >= deltaCurrency)
                {
                    //if targetAmount is less than deltaCurrency, keep the new target.
                    //It's bigger than deltaCurrency, but targetAmount isn't. Updating target will make checks towards target work better.
                    if (targetAmount < deltaCurrency)
                    {
                        target = product;
                        targetAmount = productCurrencyAmount;
                    }
                        //this product gives us less than the target but still covers what we need
                    else if (productCurrencyAmount < targetAmount)
                    {
                        target = product;
                        targetAmount = productCurrencyAmount;
                    }
                }

            }
        }

        //set the suggested product as the one we checked. 
        return target;
    }

    protected void ShowSuggestedProduct(CogProduct suggestion)
    {
        if (suggestion == null)
        {
            return;
        }

        // The prefab is built by the store menu and then re-parented under the dialog's suggested
        // product slot.
        suggestedProduct = CogStoreMenuController.SetupPrefabForProduct(suggestion);

        if (suggestedProduct != null)
        {
            suggestedProduct.GetComponent<CogScaleTransformBehavior>().SetParent(purchaseDialog.transform.FindChild("DialogBox").FindChild("FundsContent").FindChild("SuggestedProduct"));
        }
    }

    //entitlement fulfillment flow
    public void RequestFulfillment(CogEntitlement entitlement, SuccessfulPurchaseDelegate newDelegate)
    {
        // Wraps the single entitlement so both overloads share one request path.
        List<CogEntitlement> entitlements = new List<CogEntitlement>();
        entitlements.Add(entitlement);
        RequestFulfillment(entitlements, newDelegate);
    }

    public void RequestFulfillment(List<CogEntitlement> entitlements, SuccessfulPurchaseDelegate newDelegate)
    {
        //make sure no other purchase windows are open
        ClosePurchaseDialog();

        //pop up a modal screen
        purchaseDialog = CogWindowController.Instance.OpenWindow("Menus/Dialogs/PurchaseDialog", true, true);

        //send request to the server straight away. We don't need to check for funds with an entitlement.
        RequestFulfillmentFromServer(entitlements, newDelegate);
    }

    public void RequestFulfillmentFromServer(List<CogEntitlement> entitlements, SuccessfulPurchaseDelegate newDelegate)
    {
        // Same single callback slot as purchases; a fulfillment completion runs whichever callback
        // was stored last.
        successfulPurchaseDelegate = newDelegate;

        FulfillEntitlementRequest request = new FulfillEntitlementRequest();
        // Entitlement ids are sent in the order given, along with the current player's user id.
        request.userId = CogPlayerController.Instance.Player.UserId;
        request.entitlementIds = new List<long>();

        foreach (CogEntitlement entitlement in entitlements)
        {
            request.entitlementIds.Add(entitlement.id);
        }

        CogNetworkController.Instance.Send(request);
    }

    protected void OnFulfillmentCompleted(Dictionary<string, object> notificationData)
    {
        //show success
        if ((bool)notificationData["success"])
        {
            ShowPurchaseSuccess((CogFulfillmentPack)notificationData["fulfillmentPack"]);
        }
            //show failure
        else
        {
            ShowPurchaseFailure("store.FulfillmentFail");
        }
    }

    #endregion

    #region Utility

    public CogProduct GetProductInGroup(long productId, EProductGroup productGroup)
    {
        List<CogProduct> products = GetProducts(productGroup);

        foreach (CogProduct product in products)
        {
            if (product.id == productId)
            {
                return product;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the amount of the first detail whose currency matches, or 0 when none matches or
    /// details are not cached.
    /// </summary>
    public int GetProductDetailCurrencyAmount(long productId, ECurrencyType currencyType)
    {
        List<CogProductDetail> details = GetProductDetails(productId);

        foreach (CogProductDetail detail in details)
        {
            if (detail.currency != null && detail.currency.currencyType == currencyType)
            {
                return detail.currency.amount;
            }
        }

        return 0;
    }

    public bool PlayerCanAfford(CogProduct product)
    {
        // Because && binds tighter than ||, the result is false only when the cost is in coins or
        // crystals and that balance is below the cost; any other cost type always counts as
        // affordable.
        if (product.GetCostType() == CogNetwork.ECurrencyType.GOLD_COIN && CogPlayerController.Instance.GetTotalCoins() < product.GetCost()
            || product.GetCostType() == CogNetwork.ECurrencyType.CRYSTAL && CogPlayerController.Instance.GetTotalCrystals() < product.GetCost())
        {
            return false;
        }
        return true;
    }

    public void ClosePurchaseDialog()
    {
        // Closes the dialog through the window controller when one was opened.
        if (purchaseDialog != null)
        {
            CogWindowController.Instance.CloseWindow(purchaseDialog);
        }
    }

    #endregion
}
