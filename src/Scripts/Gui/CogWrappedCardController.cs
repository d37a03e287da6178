/*
 * Drives one face-down reward card that opens either when pressed or when a
 * cogUnwrapAllCardsRequest notification arrives. SetupCard stores the contents (item data,
 * experience attribute or currency, where the first non-null of these in that order is used) and
 * picks the wrapper material. Unwrapping then plays the lid animation, builds the matching
 * contents object and hands it this card's draggable slot and selection data. The wrapper destroys
 * itself a quarter second later. A static counter shared by all instances tracks how many wrappers
 * are still closed and goes out with each cogCardUnwrapped notification. SetupCard has to run
 * before an unwrap, because UnwrapSelf reads only the stored contents.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CogWrappedCardController : CogMonoBehaviour {
	/// <summary>
	/// Time from the start of an unwrap until the wrapper is destroyed. It is also the delay before
	/// the revealed contents select themselves after a press.
	/// </summary>
	private const float PURCHASE_EFFECT_DELAY = 0.25f;
	private const float ANIMATION_OBJECT_SCALE = 0.9f;
	public Material DefaultWrapper;
	public Material ComponentWrapper;
	public Material ExperienceWrapper;
	public Material CurrencyWrapper;
	private CogItemData _itemData;
	private CogAttribute _attribute;
	private CogCurrency _currency;
	protected bool promotedRarity;
	protected CogConstants.CardRarity myRarity;
	private CogCollectionScreenController myScreen;
	private CogButton myButton;
	private tk2dSprite mySprite;
	private SmoothMoves.BoneAnimation unwrapAnimation;
	private GameObject contentsObject;
	public AudioClip unwrapSound;
	/// <summary>
	/// Last scale written to the unwrap animation, so UpdateAnimationScale touches the transform
	/// only when the value changes.
	/// </summary>
	private float currentScale = 1.0f;
	/// <summary>
	/// Shared by every instance: incremented in Start, decremented on each unwrap, and sent as
	/// WrappedCount in the cogCardUnwrapped notification.
	/// </summary>
	private static int wrappedCards = 0;

	public CogItemData ItemData { get { return _itemData; } }
	public CogAttribute ItemAttribute { get { return _attribute; } }
	public CogCurrency ItemCurrency { get { return _currency; } }

	protected override void Start () {
		base.Start ();
		scaleBehavior.Refresh();
		UpdateAnimationScale();
		++wrappedCards;
	}

	protected override void Awake () {
		base.Awake ();
		myButton = gameObject.GetComponent<CogButton>();
		myButton.ButtonPressedEvent += OnSelfPressed;
		mySprite = gameObject.GetComponent<tk2dSprite>();
		unwrapAnimation = CogTransform.FindChild("UnwrapAnimation").GetComponent<SmoothMoves.BoneAnimation>();
		CogUtil.SetRecursiveOpacity(gameObject, 0.0f);
		// Lets a single broadcast open every listening wrapper; the listener is removed only in
		// OnDestroy.
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnwrapAllCardsRequest", OnUnwrapRequest);
	}

	protected override void Update () {
		base.Update ();
		UpdateAnimationScale();
	}

	/// <summary>
	/// Keeps the unwrap animation at 90% of the card's total x scale, called from both Start and
	/// Update. A total scale of 2 gives 1.8 on x and y, with z held at 1.
	/// </summary>
	protected void UpdateAnimationScale() {
		float newScale = scaleBehavior.GetTotalScale().x * ANIMATION_OBJECT_SCALE;
		if (currentScale != newScale) {
			currentScale = newScale;
			unwrapAnimation.transform.localScale = new Vector3(currentScale, currentScale, 1.0f);
		}
	}

	/// <summary>
	/// Rarity comes only from item data, so experience and currency cards keep the default rarity.
	/// The wrapper is chosen for component cards first, then attributes, then currency. A
	/// non-component item falls through to the attribute and currency checks, and a missing target
	/// material leaves DefaultWrapper in place.
	/// </summary>
	public void SetupCard(CogItemData data, CogAttribute attribute, CogCurrency currency, bool promoted) {
		_itemData = data;
		_attribute = attribute;
		_currency = currency;
		promotedRarity = promoted;
		if (_itemData != null) {
			myRarity = _itemData.Rarity;
		}
		if ((_itemData != null) && _itemData.CardType == CogConstants.CardType.Component) {
			if (ComponentWrapper != null) {
				unwrapAnimation.SwapMaterial(DefaultWrapper, ComponentWrapper);
			}
		}
		else if (_attribute != null) {
			if (ExperienceWrapper != null) {
				unwrapAnimation.SwapMaterial(DefaultWrapper, ExperienceWrapper);
			}
		}
		else if (_currency != null) {
			if (CurrencyWrapper != null) {
				unwrapAnimation.SwapMaterial(DefaultWrapper, CurrencyWrapper);
			}
		}
	}

	private void OnUnwrapRequest(Dictionary<string, object> notificationData) {
		UnwrapSelf(false);
	}

	public void OnSelfPressed(CogButton source) {
		UnwrapSelf(true);
	}

	/// <summary>
	/// A press passes true, so the contents select themselves; the unwrap-all request passes false.
	/// </summary>
	private void UnwrapSelf(bool select) {
		// Removing the handler and destroying the button stop further presses from starting a
		// second unwrap.
		myButton.ButtonPressedEvent -= OnSelfPressed;
		Destroy(myButton);
		--wrappedCards;
		// 0.24 s is just under BurnCard's 0.25 s wait, so the rarity effects run before Destroy.
		// By then contentsObject has been built further down in this method.
		Invoke("ShowRarityEffects", 0.24f);
		StartCoroutine(BurnCard());
		// The notification goes out before the contents key is added below. The same dictionary
		// later becomes the contents' SelectedData, so it ends up holding WrappedCard,
		// WrappedCount and one contents key.
		Dictionary<string, object> cardUnwrappedDict = new Dictionary<string, object>();
		cardUnwrappedDict.Add("WrappedCard", this);
		cardUnwrappedDict.Add("WrappedCount", wrappedCards);
		CogNotificationController.Instance.SendNotification("cogCardUnwrapped", cardUnwrappedDict);
		CogDraggableObject myDraggable = CogTransform.GetComponent<CogDraggableObject>();
		if ((_itemData == null) && (_attribute == null) && (_currency == null)) {
			Debug.LogError("[mg] Nothing to unwrap");
			return;
		}
		// Base scale for the swapped-in draggable: 0.75 for avatars, 0.3 for other item cards, and
		// 1 for experience and currency contents.
		float newScale = 1f;
		if (_itemData != null) {
			if (_itemData is CogAvatarData) {
				contentsObject = (GameObject)Instantiate(Resources.Load("Menus/Store/Fulfillments/AvatarFulfillment"));
				contentsObject.GetComponent<CogAvatarFulfillment>().Setup(_itemData.id);
				newScale = 0.75f;
			}
			else {
				// This instance exists only to supply the card data and instance that BuildCard
				// takes for the item id.
				CogCardInstance cardInstance = new CogCardInstance(_itemData.id, 0, CogCardInstance.CardState.InDeck, 0, 1, default(int?));
				contentsObject = CogDeckMenuUtil.BuildCard<CogDraggableSelectableCard>(myScreen, cardInstance.CardData, cardInstance, null, null, true, -1);
				newScale = 0.3f;
			}
			cardUnwrappedDict.Add("itemData", _itemData);
		}
		else if (_attribute != null) {
			contentsObject = (GameObject)Instantiate(Resources.Load(_attribute.xpPrefabName));
			cardUnwrappedDict.Add("itemAttribute", _attribute);
		}
		else if (_currency != null) {
			contentsObject = (GameObject)Instantiate(Resources.Load("Menus/Store/Fulfillments/GoldCardContent"));
			cardUnwrappedDict.Add("itemCurrency", _currency);
		}
		else {
			Debug.LogError("[ERROR] Data on Unwrapped Card is not recognized: " + _itemData);
		}
		if (contentsObject == null) {
			Debug.LogError("[ERROR] contentsObject for unwrapped card is null from data: " + _itemData);
			return;
		}
		// The contents take over this wrapper's entry, and get their scale set, only when both the
		// wrapper and the contents are draggable.
		if (myDraggable != null) {
			CogDraggableObject newDraggable = contentsObject.GetComponent<CogDraggableObject>();
			if (newDraggable != null) {
				myDraggable.SwapWithEntry(newDraggable);
				newDraggable.baseScale = newScale;
				newDraggable.scaleBehavior.SetLocalScale(newDraggable.baseScale);
				scaleBehavior.AddToLocalPosition(new Vector3(0.0f, 0.0f, -10.0f));
			}
		}
		// Both selectable component types are checked separately, so an object carrying both gets
		// the data and a delayed SelectThis on each.
		CogDraggableSelectableObject selectableScript = contentsObject.GetComponent<CogDraggableSelectableObject>();
		if (selectableScript != null) {
			selectableScript.showHighlight = false;
			selectableScript.SelectedData = cardUnwrappedDict;
			if (select) {
				selectableScript.Invoke("SelectThis", PURCHASE_EFFECT_DELAY);
			}
		}
		CogDraggableSelectableCard selectableCardScript = contentsObject.GetComponent<CogDraggableSelectableCard>();
		if (selectableCardScript != null) {
			selectableCardScript.showHighlight = false;
			selectableCardScript.SelectedData = cardUnwrappedDict;
			if (select) {
				selectableCardScript.Invoke("SelectThis", PURCHASE_EFFECT_DELAY);
			}
		}
	}

	/// <summary>
	/// Runs through Invoke after the unwrap and does nothing if no contents were built. The
	/// promoted and rare effects can both apply, while the rare sound plays at most once.
	/// </summary>
	private void ShowRarityEffects() {
		if (contentsObject == null) {
			return;
		}
		bool playSound = false;
		if (promotedRarity) {
			CogUtil.ApplyEffectToGUI("Effects/Card_Rarity_Upgraded", contentsObject);
			playSound = true;
		}
		if (myRarity == CogConstants.CardRarity.Rare) {
			CogUtil.ApplyEffectToGUI("Effects/Card_Rare", contentsObject);
			playSound = true;
		}
		if (playSound) {
			CogSoundController.PlaySound(CogSoundController.Instance.cardOpenRare, Vector3.zero, 1.0f);
		}
	}
	
	/// <summary>
	/// Hides the wrapper sprite and plays the lid animation, then destroys the whole wrapper object
	/// after PURCHASE_EFFECT_DELAY.
	/// </summary>
	private IEnumerator BurnCard() {
		if (unwrapSound != null) {
			CogSoundController.PlaySound(unwrapSound, Vector3.zero, 1.0f);
		}
		CogUtil.SetToOpacity(mySprite, 0.0f);
		unwrapAnimation.Play("lid open");
		yield return new WaitForSeconds(PURCHASE_EFFECT_DELAY);
		Destroy(gameObject);
	}

	/// <summary>
	/// Returns 0 for any card that is not gold-coin currency.
	/// </summary>
	public int GetGoldAmount() {
		if ((ItemCurrency != null) && (ItemCurrency.currencyType == CogNetwork.ECurrencyType.GOLD_COIN)) {
			return ItemCurrency.amount;
		}
		return 0;
	}

	public int GetXpAmount() {
		if (ItemAttribute != null) {
			return ItemAttribute.amount;
		}
		return 0;
	}

	protected override void OnDestroy () {
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnwrapAllCardsRequest", OnUnwrapRequest);
		base.OnDestroy ();
	}
}
