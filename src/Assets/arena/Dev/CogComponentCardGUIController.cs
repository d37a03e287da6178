/*
 * Card face for component cards. Initialize casts the data to CogComponentData, runs the base
 * setup, fills the name and shadow labels and faction borders, starts a coroutine that loads the
 * art, and sets rarity and release set. No cost or description is shown. Static BuildCard
 * instantiates the Gui/ComponentCard prefab, sets large art before Initialize, and can scale or
 * fade the card in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CogComponentCardGUIController : CogCardGUIController
{
    protected CogComponentData cardData;
    private bool _largeArt;

    // GETTERS
    public override CogItemData CardData
    {
        get
        {
            return cardData;
        }
    }

    public bool LargeArt
    {
        get
        {
            return _largeArt;
        }
        // Setting LargeArt to any value hides the expand button. It must be set before Initialize,
        // because the image coroutine reads it before its first yield.
        set
        {
            HideExpandButton();
            _largeArt = value;
        }
    }

    // INITIALIZATION
    public override void Initialize(CogItemData data, bool animate = false)
    {
        // The cast throws for another CogItemData type; null passes through and leads to the error
        // log below, skipping all face setup.
        cardData = (CogComponentData)data;

        base.Initialize(data);

        CogTextMesh nameLabel = CogTransform.FindChild("CardContent").FindChild("ComponentName").FindChild("NameLabel").GetComponent<CogTextMesh>();
        CogTextMesh nameLabelShadow = CogTransform.FindChild("CardContent").FindChild("ComponentName").FindChild("NameLabelShadow").GetComponent<CogTextMesh>();
        if (cardData != null)
        {
            if (cardData.DisplayName != null)
            {
                string cardDisplay = cardData.DisplayName.ToString();
                nameLabel.SetPreParsedText(cardDisplay);
                nameLabelShadow.SetPreParsedText(cardDisplay);
            }
            else
            {
                Debug.LogWarning("Spell " + data.CardID + " has no display name");
            }

            SetFactionImages();
            StartCoroutine(SetSpellImage());
            SetReleaseSetAndRarity();
        }
        else
        {
            Debug.LogError("No data specified for Card");
        }

    }

    protected override void SetFactionImages()
    {
        // Faction None maps to "neutral" and others to their lowercase name; e.g. Briarwood gives
        // the header sprite "cog_briarwood_card_border_header".
        string faction = cardData.Faction == CogConstants.Faction.None ? "neutral" : cardData.Faction.ToString().ToLower();
        string fileNamePrefix = "cog_" + faction + "_card_border_";

        // Background backer
        tk2dSprite headerBackingSprite = transform.FindChild("CardContent").FindChild("ComponentName").FindChild("Background").GetComponent<tk2dSprite>();
        headerBackingSprite.spriteId = headerBackingSprite.GetSpriteIdByName(fileNamePrefix + "header");

        // Text backing and rarity
        tk2dSprite textBackingSprite = transform.FindChild("CardContent").FindChild("Bottom").FindChild("Background").GetComponent<tk2dSprite>();
        textBackingSprite.spriteId = textBackingSprite.GetSpriteIdByName(fileNamePrefix + "lower");
    }

    protected IEnumerator SetSpellImage()
    {
        tk2dSprite sprite = CogTransform.FindChild("CardContent").FindChild("ImageContent").FindChild("SpellImage").GetComponent<tk2dSprite>();

        // Large art reads from deck_icons_large; e.g. a large card with CardID 42 uses
        // "deck_icons_large/component_deck_icons/42".
        string folder = _largeArt ? "deck_icons_large/" : "deck_icons/";
        folder += "component_deck_icons";

        string path = folder + "/" + cardData.CardID;
        // After registering the card's assets, polls every 0.1 s while loads are pending and the
        // icon is absent; once nothing is loading it moves on even if the icon never arrived.
        CogAssetController.Instance.RegisterAssetsForComponentCard(CardData.id);

        // Make sure the assets are available
        while (CogAssetController.Instance.AssetsBeingLoaded > 0 && !CogAssetController.Instance.HasDeckIcon(path, true))
        {
            yield return new WaitForSeconds(0.1f);
        }

        // On success the icon path is recorded for release in OnDestroy; otherwise the default
        // spell icon is loaded as a plain texture, and that path is recorded instead.
        tk2dSpriteCollectionData collectionData = CogAssetController.Instance.LoadDeckIconSpriteFromAssetBundle(path, _largeArt);
        if (collectionData != null)
        {
            sprite.SwitchCollectionAndSprite(collectionData, 0);
            _texturesToCleanUp.Add(path);
        }
        else
        {
            if (cardData.CardType == CogConstants.CardType.Spell)
                path = "deck_icons/spell_deck_icons/default"; // Default spell image
            else
                path = "deck_icons/spell_deck_icons/default"; // Default spell image

            _texturesToCleanUp.Add(path);
            collectionData = CogAssetController.Instance.LoadTexture(path);
            sprite.SwitchCollectionAndSprite(collectionData, 0);
        }

        // Set the appropriate background based on the faction
        tk2dSprite backgroundSprite = CogTransform.FindChild("CardContent").FindChild("ImageContent").FindChild("Background").GetComponent<tk2dSprite>();
        // The art background sprite is named after the lowercase faction, with none shown as
        // neutral.
        string factionName = cardData.Faction.ToString().ToLower();
        if (factionName == "none")
            factionName = "neutral";

        backgroundSprite.spriteId = backgroundSprite.GetSpriteIdByName(factionName);
    }

    /// <summary>
    /// Shows the owned count immediately at the shown position, without the slide used by
    /// ShowStackCount.
    /// </summary>
    public void ShowOwnedCount()
    {
        int count = CogInventoryManager.Instance.GetNumberOwned(CardData.id);
        transform.FindChild("CardContent").FindChild("Bottom").FindChild("Count").FindChild("CountLabel").GetComponent<CogTextMesh>().SetPreParsedText("Owned: " + count.ToString());
        stackLabel.SetLocalPosition(showingStackPosition);
        stackLabel.gameObject.SetActive(true);
    }

    public override void BuildCard()
    {
        BuildCard(CardData.id);
    }

    public static GameObject BuildCard(long id, bool scaleIn = true, bool fadeIn = false)
    {
        // LargeArt is set before Initialize so the art coroutine loads from the large icon folder.
        GameObject popupObject = (GameObject)GameObject.Instantiate(CogAssetController.LoadResource("Gui/ComponentCard", string.Empty, true));
        CogComponentCardGUIController cardGUIController = popupObject.GetComponent<CogComponentCardGUIController>();
        cardGUIController.LargeArt = true;
        cardGUIController.Initialize(CogDataManager.GetCardData(id));

        if (scaleIn)
            cardGUIController.AnimateIn();

        if (fadeIn)
            cardGUIController.FadeIn();

        return popupObject;
    }
}
