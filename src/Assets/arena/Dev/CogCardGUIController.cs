/*
 * Base behaviour for card widgets built from tk2d sprites and CogTextMesh labels, found by fixed
 * child paths under "CardContent" and filled from the data each subclass exposes through CardData.
 * The subclass Initialize overrides store typed data and call Initialize here, which caches and
 * hides the stack label, and then fill the face with SetUpCost, SetFactionImages and
 * SetReleaseSetAndRarity. Update retries the faction selection colours until their sprites are
 * awake. The expand button routes to the virtual BuildCard, static BuildCard picks a controller by
 * card type, and OnDestroy releases textures listed in _texturesToCleanUp.
 */
using UnityEngine;
using System.Collections.Generic;
using CogAssetBundle;

// Base class for shared card functionality
public class CogCardGUIController : CogMonoBehaviour
{
    /// <summary>
    /// Target scale for AnimateIn: cards grow from zero to 85% in x and y over scaleInDuration
    /// seconds, keeping z at 1.
    /// </summary>
    protected static Vector3 _finalScale = new Vector3(.85f, .85f, 1f);
    protected static float scaleInDuration = .15f;

    // CARD DATA
    // To be implemented by child classes

    // GETTERS
    public virtual CogItemData CardData
    {
        // Returns null here, so base methods that read CardData only work through a subclass
        // override that returns its typed data; Update skips colour setup while this is null.
        get { return null; }
    }

    // PUBLIC VARIABLES
    public CogCardInstance CardInstance { get; set; }

    /// <summary>
    /// Tint applied to the cost label for each gem type in SetUpCost; the neutral cost in the first
    /// slot always uses white instead.
    /// </summary>
    public Color emeraldCostColor = Color.white;
    public Color amethystCostColor = Color.white;
    public Color goldCostColor = Color.white;

    // PRIVATE VARS

    // For expanding stacks
    protected CogScaleTransformBehavior stackLabel;
    /// <summary>
    /// Tracks whether the stack label sits at its shown position, so ShowStack and HideStack only
    /// start a slide when the state actually changes.
    /// </summary>
    private bool showingStack = false;
    protected float stackSlideDuration = .2f;
    /// <summary>
    /// Both positions are set in Initialize from the label's current local position; they stay zero
    /// until then.
    /// </summary>
    protected Vector3 showingStackPosition = Vector3.zero;
    protected Vector3 hidingStackPosition = Vector3.zero;

    // Used for card faction and rarity
    private bool _setSelectionColors;

    // For asset bundles
    protected List<string> _texturesToCleanUp = new List<string>();

    // EVENTS

    protected override void Start()
    {
        base.Start();

        // Expects a CardContent child, since the chained FindChild would throw on a null result; a
        // missing ExpandButton is simply skipped.
        Transform expandButton = transform.FindChild("CardContent").FindChild("ExpandButton");

        if(expandButton != null)
        {
            // Pressing the button calls OnExpandPressed, which runs the virtual BuildCard so the
            // subclass can open its own copy of the card.
            expandButton.GetComponent<CogButton>().ButtonPressedEvent += OnExpandPressed;
        }
    }


    // INITIALIZATION
    public void Initialize(int cardId, bool animate = false)
    {
        // Looks the data up by id and defers to the virtual overload, so a subclass override
        // handles both entry points.
        CogItemData data = CogDataManager.GetCardData(cardId);
        Initialize(data, animate);
    }

    public virtual void Initialize(CogItemData data, bool animate = false)
    {
        // Caches the count label used by the stack slide; the subclass overrides assign their
        // typed data field before calling this.
        stackLabel = transform.FindChild("CardContent").FindChild("Bottom").FindChild("Count").GetComponent<CogScaleTransformBehavior>();

        showingStackPosition = stackLabel.GetLocalPosition();
        // The hidden position is 120 units above the shown one; e.g. a label at (0, -200, 0) hides
        // at (0, -80, 0).
        hidingStackPosition = showingStackPosition + new Vector3(0f, 120f, 0f);
        showingStack = false;

        // The label starts inactive and parked at the hidden position, so the first ShowStack can
        // activate it and slide it down into view.
        stackLabel.gameObject.SetActive(false);
        stackLabel.SetLocalPosition(hidingStackPosition);
    }

    protected void HideExpandButton()
    {
        Transform button = CogTransform.FindChild("CardContent").FindChild("ExpandButton");
        if (button != null)
        {
            button.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills two cost slots. The first shows the cost in the faction's own resource, or the neutral
    /// cost when the faction maps to none, and zeroes that value so it is not repeated. The second
    /// shows the first remaining positive cost in the order gold, amethyst, emerald, or is
    /// deactivated; neutral cost never appears there. Example: a Briarwood card costing 3 emerald
    /// and 2 gold shows emerald 3, then gold 2. Nothing happens unless CardData is a CogCardData.
    /// </summary>
    protected virtual void SetUpCost()
    {
        GameObject costContainer1 = CogTransform.FindChild("CardContent").FindChild("Cost").FindChild("Cost1").gameObject;
        GameObject costContainer2 = CogTransform.FindChild("CardContent").FindChild("Cost").FindChild("Cost2").gameObject;

        // Get cost values
        if (CardData is CogCardData)
        {
            int goldCost = ((CogCardData)CardData).DeployCostGold;
            int emeraldCost = ((CogCardData)CardData).DeployCostEmerald;
            int amethystCost = ((CogCardData)CardData).DeployCostAmethyst;
            int neutralCost = ((CogCardData)CardData).DeployCostNeutral;
            CogConstants.ResourceType resourceForFaction = GetResourceForFaction(CardData.Faction);

            // First cost container
            tk2dBaseSprite resourceSprite1 = costContainer1.transform.FindChild("Cost1Gem").GetComponent<tk2dBaseSprite>();
            CogTextMesh costAmount1 = costContainer1.transform.FindChild("Cost1Label").GetComponent<CogTextMesh>();
            switch (resourceForFaction)
            {
                case CogConstants.ResourceType.Emerald:
                    resourceSprite1.spriteId = resourceSprite1.GetSpriteIdByName("emerald");
                    costAmount1.SetPreParsedText(emeraldCost.ToString());
                    costAmount1.ChangeColor(emeraldCostColor);
                    emeraldCost = 0;
                    break;
                case CogConstants.ResourceType.Amethyst:
                    resourceSprite1.spriteId = resourceSprite1.GetSpriteIdByName("amethyst");
                    costAmount1.SetPreParsedText(amethystCost.ToString());
                    costAmount1.ChangeColor(amethystCostColor);
                    amethystCost = 0;
                    break;
                case CogConstants.ResourceType.Gold:
                    resourceSprite1.spriteId = resourceSprite1.GetSpriteIdByName("gold");
                    costAmount1.SetPreParsedText(goldCost.ToString());
                    costAmount1.ChangeColor(goldCostColor);
                    goldCost = 0;
                    break;
                default:
                    resourceSprite1.spriteId = resourceSprite1.GetSpriteIdByName("neutral");
                    costAmount1.SetPreParsedText(neutralCost.ToString());
                    costAmount1.ChangeColor(Color.white);
                    neutralCost = 0;
                    break;
            }

            // Second cost container
            tk2dBaseSprite resourceSprite2 = costContainer2.transform.FindChild("Cost2Gem").GetComponent<tk2dBaseSprite>();
            // Only one leftover cost fits in this slot, with gold taking priority over amethyst
            // and amethyst over emerald.
            if (goldCost > 0)
            {
                resourceSprite2.spriteId = resourceSprite2.GetSpriteIdByName("gold");
                costContainer2.transform.FindChild("Cost2Label").GetComponent<CogTextMesh>().SetPreParsedText(goldCost.ToString());
                costContainer2.transform.FindChild("Cost2Label").GetComponent<CogTextMesh>().ChangeColor(goldCostColor);
            }
            else if (amethystCost > 0)
            {
                resourceSprite2.spriteId = resourceSprite2.GetSpriteIdByName("amethyst");
                costContainer2.transform.FindChild("Cost2Label").GetComponent<CogTextMesh>().SetPreParsedText(amethystCost.ToString());
                costContainer2.transform.FindChild("Cost2Label").GetComponent<CogTextMesh>().ChangeColor(amethystCostColor);
            }
            else if (emeraldCost > 0)
            {
                resourceSprite2.spriteId = resourceSprite2.GetSpriteIdByName("emerald");
                costContainer2.transform.FindChild("Cost2Label").GetComponent<CogTextMesh>().SetPreParsedText(emeraldCost.ToString());
                costContainer2.transform.FindChild("Cost2Label").GetComponent<CogTextMesh>().ChangeColor(emeraldCostColor);
            }
            else
            {
                // No leftover cost, so the whole second slot is hidden.
                costContainer2.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Empty hook; the component and spell controllers override it to pick faction border sprites.
    /// </summary>
    protected virtual void SetFactionImages()
    {

    }

    /// <summary>
    /// Sets the rarity label text and colour and the release set number from CardData. Hero cards
    /// hide both elements and return early. Rarities outside the four listed keep the label's
    /// current colour.
    /// </summary>
    protected void SetReleaseSetAndRarity()
    {
        CogTextMesh rarity = CogTransform.FindChild("CardContent").FindChild("CardRarity").GetComponent<CogTextMesh>();
        GameObject releaseSetContainer = CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("ReleaseSet").gameObject;

        // Hero cards don't get a rarity or a released set.
        if (CardData.CardType == CogConstants.CardType.Hero)
        {
            rarity.gameObject.SetActive(false);
            releaseSetContainer.SetActive(false);
            return;
        }

        if (CardData != null)
        {
            rarity.SetPreParsedText(CardData.Rarity.ToString());
            switch (CardData.Rarity)
            {
                case CogConstants.CardRarity.Common:
                    rarity.ChangeColor(new Color(0.79607844f, 0.6f, 0.1882353f));
                    break;
                case CogConstants.CardRarity.Uncommon:
                    rarity.ChangeColor(new Color(0.5882353f, 0.10980392f, 0.10980392f));
                    break;
                case CogConstants.CardRarity.Rare:
                    rarity.ChangeColor(new Color(0.11764706f, 0.40784314f, 0.6666667f));
                    break;
                case CogConstants.CardRarity.Exotic:
                    rarity.ChangeColor(new Color(.6666667f, .3137255f, 1f));
                    break;
            }
        }
        else
        {
            Debug.LogWarning("CardData on CardGUIController is null");
        }

        releaseSetContainer.transform.FindChild("Number").GetComponent<CogTextMesh>().SetPreParsedText(CardData.ReleaseSet.ToString());
    }

    /// <summary>
    /// Tints the selection arrow and glow in the faction colour while keeping each sprite's alpha.
    /// Returns false only when either sprite has not yet awoken, so Update tries again next frame;
    /// a card without a SelectedCard container, or with a faction not listed, returns true with
    /// nothing changed.
    /// </summary>
    public bool SetSelectionColorsForFaction()
    {
        // Select glow behind card
        Transform selectedContainer = CogTransform.FindChild("CardContent").FindChild("SelectedCard");
        if (selectedContainer != null)
        {
            tk2dBaseSprite arrow = selectedContainer.FindChild("SelectedArrow").GetComponent<tk2dBaseSprite>();
            tk2dBaseSprite glow = selectedContainer.FindChild("SelectedGlow").GetComponent<tk2dBaseSprite>();

            if (!arrow.Awoken || !glow.Awoken)
            {
                return false;
            }

            switch (CardData.Faction)
            {
                case CogConstants.Faction.Stonehold:
                    arrow.color = new Color(1f, 0.8039216f, 0f, arrow.color.a);
                    glow.color = new Color(1f, 0.8039216f, 0f, glow.color.a);
                    break;
                case CogConstants.Faction.Embercult:
                    arrow.color = new Color(0.6862745f, 0.27450982f, 1f, arrow.color.a);
                    glow.color = new Color(0.6862745f, 0.27450982f, 1f, glow.color.a);
                    break;
                case CogConstants.Faction.Briarwood:
                    arrow.color = new Color(0.50980395f, 0.78431374f, 0f, arrow.color.a);
                    glow.color = new Color(0.50980395f, 0.78431374f, 0f, glow.color.a);
                    break;
            }
        }

        return true;
    }

    /// <summary>
    /// Maps each of the three factions to its cost resource; any other faction gets
    /// ResourceType.None, which SetUpCost shows as the neutral cost.
    /// </summary>
    protected CogConstants.ResourceType GetResourceForFaction(CogConstants.Faction faction)
    {
        switch (faction)
        {
            case CogConstants.Faction.Briarwood:
                return CogConstants.ResourceType.Emerald;
            case CogConstants.Faction.Embercult:
                return CogConstants.ResourceType.Amethyst;
            case CogConstants.Faction.Stonehold:
                return CogConstants.ResourceType.Gold;
            default:
                return CogConstants.ResourceType.None;
        }
    }

    protected override void Update()
    {
        base.Update();

        // Runs once CardData is available and stops after the first success; the flag is never
        // cleared, so a later data change does not recolour.
        if (!_setSelectionColors && CardData != null)
        {
            // Retry until we have been able to set the selection colors.
            if (SetSelectionColorsForFaction())
            {
                _setSelectionColors = true;
            }
        }
    }

    /// <summary>
    /// Slides the label back up only if it was shown; it stays active at the hidden position
    /// afterwards.
    /// </summary>
    public void HideStack()
    {
        if (showingStack)
        {
            stackLabel.TweenLocalPosition(GetTweenParentBehavior(), showingStackPosition, hidingStackPosition, stackSlideDuration);
        }

        showingStack = false;
    }

    /// <summary>
    /// Tweens run on a MonoBehaviour found on the parent when there is a parent, otherwise on this
    /// card itself.
    /// </summary>
    private MonoBehaviour GetTweenParentBehavior()
    {
        if (CogTransform.parent != null)
        {
            return CogTransform.parent.GetComponent<MonoBehaviour>();
        }

        return this;
    }

    private void ShowStack()
    {
        // Activates the label on first use, since Initialize leaves it inactive.
        if (!stackLabel.gameObject.activeSelf)
        {
            stackLabel.gameObject.SetActive(true);
        }

        if (!showingStack)
        {
            stackLabel.TweenLocalPosition(GetTweenParentBehavior(), 
                                        hidingStackPosition, 
                                        showingStackPosition, 
                                        stackSlideDuration);
        }

        showingStack = true;
    }

    /// <summary>
    /// Shows the label only for stacks of more than one: e.g. amount 3 with 5 owned sets the label
    /// from the "of" entry with 3 and 5 and slides it in, while amount 1 or less slides it out. The
    /// owned count is read from the inventory on every call.
    /// </summary>
    public void ShowStackCount(int amount)
    {
        int numberOwned = CogInventoryManager.Instance.GetNumberOwned(CardData.CardID);

        if (amount > 1)
        {
            CogTextMesh countLabel = transform.FindChild("CardContent").FindChild("Bottom").FindChild("Count").FindChild("CountLabel").GetComponent<CogTextMesh>();

            countLabel.SetText("of", amount, numberOwned);
            ShowStack();
        }
        else
        {
            HideStack();
        }
    }

    // Shows the amount of xp granted in the bottom right of the card
    public void SetExpBanner(CogCardFusionController.ExpGranted expGranted)
    {
        // The overlay sprite is chosen by the description string of the enum value, the label gets
        // High, Medium or Low, and the overlay is then made visible.
        tk2dSprite xpGrantedOverlay = CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("ExpGranted").GetComponent<tk2dSprite>();
        CogTextMesh amountLabel = xpGrantedOverlay.transform.FindChild("AmountLabel").GetComponent<CogTextMesh>();

        // set correct sprite
        xpGrantedOverlay.spriteId = xpGrantedOverlay.GetSpriteIdByName(CogUtil.GetDescription(expGranted));
        amountLabel.SetPreParsedText(GetExpDescription(expGranted));

        xpGrantedOverlay.gameObject.SetActive(true);
    }

    private string GetExpDescription(CogCardFusionController.ExpGranted expGranted)
    {
        // Exotic and Rare give High, Uncommon gives Medium, every other value gives Low.
        if (expGranted == CogCardFusionController.ExpGranted.Exotic || expGranted == CogCardFusionController.ExpGranted.Rare)
        {
            return "High";
        }
        else if (expGranted == CogCardFusionController.ExpGranted.Uncommon)
        {
            return "Medium";
        }

        return "Low";
    }

    // CALLBACKS
    protected void OnExpandPressed(CogButton source)
    {
        BuildCard();
    }


    // HELPER METHODS
    public static GameObject BuildCard(CogItemData data, bool scaleIn = true, bool fadeIn = false)
    {
        // Card-data-only entry point; forwards with a null instance.
        return BuildCard(null, data, scaleIn, fadeIn);
    }

    /// <summary>
    /// Uses the instance's CardData when no data is passed; data must be non-null after that or the
    /// switch throws. Unit-style types are built by the unit controller with the instance, while
    /// spells, enhancements and components are built from the id alone. Any other type returns
    /// null.
    /// </summary>
    public static GameObject BuildCard(CogCardInstance instance, CogItemData data = null, bool scaleIn = true, bool fadeIn = false)
    {
        if(instance != null && data == null)
        {
            data = instance.CardData;
        }

        GameObject cardObject = null;

        switch(data.CardType)
        {
            case CogConstants.CardType.Unit:
            case CogConstants.CardType.Hero:
            case CogConstants.CardType.Totem:
            case CogConstants.CardType.Soldier:
            case CogConstants.CardType.Shrine:
                cardObject = CogUnitCardGUIController.BuildCardFromCardInstance(instance, data, scaleIn, fadeIn);
                break;
            case CogConstants.CardType.Spell:
            case CogConstants.CardType.Enhancement:
                cardObject = CogSpellCardGUIController.BuildCard(data.id, scaleIn, fadeIn);
                break;
            case CogConstants.CardType.Component:
                cardObject = CogComponentCardGUIController.BuildCard(data.id, scaleIn, fadeIn);
                break;
        }

        return cardObject;
    }

    /// <summary>
    /// Does nothing here; the spell and component controllers override it to build an enlarged copy
    /// of the card.
    /// </summary>
    public virtual void BuildCard() { }

    public virtual void AnimateIn()
    {
        CogScaleTransformBehavior behavior = CogTransform.FindChild("CardContent").GetComponent<CogScaleTransformBehavior>();
        // Scales only the CardContent child, from zero to _finalScale over scaleInDuration (0.15
        // s).
        behavior.TweenLocalScale(new Vector3(0f, 0f, 1f), _finalScale, scaleInDuration);
    }

    public virtual void FadeIn()
    {
        // Makes everything transparent at once and starts the fade a moment later. Invoke finds
        // DoFade by its name, so renaming DoFade stops the fade.
        CogUtil.SetRecursiveOpacity(gameObject, 0f);
        Invoke("DoFade", 0.01f);
    }

    public virtual void DoFade()
    {
        CogUtil.FadeRecursive(gameObject, 0.2f, 1f, 0f);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Releases each texture path a subclass recorded through the asset controller, then clears
        // and nulls the list so a second pass does nothing. Exceptions are logged rather than
        // thrown out of OnDestroy.
        try
        {
            if (_texturesToCleanUp != null)
            {
                foreach (string cardGuiTexturePath in _texturesToCleanUp)
                {
                    if (CogAssetController.Instance != null)
                        CogAssetController.Instance.CleanUpTexture(cardGuiTexturePath);
                }

                _texturesToCleanUp.Clear();
                _texturesToCleanUp = null;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error while destroying card: " + e.Message);
        }
    }
}
