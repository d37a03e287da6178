/*
 * Builds a unit, totem or hero card on screen from CogUnitData, with an optional live
 * CogUnitController (unit) or CardInstance. When unit is set, stats, abilities and equipment come
 * from it instead of from the card data. Initialize stores the data and runs a fixed chain of
 * setup steps. Each step finds children of "CardContent" by name and sets text, sprites or
 * visibility. The picture is either static art or a pooled bone animation that coroutines on
 * CogAssetController load. The animation is then scaled, clipped to the card's screen rectangle on
 * each OnGUI, and returned to the pool in OnDestroy. Experience bars, upgrade timers and level-up
 * effects read CardInstance. The static builders create the "Gui/HeroCard" prefab and initialize
 * it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SmoothMoves;

public class CogUnitCardGUIController : CogCardGUIController
{
    /// <summary>
    /// Shared level cap with several uses. Levels above it switch to the elite level display.
    /// Experience is hidden at exactly MaxLevel + 1. AnimateExpBar runs only below it.
    /// SetResourcesBar also uses it as the slot count (Resource1 to Resource10).
    /// </summary>
    private const int MaxLevel = 10;

    /// <summary>
    /// Set in Initialize by a cast, so data that is not CogUnitData throws InvalidCastException
    /// there.
    /// </summary>
    protected CogUnitData cardData;
    /// <summary>
    /// Set only by SetUnitAtlas. While null, SetBoneAnimationScale does nothing, so a scale tween
    /// that starts before the animation loads has no effect.
    /// </summary>
    private Transform _boneAnimationTransform;
    /// <summary>
    /// Pooled animation instance; its renderer stays hidden until Show runs. OnDestroy hands it
    /// back to the pool.
    /// </summary>
    private BoneAnimation _boneAnimation = null;
    /// <summary>
    /// Scale behavior on the AnimationParent node; SetBoneAnimationScale writes the combined scale
    /// into it.
    /// </summary>
    private CogScaleTransformBehavior _boneAnimationParentScaleBehavior;
    /// <summary>
    /// Pool key for the animation, chosen by movement type. OnDestroy needs the same key to return
    /// the object.
    /// </summary>
    private string _animationPrefabName;
    /// <summary>
    /// Cached only when the live unit has an enhancement ability. Update then keeps it active.
    /// </summary>
    private GameObject _equipmentInfo;
    private GameObject _equipmentIcon;
    /// <summary>
    /// Base scale of AnimationParent, captured before the animation is created. Every card-scale
    /// factor is multiplied onto it.
    /// </summary>
    private Vector3 _animationTransformScale;
    /// <summary>
    /// Bounds of the freshly added CardBlocker collider from the last GetClip call.
    /// </summary>
    private Bounds bounds;

    /// <summary>
    /// Pause after each attack before PlayAttack schedules itself again.
    /// </summary>
    public float secondsBetweenAttackAnimation = 5.0f;

    /// <summary>
    /// Live unit from Initialize(CogUnitController). While null, stats and abilities come from
    /// cardData and the equipment panel is hidden.
    /// </summary>
    private CogUnitController unit;

    public override CogItemData CardData
    {
        get { return cardData; }
    }

    protected override void Start()
    {
        base.Start(); 
        // Reapplies the bone animation scale whenever a "cogScreenResized" notification is sent.
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogScreenResized", new CogNotificationController.RespondingFunc(OnScreenResized));       
    }

    public override void Initialize(CogItemData data, bool animate = false)
    {
        // Assigned before base.Initialize, so cardData is already set for anything that runs
        // inside it.
        cardData = (CogUnitData)data;
        base.Initialize(data, animate);

        //Order needs to stay as is
        SetUpCommon();
        // SetUpCommon already filled the name, level, type and abilities. The remaining steps fill
        // experience, picture, borders, stats, cost, hero resources, release data and equipment.
        SetExperience();
        SetUnitImage(animate);
        SetFactionImages();
        SetAttributes();
        SetUpCost();
        SetResourcesBar();
        SetReleaseSetAndRarity();
        SetEquipment();
    }

    protected override void SetFactionImages() {
        // Faction None maps to "neutral"; any other faction uses its lower-case enum name. Both
        // border sprite names share the prefix "cog_<faction>_card_border_".
        string faction = cardData.Faction == CogConstants.Faction.None ? "neutral" : cardData.Faction.ToString().ToLower();
        string borderTexture = "cog_" + faction + "_card_border_";
        
        Transform cardContent = CogTransform.FindChild("CardContent");
        tk2dSprite sprite = cardContent.FindChild("UnitName").FindChild("Background").GetComponent<tk2dSprite>();
        // The header sprite goes on the name background and the "lower" sprite on the bottom
        // background.
        sprite.spriteId = sprite.GetSpriteIdByName(borderTexture + "header");
        sprite = cardContent.FindChild("Bottom").FindChild("Background").GetComponent<tk2dSprite>();
        sprite.spriteId = sprite.GetSpriteIdByName(borderTexture + "lower");
    }

    protected override void SetUpCost() {
        // The base class fills the cost first; for heroes the lines below then hide the result.
        base.SetUpCost();

        // Hide backgrounds since they're on the unit.
        if(cardData.CardType == CogConstants.CardType.Hero) {
            // Both the labels and the backgrounds of Cost1 and Cost2 are switched off, so a hero
            // card shows no cost at all.
            GameObject costObj = CogTransform.FindChild("CardContent").FindChild("Cost").FindChild("Cost1").FindChild("Cost1Label").gameObject;
            costObj.SetActive(false);
            costObj = CogTransform.FindChild("CardContent").FindChild("Cost").FindChild("Cost2").FindChild("Cost2Label").gameObject;
            costObj.SetActive(false);
            costObj = CogTransform.FindChild("CardContent").FindChild("Cost").FindChild("Cost1").FindChild("CostBg").gameObject;
            costObj.SetActive(false);
            costObj = CogTransform.FindChild("CardContent").FindChild("Cost").FindChild("Cost2").FindChild("CostBg").gameObject;
            costObj.SetActive(false);
        }
    }

    private void SetUpCommon()
    {
        Transform cardContent = this.CogTransform.FindChild("CardContent");

        CogTextMesh nameTextMesh = cardContent.FindChild("UnitName").FindChild("NameLabel").GetComponent<CogTextMesh>();
        if (cardData == null)
            Debug.LogWarning("null card data in UnitCardGUIController");
        nameTextMesh.SetPreParsedText(cardData.DisplayName.ToString());

        CogTextMesh shadowTextMesh = cardContent.FindChild("UnitName").FindChild("NameLabelShadow").GetComponent<CogTextMesh>();
        
        shadowTextMesh.SetPreParsedText(cardData.DisplayName.ToString());

        // Source order for the level: heroes use the player's level, then the live unit's, then
        // the card instance's, else 1.
        int cardLevel = 1;
        if (cardData.CardType == CogConstants.CardType.Hero) {
            cardLevel = CogNetwork.CogSession.GetPlayer().PlayerLevel;
        } else if (unit != null) {
            cardLevel = unit.CardLevel;
        } else if (CardInstance != null) {
            cardLevel = CardInstance.CardLevel;
        }

        // Example: level 11 hides CardLevel and shows CardLevelElite without writing the label.
        // Level 10 writes "10" into CardLevelLabel.
        if (cardLevel > MaxLevel) {

            GameObject normalLevelParent = CogTransform.FindChild("CardContent").FindChild("CardLevel").gameObject;
            GameObject eliteLevelParent = CogTransform.FindChild("CardContent").FindChild("CardLevelElite").gameObject;
            normalLevelParent.SetActive(false);
            eliteLevelParent.SetActive(true);
        } else {
            CogTextMesh levelTextMesh = cardContent.FindChild("CardLevel").FindChild("CardLevelLabel").GetComponent<CogTextMesh>();
            levelTextMesh.SetPreParsedText(cardLevel.ToString());
        }
        
        CogTextMesh typeTextMesh = cardContent.FindChild("CardType").GetComponent<CogTextMesh>();
        
        // Heroes show "HERO"; other cards show their race name in upper case.
        typeTextMesh.SetPreParsedText(cardData.CardType == CogConstants.CardType.Hero ? "HERO" : cardData.Race.ToString().ToUpper());

        // Abilities are filled as part of the common setup, before experience and the picture.
        SetAbilities();
    }

    private void SetExperience() {
        GameObject experienceParent = this.CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("Experience").gameObject;

        // The experience panel is hidden in four cases: the card is bound to a live unit, it has
        // no instance, it has zero total experience, or its level is exactly MaxLevel + 1.
        if(unit != null || CardInstance == null || CardInstance.TotalExp == 0 || CardInstance.CardLevel == (MaxLevel + 1)) {
            experienceParent.SetActive(false);
            return;
        }

        // While upgrading, only the countdown shows. FinishUpgrade is its callback and refreshes
        // the card when the timer ends.
        if (CardInstance.Upgrading) {

            experienceParent.transform.FindChild("Timer").gameObject.SetActive(true);
            experienceParent.transform.FindChild("Bar").gameObject.SetActive(false);
            experienceParent.transform.FindChild("ExpLabel").gameObject.SetActive(false);
            experienceParent.transform.FindChild("NextLevel").gameObject.SetActive(false);

            CogCountdownTimerController countdown = experienceParent.transform.FindChild("Timer").GetComponent<CogCountdownTimerController>();
            countdown.EndTimeMilis = CardInstance.UpgradeEndTime;
            countdown.TimerFinished = new CogCountdownTimerController.TimerFinishedDelegate(FinishUpgrade);
        } else {

            experienceParent.transform.FindChild("Timer").gameObject.SetActive(false);

            // Progress within the current level. Example: if reaching the level needs 100, the
            // next level is 50 more, and TotalExp is 125, then exp is 25 and barProgress is 0.5.
            float exp = CardInstance.TotalExp - CogUtil.GetExpNeededForLevel(CardInstance.CardLevel);
            float barProgress = exp / CogUtil.GetExpToNextCardLevel(CardInstance.CardLevel);

            experienceParent.transform.FindChild("Bar").gameObject.SetActive(true);
            // The fill is capped at 1 so extra experience never overfills the bar. There is no
            // lower clamp.
            experienceParent.transform.FindChild("Bar").FindChild("Filled").GetComponent<tk2dClippedSpriteSample>().clipTopRight = new Vector2(Mathf.Min(barProgress, 1f), 1f);
            experienceParent.transform.FindChild("ExpLabel").gameObject.SetActive(true);
            experienceParent.transform.FindChild("NextLevel").gameObject.SetActive(true);

            experienceParent.transform.FindChild("NextLevel").GetComponent<CogTextMesh>().SetPreParsedText((CardInstance.CardLevel + 1).ToString());
        }
    }

    /// <summary>
    /// Runs when the upgrade timer finishes or from LevelUp. It writes the instance's level into
    /// the label and broadcasts "cogCardUpgradeComplete". It then reruns SetExperience and
    /// SetAttributes so the timer or bar and the levelled stats match the new level.
    /// </summary>
    private void FinishUpgrade() {
        if(CardInstance != null) {
            CogTextMesh levelTextMesh = this.CogTransform.FindChild("CardContent").FindChild("CardLevel").FindChild("CardLevelLabel").GetComponent<CogTextMesh>();
            levelTextMesh.SetPreParsedText(CardInstance.CardLevel.ToString());

            CogNotificationController.Instance.SendNotification("cogCardUpgradeComplete");

            SetExperience();
            SetAttributes();
        }
    }

    /// <summary>
    /// startExp and endExp are total experience values. Both are turned into fractions of the
    /// current level's range before the bar is tweened.
    /// </summary>
    public void AnimateExpBar(int startExp, int endExp, bool levelUp) {
        if (CardInstance != null && CardInstance.CardLevel < MaxLevel) {
            GameObject experienceParent = this.CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("Experience").gameObject;

            experienceParent.SetActive(true);
            experienceParent.transform.FindChild("Timer").gameObject.SetActive(false);

            float startExpProgress = startExp - CogUtil.GetExpNeededForLevel(CardInstance.CardLevel);
            // The end value is capped at the level's span, so the bar stops at full. Example:
            // needed 100, span 50, startExp 110, endExp 200. Start progress is 10, giving 0.2; end
            // progress is min(100, 50) = 50, giving 1.0.
            float endExpProgress = Mathf.Min(endExp - CogUtil.GetExpNeededForLevel(CardInstance.CardLevel), CogUtil.GetExpToNextCardLevel(CardInstance.CardLevel));
            float barProgressStart = startExpProgress / CogUtil.GetExpToNextCardLevel(CardInstance.CardLevel);
            float barProgressEnd = endExpProgress / CogUtil.GetExpToNextCardLevel(CardInstance.CardLevel);

            experienceParent.transform.FindChild("Bar").FindChild("Filled").GetComponent<tk2dClippedSpriteSample>().clipTopRight = new Vector2(Mathf.Min(barProgressStart, 1f), 1f);
            // The tween drives SetExpScale from the start fraction to the end fraction.
            StartCoroutine(CogUtil.TweenFloat(SetExpScale, barProgressStart, barProgressEnd, 1, 0));

            //Level Up Effect + Sound
            if (levelUp) {
                // Called by name after 1.1 seconds, so renaming LevelUp breaks this call.
                Invoke("LevelUp", 1.1f);
            }

            CogUtil.ApplyEffectToGUI("Effects/Card_Exp_Gained", this.gameObject);
        }
    }

    /// <summary>
    /// Plays the level-up effect and sound, then reuses FinishUpgrade to refresh the level label,
    /// experience and stats.
    /// </summary>
    private void LevelUp() {
        CogUtil.ApplyEffectToGUI("Effects/Card_Level_Up", this.gameObject);
        CogSoundController.PlaySound(CogSoundController.Instance.cardOpenRare);
        FinishUpgrade();
    }

    /// <summary>
    /// Callback for the experience tween. It writes the value straight into the fill's clip width
    /// without clamping.
    /// </summary>
    public void SetExpScale(float scale) {
        GameObject experienceParent = this.CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("Experience").gameObject;
        experienceParent.transform.FindChild("Bar").FindChild("Filled").GetComponent<tk2dClippedSpriteSample>().clipTopRight = new Vector2(scale, 1f);
    }

    /// <summary>
    /// Heroes get static hero art. Other cards get a faction background plus either a static deck
    /// icon or an animated bone model.
    /// </summary>
    private void SetUnitImage(bool animate) {
        Transform soldierContent = CogTransform.FindChild("CardContent").FindChild("ImageContent").FindChild("SoldierContent");

        if (cardData.CardType == CogConstants.CardType.Hero) {
            soldierContent.gameObject.SetActive(false);

            tk2dSprite heroSprite = CogTransform.FindChild("CardContent").FindChild("ImageContent").FindChild("HeroImage").GetComponent<tk2dSprite>();
            // Path is "hero_art/<faction>/<CardID>". A fixed hero art collection is loaded if this
            // one is missing.
            string heroTexturePath = "hero_art/" + CardData.Faction.ToString().ToLower() + "/" + CardData.CardID;

            tk2dSpriteCollectionData collectionData = CogAssetController.Instance.LoadTexture(heroTexturePath);
            if (collectionData == null)
            {
                collectionData = CogAssetController.Instance.LoadTexture("hero_art/stonehold/daggan_hammerhold");
            }
            // Listed in _texturesToCleanUp so the loaded texture can be released with the card.
            _texturesToCleanUp.Add(heroTexturePath);
            
            heroSprite.SwitchCollectionAndSprite(collectionData, 0);
            // The sprite inside the collection is picked by CardID.
            heroSprite.spriteId = heroSprite.GetSpriteIdByName(cardData.CardID);

        }
        else {
            CogTransform.FindChild("CardContent").FindChild("ImageContent").FindChild("HeroImage").gameObject.SetActive(false);

            tk2dSprite background = soldierContent.FindChild("Background").GetComponent<tk2dSprite>();
            string faction = cardData.Faction.ToString().ToLower();
            // Same None-to-"neutral" mapping as the border sprites.
            if(faction == "none") {
                faction = "neutral";
            }
            background.spriteId = background.GetSpriteIdByName(faction);

            // Totems and non-animated cards always use the static icon, so only animated non-totem
            // units get a bone animation. The coroutines run on CogAssetController, so
            // deactivating this card's GameObject does not stop them.
            if(!animate || CardData.CardType == CogConstants.CardType.Totem) {
                CogAssetController.Instance.StartCoroutine(SetCardAsset(animate));

            } else {

                soldierContent.FindChild("SoldierImage").gameObject.SetActive(false);

                // Captured now because SetBoneAnimationScale multiplies every later scale onto
                // this base value.
                _animationTransformScale = soldierContent.FindChild("AnimationParent").GetComponent<CogScaleTransformBehavior>().GetLocalScale();

                CogAssetController.Instance.StartCoroutine(SetUnitAtlas());
            }
        }
    }

    /// <summary>
    /// Registers the card's assets, builds the icon path, waits until the icon is ready or loading
    /// has stopped, then swaps the SoldierImage sprite to it.
    /// </summary>
    private IEnumerator SetCardAsset(bool useLargeArt = false) {

        if(CardData.CardType == CogConstants.CardType.Totem) {
            CogAssetController.Instance.RegisterAssetsForTotemCard(CardData.id);
        } else {
            CogAssetController.Instance.RegisterAssetsForUnitCard(CardData.id);
        }

        string texturePath = string.Empty;
        if(CardData.CardType == CogConstants.CardType.Totem) {
            // Only totems can use large art. Example: a large totem icon is
            // "deck_icons_large/totem_deck_icons/<faction>/<CardID>"; units always use
            // "deck_icons/unit_deck_icons/<faction>/<CardID>".
            texturePath += useLargeArt ? "deck_icons_large/totem_deck_icons/" : "deck_icons/totem_deck_icons/";
        } else {
            texturePath += "deck_icons/unit_deck_icons/";
        }

        texturePath += CardData.Faction.ToString().ToLower() + "/" + CardData.CardID;

        // Waits one frame at a time. It stops when the icon is available or when no assets are
        // loading any more.
        while(CogAssetController.Instance.AssetsBeingLoaded > 0 && !CogAssetController.Instance.HasDeckIcon(texturePath, useLargeArt)) {
            yield return 1;
        }

        tk2dSpriteCollectionData collectionData = CogAssetController.Instance.LoadDeckIconSpriteFromAssetBundle(texturePath, CardData.CardType == CogConstants.CardType.Totem && useLargeArt);
		// If the icon cannot be loaded, the placeholder is used, and the placeholder path is the
		// one recorded for cleanup.
		if(collectionData == null) {
			texturePath = "deck_icons/unit_deck_icons/placeholder";
			collectionData = CogAssetController.Instance.LoadTexture(texturePath);
		}
        _texturesToCleanUp.Add(texturePath);

        tk2dSprite sprite = CogTransform.FindChild("CardContent").FindChild("ImageContent").FindChild("SoldierContent").FindChild("SoldierImage").GetComponent<tk2dSprite>();
        sprite.SwitchCollectionAndSprite(collectionData, 0);
    }

    /// <summary>
    /// Loads, pools and attaches the unit's bone animation. It hides the bone animation until Show
    /// and PlayIdleAnimation run a moment later.
    /// </summary>
    private IEnumerator SetUnitAtlas() {

        if (!CogAssetController.UseAssetBundles) {
            // Without asset bundles, the card waits until its scale-in has finished, plus 0.1
            // seconds.
            yield return new WaitForSeconds(scaleInDuration + .1f);
        }

        Transform soldierContent = CogTransform.FindChild("CardContent").FindChild("ImageContent").FindChild("SoldierContent");

        CogUnitAnimationData animationData = CogDataManager.GetUnitAnimationData(cardData.AnimationName);
        // Flying units use the flying card prefab. The same name is later used to fetch from and
        // return to the pool.
        _animationPrefabName = cardData.MovementType == CogConstants.MovementType.Fly ? animationData.CardFlyingAnimationPrefabName : animationData.CardAnimationPrefabName;

        if (CogAssetController.UseAssetBundles) {
            CogAssetController.Instance.RegisterAssetsForUnit(cardData.id);

            yield return new WaitForSeconds(.2f);

            // Keeps waiting while anything is still loading or while the unit's display assets are
            // missing.
            while (CogAssetController.Instance.AssetsBeingLoaded > 0 || !CogAssetController.Instance.HasAssetsToDisplayUnitCard(cardData.id)) {
                yield return 1;
            }
        }

        List<long> unitIds = new List<long>();
        unitIds.Add(cardData.id);

        CogAssetController.Instance.CreatePooledUnitAnimations(unitIds, 1, true);

        // Creating the pooled animations can start more loads, so the coroutine waits again before
        // taking one from the pool.
        while (CogAssetController.Instance.AssetsBeingLoaded > 0) {
            yield return 1;
        }

        // do animation
        GameObject animationGameObject = CogAssetController.Instance.GetAnimationFromPool(_animationPrefabName);

        if (animationGameObject == null) {
            Debug.LogError("Failed to load animation " + _animationPrefabName + " [Units/Prefabs/" + _animationPrefabName + "]");
        }

        _boneAnimation = animationGameObject.GetComponent<BoneAnimation>();
        // The renderer stays off until Show, so the unscaled, unparented model never flashes on
        // screen.
        _boneAnimation.GetComponent<SkinnedMeshRenderer>().enabled = false; //hide it till we need it

        // Moves the model to the GUI display layer so it renders with the card.
        CogUtil.ChangeDisplayLayer(animationGameObject.transform, CogConstants.DisplayLayers.GUI);

        // Parented under AnimationParent and centred there, so its scale behavior controls the
        // model's size.
        animationGameObject.transform.parent = soldierContent.FindChild("AnimationParent");

        _boneAnimationTransform = animationGameObject.transform;
        _boneAnimationParentScaleBehavior = animationGameObject.transform.parent.GetComponent<CogScaleTransformBehavior>();

        animationGameObject.transform.localPosition = Vector3.zero;

        // Applies the animation data's card scale at once. Cards that already ran the AnimateIn
        // tween before this point get their scale here.
        SetBoneAnimationScale(animationData.CardScale);

        CogAssetController.Instance.SetAnimationAtlases(_boneAnimation, animationData, cardData);

        // The "amulet" bone is always hidden on cards.
        _boneAnimation.HideBone("amulet", true);

        if (cardData.ShowWings) {
            Object wingObject = null;
            if (!string.IsNullOrEmpty(cardData.WingEffect)) {
                // A custom wing effect is used if the card names one; otherwise the default
                // "Effects/Wings" resource.
                wingObject = CogAssetController.LoadResource(cardData.WingEffect);
            } else {
                wingObject = CogAssetController.LoadResource("Effects/Wings");
            }

            GameObject effectObject = (GameObject)GameObject.Instantiate(wingObject);

            CogWingsController wings = effectObject.GetComponent<CogWingsController>();

            if (wings != null) {
                wings.SetAnimation(_boneAnimation.transform, cardData);
            }

            // Each CogPrefabBehavior on the effect is parented to the bone animation and bound to
            // it on the GUI layer.
            CogPrefabBehavior[] prefabehaviors = effectObject.GetComponents<CogPrefabBehavior>();

            if (prefabehaviors != null) {
                foreach (CogPrefabBehavior prefabBehavior in prefabehaviors) {
                    prefabBehavior.CogTransform.parent = _boneAnimation.transform;
                    prefabBehavior.SetBoneAnimation(_boneAnimation, CogConstants.DisplayLayers.GUI);		
                }
            }
        }

        if (cardData.MovementType == CogConstants.MovementType.Fly) {
            // Flying units have their AnimationParent moved down by 100 units.
            soldierContent.FindChild("AnimationParent").GetComponent<CogScaleTransformBehavior>().AddToLocalPosition(new Vector3(0, -100, 0));
        }

        // Both are called by name after 0.01 seconds, so renaming Show or PlayIdleAnimation breaks
        // these calls.
        Invoke("Show", .01f);
        Invoke("PlayIdleAnimation", .01f);
    }

    #region Shader Clip

    /// <summary>
    /// Runs on every OnGUI event. It passes the screen size and the card's screen rectangle to each
    /// material of the animation, so the shader can clip the model to the card. It does nothing
    /// before the animation exists or while in game.
    /// </summary>
    private void SetClip() {
        if (_boneAnimation == null) {
            return;
        }

        if(CogUtil.IsInGame()) {
            return;
        }

        Vector4 clipRect = GetClip();
        
        GameObject animationObj = _boneAnimation.gameObject;
        foreach(Material mat in animationObj.renderer.materials) {
            mat.SetFloat("_screenWidth", (float)Screen.width);
            mat.SetFloat("_screenHeight", (float)Screen.height);
            mat.SetFloat("_clipX", clipRect.x);
            mat.SetFloat("_clipY", clipRect.y);
            mat.SetFloat("_clipW", clipRect.z);
            mat.SetFloat("_clipH", clipRect.w);
        }
    }

    /// <summary>
    /// Returns the card's screen rectangle as (x, y, width, height) in pixels, built from the
    /// CardBlocker collider.
    /// </summary>
    private Vector4 GetClip() {
        Vector4 clipRect = new Vector4();

        BoxCollider blocker = CogTransform.FindChild("CardContent").FindChild("CardBlocker").GetComponent<BoxCollider>();
        // The old collider is removed at once, and a new one is added whose bounds are read below.
        DestroyImmediate(blocker);

        blocker = CogTransform.FindChild("CardContent").FindChild("CardBlocker").gameObject.AddComponent<BoxCollider>();

        bounds = blocker.bounds;
        // The corners, with z set to 0, are projected through the main camera.
        Vector3 minScreenPos = Camera.main.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.min.y, 0f));
        Vector3 maxScreenPos = Camera.main.WorldToScreenPoint(new Vector3(bounds.max.x, bounds.max.y, 0f));
        
        // x and y are rounded; width and height are not. Example: min (100.4, 50.6) and max
        // (300.4, 250.6) give (100, 51, 200, 200).
        clipRect.x = Mathf.Round(minScreenPos.x);
        clipRect.y = Mathf.Round(minScreenPos.y);
        clipRect.z = maxScreenPos.x - minScreenPos.x;
        clipRect.w = maxScreenPos.y - minScreenPos.y;
        return clipRect;
    }
    
    public void OnGUI() {
        SetClip();
    }

    #endregion

    /// <summary>
    /// Turns the bone animation's renderer on and sets the opacity of the whole card to 1.
    /// </summary>
    private void Show() {
        _boneAnimation.GetComponent<SkinnedMeshRenderer>().enabled = true;
        CogUtil.SetRecursiveOpacity(gameObject, 1);
    }

    /// <summary>
    /// Plays "deploy land", then queues the idle or flying loop.
    /// </summary>
    private void AnimateSequence()
    {
        _boneAnimation.Play("deploy land");
        _boneAnimation.PlayQueued(cardData.MovementType == CogConstants.MovementType.Fly ? "flying" : "idle 1");
    }

    private void PlayIdleAnimation()
    {
        // Flying units idle with "flying"; all others with "idle 1".
        string idleAnimation = cardData.MovementType == CogConstants.MovementType.Fly ? "flying" : "idle 1";
        _boneAnimation.Play(idleAnimation);
    }

    /// <summary>
    /// Plays the attack, queues the idle loop, then schedules itself again. Example: with the
    /// default 5 seconds and a 1.2-second attack, the next attack starts 6.2 seconds later.
    /// </summary>
    private void PlayAttack()
    {
        _boneAnimation.Play(GetAttackAnimationName());
        _boneAnimation.PlayQueued(cardData.MovementType == CogConstants.MovementType.Fly ? "flying" : "idle 1");
        float attackTime = CogUtil.GetAnimationLength(_boneAnimation, GetAttackAnimationName());
        Invoke("PlayAttack", secondsBetweenAttackAnimation + attackTime);
    }

    /// <summary>
    /// Returns "attack" for WeaponType None; otherwise "attack " plus the weapon name in lower
    /// case.
    /// </summary>
    private string GetAttackAnimationName()
    {
        string attackAnimation = "attack";
        if (cardData.WeaponType != CogConstants.WeaponType.None)        
            attackAnimation += " " + cardData.WeaponType.ToString().ToLower();

        return attackAnimation;
    }

    /// <summary>
    /// Fills the five stat labels and the movement and damage icons. Without a live unit, stats are
    /// levelled from cardData at the instance's level, or 1. With a unit, they are the unit's
    /// current attributes. damageType always comes from cardData.
    /// </summary>
    private void SetAttributes()
    {

        // Walk is the default. It is replaced by cardData's movement type or the unit's current
        // one.
        CogConstants.MovementType movement = CogConstants.MovementType.Walk;
        CogConstants.DamageType damageType = cardData.DamageType;

        if (unit == null) {

            int level = 1;
            if (CardInstance != null)
            {
                level = CardInstance.CardLevel;
            }

            CogTextMesh attackTextMesh = CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("Attack").FindChild("AttackLabel").GetComponent<CogTextMesh>();
            attackTextMesh.SetPreParsedText(CogUtil.GetLeveledStat(level, CogConstants.UnitAttribute.Damage, cardData).ToString());

            CogTextMesh defenseTextMesh = CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("Defense").FindChild("DefenseLabel").GetComponent<CogTextMesh>();
            defenseTextMesh.SetPreParsedText(CogUtil.GetLeveledStat(level, CogConstants.UnitAttribute.Defense, cardData).ToString());

            CogTextMesh hpTextMesh = CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("HP").FindChild("HPLabel").GetComponent<CogTextMesh>();
            hpTextMesh.SetPreParsedText(CogUtil.GetLeveledStat(level, CogConstants.UnitAttribute.MaximumHitPoints, cardData).ToString());

            CogTextMesh movementTextMesh = CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("Movement").FindChild("MovementLabel").GetComponent<CogTextMesh>();
            movementTextMesh.SetPreParsedText(CogUtil.GetLeveledStat(level, CogConstants.UnitAttribute.Move, cardData).ToString());

            CogTextMesh rangeTextMesh = CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("Range").FindChild("RangeLabel").GetComponent<CogTextMesh>();
            rangeTextMesh.SetPreParsedText(CogUtil.GetLeveledStat(level, CogConstants.UnitAttribute.Range, cardData).ToString());
            
            movement = cardData.MovementType;
        } else {
            CogTextMesh attackTextMesh = CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("Attack").FindChild("AttackLabel").GetComponent<CogTextMesh>();
            attackTextMesh.SetPreParsedText(this.unit.GetAttribute(CogConstants.UnitAttribute.Damage).ToString());
            
            CogTextMesh defenseTextMesh = CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("Defense").FindChild("DefenseLabel").GetComponent<CogTextMesh>();
            defenseTextMesh.SetPreParsedText(this.unit.GetAttribute(CogConstants.UnitAttribute.Defense).ToString());
            
            CogTextMesh hpTextMesh = CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("HP").FindChild("HPLabel").GetComponent<CogTextMesh>();
            hpTextMesh.SetPreParsedText(this.unit.GetAttribute(CogConstants.UnitAttribute.MaximumHitPoints).ToString());

            CogTextMesh movementTextMesh = CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("Movement").FindChild("MovementLabel").GetComponent<CogTextMesh>();
            movementTextMesh.SetPreParsedText(this.unit.GetAttribute(CogConstants.UnitAttribute.Move).ToString());

            CogTextMesh rangeTextMesh = CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("Range").FindChild("RangeLabel").GetComponent<CogTextMesh>();
            rangeTextMesh.SetPreParsedText(this.unit.GetAttribute(CogConstants.UnitAttribute.Range).ToString());

            movement = this.unit.CurrentMovementType;
        }

        // All special icons are hidden first, so at most one movement icon and one damage icon end
        // up visible. Walk and other damage types show none.
        CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("AttackMagic").gameObject.SetActive(false);
        CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("AttackFire").gameObject.SetActive(false);
        CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("MovementJump").gameObject.SetActive(false);
        CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("MovementFly").gameObject.SetActive(false);
        CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("MovementTeleport").gameObject.SetActive(false);

        switch (movement) {
            case CogConstants.MovementType.Fly:
                CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("MovementFly").gameObject.SetActive(true);
            break;
            case CogConstants.MovementType.Jump:
                CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("MovementJump").gameObject.SetActive(true);
            break;
            case CogConstants.MovementType.Teleport:
                CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("MovementTeleport").gameObject.SetActive(true);
            break;
        }
        
     
        switch (damageType) {
            case CogConstants.DamageType.Fire:
                CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("AttackFire").gameObject.SetActive(true);
            break;
            case CogConstants.DamageType.Magic:
                CogTransform.FindChild("CardContent").FindChild("Attributes").FindChild("AttackMagic").gameObject.SetActive(true);
            break;
        }
    }

    void SetAbilities()
    {

        // Activated abilities are inserted at the front and passive ones appended, so activated
        // ones take the lowest indices.
        List<CogAbilityData> abilities = new List<CogAbilityData>(2);
        Transform[] abilityParents = new Transform[2];
        abilityParents[0] = CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("PassiveAbility1");
        abilityParents[1] = CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("PassiveAbility2");

        Transform activatedParent = CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("ActivatedAbility1");

        // Falls back to the Ability1 and Ability2 layout when the PassiveAbility nodes are
        // missing. In that layout, the activated slot is the same object as the first ability
        // slot.
        if(abilityParents[0] == null) {
            abilityParents[0] = CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("Ability1");
            abilityParents[1] = CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("Ability2");
            activatedParent = abilityParents[0];
        }

        if (unit == null)
        {
        
            // get abilities from unit data.
            foreach (string abilityID in cardData.Abilities)
            {
                // Empty IDs and the literal "None" are skipped. IDs with no ability data log a
                // warning and are skipped.
                if (abilityID.Length > 0 && abilityID != "None")
                {
                    CogAbilityData abilityData = CogDataManager.GetAbilityData(abilityID);
                    if (abilityData != null)
                    {
                        if(abilityData.IsActivated) {
                            abilities.Insert(0, abilityData);
                        } else {
                            abilities.Add(abilityData);
                        }
                    }
                    else
                    {
                        Debug.LogWarning("couldn't find ability '" + abilityID + "'");
                    }
                }
            }
        } else {
            // For a live unit, entries without a CogAbility, enhancement abilities and hidden
            // abilities are left off the card.
            foreach (GameObject okay in unit.CurrentAbilities) {
                CogAbility ability = okay.GetComponent<CogAbility>();
                
                if(ability == null) {
                    continue;
                }

                if(ability.type == CogAbility.AbilityType.Enhancement) {
                    // don't show on card. 
						continue;
                }

                CogAbilityData data = ability.AbilityData;

                if(data.Hidden) {
                    continue;
                }

                if(data.IsActivated) {
                    abilities.Insert(0, data);
                } else {
                    abilities.Add(data);
                }
            }
        }

        // The card has room for two abilities, so zero or more than two hides every ability slot.
        if(abilities.Count > 2 || abilities.Count == 0) {

            if(abilities.Count > 2) {
                string id = string.Empty;
                foreach(CogAbilityData data in abilities) {
                    id += data.CardID + ",";
                }
                Debug.LogWarning("Not showing abilities since the unit has more than 2 abilities. Abilities are: " + id);
            }

            abilityParents[0].gameObject.SetActive(false);
            abilityParents[1].gameObject.SetActive(false);
            activatedParent.gameObject.SetActive(false);
        } else {

            for(int i = 0; i < abilities.Count; ++i) {

                if(abilities[i].IsActivated) {
                    // Since we don't have the structure exactly the same between units and totems (especially with hero cards), we need to do some workarounds.
                    if(activatedParent != null) {
                        // Hides the passive slot at the same index. In the fallback layout this is
                        // the activated slot, which the next line shows again.
                        abilityParents[i].gameObject.SetActive(false);
                    }
                    activatedParent.gameObject.SetActive(true);
                    
                    if(activatedParent.FindChild("AbilityButton") != null) {
                        // Two-part layout: the button label gets the name and ActivatedDescription
                        // gets the text. Nodes are found by index, as "ActivatedAbility" + (i +
                        // 1).
                        CogTextMesh nameMesh = CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("ActivatedAbility" + (i + 1)).FindChild("AbilityButton").FindChild("ButtonLabel").GetComponent<CogTextMesh>();
                        nameMesh.SetPreParsedText(abilities[i].DisplayName);
                        
                        CogTextMesh descMesh = CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("ActivatedAbility" + (i + 1)).FindChild("ActivatedDescription").GetComponent<CogTextMesh>();
                        descMesh.SetPreParsedText(abilities[i].Description);
                    } else {
                        CogTextMesh nameMesh = activatedParent.FindChild("Name").GetComponent<CogTextMesh>();
                        nameMesh.SetPreParsedText(abilities[i].DisplayName);
                    }
                } else {
                    if(i < 1) {
                        // deactivate if i > 1 since it's already deactivated at this point.
                        activatedParent.gameObject.SetActive(false);
                    }
                    // In the PassiveAbility layout, name and description go into "PassiveAbility"
                    // + (i + 1). In the fallback layout only the Name label is set.
                    abilityParents[i].gameObject.SetActive(true);
                    
                    if(abilityParents[i].FindChild("PassiveName") != null) {
                        CogTextMesh nameMesh = CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("PassiveAbility" + (i + 1)).FindChild("PassiveName").GetComponent<CogTextMesh>();
                        nameMesh.SetPreParsedText(abilities[i].DisplayName);
                        
                        CogTextMesh descMesh = CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("PassiveAbility" + (i + 1)).FindChild("PassiveDescription").GetComponent<CogTextMesh>();
                        descMesh.SetPreParsedText(abilities[i].Description);
                    } else {
                        CogTextMesh nameMesh = abilityParents[i].FindChild("Name").GetComponent<CogTextMesh>();
                        nameMesh.SetPreParsedText(abilities[i].DisplayName);
                    }
                }
            }

            // With one ability, the unused second slot is hidden.
            if(abilities.Count == 1) {
                abilityParents[1].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shown only for non-hero cards bound to a live unit, and only if the prefab has an Equipment
    /// node.
    /// </summary>
    private void SetEquipment() {
        Transform mount = CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("Equipment");

        if(mount == null) {
            return;
        }

        GameObject equipmentParent = mount.gameObject;

        if(CardData.CardType == CogConstants.CardType.Hero || unit == null) {
            equipmentParent.SetActive(false);
            return;
        }

        // Set default, no equipment set.
        CogAbility ability = unit != null ? unit.GetEnhancementAbility() : null;

        // Without an enhancement, the info is hidden and the icon is greyed to half brightness.
        if(ability == null) {
            equipmentParent.transform.FindChild("EquipmentInfo").gameObject.SetActive(false);
            equipmentParent.transform.FindChild("Icon").GetComponent<tk2dBaseSprite>().color = new Color(0.5f, 0.5f, 0.5f, 1);
            return;
        }

        _equipmentIcon = equipmentParent.transform.FindChild("Icon").gameObject;
        _equipmentInfo = equipmentParent.transform.FindChild("EquipmentInfo").gameObject;

        CogTextMesh nameMesh = _equipmentInfo.transform.FindChild("Name").GetComponent<CogTextMesh>();
        nameMesh.SetPreParsedText(ability.AbilityData.DisplayName);
        
        CogTextMesh descMesh = _equipmentInfo.transform.FindChild("Description").GetComponent<CogTextMesh>();
        descMesh.SetPreParsedText(ability.AbilityData.Description);

        // Hidden here, but Update switches it on each frame while the unit and both cached objects
        // exist.
        _equipmentInfo.SetActive(false);
    }

    /// <summary>
    /// Once SetEquipment has cached the equipment objects for a live unit, the info panel is forced
    /// active every frame.
    /// </summary>
    protected override void Update() {
        base.Update();

        if (unit == null || _equipmentInfo == null || _equipmentIcon == null) {
            return;
        }

        _equipmentInfo.SetActive(true);
    }

    /// <summary>
    /// The unit is stored before the data Initialize runs, because every setup step checks unit.
    /// </summary>
    public void Initialize(CogUnitController unit, bool animate = false) {
        this.unit = unit;
        Initialize(unit.UnitData, animate);
    }

    private void SetResourcesBar() {
        // Only hero units have resources. For all others, the Resources node is hidden if the
        // prefab has it.
        CogHeroController hero = this.unit as CogHeroController;
        if(hero == null) {
           Transform resourcesTransform = CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("Resources");
           
            if(resourcesTransform != null) {
                resourcesTransform.gameObject.SetActive(false);
            }

            return;
        }

        int gold = hero.GetResources(CogConstants.ResourceType.Gold);
        int amethyst = hero.GetResources(CogConstants.ResourceType.Amethyst);
        int emerald = hero.GetResources(CogConstants.ResourceType.Emerald);
        
        // Slots fill in the order gold, amethyst, emerald, and the rest are shown empty. Example:
        // gold 2, amethyst 1, emerald 3 gives slots 1–2 gold, 3 amethyst, 4–6 emerald, 7–10 empty.
        // Totals above 10 fill all ten.
        int numResources = gold + amethyst + emerald;
        for (int i = 1; i <= MaxLevel; i++)
        {
            string labelText = "Resource" + i;
            if (i <= numResources)
            {
                CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("Resources").FindChild(labelText).FindChild(labelText + "Filled").gameObject.SetActive(true);
                CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("Resources").FindChild(labelText).FindChild(labelText + "Empty").gameObject.SetActive(false);

                string bgColor = "gold";
                if (i <= gold)
                {
                    bgColor = "gold";
                }
                else if (i <= gold + amethyst)
                {
                    bgColor = "amethyst";
                }
                else if (i <= gold + amethyst + emerald)
                { 
                    bgColor = "emerald";
                }


                tk2dBaseSprite hpLabel = CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("Resources").FindChild(labelText).FindChild(labelText + "Filled").GetComponent<tk2dBaseSprite>();

                hpLabel.spriteId = hpLabel.GetSpriteIdByName(bgColor);

            }
            else
            {
                CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("Resources").FindChild(labelText).FindChild(labelText + "Filled").gameObject.SetActive(false);
                CogTransform.FindChild("CardContent").FindChild("Bottom").FindChild("Resources").FindChild(labelText).FindChild(labelText + "Empty").gameObject.SetActive(true);
            }

        }
    }

    public override void BuildCard()
    {
        // Passes the current CardInstance and a null second argument to the two-argument
        // BuildCard.
        BuildCard(CardInstance, null);
    }

    /// <summary>
    /// data defaults to the instance's card data. Every card uses the "Gui/HeroCard" prefab and is
    /// initialized in animated mode.
    /// </summary>
    public static GameObject BuildCardFromCardInstance(CogCardInstance instance, CogItemData data = null, bool scaleIn = true, bool fadeIn = false) {
        
        if(data == null)
            data = instance.CardData;
        
        GameObject unitCardTransform = (GameObject)GameObject.Instantiate(CogAssetController.LoadResource("Gui/HeroCard"));
        CogUnitCardGUIController cardController = unitCardTransform.GetComponent<CogUnitCardGUIController>();
        // Set before Initialize because the setup steps read CardInstance for level, experience
        // and stats.
        cardController.CardInstance = instance;
        cardController.Initialize(data, true);
        
        if(scaleIn)
            cardController.AnimateIn();
        
        if(fadeIn)
            cardController.FadeIn();
        
        return unitCardTransform;
    }

    /// <summary>
    /// Builds a card for a live unit on the same prefab, animated and always scaled in.
    /// </summary>
    public static GameObject BuildCard(CogUnitController unit) {
        GameObject unitCardTransform = (GameObject)GameObject.Instantiate(CogAssetController.LoadResource("Gui/HeroCard"));
        CogUnitCardGUIController cardController = unitCardTransform.GetComponent<CogUnitCardGUIController>();
        cardController.Initialize(unit, true);
        
        cardController.AnimateIn();
        
        return unitCardTransform;
    }

    /// <summary>
    /// After the base scale-in, the bone animation scale is tweened from 0 to the card scale over
    /// scaleInDuration.
    /// </summary>
    public override void AnimateIn() {
        base.AnimateIn();

        CogUnitAnimationData animationData = CogDataManager.GetUnitAnimationData(cardData.AnimationName);
        if (animationData != null) {
            StartCoroutine(CogUtil.TweenFloat(SetBoneAnimationScale, 0f, CogDataManager.GetUnitAnimationData(cardData.AnimationName).CardScale, scaleInDuration));
        } else {
            Debug.LogError("[Error] Animation Data not found for : " + cardData.AnimationName + " on card: " + cardData); 
        }
    }

    /// <summary>
    /// Multiplies the captured base scale by a uniform factor, keeping z at 1. It writes the result
    /// to the parent behavior and copies the behavior's total scale onto the model. Example: base
    /// (2, 2, 1) with factor 0.5 gives (1, 1, 1).
    /// </summary>
    private void SetBoneAnimationScale(float setScale) {
        if(_boneAnimationTransform == null || _boneAnimationParentScaleBehavior == null) {
            return;
        }

        Vector3 scaleVector = new Vector3(setScale, setScale, 1.0f);
        Vector3 newScale = CogUtil.Multiply(_animationTransformScale, scaleVector);

        _boneAnimationParentScaleBehavior.SetLocalScale(newScale);
        _boneAnimationTransform.localScale = _boneAnimationParentScaleBehavior.GetTotalScale();
    }

    /// <summary>
    /// Resize handler: reapplies the animation data's card scale.
    /// </summary>
    private void OnScreenResized(Dictionary<string, object> notificationData) {
        if (cardData != null) {
            CogUnitAnimationData animationData = CogDataManager.GetUnitAnimationData(cardData.AnimationName);
            if (animationData != null)
            {
                SetBoneAnimationScale(animationData.CardScale);
            }
        }
    }

    /// <summary>
    /// The pooled animation is returned under the same prefab name it was taken with, and only
    /// while the asset controller still exists. Base cleanup runs after that.
    /// </summary>
    protected override void OnDestroy() { 
        if (CogAssetController.Instance != null && _boneAnimation != null)
        {
            CogAssetController.Instance.ReturnAnimationToPool(_boneAnimation.gameObject, _animationPrefabName);
        }
        base.OnDestroy();
    }
}
