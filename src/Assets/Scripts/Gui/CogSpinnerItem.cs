/*
 * Runs one tile of a horizontal loot spinner. While spinning, Update moves the tile right by a
 * fixed step each frame, wraps it from _maxX back to _minX, and fades it near the edges of the
 * visible range. Once FinalSpin is set and the tile comes within one step of its final position,
 * it stops. On the next frame it snaps to that position, and only the tile holding a prize pack
 * grows, rises and then shows the outcome. Call SetViewingInfo before spinning, because all the
 * bounds start at zero. Set PrizePack and FinalSpin after StartSpin, because Reset clears both.
 */
using System;
using System.Linq;

using UnityEngine;

using CogNetwork.Shared;
using CogNetwork.CardService;

public class CogSpinnerItem : CogMonoBehaviour, IComparable<CogSpinnerItem>
{
    /// <summary>
    /// Target position the tile snaps to when it stops; Awake seeds it with the tile's starting
    /// local position.
    /// </summary>
    private Vector2 _finalPosition = Vector2.zero;
    public Vector2 FinalPosition
    {
        set
        {
            _finalPosition = value;
        }
    }

    public CogConstants.RewardCrateCategories Category;
    private bool _spinning = false;
    /// <summary>
    /// Also the stopping tolerance: the tile stops once it is within one step of its final x.
    /// </summary>
    private float _speed = 30.0f;    //how many pixels to move per loop
    private float _viewportWidth = 800.0f;

    /// <summary>
    /// Wrap bounds: a tile whose next x reaches _maxX jumps back to _minX.
    /// </summary>
    private float _maxX, _minX;

    /// <summary>
    /// The only key used by CompareTo, so sorted tiles follow their slot order.
    /// </summary>
    public int PositionInSpinner;

    private bool _finalSpin = false;
    public bool FinalSpin
    {
        get { return _finalSpin; }
        set { _finalSpin = value; }
    }
    private bool _setFinalPos = false;

    /// <summary>
    /// Alpha change per frame inside the fade zones; at 0.15, a tile goes from fully opaque to
    /// clear in about 7 frames.
    /// </summary>
    private float _opacityDelta = 0.15f;
    private float _xPositionDiff = 300.0f;

    public CogLootSpinner Spinner;

    /// <summary>
    /// Non-null only on the winning tile; Update and ScaleFinished check it to decide whether to
    /// animate and report a result.
    /// </summary>
    private Pack _prizePack = null;
    public Pack PrizePack
    {
        set { _prizePack = value; }
    }

    private tk2dSprite _mySprite;

    private float _maxVisibleX, _minVisibleX;

    /// <summary>
    /// Records the current local position as the default final position and caches the sprite for
    /// opacity changes.
    /// </summary>
    protected override void Awake()
    {
        base.Start();
        _finalPosition = new Vector2(this.scaleBehavior.localPosition.x, this.scaleBehavior.localPosition.y);
        _mySprite = GetComponent<tk2dSprite>();
    }

    /// <summary>
    /// Resets first, so a new spin drops the previous prize, card preview and final-spin flags.
    /// </summary>
    public void StartSpin()
    {
        this.Reset();
        _spinning = true;
    }

    /// <summary>
    /// Shrinks the tile to 0.6 and lowers it to y = 0, undoing the prize animation from a previous
    /// spin.
    /// </summary>
    private void Reset()
    {
        _prizePack = null;
        _setFinalPos = false;
        this._finalSpin = false;

        this.SetScale(0.6f);
        this.SetYPosition(0.0f);

        // Removes the card preview that OnButtonClicked created during the previous spin.
        if (this.cardObj != null)
        {
            GameObject.DestroyImmediate(this.cardObj);
            this.cardObj = null;
        }

        if (this.Category == CogConstants.RewardCrateCategories.Card
            || this.Category == CogConstants.RewardCrateCategories.Component)
        {
            // A Card or Component tile in the centre slot may have had its alpha cleared by
            // OnButtonClicked, so it is made visible again.
            if (this.scaleBehavior.localPosition.x == 0.0f)
            {
                this.SetOpacity(1.0f);
            }
        }
    }

    protected override void Update()
    {
        if (_spinning)
        {
            float newX = this.scaleBehavior.localPosition.x + _speed;
            // Wrapping: the tile is made invisible so its jump across the strip doesn't show.
            if (newX >= _maxX)
            {
                newX = _minX;
                this.SetOpacity(0.0f);
            }
            // Past the right visible edge, each frame removes another step of alpha; SetOpacity
            // clamps the result at 0.
            if (newX >= _maxVisibleX)
            {
                this.SetOpacity(this._mySprite.color.a - _opacityDelta);
            }
            // Fade-in zone between a left bound and _minVisibleX. With viewport 800, diff 300 and
            // speed 30, the left bound is -400 + 150 + 60 = -190.
            if (newX <= _minVisibleX && newX >= (-1.0f * (_viewportWidth / 2.0f)) + (_xPositionDiff / 2.0f) + 2.0f * _speed)
            {
                this.SetOpacity(this._mySprite.color.a + _opacityDelta);
            }
            this.scaleBehavior.SetLocalPositionX(newX);

            // Absolute distance to the final x. With final 0 and newX -20, diff is 20 ≤ 30, so a
            // final-spin tile stops here.
            float diff = Mathf.Abs(Mathf.Max(newX, this._finalPosition.x) - Mathf.Min(newX, this._finalPosition.x));
            bool previousFrameWasClose = diff <= _speed;
            if (this.FinalSpin && previousFrameWasClose)
            {
                _spinning = false;
                _setFinalPos = true;
            }
        }
        else if (_setFinalPos)
        {
            _setFinalPos = false;
            this.scaleBehavior.SetLocalPositionX(this._finalPosition.x);
            // A tile whose final slot lies outside the visible range is hidden after snapping.
            if (scaleBehavior.localPosition.x > _maxVisibleX || scaleBehavior.localPosition.x < _minVisibleX)
            {
                this.SetOpacity(0.0f);
            }

            if (_prizePack != null)
            {
                // The prize tile scales from its current size to 1 and rises 75 units over 0.5 s;
                // ScaleFinished runs at 0.65 s, after both tweens end.
                StartCoroutine(CogUtil.TweenFloat(new CogUtil.SetFloatMethod(SetScale), scaleBehavior.localScale.x, 1.0f, 0.5f));
                StartCoroutine(CogUtil.TweenFloat(new CogUtil.SetFloatMethod(SetYPosition), scaleBehavior.localPosition.y,
                    scaleBehavior.localPosition.y + 75.0f, 0.5f));
                base.Invoke("ScaleFinished", 0.65f);
            }
        }
    }

    /// <summary>
    /// Uniform scale setter, passed to the tween as its per-step callback.
    /// </summary>
    private void SetScale(float scale)
    {
        this.scaleBehavior.SetLocalScaleX(scale);
        this.scaleBehavior.SetLocalScaleY(scale);
    }

    private void SetYPosition(float y)
    {
        this.scaleBehavior.SetLocalPositionY(y);
    }

    /// <summary>
    /// Stores the wrap and fade bounds and hides a tile that starts outside the visible range.
    /// </summary>
    public void SetViewingInfo(float maxX, float minX, float viewportWidth, float maxVisibleX, float minVisibleX, float xPositionDiff)
    {
        this._maxX = maxX;
        this._minX = minX;
        this._viewportWidth = viewportWidth;
        this._maxVisibleX = maxVisibleX;
        this._minVisibleX = minVisibleX;
        if (scaleBehavior.localPosition.x < _minVisibleX || scaleBehavior.localPosition.x > _maxVisibleX)
        {
            this.SetOpacity(0.0f);
        }
        this._xPositionDiff = xPositionDiff;
    }

    public int CompareTo(CogSpinnerItem item)
    {
        return this.PositionInSpinner.CompareTo(item.PositionInSpinner);
    }

    private GameObject cardObj = null;

    /// <summary>
    /// Swaps the redeeming label for the outcome label on the grandparent. Card and Component tiles
    /// become clickable and defer SpinFinished to OnButtonClicked. The other listed categories
    /// report their result immediately. Any unlisted category only swaps the labels and never calls
    /// SpinFinished.
    /// </summary>
    private void ScaleFinished()
    {
        //only proceed if this is a tile we want to show
        if (_prizePack == null)
        {
            return;
        }
        ((CogTransform.parent.parent).FindChild("RedeemingLabel")).gameObject.SetActive(false);
        ((CogTransform.parent.parent).FindChild("OutcomeLabel")).gameObject.SetActive(true);
        CogTextMesh outcomeLabel = ((CogTransform.parent.parent).FindChild("OutcomeLabel")).GetComponent<CogTextMesh>();

        int quantity = 0;
        switch (Category)
        {
            case CogConstants.RewardCrateCategories.Card:
            case CogConstants.RewardCrateCategories.Component:
                this.gameObject.GetComponent<CogButton>().ButtonPressedEvent += OnButtonClicked;
                this.gameObject.GetComponent<CogButton>().SetEnabled(true);
                outcomeLabel.SetText("endgame.Unwrap", LocalizationSettings.LanguageFiles.Menus);
                break;
            case CogConstants.RewardCrateCategories.EliteToken:
                // Only the first item, currency or attribute entry of the pack is read.
                quantity = _prizePack.items[0].quantity;
                string itemName = CogDataManager.GetCardData(_prizePack.items[0].id).DisplayName;
                outcomeLabel.SetPreParsedText("+" + quantity + " " + itemName);
                this.Spinner.SpinFinished();
                break;
            case CogConstants.RewardCrateCategories.GoldCoins:
                quantity = _prizePack.currencies[0].amount;
                outcomeLabel.SetPreParsedText("+" + quantity + " " + _prizePack.currencies[0].currencyName);
                this.Spinner.SpinFinished();
                break;
            case CogConstants.RewardCrateCategories.Exp:
                quantity = _prizePack.attributes[0].amount;
                int xp = _prizePack.currencies[0].amount;
                outcomeLabel.SetPreParsedText("+" + quantity + " " + _prizePack.attributes[0].name + "\n+" +
                    xp + " " + _prizePack.currencies[0].currencyName);
                this.Spinner.SpinFinished();
                break;
        }
    }

    /// <summary>
    /// Shows the won card. It builds a small preview above the tile and clears the tile sprite's
    /// alpha. It then unsubscribes, so a second click cannot create another card, and reports the
    /// spin as finished.
    /// </summary>
    private void OnButtonClicked(CogButton source)
    {
        if (_prizePack == null || _prizePack.items.Count < 1)
        {
            return;
        }
        CogTextMesh outcomeLabel = ((CogTransform.parent.parent).FindChild("OutcomeLabel")).GetComponent<CogTextMesh>();
        CogItemData data = CogDataManager.GetCardData(_prizePack.items[0].id);
        outcomeLabel.SetPreParsedText(data.DisplayName);

        CogCardGUIController cardController = CreateCard(data);
        CogScaleTransformBehavior scaleBehavior = cardController.GetComponent<CogScaleTransformBehavior>();
        scaleBehavior.scaleWithDevice = false;
        scaleBehavior.Refresh();
        scaleBehavior.SetLocalScale(0.3f);
        scaleBehavior.SetLocalPositionX(0.0f);
        scaleBehavior.SetLocalPositionY(90.0f);

        tk2dSprite cardO = this.GetComponent<tk2dSprite>();
        cardO.color = new Color(cardO.color.r, cardO.color.g, cardO.color.b, 0.0f);

        cardObj = cardController.gameObject;
        this.gameObject.GetComponent<CogButton>().ButtonPressedEvent -= OnButtonClicked;
        this.Spinner.SpinFinished();
    }

    /// <summary>
    /// Picks the prefab by card type. Soldier and Totem use the small hero card, Component uses the
    /// component card, and any other type uses the spell card. The "Blocker" child is removed if
    /// present, and the card is parented beside this tile.
    /// </summary>
    private CogCardGUIController CreateCard(CogItemData data)
    {
        print("[dev] creating new card");
        string cardTypeName = string.Empty;
        if (data.CardType == CogConstants.CardType.Soldier || data.CardType == CogConstants.CardType.Totem)
        {
            cardTypeName = "Gui/HeroCardSmall";
        }
        else if (data.CardType == CogConstants.CardType.Component)
        {
            cardTypeName = "Gui/ComponentCard";
        }
        else
        {
            cardTypeName = "Gui/SpellCard";
        }
        GameObject cardObj = (GameObject)Instantiate(Resources.Load(cardTypeName));
        CogCardGUIController cardController = cardObj.GetComponent<CogCardGUIController>();
        CogCardInstance card = new CogCardInstance(data.id, -1, CogCardInstance.CardState.InDeck, 0, 1);
        cardController.CardInstance = card;
        cardController.Initialize(data, false);

        Transform blocker = cardObj.transform.FindChild("Blocker");
        if (blocker != null)
        {
            GameObject.DestroyImmediate(blocker.gameObject);
        }

        cardObj.GetComponent<CogScaleTransformBehavior>().SetGuiPosition(Vector2.zero);
        cardObj.GetComponent<CogScaleTransformBehavior>().SetParent(CogTransform.parent);

        return cardController;
    }

    /// <summary>
    /// Fetches the sprite if it isn't cached yet, then clamps alpha to the range 0–1. For example,
    /// 1.05 becomes 1 and -0.1 becomes 0.
    /// </summary>
    private void SetOpacity(float a)
    {
        if (this._mySprite == null)
        {
            this._mySprite = GetComponent<tk2dSprite>();
        }
        Color c = this._mySprite.color;
        c.a = a;
        if (a > 1.0f)
        {
            c.a = 1.0f;
        }
        else if (a < 0)
        {
            c.a = 0f;
        }
        this._mySprite.color = c;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }
}
