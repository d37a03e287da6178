/*
 * Shows the notice at the top of the screen for a card that was just played. SetCardUsed picks the
 * verb from the card type, loads the card's deck icon from an asset bundle (with a per-type
 * default texture as a fallback), fills the labels with the card name and the active player's
 * username, and sets the teardown time. Until SetCardUsed runs, _timeToTeardown stays -1 and
 * Update does nothing. Update fades every element over the last half second and then destroys the
 * object. OnDestroy then releases each texture name recorded during setup through
 * CogAssetController.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// This popup is shown when the player plays a card and at the top of the screen a popup say: Player 1 cast Card Name / Player 1 deployed Card Name etc
public class CogCardUsePopupBehavior : CogMonoBehaviour
{
	public float TimeToShowPlayedPopup = 10f;
	/// <summary>
	/// -1 marks "not scheduled".
	/// </summary>
	private float _timeToTeardown = -1f;
	private float _timeToFadeOut;

	private CogTextMesh _actionLabel;
	private CogTextMesh _cardNameLabel;
	private CogTextMesh _playerNameLabel;
	
	private tk2dBaseSprite _cardSprite;
	private tk2dBaseSprite _backgroundSprite;

	private List<string> _texturesToCleanUp = new List<string>();
	
	
	public void SetCardUsed(CogItemData cardData)
	{
		if (cardData == null)
		{
			Debug.LogError("Attempting to set card use popup with null card data");
		}
		
		// Child objects are found by name, so the prefab must contain children with exactly these
		// names.
		_actionLabel = CogTransform.FindChild("ActionLabel").GetComponent<CogTextMesh>();
		_cardNameLabel = CogTransform.FindChild("CardNameLabel").GetComponent<CogTextMesh>();		
		_playerNameLabel = CogTransform.FindChild("PlayerNameLabel").GetComponent<CogTextMesh>();
		_cardSprite = CogTransform.FindChild("CardUsedSprite").GetComponent<tk2dBaseSprite>();
		_backgroundSprite = CogTransform.FindChild("UseBG").GetComponent<tk2dBaseSprite>();

		// Spell and Mine both use "casts", Enhancement uses "equips", and every other type, Totem
		// included, uses "deploys".
		if (cardData.CardType == CogConstants.CardType.Spell || cardData.CardType == CogConstants.CardType.Mine)
		{
			_actionLabel.SetText("casts", LocalizationSettings.LanguageFiles.Game);	
		}
		else if (cardData.CardType == CogConstants.CardType.Enhancement)
		{
			_actionLabel.SetText("equips", LocalizationSettings.LanguageFiles.Game);	
		}
		else
		{
			_actionLabel.SetText("deploys", LocalizationSettings.LanguageFiles.Game);				
		}

		string prefix = "deck_icons/unit_deck_icons/";
		// Each later check overrides the unit default. Totem gets its own folder, unlike in the
		// verb choice above.
		if (cardData.CardType == CogConstants.CardType.Spell || cardData.CardType == CogConstants.CardType.Mine) prefix = "deck_icons/spell_deck_icons/";
		if (cardData.CardType == CogConstants.CardType.Enhancement) prefix = "deck_icons/enhancement_deck_icons/";
		if (cardData.CardType == CogConstants.CardType.Totem) prefix = "deck_icons/totem_deck_icons/";

		// The path is built as the type folder, then the lowercased faction name, then "/" and the
		// CardID.
		string resourceName = prefix + cardData.Faction.ToString().ToLower() + "/" + cardData.CardID;
		tk2dSpriteCollectionData deckIconSprite = CogAssetController.Instance.LoadDeckIconSpriteFromAssetBundle(resourceName, false);
		if (deckIconSprite == null)
		{
			// If the bundle icon is missing, a default texture is used instead. Enhancement shares
			// the spell default, and units use the placeholder.
			if (cardData.CardType == CogConstants.CardType.Totem)
			{
				resourceName = "deck_icons/totem_deck_icons/default";
			}
			else if (cardData.CardType == CogConstants.CardType.Enhancement)
			{
				resourceName = "deck_icons/spell_deck_icons/default";				
			}
			else if (cardData.CardType == CogConstants.CardType.Spell || cardData.CardType == CogConstants.CardType.Mine)
			{
				resourceName = "deck_icons/spell_deck_icons/default";				
			}
			else
			{
				resourceName = "deck_icons/unit_deck_icons/placeholder";			
			}
			deckIconSprite = CogAssetController.Instance.LoadTexture(resourceName, null);
		}
		
		// Records whichever name was actually loaded, either the bundle path or the fallback, so
		// that OnDestroy releases the matching resource.
		_texturesToCleanUp.Add(resourceName);
		
		_cardSprite.SwitchCollectionAndSprite(deckIconSprite, 0);
		
		_cardNameLabel.SetPreParsedText(cardData.DisplayName);
		_playerNameLabel.SetPreParsedText(CogGamePhaseController.Instance.activePlayer.Username);
		
		// realtimeSinceStartup is used so Time.timeScale does not affect the timing. For example,
		// at time 100 with the default 10, teardown is at 110 and the fade starts at 109.5.
		_timeToTeardown = Time.realtimeSinceStartup + TimeToShowPlayedPopup;
		_timeToFadeOut = _timeToTeardown - 0.5f;
	}
	
	protected override void Update()
	{
		base.Update ();
		
		if (_timeToTeardown != -1)
		{
			if (_timeToTeardown < Time.realtimeSinceStartup)
			{
				// Reset first so no later branch runs again while Destroy waits for the end of the
				// frame.
				_timeToTeardown = -1f;
				Destroy (gameObject);
			}
			else if (_timeToFadeOut < Time.realtimeSinceStartup)
			{
				// progress runs from 0 to 1 over the half second, and opacity falls from 0.6 to 0.
				// At 109.75 in the example above, progress is 0.5 and opacity is 0.3.
				float progress = (Time.realtimeSinceStartup - _timeToFadeOut) / 0.5f;
				float initialOpacityValue = 0.6f;
				float opacityValue = initialOpacityValue - initialOpacityValue*progress;
				CogUtil.SetToOpacity(_actionLabel, opacityValue);
				CogUtil.SetToOpacity(_cardNameLabel, opacityValue);
				CogUtil.SetToOpacity(_playerNameLabel, opacityValue);
				CogUtil.SetToOpacity(_cardSprite, opacityValue);
				CogUtil.SetToOpacity(_backgroundSprite, opacityValue);
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy ();
		// Errors raised during cleanup are logged rather than thrown out of OnDestroy.
		try
		{
			if (_texturesToCleanUp != null)
			{
				foreach(string currentResource in _texturesToCleanUp)
				{
					// Cleanup is skipped for each texture when no controller instance exists.
					if (CogAssetController.Instance != null)
					{
						CogAssetController.Instance.CleanUpTexture(currentResource);
					}
				}
				_texturesToCleanUp.Clear();
			}
			
		}
		catch (Exception e)
		{
			Debug.LogError("Error while destroying card use popup: " + e.Message);
		}
	}
}
