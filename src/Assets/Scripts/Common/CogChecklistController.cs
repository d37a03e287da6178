/*
 * Keeps one shared copy of the card checklist, grouped by faction, and loads full card data for
 * each faction one content type at a time. FactionRetrieved or Refresh start the flow by sending
 * one checklist request. RefreshLists takes the returned items, rebuilds the per-faction lists and
 * starts content loading for every queued faction. RefreshContentForFaction fetches missing cards
 * for the type at the head of that faction's pending queue. Each "cogNetworkNotifyContentReceived"
 * notification re-checks in-progress factions, and once a type's cards are present
 * ShowUpdatedFaction attaches card data and moves on, until ShowCompletedFaction marks the faction
 * done.
 */
using System.Collections.Generic;
using CogNetwork;
using CoreDataService = CogNetwork.CoreDataService;
using CogNetwork.InventoryService;

/// <summary>
/// Singleton to get and control use of the card list.
/// Once Card List is requested, it keeps updates of card data as it is changed/retrieved 
/// </summary>
public class CogChecklistController {
	/// <summary>
	/// Created lazily by Instance; Clear drops it so the next access builds and sets up a fresh
	/// controller.
	/// </summary>
	private static CogChecklistController instance;
	public CogMonoBehaviour checklistMenu;
	
	/// <summary>
	/// Set once RefreshLists has run; until then no faction can report itself as retrieved.
	/// </summary>
	private bool retrievedFactions = false;
	private bool factionRequestInProgress = false;
	/// <summary>
	/// Factions whose five content types have all been loaded; entries are added in
	/// ShowCompletedFaction.
	/// </summary>
	private List<CogNetwork.EFactionId> retrievedFactionsContent = new List<EFactionId>();
	
	/// <summary>
	/// A faction moves from contentRequestsNeeded to contentRequestInProgress in RequestContent,
	/// then leaves in-progress in ShowCompletedFaction, so it is in at most one of the two lists.
	/// </summary>
	private List<EFactionId> contentRequestsNeeded = new List<EFactionId>();
	private List<EFactionId> contentRequestInProgress = new List<EFactionId>();
	
	/// <summary>
	/// Content types still to load per faction; index 0 is the type currently being fetched,
	/// removed in ShowUpdatedFaction when its cards are present.
	/// </summary>
	private Dictionary<EFactionId, List<EContentType>> pendingContentRequestTypes = new Dictionary<EFactionId, List<EContentType>>();
	private Dictionary<EFactionId, List<CogChecklistItem>> checklists = new Dictionary<EFactionId, List<CogChecklistItem>>();
	
	public CogChecklistController () {
	}

	public static CogChecklistController Instance {
		get {
			if(instance == null) {
				instance = new CogChecklistController();
				// Setup registers the content listener, so it must run before any fetch this
				// instance starts can report back.
				instance.Setup();
				
			}
			return instance;
		}
	}
	
	public static void Clear() {
		instance = null;
	}
	
	public static void Refresh() {
		// The old instance is dropped first, so the new one starts with empty lists and no request
		// in progress.
		Clear();
		Instance.RequestChecklists();
	}
	
	/// <summary>
	/// Setup this instance.
	/// </summary>
	public void Setup() {
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", new CogNotificationController.RespondingFunc (OnContentReceived));
	}
	
	/// <summary>
	/// Returns true only when the checklist has arrived and this faction's content is fully loaded;
	/// otherwise it queues the faction and starts whichever step is still missing, so polling it
	/// repeatedly is how callers kick off loading.
	/// </summary>
	public bool FactionRetrieved(EFactionId faction) {
		if(retrievedFactions && retrievedFactionsContent.Contains(faction)) {
			return true;
		}
		QueueContent(faction);
		if(!retrievedFactions) {
			RequestChecklists();
		} else if(!retrievedFactionsContent.Contains(faction)) {
			RequestContent(faction);
		}
		// Loading finishes asynchronously, so this is normally still false on the first call for a
		// faction.
		return retrievedFactions && retrievedFactionsContent.Contains(faction);
	}
	
	/// <summary>
	/// Queues the content for retrieval, and builds the list if it's not in
	/// </summary>
	/// <param name="faction"></param>
	private void QueueContent(EFactionId faction) {
		// Skips factions already queued, loading or loaded, so a faction can sit in the queue at
		// most once.
		if(!contentRequestsNeeded.Contains(faction) && !contentRequestInProgress.Contains(faction) && !retrievedFactionsContent.Contains(faction)) {
			contentRequestsNeeded.Add(faction);
		}
	}
	
	public List<CogChecklistItem> GetFactionHeroes(EFactionId faction) {
		// contentRequired is true, so items whose cardData has not yet been attached are left out.
		return GetFactionByType(faction, EContentType.HERO, true);
	}
	
	public List<CogChecklistItem> GetFactionSoldiers(EFactionId faction) {
		return GetFactionByType(faction, EContentType.SOLIDER, true);
	}
	
	public List<CogChecklistItem> GetFactionSpells(EFactionId faction) {
		return GetFactionByType(faction, EContentType.SPELL, true);
	}
	
	public List<CogChecklistItem> GetFactionEnhancements(EFactionId faction) {
		return GetFactionByType(faction, EContentType.ENHANCEMENT, true);
	}
	
	public List<CogChecklistItem> GetFactionTotems(EFactionId faction) {
		return GetFactionByType(faction, EContentType.TOTEM, true);
	}
	
	/// <summary>
	/// Builds a new list on each call, empty when the faction has no checklist yet; with
	/// contentRequired false, items are returned whether or not their card data is loaded.
	/// </summary>
	public List<CogChecklistItem> GetFactionByType(EFactionId faction, EContentType type, bool contentRequired = false) {
		List<CogChecklistItem> contentList = new List<CogChecklistItem>();
		if(!checklists.ContainsKey(faction)) return contentList;
		
		foreach(CogChecklistItem item in checklists[faction]) {
			if(!contentRequired || item.cardData != null) {
				if(item.IsContentType(type)) {
					contentList.Add(item);
				}
			}
		}
		return contentList;
	}
	
	public void RequestChecklists() {
		// If we're already requesting, then don't re-request
		if(factionRequestInProgress) return;
		// Cleared again in RefreshLists, which also sets retrievedFactions.
		factionRequestInProgress = true;
		
		CogNetwork.InventoryService.GetChecklistRequest request = new CogNetwork.InventoryService.GetChecklistRequest ();
		request.factionIds = new List<long>();
		// The faction ids are sent in this fixed order.
		request.factionIds.Add(1);
		request.factionIds.Add(3);
		request.factionIds.Add(2);
		CogNetwork.CogNetworkController.Instance.Send (request);
	}
	
	/// <summary>
	/// Rebuilds every faction list from scratch, so items missing from this batch disappear from
	/// the checklist.
	/// </summary>
	public void RefreshLists(List<CogChecklistItem> items) {
		factionRequestInProgress = false;
		retrievedFactions = true;
		
		checklists.Clear();
		
		foreach(CogChecklistItem item in items) {
			if(!checklists.ContainsKey(item.faction)) {
				checklists[item.faction] = new List<CogChecklistItem>();
			}
			checklists[item.faction].Add(item);
		}
		
		// Update the badge count
		UpdateNewItemCount();

		// RequestContent ignores factions not queued in contentRequestsNeeded, so only factions
		// someone asked about begin loading here.
		foreach(KeyValuePair<EFactionId, List<CogChecklistItem>> entry in checklists) {
			RequestContent(entry.Key);
		}
		
		CogNotificationController.Instance.SendNotification("cogChecklistUpdated");
	}
	
	private void UpdateNewItemCount() {
		// Update card view badge
		int newItems = 0;
		foreach(KeyValuePair<EFactionId, List<CogChecklistItem>> entry in checklists) {
			foreach(CogChecklistItem item in entry.Value) {
				if(item.newItem) {
					++newItems;
				}
			}
		}

		// The badge count covers new items across all factions, e.g. two flagged in one faction
		// and one in another sends count 3.
		CogNotificationController.Instance.SendNotification("cogCardsListRetrieved", "count", newItems);
	}
	
	public void RequestContent(EFactionId faction) {
		// If we're already requesting, or we don't need to request this faction list, then just go
		if(!contentRequestsNeeded.Contains(faction) || contentRequestInProgress.Contains(faction)) return;
		// Moving the faction to in-progress before fetching makes a second call for it return at
		// the guard above.
		contentRequestsNeeded.Remove(faction);
		contentRequestInProgress.Add(faction);
		
		// Types are loaded in this order; replacing the list resets any earlier partial progress
		// for the faction.
		pendingContentRequestTypes[faction] = new List<EContentType>();
		pendingContentRequestTypes[faction].Add(EContentType.HERO);
		pendingContentRequestTypes[faction].Add(EContentType.SOLIDER);
		pendingContentRequestTypes[faction].Add(EContentType.SPELL);
		pendingContentRequestTypes[faction].Add(EContentType.ENHANCEMENT);
		pendingContentRequestTypes[faction].Add(EContentType.TOTEM);
		
		RefreshContentForFaction(faction);
	}
	
	/// <summary>
	/// Loads only the type at the head of the pending queue; it is called again from
	/// OnContentReceived and ShowUpdatedFaction until the queue empties.
	/// </summary>
	public void RefreshContentForFaction(EFactionId faction) {
		// Start with the first of the content types that need request
		// So long as the faction hasn't been retrieved, request anyway
		if(!checklists.ContainsKey(faction)) return;
		
		if(retrievedFactionsContent.Contains(faction)) {
			// The faction no longer counts as retrieved while its content is being reloaded.
			retrievedFactionsContent.Remove(faction);
		}
		// If there's no more pending content in this faction, stop here
		if(!pendingContentRequestTypes.ContainsKey(faction)|| pendingContentRequestTypes[faction].Count == 0) {
			return;
		}
		
		// Build a list of content for this faction
		EContentType contentType = pendingContentRequestTypes[faction][0];
		
		List<long> cardIds = new List<long>();	
		// contentRequired is false here, so ids are taken from every item of this type, loaded or
		// not.
		List<CogChecklistItem> cardChecklist = GetFactionByType(faction, contentType);
		
		foreach(CogChecklistItem item in cardChecklist) {
			cardIds.Add(item.contentId);
		}
		
		
		var keys = new List<CoreDataService.KeyAndRevision>();
		foreach(var cardId in cardIds) {
			CogItemData card = CogDataManager.GetCardData(cardId);
			// Unknown cards are fetched by id alone; known cards only add the extra keys they
			// still lack.
			if(card == null) {
				keys.Add(new CoreDataService.KeyAndRevision(){ contentId = cardId });
			} else {
				if(!CogDataUtil.HasAllRequiredContent(card as CogCardData))
					keys.AddRange(CogDataUtil.GetRequiredContent(cardId, 0));
			}
		}
		
		// With nothing to fetch the type is finished at once; otherwise the content-received
		// notification brings control back here.
		if(keys.Count > 0) {
			CogDataManager.Fetch(keys);
		} else {
			ShowUpdatedFaction(faction);
		}
	}
			
	private void OnContentReceived(Dictionary<string,object> notificationData) {
		// Listen for cards
		foreach(KeyValuePair<EFactionId, List<CogChecklistItem>> entry in checklists) {
			// Re-checks every faction still loading, since the notification does not say which
			// faction the content was for.
			if(contentRequestInProgress.Contains(entry.Key) && !retrievedFactionsContent.Contains(entry.Key)) {
				RefreshContentForFaction(entry.Key);
			}
		}
	}
	
	/// <summary>
	/// Called only when the head type has no missing cards; it removes that type, attaches data and
	/// continues with the next type.
	/// </summary>
	private void ShowUpdatedFaction(EFactionId faction) {
		// Add the card updates and send the refresh
		if(!pendingContentRequestTypes.ContainsKey(faction) || pendingContentRequestTypes[faction].Count == 0) return;
		EContentType contentType = pendingContentRequestTypes[faction][0];
		pendingContentRequestTypes[faction].Remove(contentType);
		
		// Card data is reattached for every item in the faction, not only items of the type just
		// finished.
		foreach(CogChecklistItem item in checklists[faction]) {
			item.cardData = CogDataManager.GetCardData(item.contentId);
		}
		
		Dictionary<string,object> notificationData = new Dictionary<string, object>();
		notificationData.Add("faction", faction);
		notificationData.Add("cardType", contentType);
		CogNotificationController.Instance.SendNotification("cogChecklistContentUpdated", notificationData);
		
		if(pendingContentRequestTypes[faction].Count > 0) {
			RefreshContentForFaction(faction);
		} else {
			ShowCompletedFaction(faction);
		}
	}
	
	/// <summary>
	/// Clears the faction's pending and in-progress state and marks it retrieved, which makes
	/// FactionRetrieved return true.
	/// </summary>
	private void ShowCompletedFaction(EFactionId faction) {
		if(pendingContentRequestTypes.ContainsKey(faction)) {
			pendingContentRequestTypes.Remove(faction);
		}
		if(contentRequestInProgress.Contains(faction)) {
			contentRequestInProgress.Remove(faction);
		}
		if(!retrievedFactionsContent.Contains(faction)) {
			retrievedFactionsContent.Add(faction);
		}
		CogNotificationController.Instance.SendNotification("cogChecklistComplete");
	}
	
	/// <summary>
	/// Collects items of the type across all factions, loaded or not.
	/// </summary>
	public List<CogChecklistItem> GetItemsOfCardType(EContentType type) {
		List<CogChecklistItem> cards = new List<CogChecklistItem>();
		
		foreach(KeyValuePair<EFactionId, List<CogChecklistItem>> entry in checklists) {
			foreach(CogChecklistItem item in entry.Value) {
				if(item.IsContentType(type)) {
					cards.Add(item);
				}			
			}
		}
		
		return cards;
	}
	
	/// <summary>
	/// Returns the first item with the id, searching factions in dictionary order, or null when
	/// none matches.
	/// </summary>
	public CogChecklistItem GetItemWithId(long itemId) {
		foreach(KeyValuePair<EFactionId, List<CogChecklistItem>> entry in checklists) {
			foreach(CogChecklistItem item in entry.Value) {
				if(item.contentId == itemId) {
					return item;
				}			
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Also returns true when no item of the type exists, because the loop never runs.
	/// </summary>
	public bool AllItemsOwned(EContentType type) {
		foreach(CogChecklistItem item in GetItemsOfCardType(type)) {
			if(item.count == 0) return false;
		}
			
		return true;
	}
	
	/// <summary>
	/// For each avatar item in the listed factions, links it to the faction item whose Name matches
	/// its AvatarName; only avatars in the collection are returned, keyed by AvatarName, so a later
	/// duplicate name overwrites an earlier one.
	/// </summary>
	public Dictionary<string, CogChecklistItem.AvatarData> GetAvatars(List<EFactionId> factions) {
		Dictionary<string, CogChecklistItem.AvatarData> avatars = new Dictionary<string, CogChecklistItem.AvatarData>();
		foreach(EFactionId faction in factions) {
			if(checklists.ContainsKey(faction)) {
				foreach(CogChecklistItem item in checklists[faction]) {
					if(item.IsContentType(EContentType.AVATAR)) {
						CogChecklistItem itemForAvatar = GetLinkedItemForAvatar(item);
						if(itemForAvatar != null) {
							item.SetAsAvatar(itemForAvatar);
							if(item.avatarData.inCollection) {
								avatars[item.AvatarName] = item.avatarData;
							}
						}
					}
				}
			}
		}
		return avatars;
	}
	
	/// <summary>
	/// Searches only the avatar's own faction; the caller has already checked that faction exists
	/// in checklists.
	/// </summary>
	private CogChecklistItem GetLinkedItemForAvatar(CogChecklistItem avatarItem) {
		foreach(CogChecklistItem linkedItem in checklists[avatarItem.faction]) {
			if(linkedItem.Name == avatarItem.AvatarName) {
				return linkedItem;
			}
		}
		
		return null;
	}
	
	// These card lookup functions don't need the full card data- only the checklist variables
	public bool IsCardOwned(long cardId) {
		return GetNumberOwned(cardId) > 0;
	}

	public bool IsCardExtra(long cardId) {
		// Needs at least three copies, e.g. a count of 3 is extra and a count of 2 is not.
		return GetNumberOwned(cardId) > 2;
	}
	
	public int GetNumberOwned(long cardId) {
		CogChecklistItem item = GetItemWithId(cardId);
		// Cards not on the checklist count as zero owned.
		return item != null ? (int)item.count : 0;
	}
}
