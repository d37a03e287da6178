/*
 * Runs the component crafting screen. It lists recipes, shows the ingredients of the selected one
 * and sends the craft request. Start registers notification listeners and requests the component
 * inventory behind a loading dialog. The collection notification asks for recipes once, and
 * OnRecipesRetrieved stores them and fetches missing card and component data. OnContentReceived
 * then rebuilds the recipe list and the ingredient list. Choosing a recipe goes through EquipCard.
 * The craft button plays effects and, one second later, opens a dialog and sends the request. The
 * reply is shown after at least MIN_CRAFT_TIME, and on success the inventory is requested again.
 */
using System.Collections;
using System.Collections.Generic;
using CogNetwork;
using CardCraftingService = CogNetwork.CardCraftingService;
using CoreDataService = CogNetwork.CoreDataService;
using UnityEngine;
using System;

public class CogComponentCraftingController : CogCollectionScreenController
{
	/// <summary>
	/// Seconds the crafting dialog stays in its in-progress state at minimum: a reply after 1.2 s
	/// waits another 1.8 s before the result is shown.
	/// </summary>
	private const float MIN_CRAFT_TIME = 3f;
	/// <summary>
	/// True until recipes arrive successfully. While true, collection notifications request recipes
	/// and content notifications are ignored.
	/// </summary>
	private bool _recipesRequired = true;
	/// <summary>
	/// Keyed by each recipe's contentId, the card it produces. The recipe list, selection and
	/// CanCraft all look recipes up by card ID.
	/// </summary>
	private Dictionary<long, CardCraftingService.Recipe> _recipes = new Dictionary<long, CardCraftingService.Recipe>();
	
	private CogDragArea _craftingComponentsDragArea;
	private CogDragArea _recipesArea;
	private CogCardInstance _selectedRecipeCardInstance;
	private GameObject _selectedRecipeCardObject;
	private Transform _selectedRecipeParentTransform;
	private CogTextMesh _noSelectedRecipeIndicator;
	private CogTextMesh _howToSelectRecipeIndicator;
	/// <summary>
	/// The list entry currently showing the selection marker; EquipCard hides its marker before
	/// marking the next one.
	/// </summary>
	private CogDeckBuilderDetailsCard _selectedBottomRecipeCard;
	private CogButton _craftButton;
	private GameObject _enoughLabel;
	private bool _refreshingInventory;
	private GameObject _loadingModal;
	private GameObject _craftingModal;
	private string _selectedRecipeName;
	private float craftStartTime;
	/// <summary>
	/// Holds the server error between OnCraftingComplete and the delayed ShowCraftingFailure, since
	/// Invoke cannot pass arguments.
	/// </summary>
	private string failedCraftMessage;
	
	protected override void Start()
	{
		base.Start();
		
		if(CogLobbyChatGUIController.Instance != null)
		{
			CogLobbyChatGUIController.Instance.HideTab();
		}
		
		_craftingComponentsDragArea = CogTransform.FindChild("CraftingComponents").FindChild("DragArea").GetComponent<CogDragArea>();
		_recipesArea = CogTransform.FindChild("Recipes").FindChild("DragArea").GetComponent<CogDragArea>();
		
		_selectedRecipeParentTransform = CogTransform.FindChild("SelectedCard").FindChild("BigCardParent");
		_noSelectedRecipeIndicator = CogTransform.FindChild("SelectedCard").FindChild("NoSelectedLabel").GetComponent<CogTextMesh>();
		_howToSelectRecipeIndicator = CogTransform.FindChild("CraftingComponents").FindChild("NoSelectedLabel").GetComponent<CogTextMesh>();
		_craftButton = CogTransform.FindChild("CraftButton").GetComponent<CogButton>();
		_craftButton.ButtonPressedEvent += OnCraftButton;
		// Stays disabled until EquipCard selects a recipe that CanCraft accepts.
		_craftButton.SetEnabled(false);
		_enoughLabel = CogTransform.FindChild("CraftingComponents").FindChild("EnoughLabel").gameObject;
		_enoughLabel.SetActive(false);
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogFactionCollectionAvailable", OnCollectionReceived);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogRecipesRetrieved", OnRecipesRetrieved);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDragAreaRefreshed", OnDragAreaRefreshed);
		
		CogInventoryManager.Instance.ClearOwnedComponents();
		CogInventoryManager.Instance.RequestInventory(CogConstants.CardType.Component);
		// The dialog stays open until RefreshRecipes finishes or a recipe request fails.
		CogWindowController.Instance.ShowLoadingDialog(ref _loadingModal, "Loading... Please Wait...");
	}
	
	private void OnContentReceived(Dictionary<string, object> notificationData)
	{
		// Before recipes have loaded there is nothing to resolve, so content notifications are
		// ignored.
		if(!_recipesRequired)
		{
			List<CoreDataService.KeyAndRevision> requiredCardContent = new List<CoreDataService.KeyAndRevision>();
			foreach(KeyValuePair<long, CardCraftingService.Recipe> kvp in _recipes)
			{
				if(CogDataManager.HasCardData(kvp.Key))
				{
					CogItemData cardItemData = CogDataManager.GetCardData(kvp.Key);
					List<CoreDataService.KeyAndRevision> reqContent = CogDataUtil.GetRequiredContent(cardItemData.id, cardItemData.Revision);
					if(reqContent != null)
					{
						requiredCardContent.AddRange(reqContent);
					}
				}
			}
			
			// When more content is needed, the fetch triggers another content notification, and
			// refreshing waits for it.
			if(requiredCardContent.Count > 0)
			{
				CogDataManager.Fetch(requiredCardContent);
			}
			else
			{
				RefreshRecipes();
				RefreshRecipeComponents();
			}
		}
	}
	
	protected void OnCollectionReceived(Dictionary<string, object> notificationData)
	{
		if(_recipesRequired)
		{
			CogNetworkController.Instance.Send(new CardCraftingService.GetRecipesRequest());
		}
		else
		{
			RefreshRecipes();
			RefreshRecipeComponents();
		}
		
		// An open crafting dialog means a craft has finished, so the dialog switches to its final
		// state.
		if(_craftingModal != null)
		{
			ShowFinalCraftingDialog();
		}
	}
	
	private void OnRecipesRetrieved(Dictionary<string, object> notificationData)
	{
		// Read before the gate, so every recipe notification must carry "success".
		bool success = (bool) notificationData["success"];
		
		if(!_recipesRequired)
			return;
		
		if(!success)
		{
			CogWindowController.Instance.CloseLoadingDialog(ref _loadingModal);
			
			string error = (string) notificationData["error"];
			CogWindowController.Instance.DisplayOKDialog("ERROR", error, "OK", false);
			return;
		}
		
		// Cleared only on success, so after a failure the next collection notification asks for
		// recipes again.
		_recipesRequired = false;
		
		_recipes = new Dictionary<long, CardCraftingService.Recipe>();
		List<CardCraftingService.Recipe> recipes = (List<CardCraftingService.Recipe>) notificationData["recipes"];
		foreach(CardCraftingService.Recipe recipe in recipes)
		{
			// A repeated contentId keeps the last recipe received.
			_recipes[recipe.contentId] = recipe;
		}
		
		// Gathers, without duplicates, recipe cards with no card data and ingredients whose
		// component data lookup fails.
		List<long> requiredContentIds = new List<long>();
		
		foreach(KeyValuePair<long, CardCraftingService.Recipe> kvp in _recipes)
		{
			if(!CogDataManager.HasCardData(kvp.Key) && !requiredContentIds.Contains(kvp.Key))
			{
				requiredContentIds.Add(kvp.Key);
			}
			
			if(kvp.Value != null)
			{
				foreach(CardCraftingService.RecipeIngredient ingredient in kvp.Value.ingredients)
				{
					if(ingredient != null)
					{
						if(!CogDataManager.GetComponentData(ingredient.contentId) && !requiredContentIds.Contains(ingredient.contentId))
						{
							requiredContentIds.Add(ingredient.contentId);
						}
					}
				}
			}
		}
		
		if(requiredContentIds.Count == 0)
		{
			// Nothing is missing, so the content step runs directly; it ignores its argument, so
			// null is passed.
			OnContentReceived(null);
			return;
		}
		else
		{
			CogDataManager.Fetch(requiredContentIds);
		}
	}
	
	private void RefreshRecipes()
	{
		List<CogCardInstance> cards = new List<CogCardInstance>();
		foreach(KeyValuePair<long, CardCraftingService.Recipe> kvp in _recipes)
		{
			CogItemData card = CogDataManager.GetCardData(kvp.Key);
			if(card != null)
			{
				// Each recipe with card data becomes a placeholder instance for the list; recipes
				// without data are logged and skipped.
				CogCardInstance ici = new CogCardInstance(card.id, -1, CogCardInstance.CardState.InDeck, 0, 1);
				cards.Add(ici);
			}
			else
			{
				Debug.LogWarning("No data found for " + kvp.Key);
			}
		}
		CollectionArea.RefreshCollection(cards, true, false);
		
		// Update black fades
		CogCardGUIController[] cardDisplays = CollectionArea.CollectionDragArea.CogTransform.GetComponentsInChildren<CogCardGUIController>();
		foreach(CogCardGUIController cardGui in cardDisplays)
		{
			CogItemData card = cardGui.CardData;
			// The lookup relies on every card shown in the collection area having a recipe entry.
			bool canCraft = CanCraft(_recipes[card.id]);
			if(canCraft)
			{
				// A craftable recipe gets a fully transparent fade; a blocked one gets alpha 0.7
				// and, if a faction level is short, a label naming it.
				cardGui.gameObject.transform.FindChild("CardContent").FindChild("BlackFade").GetComponent<tk2dBaseSprite>().color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
				cardGui.gameObject.transform.FindChild("CardContent").FindChild("FactionLevelRequiredLabel").GetComponent<CogTextMesh>().SetText("empty", LocalizationSettings.LanguageFiles.Game);
			}
			else
			{
				cardGui.gameObject.transform.FindChild("CardContent").FindChild("BlackFade").GetComponent<tk2dBaseSprite>().color = new Color(0.0f, 0.0f, 0.0f, 0.7f);
				
				foreach(CardCraftingService.RecipeFaction faction in _recipes[card.id].factions)
				{
					int? levelRequired = faction.levelRequired;
					if(levelRequired != null && CogPlayerController.Instance.Player.FactionLevel[CogUtil.ConvertFactionFromServerToClient(faction.factionId)] < (int)levelRequired)
					{
						cardGui.gameObject.transform.FindChild("CardContent").FindChild("FactionLevelRequiredLabel").GetComponent<CogTextMesh>().SetText("componentCrafting.FactionLevelRequired", LocalizationSettings.LanguageFiles.Menus, CogUtil.ConvertFactionFromServerToClient(faction.factionId), faction.levelRequired);
						// Only the first faction requirement the player misses is shown.
						break;
					}
				}
			}
		}
		
		UpdateDragAreaEmptyLabels();
		
		CogWindowController.Instance.CloseLoadingDialog(ref _loadingModal);
	}
	
	/// <summary>
	/// Passing a null card and entry through EquipCard clears the selection; if nothing is
	/// selected, null equals null and the call returns false.
	/// </summary>
	public void UnequipSelectedRecipe()
	{
		Dictionary<string, object> notificationData = new Dictionary<string, object>();
		notificationData["cardData"] = null;
		notificationData["dragEntry"] = null;
		
		EquipCard(notificationData);
	}
	
	public override bool EquipCard(Dictionary<string, object> notificationData)
	{
		CogCardInstance card = (CogCardInstance) notificationData["cardData"];
		// Re-selecting the current recipe does nothing and reports failure.
		if(card == _selectedRecipeCardInstance)
		{
			return false;
		}
		
		bool canCraft = false;
		if(card != null)
		{
			canCraft = CanCraft(_recipes[card.CardData.id]);
		}
		_craftButton.SetEnabled(canCraft);
		// The label shows only when a recipe is selected but cannot be crafted.
		_enoughLabel.SetActive(card != null && !canCraft);
		
		CogDeckBuilderDetailsCard dragEntry = (CogDeckBuilderDetailsCard) notificationData["dragEntry"];
		if(_selectedBottomRecipeCard != null)
		{
			Transform selectedSprite = _selectedBottomRecipeCard.CogTransform.FindChild("CardContent").FindChild("SelectedCard");
			selectedSprite.gameObject.SetActive(false);
		}
		if(dragEntry != null)
		{
			Transform selectedSprite = dragEntry.CogTransform.FindChild("CardContent").FindChild("SelectedCard");
			selectedSprite.gameObject.SetActive(true);
			CogScaleTransformBehavior scaleBehavior = dragEntry.CogTransform.FindChild("CardContent").FindChild("SelectedCard").FindChild("SelectedArrow").GetComponent<CogScaleTransformBehavior>();
			// Taking absolute values forces the arrow and its shadow to positive Y scale and
			// position, whatever state they were left in.
			scaleBehavior.SetLocalScaleY(Math.Abs(scaleBehavior.GetLocalScale().y));
			scaleBehavior.SetLocalPositionY(Math.Abs(scaleBehavior.GetLocalPosition().y));
			scaleBehavior = dragEntry.CogTransform.FindChild("CardContent").FindChild("SelectedCard").FindChild("SelectedArrowShadow").GetComponent<CogScaleTransformBehavior>();
			scaleBehavior.SetLocalScaleY(Math.Abs(scaleBehavior.GetLocalScale().y));
			scaleBehavior.SetLocalPositionY(Math.Abs(scaleBehavior.GetLocalPosition().y));
		}
		_selectedBottomRecipeCard = dragEntry;
		
		// The 0.2 s delay lets the outgoing label or card fade finish before the new content
		// appears.
		float delay = 0.0f;
		
		if(_selectedRecipeCardObject == null)
		{
			_noSelectedRecipeIndicator.FadeOut(0.2f, 0.0f);
			_howToSelectRecipeIndicator.FadeOut(0.2f, 0.0f);
			delay = 0.2f;
		}
		
		if(_selectedRecipeCardObject != null)
		{
			CogUtil.FadeAndDestroy(_selectedRecipeCardObject.GetComponent<CogMonoBehaviour>(), 0.2f);
			delay = 0.2f;
		}
		
		_selectedRecipeCardInstance = card;
		// Cancelling pending calls keeps a quick re-selection from building a stale card or
		// bringing back the empty labels.
		CancelInvoke("BuildSelectedCard");
		CancelInvoke("ShowNoSelection");
		if(_selectedRecipeCardInstance != null)
		{
			Invoke("BuildSelectedCard", delay);
		}
		else
		{
			Invoke("ShowNoSelection", delay);
		}
		
		// Emptying the area makes RefreshRecipeComponents rebuild entries for the new recipe
		// instead of updating the old ones.
		_craftingComponentsDragArea.RemoveAllEntries();
		
		RefreshRecipeComponents();
		
		return true;
	}
	
	private void ShowNoSelection()
	{
		_noSelectedRecipeIndicator.FadeIn(0.2f, 0.0f);
		_howToSelectRecipeIndicator.FadeIn(0.2f, 0.0f);
	}
	
	/// <summary>
	/// Runs after the EquipCard delay, so it builds whichever recipe is selected when it fires.
	/// </summary>
	private void BuildSelectedCard()
	{
		_selectedRecipeCardObject = CogCardGUIController.BuildCard(_selectedRecipeCardInstance.CardData, false, true);
		CogDeckMenuUtil.PrepareLargeCardAsSmall(_selectedRecipeCardObject, _selectedRecipeParentTransform);
	}
	
	private void RefreshRecipeComponents()
	{
		if(_selectedRecipeCardInstance == null)
		{
			return;
		}
		
		List<CardCraftingService.RecipeIngredient> inputComps = _recipes[_selectedRecipeCardInstance.ItemData.id].ingredients;
		if(inputComps != null || inputComps.Count == 0)
		{
			// An empty area gets one stacked entry per ingredient, numbered by numCards. A
			// non-empty one only has its owned counts refreshed.
			if(_craftingComponentsDragArea.GetObjectsForActiveGroup().Count == 0)
			{
				int numCards = 0;
				foreach(CardCraftingService.RecipeIngredient comp in inputComps)
				{
					CogComponentData compData = CogDataManager.GetComponentData(comp.contentId);
					
					if(compData != null)
					{
						CogCardInstance cardInstance = new CogCardInstance(compData.id, -1, CogCardInstance.CardState.InDeck, 0, 1);
						CogDeckBuilderDetailsCard cardEntry = CogDeckMenuUtil.AddStackedCardToDragArea(cardInstance, this, _craftingComponentsDragArea, Vector3.zero, false, true, true, numCards++, false);
						CogComponentCardGUIController cardGui = cardEntry.GetComponent<CogComponentCardGUIController>();
						cardGui.ShowOwnedCount();
						int numOwned = CogInventoryManager.Instance.GetNumberOwned(comp.contentId);
						// Ingredients the player owns none of are darkened with a 0.6 alpha fade.
						if(numOwned == 0)
						{
							cardGui.CogTransform.FindChild("CardContent").FindChild("BlackFade").GetComponent<tk2dBaseSprite>().color = new Color(0.0f, 0.0f, 0.0f, 0.6f);
						}
						
					}
					else
					{
						Debug.LogWarning("Failed to find component data for " + comp);
					}
				}
				_craftingComponentsDragArea.InvalidateAllChildrenPositions();
			}
			else
			{
				foreach(CogDraggableObject draggableObject in _craftingComponentsDragArea.GetObjectsForActiveGroup())
				{
					CogDeckBuilderDetailsCard cardEntry = (CogDeckBuilderDetailsCard)draggableObject;
					CogComponentCardGUIController cardGui = cardEntry.GetComponent<CogComponentCardGUIController>();
					
					cardGui.ShowOwnedCount();
					int numOwned = CogInventoryManager.Instance.GetNumberOwned(cardGui.CardInstance.ItemData.id);
					if(numOwned == 0)
					{
						cardGui.CogTransform.FindChild("CardContent").FindChild("BlackFade").GetComponent<tk2dBaseSprite>().color = new Color(0.0f, 0.0f, 0.0f, 0.6f);
					}
				}
			}
		}
		else
		{
			Debug.LogError("Couldn't find recipe requirements");
		}
		
		UpdateDragAreaEmptyLabels();
	}
	
	private void OnCraftButton(CogButton source)
	{
		// Input stays blocked during the one-second effects and is released in
		// CraftingEffectsComplete.
		CogWindowController.Instance.ClearBlockerOn();
		CogUtil.ApplyEffectToGUI("Effects/Card_Exp_Gained", _selectedRecipeCardObject);
		CogSoundController.PlaySound(CogSoundController.Instance.cardOpenRare, Vector3.zero, 1f);
		CogSoundController.PlaySound(CogSoundController.Instance.cardBurn, Vector3.zero, 1f);
		
		List<CogDraggableObject> entries = _craftingComponentsDragArea.GetObjectsForActiveGroup();
		foreach(CogDraggableObject entry in entries)
		{
			// Each ingredient entry plays its own effect and leaves the area after one second,
			// matching the delay before the request is sent.
			StartCoroutine(GrindComponent(entry));
		}
		
		Invoke("CraftingEffectsComplete", 1.0f);
	}
	
	private void CraftingEffectsComplete()
	{
		ShowNewCraftingDialog();
		CogWindowController.Instance.ClearBlockerOff();
		
		craftStartTime = Time.realtimeSinceStartup;
		
		// The listener is added per craft and removed in OnCraftingComplete, so each craft gets
		// one reply handler.
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogCraftingComplete", OnCraftingComplete);
		CardCraftingService.CraftRecipeRequest request = new CardCraftingService.CraftRecipeRequest();
		request.recipeId = _recipes[_selectedRecipeCardInstance.CardData.id].id;
		CogNetworkController.Instance.Send(request);
	}
	
	private void OnCraftingComplete(Dictionary<string, object> notificationData)
	{
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogCraftingComplete", OnCraftingComplete);
		
		// Must run before UnequipSelectedRecipe, which sets _selectedRecipeCardInstance to null;
		// the dialogs that follow use the cached _selectedRecipeName instead.
		CogUtil.RemoveFromSaveDataList_long("cogRecipePromptsShown", _selectedRecipeCardInstance.CardData.id);
		
		UnequipSelectedRecipe();
		
		float numSeconds = Time.realtimeSinceStartup - craftStartTime;
		// Measured in unscaled real time, so a reply arriving at 4 s gives no delay, while one at
		// 0.5 s waits 2.5 s.
		float delay = (numSeconds >= MIN_CRAFT_TIME) ? 0.0f : MIN_CRAFT_TIME - numSeconds;
		if((bool) notificationData["success"])
		{
			Invoke("ShowCraftingSuccess", delay);
			return;
		}
		else
		{
			failedCraftMessage = (string) notificationData["error"];
			Invoke("ShowCraftingFailure", delay);
		}
	}
	
	private void ShowCraftingSuccess()
	{
		ShowSuccessCraftingDialog();
		
		// Owned counts are cleared and requested again so the list reflects what the craft used up
		// and produced.
		CogInventoryManager.Instance.ClearOwnedComponents();
		CogInventoryManager.Instance.RequestInventory(CogConstants.CardType.Component);
		_refreshingInventory = true;
	}
	
	private void ShowCraftingFailure()
	{
		ShowFailedCraftingDialog(failedCraftMessage);
		Debug.LogError("[dev] Crafting failed");
	}
	
	/// <summary>
	/// Runs alongside the other ingredients' coroutines; the entry is removed after its effect has
	/// played for one second.
	/// </summary>
	private IEnumerator GrindComponent(CogDraggableObject entry)
	{
		CogUtil.ApplyEffectToGUI("Effects/Card_Fused", entry.gameObject);
		yield return new WaitForSeconds(1.0f);
		_craftingComponentsDragArea.RemoveEntry(entry, true);
	}
	
	private void OnDragAreaRefreshed(Dictionary<string, object> notificationData)
	{
		_recipesArea.InvalidateAllChildrenPositions();
		UpdateDragAreaEmptyLabels();
	}
	
	private void UpdateDragAreaEmptyLabels()
	{
		// The NoneLabel shows only while the recipe area's active group has no entries.
		CogTransform.FindChild("NoneLabel").gameObject.SetActive(_recipesArea.GetObjectsForActiveGroup().Count == 0);
	}
	
	protected void ShowNewCraftingDialog()
	{
		if(_craftingModal != null)
		{
			CogWindowController.Instance.CloseWindow(_craftingModal);
		}
		// Any earlier dialog is closed first, so at most one crafting dialog is tracked in
		// _craftingModal.
		_craftingModal = CogWindowController.Instance.OpenWindow("Menus/ComponentCrafting/CraftingDialog", true, true);
		_craftingModal.GetComponent<CogScaleTransformBehavior>().Refresh();
		
		CogDragArea card = _craftingModal.transform.FindChild("DialogBox").FindChild("CraftingContent").FindChild("CraftingCard").GetComponent<CogDragArea>();
		CogDeckMenuUtil.AddStackedCardToDragArea(_selectedRecipeCardInstance, this, card, Vector3.one, false, false, false, -1, false);
		
		// Cached because the selection is cleared before the success or failure text is filled in.
		_selectedRecipeName = _selectedRecipeCardInstance.CardData.DisplayName;
		CogTextMesh text = _craftingModal.transform.FindChild("DialogBox").FindChild("CraftingContent").FindChild("MessageLabel").GetComponent<CogTextMesh>();
		text.SetTextWithReplace("componentCrafting.CraftingDetails", LocalizationSettings.LanguageFiles.Menus, "#x", _selectedRecipeName);
		
		_craftingModal.transform.FindChild("DialogBox").FindChild("CraftingContent").FindChild("SuccessContent").gameObject.SetActive(false);
		_craftingModal.transform.FindChild("DialogBox").FindChild("FailContent").gameObject.SetActive(false);
	}
	
	protected void ShowSuccessCraftingDialog()
	{
		// Result updates are dropped when no crafting dialog is open.
		if(_craftingModal == null)
		{
			return;
		}
		
		_craftingModal.transform.FindChild("DialogBox").FindChild("CraftingContent").FindChild("Title").GetComponent<CogTextMesh>().SetText("componentCrafting.Complete", LocalizationSettings.LanguageFiles.Menus);
		CogTextMesh text = _craftingModal.transform.FindChild("DialogBox").FindChild("CraftingContent").FindChild("MessageLabel").GetComponent<CogTextMesh>();
		text.SetTextWithReplace("componentCrafting.CompleteDetails", LocalizationSettings.LanguageFiles.Menus, "#x", _selectedRecipeName);
	}
	
	protected void ShowFinalCraftingDialog()
	{
		if(_craftingModal == null)
		{
			return;
		}
		
		_craftingModal.transform.FindChild("DialogBox").FindChild("CraftingContent").FindChild("SuccessContent").gameObject.SetActive(true);
	}
	
	protected void ShowFailedCraftingDialog(string message = null)
	{
		if(_craftingModal == null)
		{
			return;
		}
		
		CogTextMesh text = _craftingModal.transform.FindChild("DialogBox").FindChild("FailContent").FindChild("MessageLabel").GetComponent<CogTextMesh>();
		// A server message is shown as given; without one, the localized template is filled with
		// the recipe name.
		if(string.IsNullOrEmpty(message))
		{
			text.SetTextWithReplace("componentCrafting.FailDetails", LocalizationSettings.LanguageFiles.Menus, "#x", _selectedRecipeName);
		}
		else
		{
			text.SetPreParsedText(message);
		}
		
		_craftingModal.transform.FindChild("DialogBox").FindChild("CraftingContent").gameObject.SetActive(false);
		_craftingModal.transform.FindChild("DialogBox").FindChild("FailContent").gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Requires every ingredient quantity to be owned and every faction level to be met, with a
	/// null levelRequired meaning no requirement. Needing 3 of a component but owning 2 returns
	/// false.
	/// </summary>
	private bool CanCraft(CardCraftingService.Recipe recipe)
	{
		foreach(CardCraftingService.RecipeIngredient ingredient in recipe.ingredients)
		{
			int owned = CogInventoryManager.Instance.GetNumberOwned(ingredient.contentId);
			if(owned < ingredient.quantity)
			{
				return false;
			}
		}
		
		foreach(CardCraftingService.RecipeFaction faction in recipe.factions)
		{
			int? levelRequired = faction.levelRequired;
			if(levelRequired != null && CogPlayerController.Instance.Player.FactionLevel[CogUtil.ConvertFactionFromServerToClient(faction.factionId)] < (int)levelRequired)
			{
				return false;
			}
		}
		
		return true;
	}
	
	protected override void OnDestroy ()
	{
		// Removes the four listeners registered in Start.
		base.OnDestroy ();
		
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogFactionCollectionAvailable", OnCollectionReceived);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogRecipesRetrieved", OnRecipesRetrieved);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDragAreaRefreshed", OnDragAreaRefreshed);
	}
}
