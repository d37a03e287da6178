/*
 * Button that either buys or edits a hero's deck, depending on whether the hero card is owned.
 * SetHero stores the hero, the callback and the edit options, then Refresh picks a mode. With no
 * hero the button is hidden. An owned hero selects Edit mode with a localized label, and an
 * unowned hero selects Buy mode and binds the hero's store product for the inherited purchase
 * flow. Each press is routed by that mode.
 */
using UnityEngine;
using CogNetwork;

public class CogPurchaseDeckButton: CogPurchaseButton
{
    protected enum BuyEditModes
    {
        None,
        Edit,
        Buy
    };

    protected CogCardData _heroData;
    protected CogStoreController.SuccessfulPurchaseDelegate _delegate;
    protected bool _showEdit;
    protected string _editTextKey;

    protected BuyEditModes currentBuyEditMode;


    protected override void OnSelfPressed(CogButton source)
    {
        // In None and Edit modes the base press handling is skipped entirely.
        if(currentBuyEditMode == BuyEditModes.None)
        {
            return;
        }
        else if(currentBuyEditMode == BuyEditModes.Edit)
        {
            CogDeckManagementController deckManager = this.transform.root.GetComponent<CogDeckManagementController>();
            // The exact type check means a subclass of CogDeckManagementController on the root is
            // not reused; a new deck management window is opened and the current root is closed
            // instead.
            if (deckManager != null && deckManager.GetType() == typeof(CogDeckManagementController))
            {
                deckManager.ChangeToMode(CogDeckManagementController.MenuModes.BuilderDetails);
            }
            else
            {
                CogWindowController.Instance.OpenWindow(CogWindowController.Menus.DeckManagement);

                if (this.gameObject.transform != null && this.gameObject.transform.root.gameObject != null)
                {
                    CogWindowController.Instance.CloseWindow(this.gameObject.transform.root.gameObject);
                }
            }
        }
        else
        {
            base.OnSelfPressed(source);
        }
    }

    public void SetHero(CogCardInstance heroInstance, CogStoreController.SuccessfulPurchaseDelegate newDelegate, bool showEdit = false)
    {
        // A null instance passes a null hero, which makes Refresh hide the button.
        CogCardData heroData = heroInstance != null ? heroInstance.CardData : null;

        SetHero(heroData, newDelegate, showEdit);
    }

    public void SetHero(CogCardData heroData, CogStoreController.SuccessfulPurchaseDelegate newDelegate, bool showEdit = false, string editTextKey = "deck.Edit")
    {
        _heroData = heroData;
        _delegate = newDelegate;
        _showEdit = showEdit;
        _editTextKey = editTextKey;

        Refresh();
    }

    public void Refresh()
    {
        // Clearing the product first means None and Edit modes leave no product bound.
        myProduct = null;

        if (_heroData == null)
        {
            currentBuyEditMode = BuyEditModes.None;
            this.gameObject.SetActive(false);
            return;
        }

        CogProduct product = CogStoreController.Instance.GetProductForHero(_heroData.id);
        if (CogChecklistController.Instance.IsCardOwned(_heroData.id))
        {
            currentBuyEditMode = BuyEditModes.Edit;
            // ECurrencyType.None takes the non-currency branch, which hides both icons and clears
            // the labels before the edit text is set.
            SetCostDisplay(string.Empty, ECurrencyType.None);
            if(costLabel != null)
            {
                costLabel.SetText(_editTextKey, LocalizationSettings.LanguageFiles.Menus);
            }
            // An owned hero shows the button only when showEdit was requested.
            this.gameObject.SetActive(_showEdit);
        }
        else 
        {
            currentBuyEditMode = BuyEditModes.Buy;
            this.gameObject.SetActive(true);
            // SetProduct hides the button again if the store returns no product for this hero.
            SetProduct(product, _delegate);
        }
    }
}
