/*
 * Card face for spells, enhancements and mines. Initialize casts the data to CogSpellData, runs
 * the base setup, fills the name, uppercase type and description labels, then costs, faction
 * borders and rarity, and starts the art coroutine. After waiting for pending asset loads, that
 * coroutine builds a two-layer scroll-and-art view for large spell and mine cards and otherwise
 * loads one icon into the regular sprite. SetSprite loads a bundle icon, falls back to an optional
 * default, and records the path for release in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CogSpellCardGUIController : CogCardGUIController
{
    protected CogSpellData cardData;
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
        // since the art coroutine checks it before its first yield.
        set
        {
            HideExpandButton();
            _largeArt = value;
        }
    }

	// INITIALIZATION
    public override void Initialize(CogItemData data, bool animate = false)
    {
        // The cast throws for data that is not CogSpellData; null leads to the error log below.
        cardData = (CogSpellData)data;

        base.Initialize(data);

        CogTextMesh nameLabel = CogTransform.FindChild("CardContent").FindChild("SpellName").FindChild("NameLabel").GetComponent<CogTextMesh>();
        CogTextMesh nameLabelShadow = CogTransform.FindChild("CardContent").FindChild("SpellName").FindChild("NameLabelShadow").GetComponent<CogTextMesh>();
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

            CogTextMesh type = CogTransform.FindChild("CardContent").FindChild("CardType").GetComponent<CogTextMesh>();
            type.SetPreParsedText(cardData.CardType.ToString().ToUpper());

            CogTextMesh desc = CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("Description").GetComponent<CogTextMesh>();
            desc.SetPreParsedText(cardData.Description);

            SetUpCost();
            SetFactionImages();
            SetReleaseSetAndRarity();
            // The coroutine is started on the asset controller, so deactivating this card's object
            // does not stop it.
            CogAssetController.Instance.StartCoroutine(SetSpellImage());
        }
        else
        {
            Debug.LogError("No data specified for Card");
        }

    }

    protected override void SetFactionImages()
    {
        string faction = cardData.Faction == CogConstants.Faction.None ? "neutral" : cardData.Faction.ToString().ToLower();
        string fileNamePrefix = "cog_" + faction + "_card_border_";

        // Background backer
        tk2dSprite headerBackingSprite = transform.FindChild("CardContent").FindChild("SpellName").FindChild("Background").GetComponent<tk2dSprite>();
        headerBackingSprite.spriteId = headerBackingSprite.GetSpriteIdByName(fileNamePrefix + "header");

        // Text backing and rarity
        tk2dSprite textBackingSprite = transform.FindChild("CardContent").FindChild("Bottom").FindChild("Background").GetComponent<tk2dSprite>();
        textBackingSprite.spriteId = textBackingSprite.GetSpriteIdByName(fileNamePrefix + "lower");
    }

	protected IEnumerator SetSpellImage()
	{
        // Set the appropriate background based on the faction
        tk2dSprite backgroundSprite = CogTransform.FindChild("CardContent").FindChild("ImageContent").FindChild("Background").GetComponent<tk2dSprite>();
        string factionName = cardData.Faction.ToString().ToLower();
        if (factionName == "none")
            factionName = "neutral";

        backgroundSprite.spriteId = backgroundSprite.GetSpriteIdByName(factionName);

        // Large spell and mine cards swap the single image for LargeContent, which layers a
        // faction scroll under the spell art; the coroutine ends after setting both.
        if(_largeArt)
        {
            if(CardData.CardType == CogConstants.CardType.Spell || CardData.CardType == CogConstants.CardType.Mine)
            {
                CogTransform.FindChild("CardContent").FindChild("ImageContent").FindChild("SpellImage").gameObject.SetActive(false);
                CogTransform.FindChild("CardContent").FindChild("ImageContent").FindChild("LargeContent").gameObject.SetActive(true);

                tk2dSprite scroll = CogTransform.FindChild("CardContent").FindChild("ImageContent").FindChild("LargeContent").FindChild("Scroll").GetComponent<tk2dSprite>();
                tk2dSprite spellImage = CogTransform.FindChild("CardContent").FindChild("ImageContent").FindChild("LargeContent").FindChild("SpellImage").GetComponent<tk2dSprite>();

                // E.g. a Briarwood spell with CardID 42 uses
                // "deck_icons_large/scroll_deck_icons/briarwood" and
                // "deck_icons_large/spell_deck_icons/briarwood/42".
                string scrollPath = "deck_icons_large/scroll_deck_icons/" + CardData.Faction.ToString().ToLower();
                string spellPath = "deck_icons_large/spell_deck_icons/" + CardData.Faction.ToString().ToLower() + "/" + CardData.CardID;

                CogAssetController.Instance.RegisterAssetsForSpellCard(CardData.id);
                // Polls in 0.1 s steps while loads are pending and either icon is missing. The
                // scroll has no fallback, while the art falls back to the upgrade_mine icon.
                while (CogAssetController.Instance.AssetsBeingLoaded > 0 && (!CogAssetController.Instance.HasDeckIcon(scrollPath, true) || !CogAssetController.Instance.HasDeckIcon(spellPath, true)))
                {
                    yield return new WaitForSeconds(0.1f);
                }

                SetSprite(scroll, scrollPath, null, true);
                SetSprite(spellImage, spellPath, "deck_icons_large/spell_deck_icons/none/upgrade_mine", true);
                yield break;
            }
        }

        // All other cases use the single SpellImage sprite and hide LargeContent.
        CogTransform.FindChild("CardContent").FindChild("ImageContent").FindChild("LargeContent").gameObject.SetActive(false);

        tk2dSprite sprite = CogTransform.FindChild("CardContent").FindChild("ImageContent").FindChild("SpellImage").GetComponent<tk2dSprite>();

        CogAssetController.Instance.RegisterAssetsForSpellCard(cardData.id);

        string folder = _largeArt ? "deck_icons_large/" : "deck_icons/";
        string defaultPath = null;

        // Types other than spell, mine and enhancement add no subfolder and leave defaultPath
        // null, so a failed load leaves the sprite unchanged.
        switch (cardData.CardType)
        {
            case CogConstants.CardType.Spell:
            case CogConstants.CardType.Mine:
                folder += "spell_deck_icons/";
                defaultPath = "deck_icons/spell_deck_icons/default"; // Default spell image
                break;
            case CogConstants.CardType.Enhancement:
                folder += "enhancement_deck_icons/";
                defaultPath = "deck_icons/spell_deck_icons/default";
                break;
        }

        // E.g. a small Stonehold enhancement with CardID 7 gives
        // "deck_icons/enhancement_deck_icons/stonehold/7".
        string path = folder + cardData.Faction.ToString().ToLower() + "/" + cardData.CardID;

        // Make sure we have the asset to display
        while(CogAssetController.Instance.AssetsBeingLoaded > 0 && !CogAssetController.Instance.HasDeckIcon(path, false))
        {
            yield return new WaitForSeconds(0.1f);
        }

        SetSprite(sprite, path, defaultPath, _largeArt);
    }

    /// <summary>
    /// Tries the asset-bundle icon first and the default texture second. The requested path is
    /// recorded for cleanup whether or not it loaded, and the sprite keeps its old collection if
    /// both loads fail.
    /// </summary>
    private void SetSprite(tk2dSprite sprite, string texturePath, string defaultPath, bool large)
    {
        tk2dSpriteCollectionData collectionData = CogAssetController.Instance.LoadDeckIconSpriteFromAssetBundle(texturePath, large);
        if (collectionData == null)
        {
            if(defaultPath != null)
            {
                collectionData = CogAssetController.Instance.LoadTexture(defaultPath);
            }
        }
        
        _texturesToCleanUp.Add(texturePath);

        if (collectionData != null)
        {
            sprite.SwitchCollectionAndSprite(collectionData, 0);
        }
    }

	public override void BuildCard()
	{
        BuildCard(CardData.id);
	}

    public static GameObject BuildCard(long id, bool scaleIn = true, bool fadeIn = false)
    {
        // LargeArt is set before Initialize because the art coroutine reads it as soon as it
        // starts.
        GameObject popupObject = (GameObject)GameObject.Instantiate(CogAssetController.LoadResource("Gui/SpellCard", string.Empty, true));
        CogSpellCardGUIController cardGUIController = popupObject.GetComponent<CogSpellCardGUIController>();
        cardGUIController.LargeArt = true;
        cardGUIController.Initialize(CogDataManager.GetCardData(id));

        if (scaleIn)
            cardGUIController.AnimateIn();

        if (fadeIn)
            cardGUIController.FadeIn();

        return popupObject;
    }
}
