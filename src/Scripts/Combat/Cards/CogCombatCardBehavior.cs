/*
 * Drives one card in a player's combat hand: it shows the card's deploy cost, tracks cost
 * modifiers and attached conditions, and turns selection, dragging and double-press into calls on
 * the combat controller. InitWithDeckInfo must run first, because it finds the cost badge
 * children, builds the modifier lists and subscribes to phase and ability-cancellation
 * notifications. Those notifications, and any change to the modifiers, feed OnPhaseUpdated, which
 * uses the phase controller and the card's extra requirements to decide through SetEnabled whether
 * the card can be used. OnDestroy releases listed textures and unsubscribes the same three
 * notifications.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CogCombatCardBehavior : CogDraggableObject, System.IComparable<CogCombatCardBehavior> {
	/// <summary>
	/// One list of modifiers per card attribute. GetAttribute applies a list's modifiers in the
	/// order they were added.
	/// </summary>
	protected Dictionary<CogConstants.CardAttribute, List<CogAttributeModifier>> attributeModifiers;
	protected List<CogCardCondition> cardConditions;
	
	public List<CogCardCondition> CardConditions {
		get {
			return cardConditions;
		}
	}
	public CogCombatDeckController deckController;
	public CogCardData CardData;
	public CogCardInstance CardInstance;
	
	protected tk2dBaseSprite sprite;
	private tk2dBaseSprite amountTypeSprite;
	private tk2dBaseSprite amountBackgroundSprite;
	private CogTextMesh amountLabel;

	public GameObject highlightObject;

	/// <summary>
	/// Set to -1 for player two's cards; XScale returns this value.
	/// </summary>
	protected float unitFacing = 1;

	public bool isEnabled;
	/// <summary>
	/// While set, single presses do not select the card, and button presses and drag stops are not
	/// passed to the base class.
	/// </summary>
	bool menuActivated;
	
	long _cardInstanceID;
	public long CardInstanceID {
		get {
			return _cardInstanceID;
		}
		set {
			_cardInstanceID = value;
		}
	}

	public bool PlayedDealtSound { get; set; }
	
	public Color attributeOverColor = new Color (0, 1, 0, 1);
	public Color attributeUnderColor = new Color (1, 0, 0, 1);
	public Color attributeNormalColor = new Color (1, 1, 1, 1);

	public CogAbilityTargeter targeter;

	public override float XScale {
		get {
			return unitFacing;
		}
	}
	
	protected GameObject _selectedEffect;
	public string SelectedEffectPath;

	public bool ForceDisable;
	
	public float scaleUpPercent = 0.3f;
	public float scaleUpDuration = 0.1f;
	
	/// <summary>
	/// Finds the Amount, AmountBg and Label children by name, so the card object must have that
	/// hierarchy. The cost badge shows the first nonzero cost in the order amethyst, emerald, gold;
	/// if all three are zero it shows the neutral cost with the neutral icon.
	/// </summary>
	public virtual void InitWithDeckInfo(CogCombatDeckController controller, CogCardData cardData) {
		this.deckController = controller;
		this.CardData = cardData;

		sprite = GetComponent<tk2dBaseSprite>();
		amountTypeSprite = CogTransform.FindChild("Amount").GetComponent<tk2dBaseSprite>();
		amountBackgroundSprite = amountTypeSprite.transform.FindChild("AmountBg").GetComponent<tk2dBaseSprite>();
		amountLabel = amountBackgroundSprite.transform.FindChild("Label").GetComponent<CogTextMesh>();
		
		// The label's own starting color replaces the default white, so SetOpacity and the cost
		// coloring restore that color.
		attributeNormalColor = amountLabel.color;
		
		attributeModifiers = new Dictionary<CogConstants.CardAttribute, List<CogAttributeModifier>> ();
		// Every enum value gets an empty list up front. That is why AddAttributeModifier and
		// RemoveAttributeModifier can index the dictionary directly.
		foreach (CogConstants.CardAttribute attribute in System.Enum.GetValues(typeof(CogConstants.CardAttribute))) {
			attributeModifiers[attribute] = new List<CogAttributeModifier>();
		}
		cardConditions = new List<CogCardCondition>();

		CogCombatGuiController.Instance.dragArea.AddEntry(this, deckController.myPlayer.Name());

		
		string texturePath = null;
		int offset = 0;
		if (cardData.DeployCostAmethyst > 0) {
			texturePath = GetFileForResource(CogConstants.ResourceType.Amethyst);
			offset = cardData.DeployCostAmethyst;
		} else if (cardData.DeployCostEmerald > 0) {
			texturePath = GetFileForResource(CogConstants.ResourceType.Emerald);
			offset = cardData.DeployCostEmerald;
		} else if (cardData.DeployCostGold > 0) {
			texturePath = GetFileForResource(CogConstants.ResourceType.Gold);
			offset = cardData.DeployCostGold;
		} else {
			texturePath = GetFileForResource(CogConstants.ResourceType.None);
			offset = cardData.DeployCostNeutral;
		}
		
		if(this.deckController.myPlayer.Equals(CogCombatController.Instance.playerTwo)) {
			unitFacing = -1f;
			
			CogTransform.FindChild("Amount").GetComponent<CogScaleTransformBehavior>().RemoveNegativeScale();
		}
		
		amountTypeSprite.spriteId = amountTypeSprite.GetSpriteIdByName(texturePath);
		amountLabel.SetPreParsedText(offset.ToString());

		// Cards start disabled. OnPhaseUpdated enables them once the phase allows it.
		SetEnabled(false);
		
		myButton.ButtonPressedEvent += OnSinglePressed;
		myButton.DoublePressedEvent += OnDoublePressed;

		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogPhaseInfoUpdated", OnPhaseUpdated);
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDisableAbilityCancellation", DisableDrag);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogEnableAbilityCancellation", EnableDrag);




	}

	/// <summary>
	/// Maps a resource type to a sprite name in the badge's sprite collection. Any value not listed
	/// falls back to the neutral icon.
	/// </summary>
	private string GetFileForResource(CogConstants.ResourceType resource) {
		switch (resource) {
		case CogConstants.ResourceType.Amethyst:
			return "resource_ruby";
		case CogConstants.ResourceType.Emerald:
			return "resource_emerald";
		case CogConstants.ResourceType.Gold:
			return "resource_gold";
		case CogConstants.ResourceType.None:
			return "resource_neutral";
		}

		return "resource_neutral";
	}

	/// <summary>
	/// Starts from the base cost in CardData and passes it through each modifier in turn. Example:
	/// base emerald cost 3 with one modifier that lowers it by 1 returns 2. It returns 0 when
	/// CardData is null, and non-cost attributes start from 0 before their modifiers run.
	/// </summary>
	public int GetAttribute(CogConstants.CardAttribute attribute) {
		int modifiedAttribute = 0;

		if (CardData != null) {
			switch (attribute) {
			case CogConstants.CardAttribute.AmethystCost:
				modifiedAttribute = CardData.DeployCostAmethyst;
				break;
			case CogConstants.CardAttribute.EmeraldCost:
				modifiedAttribute = CardData.DeployCostEmerald;
				break;
			case CogConstants.CardAttribute.GoldCost:
				modifiedAttribute = CardData.DeployCostGold;
				break;
			case CogConstants.CardAttribute.NeutralCost:
				modifiedAttribute = CardData.DeployCostNeutral;
				break;
			}

			if (attributeModifiers != null && attributeModifiers.ContainsKey(attribute)) {
				foreach (CogAttributeModifier modifier in attributeModifiers[attribute]) {
					modifiedAttribute = modifier.GetModifiedAttribute(modifiedAttribute);
				}
			}
		}

		return modifiedAttribute;
	}

	/// <summary>
	/// Picks the cost group with the same priority that InitWithDeckInfo uses, then colors the
	/// label by comparing the base cost with the modified cost. Example: base 3 modified to 2 uses
	/// attributeOverColor, base 3 modified to 4 uses attributeUnderColor, and equal values use the
	/// normal color. The label then shows the modified value.
	/// </summary>
	void UpdateCardInfoFromConditions() {
		CogConstants.CardAttribute costGroupForAttribute = CardData.DeployCostGold > 0 ? CogConstants.CardAttribute.GoldCost : CogConstants.CardAttribute.NeutralCost;

		if (CardData.DeployCostAmethyst > 0) {
			costGroupForAttribute = CogConstants.CardAttribute.AmethystCost;
			if (CardData.DeployCostAmethyst > GetAttribute(costGroupForAttribute)) {
				amountLabel.ChangeColor(attributeOverColor);
			} else if (CardData.DeployCostAmethyst < GetAttribute(costGroupForAttribute)) {
				amountLabel.ChangeColor(attributeUnderColor);
			} else {
				amountLabel.ChangeColor(attributeNormalColor);
			}
		} else if (CardData.DeployCostEmerald > 0){
			costGroupForAttribute = CogConstants.CardAttribute.EmeraldCost;
			if (CardData.DeployCostEmerald > GetAttribute(costGroupForAttribute)) {
				amountLabel.ChangeColor(attributeOverColor);
			} else if (CardData.DeployCostEmerald < GetAttribute(costGroupForAttribute)) {
				amountLabel.ChangeColor(attributeUnderColor);
			} else {
				amountLabel.ChangeColor(attributeNormalColor);
			}
		} else if ((CardData.DeployCostGold > 0 ? CardData.DeployCostGold : CardData.DeployCostNeutral) > GetAttribute(costGroupForAttribute)) {
			amountLabel.ChangeColor(attributeOverColor);
		} else if ((CardData.DeployCostGold > 0 ? CardData.DeployCostGold : CardData.DeployCostNeutral) < GetAttribute(costGroupForAttribute)) {
			amountLabel.ChangeColor(attributeUnderColor);
		} else {
			amountLabel.ChangeColor(attributeNormalColor);
		}
		
		amountLabel.SetPreParsedText(GetAttribute(costGroupForAttribute).ToString());

		// The cost has changed, so whether the card can be used is evaluated again.
		OnPhaseUpdated(null);
	}

	public void AddAttributeModifier(CogAttributeModifier modifier) {
		// The modifier's attribute selects its list. After adding, the badge is refreshed and the
		// enabled state is checked again.
		List<CogAttributeModifier> modifierList = attributeModifiers[modifier.CardAttribute];
		
		modifierList.Add(modifier);
		
		UpdateCardInfoFromConditions();

	}
	
	public void RemoveAttributeModifier(CogAttributeModifier modifier) {
		UnityEngine.Debug.LogError ("[MG] Remove Attribute Mod from: " + modifier);
		List<CogAttributeModifier> modifierList = attributeModifiers[modifier.CardAttribute];

		modifierList.Remove(modifier);
		
		UpdateCardInfoFromConditions();
	}

	/// <summary>
	/// The condition is told the card before it is parented under the card's transform.
	/// </summary>
	public void AddCondition(CogCardCondition cardCondition) {
		cardConditions.Add(cardCondition);
		
		cardCondition.OnEffectComesIntoPlay(this);
		
		cardCondition.CogTransform.parent = CogTransform;
	}
	
	public void RemoveCondition(CogCardCondition cardCondition) {
		// After OnDestroy has set the list to null, this method does nothing.
		if(cardConditions != null) {
			cardConditions.Remove(cardCondition);
			
			cardCondition.OnEffectLeavesPlay();
		}
	}

	public void UpdateWithCurrentPlayer() {

	}

	/// <summary>
	/// Starting a coroutine on an inactive GameObject is not allowed in Unity, so in that case the
	/// opacity is set immediately instead of tweened over 0.2 seconds.
	/// </summary>
	public void FadeToOpacity(float opacity) {
		if(gameObject.activeInHierarchy) {
			StartCoroutine(
				CogUtil.TweenFloat(
					new CogUtil.SetFloatMethod(ChangeBaseOpacity),
					this.opacity,
					opacity,
					0.2f,
					0f
				)
			);
		} else {
			ChangeBaseOpacity(opacity);
		}
	}

	/// <summary>
	/// Changes only the alpha of the card sprite, badge icon, badge background and label, keeping
	/// their RGB. Reaching zero opacity destroys the selection effect. The effect is rebuilt when
	/// this card is the controller's selected card and it becomes visible again.
	/// </summary>
	protected override void SetOpacity(float opacity) {
		if(sprite != null) {
			sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, opacity);
		}
		
		if(amountTypeSprite != null) {
			amountTypeSprite.color = new Color(amountTypeSprite.color.r, amountTypeSprite.color.g, amountTypeSprite.color.b, opacity);
		}
		
		if(amountBackgroundSprite != null) {
			amountBackgroundSprite.color = new Color(amountBackgroundSprite.color.r, amountBackgroundSprite.color.g, amountBackgroundSprite.color.b, opacity);
		}
		
		if(amountLabel != null) {
			Color modifiedLabelColor = amountLabel.color;
			
			amountLabel.ChangeColor(new Color(modifiedLabelColor.r, modifiedLabelColor.g, modifiedLabelColor.b, opacity));
		}
		
		if(_selectedEffect != null && opacity == 0) {
			GameObject.Destroy(_selectedEffect);
			_selectedEffect = null;
		}
		
		if(CogCombatController.Instance.selectedCard == this && _selectedEffect == null && opacity > 0 && !string.IsNullOrEmpty(SelectedEffectPath)) {
			if(_selectedEffect == null) {
				_selectedEffect = CogCombatUtil.BuildEffectOnTarget(SelectedEffectPath, this);
			}
		}
	}

	protected void ChangeBaseOpacity(float opacity) {
		this.opacity = opacity;
	}

	/// <summary>
	/// A card is enabled only when the phase controller allows it and any extra requirement in
	/// CardData is met. The notification data is ignored, so passing null is fine.
	/// </summary>
	public void OnPhaseUpdated(Dictionary<string, object> notificationData) {
		if(CogGamePhaseController.Instance.CanUseCard(this) && CanUseCardWithAdditionalRequirements()) {
			SetEnabled(true);
		} else {
			SetEnabled(false);
		}
	}

	/// <summary>
	/// ForceDisable overrides the argument and greys the card out. Otherwise isEnabled follows the
	/// argument, but the button turns on only for the active player's cards. The tint overwrites
	/// the sprite's RGB with 1 or 0.5 and keeps its alpha.
	/// </summary>
	public void SetEnabled(bool enable) {
		if (ForceDisable) {
			isEnabled = false;
			
			myButton.SetEnabled(false);
			
			if (sprite != null) {
				sprite.color = new Color(.50f, .50f, .50f, sprite.color.a);
			}
			
			return;
		}

		isEnabled = enable;
		
		//Don't let the player use the cards yet if it is not their turn.
		if (CogGamePhaseController.Instance.activePlayer != deckController.myPlayer) {
			myButton.SetEnabled(false);
		} else {
			myButton.SetEnabled(enable);
		}
		
		float drawColors = enable ? 1f : 0.50f;
		
		if (sprite != null) {
			sprite.color = new Color(drawColors, drawColors, drawColors, sprite.color.a);
		}
	}

	protected void OnSinglePressed(CogButton source) {
		//Don't want to select card if removing menu
		if (!menuActivated && !ForceDisable) {
			// ToggleSelectedCard returns false when the press leaves the card unselected, and that
			// is announced as a cancelled ability.
			bool selected = CogCombatController.Instance.ToggleSelectedCard(this, deckController);
			
			if(!selected) {
				CogNotificationController.Instance.SendNotification(
					"cogAbilityCanceled"
				);
			}
			
		}
	}

	public void Select() {
		Select(true);
	}

	/// <summary>
	/// The scale grows only from the original scale, so repeated calls do not compound. Example:
	/// base scale 1 with scaleUpPercent 0.3 tweens to 1.3 over scaleUpDuration. A targeter is built
	/// only for an enabled card.
	/// </summary>
	public virtual void Select(bool setupTargeter) {
		if(baseScale == originalBaseScale) {
			float newScale = baseScale + (baseScale * scaleUpPercent);
			if(gameObject.activeInHierarchy) {
				StartCoroutine(
					CogUtil.TweenFloat(
						new CogUtil.SetFloatMethod(SetBaseScale),
						baseScale,
						newScale,
						scaleUpDuration,
						0
					)
				);
			} else {
				SetBaseScale(newScale);
			}
		}
	
		if(isEnabled) {
			BuildTargeter(setupTargeter);
			
		}
		
		if(!string.IsNullOrEmpty(SelectedEffectPath) && _selectedEffect == null) {
			_selectedEffect = CogCombatUtil.BuildEffectOnTarget(SelectedEffectPath, this);
		}
	}

	/// <summary>
	/// Hook for derived cards. It does nothing here.
	/// </summary>
	protected virtual void BuildTargeter(bool setupTargeter) {

	}
	/// <summary>
	/// Removes the targeter first, then the selection effect, then tweens the scale back to its
	/// original value (or sets it directly if the object is inactive).
	/// </summary>
	public void Deselect() {
		CleanUp();
		
		if(_selectedEffect != null) {
			GameObject.Destroy(_selectedEffect);
			_selectedEffect = null;
		}

		if(baseScale != originalBaseScale) {
			if(gameObject.activeInHierarchy) {
				StartCoroutine(
					CogUtil.TweenFloat(
						new CogUtil.SetFloatMethod(SetBaseScale),
						baseScale,
						originalBaseScale,
						scaleUpDuration,
						0
					)
				);
			} else {
				SetBaseScale(originalBaseScale);
			}
		}
	}
	
	/// <summary>
	/// Errors from destroying the targeter are logged, so deselection still finishes.
	/// </summary>
	protected virtual void CleanUp() {
		try {
			if(targeter != null) {
				CogUtil.Destroy(targeter);
				targeter = null;
			}
		} catch(System.Exception e) {
			UnityEngine.Debug.LogError("Error while cleaning up combat card behavior: " + e.Message);
		}
	}

	void SetBaseScale(float x) {
		baseScale = x;
	}

	public void OnDoublePressed(CogButton source) {
		if(!ForceDisable) {
			BuildCard();
		}
	}


	/// <summary>
	/// The base version only clears the current selection.
	/// </summary>
	public virtual void BuildCard() {
		CogCombatController.Instance.DeselectCard();
	}

	protected List<string> _texturesToCleanUp = new List<string>();

	/// <summary>
	/// The deal sound plays on this card's first completed drag only.
	/// </summary>
	protected override void DragCompleted() {
		if(!PlayedDealtSound) {
			CogSoundController.PlaySound(CogSoundController.Instance.dealCards);
			PlayedDealtSound = true;
		}
	}

	/// <summary>
	/// Sent while an ability cannot be cancelled. It locks the card through ForceDisable.
	/// </summary>
	void DisableDrag(Dictionary<string, object> notificationData) {
		ForceDisable = true;
		SetEnabled(false);
	}

	/// <summary>
	/// Instead of simply enabling the card, this re-runs the phase check, so a card that is still
	/// unusable stays disabled.
	/// </summary>
	void EnableDrag(Dictionary<string, object> notificationData) {
		ForceDisable = false;
		OnPhaseUpdated(null);
	}

	/// <summary>
	/// Each listed texture is released through the asset controller when one exists. The
	/// collections are set to null, and the three notifications subscribed in InitWithDeckInfo are
	/// unsubscribed.
	/// </summary>
	protected override void OnDestroy() {
		base.OnDestroy ();
		try {
			if( _texturesToCleanUp != null ) {
				foreach(string texture in _texturesToCleanUp) {
					if(CogAssetController.Instance != null) {
						CogAssetController.Instance.CleanUpTexture(texture);
					}
				}
				
				_texturesToCleanUp.Clear();
			}
		} catch(System.Exception e) {
			UnityEngine.Debug.LogError("Error while destroying card use popup: " + e.Message);
		}
		
		attributeModifiers = null;
		cardConditions = null;

		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogPhaseInfoUpdated", OnPhaseUpdated);

		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDisableAbilityCancellation", DisableDrag);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogEnableAbilityCancellation", EnableDrag);

	}

	protected override void OnButtonDown (CogButton button)
	{
		// A disabled card skips the base press-down handling.
		if(isEnabled) {
			base.OnButtonDown (button);
		}
	}

	protected override void OnButtonPressed(CogButton source) {
		if(!menuActivated) {
			base.OnButtonPressed(source);
		}
	}

	/// <summary>
	/// Hides the cost badge and highlight during the drag and makes this the selected card. The
	/// selection effect is removed because dragging replaces it.
	/// </summary>
	protected override void StartDragAndDrop() {
		amountTypeSprite.gameObject.SetActive(false);
		if(highlightObject != null) highlightObject.SetActive(false);

		CogCombatController.Instance.SelectCard(this, deckController);
		
		base.StartDragAndDrop();

		if(_selectedEffect != null) {
			GameObject.Destroy(_selectedEffect);
			_selectedEffect = null;
		}
	}

	protected override Vector3 GetPositionForDragAndDropObject (Vector3 position)
	{
		// The dragged card keeps the pointer's x and y but uses a fixed depth of -900.
		return new Vector3(position.x, position.y, -900);
	}

	protected override void StopDragAndDrop() {
		if(!menuActivated) {
			base.StopDragAndDrop();

			// The badge reference can be missing if InitWithDeckInfo never ran, hence the null
			// check.
			if(amountTypeSprite != null) {
				amountTypeSprite.gameObject.SetActive(true);
			}

			if(highlightObject != null) highlightObject.SetActive(true);
		}
	}
	

	protected virtual bool HasNeutralCost() {
		if(CardData != null && CardData.DeployCostNeutral > 0) {
			return true;
		}
		
		return false;
	}

	protected virtual bool CorrespondsToThisCard(Dictionary<string, object> notificationData) { return false; }

	void RemoveAndClean() {
		menuActivated = false;
		
		StartCoroutine(CleanUpDragDrop());
	}
	
	/// <summary>
	/// Yielding a plain value waits one frame in Unity before the button is enabled again.
	/// </summary>
	public IEnumerator CleanUpDragDrop() {
		yield return 5;
		
		myButton.SetEnabled(true);
	}

	/// <summary>
	/// Any requirement value not listed here counts as met.
	/// </summary>
	private bool CanUseCardWithAdditionalRequirements() {
		switch(CardData.AdditionalRequirements) {
			case CogConstants.AdditionalCardRequirements.HasCardsInGraveyard:
				return deckController.Graveyard.Count > 0;
			case CogConstants.AdditionalCardRequirements.OpposingPlayerHasValidMine:
				return CogCombatUtil.GetMineList(deckController.myPlayer, CogCombatUtil.UnitListScope.Enemy, true).Count > 0;
			case CogConstants.AdditionalCardRequirements.HasNonHeroAlliedUnitOnBoard:
				return CogCombatUtil.GetUnitList(deckController.myPlayer, CogCombatUtil.UnitListScope.Friendly, false, false, false).Count > 0;
		}
		return true;
	}
		
	/// <summary>
	/// Sorts by descending CardInstanceID. Example: comparing ID 3 with ID 7 returns 1, so card 7
	/// comes before card 3. A null argument or equal IDs give 0.
	/// </summary>
	public virtual int CompareTo(CogCombatCardBehavior cardBehavior)
	{
		if(cardBehavior != null) {
			if ( CardInstanceID < cardBehavior.CardInstanceID )
				return 1;
			
			if ( CardInstanceID > cardBehavior.CardInstanceID ) 
				return -1;
		}
		
		return 0;
	}
	
	/// <summary>
	/// Same descending order by instance ID. When the argument is null or the IDs are equal, the
	/// base comparison decides.
	/// </summary>
	public override int CompareTo(CogDraggableObject dragObject)
	{
		CogCombatCardBehavior card = (CogCombatCardBehavior)dragObject;

		if(card != null) {
			if ( CardInstanceID < card.CardInstanceID )
				return 1;
			
			if ( CardInstanceID > card.CardInstanceID ) 
				return -1;
		}
		
		return base.CompareTo(dragObject);
	}

}
