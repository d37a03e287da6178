/*
 * A pop-up menu where the player pays a neutral cost by picking single amethyst, emerald or gold
 * units. Activate records what the payment is for (an activated ability with a target, or a deck
 * option), takes a snapshot of the available resources, and can pay on its own when only one
 * resource type is held. Each decrement notification moves one unit from available to spend and
 * raises the neutral amount. Update enables the confirm button while the amount equals the cost.
 * CONFIRMED then spends the units and uses the ability or applies the deck option, CLOSE_MENU
 * cancels, and both paths destroy the menu.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogNeutralMenuController : CogMonoBehaviour
{
	/// <summary>
	/// Start and end GUI positions for the tween in SlideDownMenu.
	/// </summary>
	private Vector2 onScreen = new Vector2(0f, 0.5f);
	private Vector2 offScreen = new Vector2(0f, -0.5f);
	private Transform confirmBtn;

	private float moveDuration = 0.75f;

	/// <summary>
	/// These three-slot arrays are indexed by (int)ResourceType - 1, so every enum value except
	/// None and Invalid must cast to 1, 2 or 3.
	/// </summary>
	private int[] _resourcesAvailable;
	private int[] _resourcesToSpend;
	/// <summary>
	/// A copy of _resourcesToSpend taken at confirm, so later changes to the working array do not
	/// alter what was recorded.
	/// </summary>
	public int[] spentResources;
	/// <summary>
	/// Units chosen so far. SpendResource never lets it pass _neutralCost.
	/// </summary>
	private int _neutralAmount;
	private int _neutralCost;

	/// <summary>
	/// Holds the confirm button's current enabled state, so Update calls SetEnabled only when that
	/// state changes.
	/// </summary>
	private bool correctAmount;

	private tk2dTextMesh[] _resourceLabels;
	private tk2dTextMesh neutralLabel;

	private CogTextMesh costLabel;
	private CogTextMesh costLabelShadow;

	private CogGamePhaseController gamePhaseController;

	/// <summary>
	/// When this is null, OnConfirm takes the deck-option branch instead of using an ability.
	/// </summary>
	private CogActivatedAbility _activatedAbility;
	private Vector2 _targetLocation;
	private Dictionary<string, object> _data;
	private CogConstants.DeckOptions _deckOptions;

    protected override void Awake()
    {
		base.Awake();

		_resourcesAvailable = new int[3] {0, 0, 0};
		_resourcesToSpend = new int[3] {0, 0, 0};
        spentResources = new int[3] { 0, 0, 0 };
		_resourceLabels = new tk2dTextMesh[3];

		// The child names must match the prefab hierarchy, or FindChild returns null and the later
		// lookups throw.
		Transform neutralMenuBg = CogTransform.FindChild("NeutralMenuBg");
		Transform amDecBtn = neutralMenuBg.FindChild("DecBtns").FindChild("AmDecBtn");
        Transform emeraldDecbtn = neutralMenuBg.FindChild("DecBtns").FindChild("EmeraldDecBtn");
        Transform goldDecBtn = neutralMenuBg.FindChild("DecBtns").FindChild("GoldDecBtn");

		confirmBtn = neutralMenuBg.FindChild("ConfirmBtn");

        _resourceLabels[(int)CogConstants.ResourceType.Amethyst - 1] = amDecBtn.FindChild("Label").GetComponent<tk2dTextMesh>();
        _resourceLabels[(int)CogConstants.ResourceType.Emerald - 1] = emeraldDecbtn.FindChild("Label").GetComponent<tk2dTextMesh>();
        _resourceLabels[(int)CogConstants.ResourceType.Gold - 1] = goldDecBtn.FindChild("Label").GetComponent<tk2dTextMesh>();
		
		neutralLabel = neutralMenuBg.FindChild("Icons").FindChild("NeutralIcon").FindChild("Label").GetComponent<tk2dTextMesh>();
		costLabel = neutralMenuBg.FindChild("CostLabel").GetComponent<CogTextMesh>();
		costLabelShadow = neutralMenuBg.FindChild("CostLabelShadow").GetComponent<CogTextMesh>();
		
		// Confirm stays disabled until Update sees that the neutral amount matches the cost.
		confirmBtn.GetComponent<CogButton>().SetEnabled(false, false);

		gamePhaseController = CogGamePhaseController.Instance;
		_neutralAmount = 0;
		_neutralCost = 0;
		
		correctAmount = false;
		
		// These listeners live as long as the menu, and OnDestroy removes each one.
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "AM_DEC", OnAmDec);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "EM_DEC", OnEmDec);
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "GOLD_DEC", OnGoldDec);
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "CLOSE_MENU", OnCancel);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "CONFIRMED", OnConfirm);
    }

	/// <summary>
	/// Sets the ability, target and data used later by UseAbilityOnTarget, then runs the shared
	/// setup.
	/// </summary>
	public bool Activate(CogActivatedAbility activatedAbility, int neutralCost, Vector2 targetLocation, Dictionary<string, object> data)
	{
		_activatedAbility = activatedAbility;
		_targetLocation = targetLocation;
		_data = data;

		return Activate(neutralCost);
	}

	/// <summary>
	/// Leaves _activatedAbility unset, so confirming goes through the deck-option switch.
	/// </summary>
	public bool Activate(CogConstants.DeckOptions deckOptions, int neutralCost)
	{
		_deckOptions = deckOptions;
		
		return Activate(neutralCost);
	}

	/// <summary>
	/// Returns false only when the automatic payment reports cancellation. Otherwise it fills in
	/// the labels and returns true.
	/// </summary>
	public bool Activate(int neutralCost)
	{
		
		// Snapshot of the counts. SpendResource changes these local copies and does not touch the
		// controller's counts.
		_resourcesAvailable[(int)CogConstants.ResourceType.Amethyst - 1] = gamePhaseController.GetAmountOfAvailableResources(CogConstants.ResourceType.Amethyst);
		_resourcesAvailable[(int)CogConstants.ResourceType.Emerald - 1] = gamePhaseController.GetAmountOfAvailableResources(CogConstants.ResourceType.Emerald);
		_resourcesAvailable[(int)CogConstants.ResourceType.Gold - 1] = gamePhaseController.GetAmountOfAvailableResources(CogConstants.ResourceType.Gold);

		// this will mean there is only one type of resources that also satisfies the amount for the neutral cost
		CogConstants.ResourceType result = CheckResourceAmounts(neutralCost);
		// Example: available {0,3,0} with cost 2 gives Emerald, so 2 is put in the emerald spend
		// slot and paid at once.
		if (result != CogConstants.ResourceType.Invalid)
		{
			// since a resource works for the given cost, spend it automatically
			_resourcesToSpend[(int)result - 1] = neutralCost;
			
			// spend the resources
			bool canceled = CogCombatUtil.SpendResources(_resourcesToSpend, _activatedAbility, null);

			// if menu was canceled, then return
			if (canceled)
			{
				return false;
			}
		}

		// display the initial resource numbers
        foreach (CogConstants.ResourceType resourceType in System.Enum.GetValues(typeof(CogConstants.ResourceType)))
		{
            // Skips the two non-resource values so the index stays in the range 0 to 2.
            if (resourceType != CogConstants.ResourceType.None && resourceType != CogConstants.ResourceType.Invalid)
			{
                _resourceLabels[(int) resourceType - 1].text = _resourcesAvailable[(int)resourceType - 1].ToString();
				_resourceLabels[(int) resourceType - 1].Commit();	
			}
		}
		
		neutralLabel.text = "0";
		neutralLabel.Commit();

		// The cost must be stored before any decrement. SpendResource compares against it and
		// refuses every unit while it is 0.
		_neutralCost = neutralCost;
		costLabel.SetText("need", neutralCost);
		costLabelShadow.SetText("need", neutralCost);

		return true;
	}

	// returns the only resource type the player holds, if the player's resources can satisfy the given neutral cost
	private CogConstants.ResourceType CheckResourceAmounts(int neutralAmt)
	{
		// Counts the types that have any units, whether or not each one covers the cost alone.
		int numTypesSatisfyingEnough = 0;
		CogConstants.ResourceType typeSatisfyingCost = CogConstants.ResourceType.Invalid;
		int sum = 0;
		foreach (CogConstants.ResourceType resourceType in System.Enum.GetValues(typeof(CogConstants.ResourceType)))
		{
			if (resourceType != CogConstants.ResourceType.None && resourceType != CogConstants.ResourceType.Invalid)
			{
				sum += _resourcesAvailable[(int) resourceType - 1];
				if (_resourcesAvailable[(int)resourceType - 1] > 0)
				{
					numTypesSatisfyingEnough++;
					// this type by itself might satisfy the given amount
					typeSatisfyingCost = resourceType;
				}
			}
		}

		// With one held type, sum is that type's count. For example, {0,3,0} at cost 4 returns
		// Invalid, and so does {1,2,0} at any cost.
		if (numTypesSatisfyingEnough == 1 && sum >= neutralAmt)
			return typeSatisfyingCost;

		return CogConstants.ResourceType.Invalid;

	}

	// use one amethyst crystal
	private void OnAmDec(Dictionary<string, object> notificationData)
	{
		SpendResource(CogConstants.ResourceType.Amethyst);
	}
	
	// use one emerald crystal
	private void OnEmDec(Dictionary<string, object> notificationData)
	{
		SpendResource(CogConstants.ResourceType.Emerald);
	}

	// use gold
	private void OnGoldDec(Dictionary<string, object> notificationData)
	{
		SpendResource(CogConstants.ResourceType.Gold);
	}

	/// <summary>
	/// There is no increment path, so a chosen unit cannot be returned. Example: cost 3 and two
	/// clicks leave a neutral amount of 2 and a label reading "need" 1.
	/// </summary>
	private void SpendResource(CogConstants.ResourceType resourceType)
	{
		// need to check if there are any resources available to use
		if (_resourcesAvailable[(int) resourceType - 1] > 0 && _neutralAmount < _neutralCost)
		{
			// have one resource to use
			_resourcesAvailable[(int) resourceType - 1]--;
		
			// have one more to spend as a neutral cost, modify neutral label
			_resourcesToSpend[(int)resourceType - 1]++;
			
			_resourceLabels[(int) resourceType - 1].text = _resourcesAvailable[(int) resourceType - 1].ToString();
			_resourceLabels[(int) resourceType - 1].Commit();
			
			_neutralAmount++;
			neutralLabel.text = _neutralAmount.ToString();
			neutralLabel.Commit();

			// update the cost label
			costLabel.SetText("need", _neutralCost - _neutralAmount);	
			costLabelShadow.SetText("need", _neutralCost - _neutralAmount);	
		}
	}
	
	private void OnConfirm(Dictionary<string, object> notificationData)
	{
		// IsInvoking blocks a second confirm during the one-second delay, which would otherwise
		// spend again and schedule a second ability use.
		if (_neutralAmount == _neutralCost && !IsInvoking("UseAbilityOnTarget"))
		{
			spentResources = (int[])_resourcesToSpend.Clone();
			CogCombatUtil.SpendResources(_resourcesToSpend, _activatedAbility, null);
			if (_activatedAbility != null)
			{
				Invoke("UseAbilityOnTarget", 1f);
			}
			else
			{
				// Each case takes the recorded spentResources. AP and Card also log the spend with
				// the serialization controller, and Retry stores it on the active player before
				// starting retry mode.
				switch (_deckOptions)
				{
					case CogConstants.DeckOptions.AP:
						CogCombatGuiController.Instance.OnExtraAPUsed();
                        CogCombatSerializationController.Instance.AddAction(new CogSerializableSpendResourceAction(spentResources, "Extra AP"), false);
                        break;
					case CogConstants.DeckOptions.Card:
						CogCombatGuiController.Instance.OnExtraCardUsed();
                        CogCombatSerializationController.Instance.AddAction(new CogSerializableSpendResourceAction(spentResources, "Extra Card"), false);
                        break;
					case CogConstants.DeckOptions.Retry:
						CogNotificationController.Instance.SendNotification("cogRetryModeStarted", null);
                        CogGamePhaseController.Instance.activePlayer.spentResources = spentResources;
						CogCombatController.Instance.StartRetryMode();
						break;
					default:
						break;
				}
				// This branch has no ability, so closing sends no deactivation notification.
				CloseNeutralResourceCostMenu(false);
			}
		}
	}

	/// <summary>
	/// Runs from the one-second Invoke in OnConfirm, so it closes the menu first and uses the
	/// ability afterwards.
	/// </summary>
	private void UseAbilityOnTarget()
	{
		// let neutral cost menu cleanup itself, this is used so that the cost messages will fade in first before removing the menu
		CloseNeutralResourceCostMenu(false);
		
		// use ability
		_activatedAbility.UseAbility(_targetLocation, _data);
	}
	
	protected override void Update()
	{
		base.Update ();
		
		// With a cost of 0 the first Update enables confirm immediately.
		if (_neutralAmount == _neutralCost && !correctAmount)
		{
			confirmBtn.GetComponent<CogButton>().SetEnabled(true, false);
			correctAmount = true;
		}
		else if (_neutralAmount < _neutralCost && correctAmount)
		{
			confirmBtn.GetComponent<CogButton>().SetEnabled(false, false);
			correctAmount = false;
		}
	}

    private void OnCancel(Dictionary<string, object> notificationData)
	{
		// A zero-delay Invoke moves the close and destroy out of the notification callback to a
		// later Unity update.
		Invoke("CancelAndCloseNeutralResourceCostMenu", 0f);
	}
	
	/// <summary>
	/// Tweens the menu from onScreen to offScreen over moveDuration with no delay.
	/// </summary>
	private void SlideDownMenu()
	{
		scaleBehavior.TweenGuiPosition(onScreen, offScreen, moveDuration, 0f);
	}

    private void CancelAndCloseNeutralResourceCostMenu()
    {
		CloseNeutralResourceCostMenu(true);
    }

	/// <summary>
	/// Only a cancel calls the ability's Cancel. Both outcomes report MenuCanceled and the ability
	/// to listeners when an ability is set.
	/// </summary>
	private void CloseNeutralResourceCostMenu(bool cancelled)
	{
		if (_activatedAbility != null)
		{
			if (cancelled)
			{
				_activatedAbility.Cancel();
			}
			
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("MenuCanceled", cancelled);
			data.Add("ability", _activatedAbility);
			CogNotificationController.Instance.SendNotification("cogNeutralMenuDeactivated", data);	
		}
		
		// Destroying the object triggers OnDestroy, which removes the listeners.
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Removes the same five listeners that Awake added, so a destroyed menu receives no more
	/// notifications.
	/// </summary>
	protected override void OnDestroy()
    {
		base.OnDestroy();
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "AM_DEC", OnAmDec);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "EM_DEC", OnEmDec);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "GOLD_DEC", OnGoldDec);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "CONFIRMED", OnConfirm);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "CLOSE_MENU", OnCancel);
    }
}
