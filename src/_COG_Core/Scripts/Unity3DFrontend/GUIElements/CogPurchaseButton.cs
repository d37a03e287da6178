/*
 * Button bound to one store product. Awake finds optional child objects for a coin icon, a crystal
 * icon and two cost labels. SetProduct binds a product and callback and fills those visuals. A
 * press either opens the web store checkout for products that cost real money or asks the store
 * controller to make an in-game purchase. Until a product is set, a press does nothing, and every
 * child lookup is optional, with each later use null-checked.
 */
using UnityEngine;
using CogNetwork;

public class CogPurchaseButton: CogButton
{
    /// <summary>
    /// The product id is appended to this prefix to form the checkout link.
    /// </summary>
    private const string STORE_URL = "http://www.store.example/store/checkout?id=";

    protected CogProduct myProduct;
    /// <summary>
    /// Callback handed to the store controller with the purchase request; it may be null.
    /// </summary>
    protected CogStoreController.SuccessfulPurchaseDelegate myDelegate;

    protected GameObject coinImage;
    protected GameObject crystalImage;
    protected CogTextMesh costLabel;
    protected CogTextMesh costOffsetLabel;

    protected override void Awake()
    {
        base.Awake();

        // Children are found by fixed names anywhere below this button, and a missing child leaves
        // its field null.
        Transform coinTransform = CogUtil.FindChildRecursive(CogTransform, "SERVER_COIN_IMAGE");
        Transform crystalTransform = CogUtil.FindChildRecursive(CogTransform, "SERVER_CRYSTAL_IMAGE");
        if(coinTransform != null)
        {
            coinImage = coinTransform.gameObject;
        }
        if(crystalTransform != null)
        {
            crystalImage = crystalTransform.gameObject;
        }

        Transform costTransform = CogUtil.FindChildRecursive(CogTransform, "SERVER_COST");
        Transform costOffsetTransform = CogUtil.FindChildRecursive(CogTransform, "SERVER_OFFSET_COST");
        if (costTransform != null)
        {
            costLabel = costTransform.GetComponent<CogTextMesh>();
        }
        if (costOffsetTransform != null)
        {
            costOffsetLabel = costOffsetTransform.GetComponent<CogTextMesh>();
        }
    }

    protected override void OnSelfPressed(CogButton source)
    {
        base.OnSelfPressed(source);
        if (myProduct == null)
            return;
        
        // Only real-money products with a positive cost go to the website; a zero-cost real-money
        // product falls through to RequestPurchase.
        if (myProduct.GetCostType() == ECurrencyType.REAL_MONEY && myProduct.GetCost() > 0)
        {
            CogNotificationController.Instance.SendNotification("cogPurchaseWebsiteOpened");
			Application.ExternalEval("window.open('" + STORE_URL + myProduct.id.ToString() + "')");
        }
        else
        {
            CogStoreController.Instance.RequestPurchase(myProduct, myDelegate);
        }
    }

    public void SetProduct(CogProduct newProduct, CogStoreController.SuccessfulPurchaseDelegate newDelegate = null)
    {
        // A null product hides the button and leaves the previous cost display unchanged.
        gameObject.SetActive(newProduct != null);
        myProduct = newProduct;
        if (myProduct != null)
        {
            SetCostDisplay(myProduct.GetDisplayCost(), myProduct.GetCostType());
        }
        myDelegate = newDelegate;
    }

    protected void SetCostDisplay(string text, ECurrencyType costType)
    {
        // In-game currencies show the amount in the offset label beside the matching icon; for
        // example, GOLD_COIN shows coinImage and hides crystalImage. Any other type puts the text
        // in the main label and hides both icons.
        if(costType == ECurrencyType.CRYSTAL || costType == ECurrencyType.GOLD_COIN)
        {
            if(costLabel != null)
            {
                costLabel.SetPreParsedText(string.Empty);
            }
            if(costOffsetLabel != null)
            {
                costOffsetLabel.SetPreParsedText(text);
            }
            if(coinImage != null)
            {
                coinImage.SetActive(costType == ECurrencyType.GOLD_COIN);
            }
            if(crystalImage != null)
            {
                crystalImage.SetActive(costType == ECurrencyType.CRYSTAL);
            }

        }
        else
        {
            if(costLabel != null)
            {
                costLabel.SetPreParsedText(text);
            }
            if(costOffsetLabel != null)
            {
                costOffsetLabel.SetPreParsedText(string.Empty);
            }
            if(coinImage != null)
            {
                coinImage.SetActive(false);
            }
            if(crystalImage != null)
            {
                crystalImage.SetActive(false);
            }
        }
    }
    
}
