/*
 * Start wires the fuse button, listens for the collection and fusion-complete notifications, and
 * requests the inventory behind a loading dialog. When the collection arrives, it is shown without
 * the cards already picked, with an experience banner on each card. EquipCard and UnequipCard move
 * cards between the collection and the target and source areas, keeping _target and _sources in
 * step with what is shown. OnFusePressed sends one FuseCardRequest. OnFusionComplete takes the
 * sources out of the inventory and gives the target its new id, experience and level.
 */
using System.Collections.Generic;
using System.ComponentModel;
using CogNetwork;
using CogNetwork.CardCraftingService;
using UnityEngine;

/// <summary>
/// The card fusion screen: the first card taken from the collection is the target, the next ones (up to MAX_SOURCES)
/// are fused into it for experience; each collection card shows the experience it grants.
/// </summary>
public class CogCardFusionController : CogCollectionScreenController
{
	// experience a source card grants, by its rarity; the description is the banner's sprite
	public enum ExpGranted
	{
		/// <summary>
		/// ShowExpBanners casts a card's rarity by integer value, so member order matters. Rare and
		/// Exotic share the high banner.
		/// </summary>
		[Description("exp_granted_low")]
		Common,
		[Description("exp_granted_medium")]
		Uncommon,
		[Description("exp_granted_high")]
		Rare,
		[Description("exp_granted_high")]
		Exotic
	}

	/// <summary>
	/// Once five sources are picked, EquipCard returns false and the card stays in the collection.
	/// </summary>
	private const int MAX_SOURCES = 5;

	private CogDragArea _targetArea;
	private CogDragArea _sourcesArea;
	private CogButton _fuseButton;
	private GameObject _loadingModal;
	private CogCardInstance _target;
	private List<CogCardInstance> _sources = new List<CogCardInstance>();

	protected override void Start()
	{
		base.Start();

		_targetArea = CogTransform.FindChild("Target").FindChild("DragArea").GetComponent<CogDragArea>();
		_sourcesArea = CogTransform.FindChild("Sources").FindChild("DragArea").GetComponent<CogDragArea>();
		_fuseButton = CogTransform.FindChild("FuseButton").GetComponent<CogButton>();
		_fuseButton.ButtonPressedEvent += OnFusePressed;
		_fuseButton.SetEnabled(false);

		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogFactionCollectionAvailable", OnCollectionReceived);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogCardFusionComplete", OnFusionComplete);

		CogWindowController.Instance.ShowLoadingDialog(ref _loadingModal);
		CogInventoryManager.Instance.RequestInventory(CogConstants.CardType.AnyCard);
	}

	private void OnCollectionReceived(Dictionary<string, object> notificationData)
	{
		List<CogCardInstance> cards = CogInventoryManager.Instance.OwnedCards;
		// Picked cards are left out, so a reload of the collection does not show them twice.
		// Remove with a null target removes nothing.
		cards.Remove(_target);
		foreach (CogCardInstance source in _sources)
		{
			cards.Remove(source);
		}
		CollectionArea.RefreshCollection(cards, true);
		ShowExpBanners();

		CogWindowController.Instance.CloseLoadingDialog(ref _loadingModal);
	}

	private void ShowExpBanners()
	{
		foreach (CogCardGUIController cardGui in CollectionArea.CollectionDragArea.CogTransform.GetComponentsInChildren<CogCardGUIController>())
		{
			cardGui.SetExpBanner((ExpGranted)(int)cardGui.CardData.Rarity);
		}
	}

	#region Choosing cards

	public override bool EquipCard(Dictionary<string, object> notificationData)
	{
		CogCardInstance card = (CogCardInstance)notificationData["cardData"];
		CogDeckBuilderDetailsCard entry = (CogDeckBuilderDetailsCard)notificationData["dragEntry"];
		// Prefers a copy from the stack that is in no deck, and falls back to the dropped card.
		card = entry.StackInstances.Find(c => !c.InDeck) ?? card; // copies that are in no deck first

		// The area is chosen before _target is set, so the first card goes to the target area and
		// later cards go to the sources.
		CogDragArea area = _target == null ? _targetArea : _sourcesArea;
		if (_target == null)
		{
			_target = card;
		}
		else if (_sources.Count < MAX_SOURCES)
		{
			_sources.Add(card);
		}
		else
		{
			return false;
		}

		CollectionArea.RemoveCollectionCard(entry, card);
		CogDeckMenuUtil.AddStackedCardToDragArea(card, this, area, Vector3.zero, false, true, true).AllowClickEquip = true;
		RefreshFuseButton();
		return true;
	}

	public override bool UnequipCard(Dictionary<string, object> notificationData)
	{
		CogCardInstance card = (CogCardInstance)notificationData["cardData"];
		CogDeckBuilderDetailsCard entry = (CogDeckBuilderDetailsCard)notificationData["dragEntry"];

		// Matched by reference. Any card that is not the target is treated as a source.
		if (card == _target)
		{
			_target = null;
			_targetArea.RemoveEntry(entry);
		}
		else
		{
			_sources.Remove(card);
			_sourcesArea.RemoveEntry(entry);
		}

		CollectionArea.AddCollectionCard(card, Vector3.zero, false, true);
		CollectionArea.Sort();
		ShowExpBanners();
		RefreshFuseButton();
		return true;
	}

	private void RefreshFuseButton()
	{
		// Enabled only with a target and at least one source. A target plus two sources enables
		// it, while a target alone does not.
		_fuseButton.SetEnabled(_target != null && _sources.Count > 0);
	}

	#endregion

	#region Fusing

	private void OnFusePressed(CogButton source)
	{
		FuseCardRequest request = new FuseCardRequest();
		request.sourceContentIds = new List<long>();
		request.sourceInventoryIds = new List<long>();
		foreach (CogCardInstance card in _sources)
		{
			// cards without a level of their own are sent by their content id
			if (card.CardInstanceID < 0)
				request.sourceContentIds.Add(card.CardData.id);
			else
				request.sourceInventoryIds.Add(card.CardInstanceID);
		}
		if (_target.CardInstanceID < 0)
			request.targetContentId = _target.CardData.id;
		else
			request.targetInventoryId = _target.CardInstanceID;

		// The button stays disabled until the reply. On failure it is re-evaluated; on success the
		// sources are cleared, so it stays off.
		_fuseButton.SetEnabled(false);
		CogWindowController.Instance.ShowLoadingDialog(ref _loadingModal);
		CogNetworkController.Instance.Send(request);
	}

	private void OnFusionComplete(Dictionary<string, object> notificationData)
	{
		CogWindowController.Instance.CloseLoadingDialog(ref _loadingModal);
		if (!(bool)notificationData["success"])
		{
			CogWindowController.Instance.DisplayOKDialog("Error", (string)notificationData["error"]);
			RefreshFuseButton();
			return;
		}

		FuseCardResponse fusedCard = (FuseCardResponse)notificationData["fusedCard"];

		// the sources are used up
		foreach (CogCardInstance card in _sources)
		{
			// Sources sent by content id have negative CardInstanceIDs here.
			CogInventoryManager.Instance.RemoveCardFromCollection(card.CardInstanceID);
		}
		_sources.Clear();
		foreach (CogDraggableObject entry in _sourcesArea.GetObjectsForActiveGroup())
		{
			CogUtil.ApplyEffectToGUI("Effects/Card_Fused", entry.gameObject);
		}
		// The one-second delay lets the Card_Fused effect play on the source entries before they
		// are removed.
		Invoke("RemoveFusedSources", 1.0f);

		// the target takes the experience, and an inventory id of its own if it had none
		CogUnitCardGUIController targetGui = _targetArea.GetComponentInChildren<CogUnitCardGUIController>();
		if (targetGui != null)
		{
			// Runs before _target is updated, because it animates from the old total experience.
			// The flag is set when the returned level is higher.
			targetGui.AnimateExpBar(_target.TotalExp, fusedCard.experience, fusedCard.level > _target.CardLevel);
		}
		// Removed under the old id and added again after the new inventory id is set.
		CogInventoryManager.Instance.RemoveCardFromCollection(_target.CardInstanceID);
		_target.CardInstanceID = fusedCard.targetInventoryId;
		_target.TotalExp = fusedCard.experience;
		_target.CardLevel = fusedCard.level;
		CogInventoryManager.Instance.AddCardToCollection(_target);
	}

	private void RemoveFusedSources()
	{
		_sourcesArea.RemoveAllEntries();
	}

	#endregion
}
