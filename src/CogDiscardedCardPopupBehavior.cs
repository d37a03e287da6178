/*
 * Shows a timed popup listing the cards one player has discarded. SetPlayer binds the player and
 * writes the name label. Each AddDiscardedCard call adds a card entry under the DiscardedCards
 * node, re-spaces all entries, widens the background and restarts the display timer. Update waits
 * for that deadline and then asks the combat GUI controller to remove the popup for the bound
 * player, so SetPlayer should run before the timer expires. Icon paths loaded along the way are
 * recorded and released through the asset controller when the object is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogDiscardedCardPopupBehavior : CogMonoBehaviour
{
	/////////////////////////////////////////////////////////////////////////////////////////
	// inspector /////////////////////////////////////////////////////////////////////////////

	public float TimeToShowPlayedPopup = 5.0f;

	/////////////////////////////////////////////////////////////////////////////////////////

	private float _timeToTeardown = -1;
	private float _timeToFadeOut = 0;
	private CogCombatPlayerController _player = null;

	/// <summary>
	/// Asset paths loaded for card icons, fallback paths included, each released in OnDestroy.
	/// </summary>
	private List<string> _texturesToCleanUp = new List<string>();

	/////////////////////////////////////////////////////////////////////////////////////////
	// public methods ///////////////////////////////////////////////////////////////////////

	public void SetPlayer(CogCombatPlayerController player)
	{
		_player = player;

		CogTextMesh label = CogTransform.FindChild("PlayerNameLabel").GetComponent<CogTextMesh>();
		label.SetPreParsedText(_player.Username);
	}

	public void AddDiscardedCard(CogCardData cardData)
	{
		// Each call creates a fresh entry from the gui/DiscardedCard resource. Entries are not
		// removed one at a time here, so the row only grows until the popup is torn down.
		GameObject discardedCardPopup = (GameObject)Instantiate(CogAssetController.LoadResource("gui/DiscardedCard", string.Empty, true));

		Transform discardedCardsNestNode = CogTransform.FindChild("DiscardedCards");
		discardedCardPopup.transform.parent = discardedCardsNestNode;

		tk2dBaseSprite cardSprite = discardedCardPopup.transform.FindChild("CardSprite").GetComponent<tk2dBaseSprite>();

		// set the sprite id, if there is one
		if (cardData != null && !string.IsNullOrEmpty(cardData.CardID))
		{
			// For a card with an ID the text label is dropped and the icon sprite kept; the else
			// branch drops the sprite instead.
			Destroy(discardedCardPopup.transform.FindChild("Label").gameObject);

			string path = "deck_icons/unit_deck_icons/";
			if (cardData.CardType == CogConstants.CardType.Spell || cardData.CardType == CogConstants.CardType.Mine)
			{
				path = "deck_icons/spell_deck_icons/";
			}
			else if (cardData.CardType == CogConstants.CardType.Enhancement)
			{
				path = "deck_icons/enhancement_deck_icons/";
			}
			else if (cardData.CardType == CogConstants.CardType.Totem)
			{
				path = "deck_icons/totem_deck_icons/";
			}
			// The folder is picked by card type, with Mine sharing the spell folder; then the
			// lowercased faction and the card ID are appended. For example, a Totem gives
			// deck_icons/totem_deck_icons/<faction>/<id>.
			path += cardData.Faction.ToString().ToLower() + "/" + cardData.CardID;

			tk2dSpriteCollectionData collection = CogAssetController.Instance.LoadDeckIconSpriteFromAssetBundle(path, false);

			// to load via resource:
			if (collection == null)
			{
				// decide the placeholder
				if (cardData.CardType == CogConstants.CardType.Totem)
				{
					path = "deck_icons/totem_deck_icons/default";
				}
				else if (cardData.CardType == CogConstants.CardType.Enhancement)
				{
					path = "deck_icons/spell_deck_icons/default";
				}
				else if (cardData.CardType == CogConstants.CardType.Spell || cardData.CardType == CogConstants.CardType.Mine)
				{
					path = "deck_icons/spell_deck_icons/default";
				}
				else
				{
					path = "deck_icons/unit_deck_icons/placeholder";
				}

				// This fallback runs when the asset bundle has no icon. Enhancement falls back to
				// the spell default. Because path is overwritten, the fallback path is the one
				// recorded for clean-up.
				collection = CogAssetController.Instance.LoadTexture(path, null);
			}

			_texturesToCleanUp.Add(path);

			cardSprite.SwitchCollectionAndSprite(collection, 0);
			discardedCardPopup.transform.FindChild("CardSprite").localScale = new Vector3(0.25f, 0.25f, 1f);
		}
		else
		{
			Destroy(discardedCardPopup.transform.FindChild("CardSprite").gameObject);
		}


		// update the position of each child
		for (int i = 0; i < discardedCardsNestNode.childCount; i++)
		{
			// Entries are centred on the nest node, 150 units apart. With 3 children the start is
			// -150 * 1, giving x = -150, 0 and 150.
			CogScaleTransformBehavior cardTransform = CogTransform.FindChild("DiscardedCards").GetChild(i).gameObject.GetComponent<CogScaleTransformBehavior>();

			cardTransform.SetLocalPosition(new Vector3(-150f * ((discardedCardsNestNode.childCount - 1f) * 0.5f) + 150f * i, 0f, 0f));
		}

		// stretch out the background to fit
		CogScaleTransformBehavior background = CogTransform.FindChild("BackgroundTop").GetComponent<CogScaleTransformBehavior>();
		CogScaleTransformBehavior background2 = CogTransform.FindChild("BackgroundBottom").GetComponent<CogScaleTransformBehavior>();
		// Both background halves get an x scale of 18 per entry, so 3 entries give 54.
		background.localScale = new Vector3(18f * discardedCardsNestNode.childCount, background.localScale.y, background.localScale.z);
		background2.localScale = new Vector3(18f * discardedCardsNestNode.childCount, background2.localScale.y, background2.localScale.z);

		// Real time is used, so the countdown ignores Time.timeScale. Each new card pushes the
		// deadline back by the full show time.
		_timeToTeardown = Time.realtimeSinceStartup + TimeToShowPlayedPopup;
		_timeToFadeOut = _timeToTeardown - 0.5f;
	}

	/////////////////////////////////////////////////////////////////////////////////////////
	// Unity methods ////////////////////////////////////////////////////////////////////////

	protected override void Update()
	{
		base.Update();

		// -1 marks that no teardown is pending. It is reset before removal, so the removal request
		// is sent once per deadline.
		if (_timeToTeardown != -1)
		{
			if (_timeToTeardown < Time.realtimeSinceStartup)
			{
				_timeToTeardown = -1;
				CogCombatGuiController.Instance.RemoveDiscardedCardPopup(_player);
			}
			else if (_timeToFadeOut < Time.realtimeSinceStartup)
			{
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		try
		{
			if (_texturesToCleanUp != null)
			{
				// The asset controller may already be gone at this point, so each clean-up checks
				// the instance first. Any exception is logged rather than thrown out of OnDestroy.
				foreach(string texture in _texturesToCleanUp)
				{
					if (CogAssetController.Instance != null)
					{
						CogAssetController.Instance.CleanUpTexture(texture);
					}
				}

				_texturesToCleanUp.Clear();
			}
		}
		catch (System.Exception ex)
		{
			Debug.LogError("Error while destroying card use popup: " + ex.Message);
		}
	}
}
