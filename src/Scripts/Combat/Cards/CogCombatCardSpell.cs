/*
 * Sets up a card that casts a spell. On init it loads a deck icon from the asset bundle, using a
 * default texture if that fails, then loads the spell's game-logic prefab. It links that prefab's
 * CogSpellAbility to the card data and to the player's casting source, and prepares the ability's
 * primary targeter as a card. BuildTargeter later reuses that same targeter. CorrespondsToThisCard
 * matches notifications by the ability instance, and OnDestroy clears the targeter's tiles before
 * destroying the spell object.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogCombatCardSpell : CogCombatCardBehavior {
	public GameObject spellObject;
	
	public CogSpellAbility ability;

	public override void InitWithDeckInfo(CogCombatDeckController controller, CogCardData cardData) {
		base.InitWithDeckInfo(controller, cardData);
		
		// Spell and Mine cards use the spell_deck_icons folder and every other type uses
		// enhancement_deck_icons. The icon path becomes, for example,
		// "deck_icons/spell_deck_icons/<lower-case faction>/<CardID>".
		bool isMagicCard = cardData.CardType == CogConstants.CardType.Spell || CardData.CardType == CogConstants.CardType.Mine;
		
		string deckIconBase = "deck_icons/";
		deckIconBase += isMagicCard ? "spell_deck_icons/" : "enhancement_deck_icons/";

		string cardSpritePath = deckIconBase + cardData.Faction.ToString().ToLower() + "/" + cardData.CardID;

		tk2dSpriteCollectionData spriteCollection = CogAssetController.Instance.LoadDeckIconSpriteFromAssetBundle(cardSpritePath);

		if(spriteCollection == null) {
			cardSpritePath = isMagicCard ? "deck_icons/spell_deck_icons/default" : "deck_icons/spell_deck_icons/default";
			spriteCollection = CogAssetController.Instance.LoadTexture(cardSpritePath);
		}

		// The path is recorded for cleanup whether the icon came from the bundle or the fallback.
		_texturesToCleanUp.Add(cardSpritePath);

		sprite.SwitchCollectionAndSprite(spriteCollection);
		
		CogSpellData spellData = cardData as CogSpellData;
		
		spellObject = CogAssetController.LoadGameLogicPrefab(spellData);

		// Every later step dereferences ability, so the prefab must carry a CogSpellAbility
		// component.
		ability = spellObject.GetComponent<CogSpellAbility>();
		
		ability.SpellData = spellData;
		
		ability.SpellCard = this;
		
		// This only logs; setup still goes on and passes the null source to SetupAbility.
		if(deckController.myPlayer.CastingSource == null) {
			UnityEngine.Debug.LogError("Casting source is null. This will cause errors");
		}
		
		ability.SetupAbility(deckController.myPlayer.CastingSource);
		
		ability.duration = -1;
		
		if(ability.GetPrimaryTargeter() != null) {
			ability.GetPrimaryTargeter().SetupAsCard(deckController.myPlayer, ability);
		}
	}
	
	public override void Select(bool setupTargeter) {
		base.Select (setupTargeter);
		
	}

	/// <summary>
	/// Instead of adding a new component, this reuses the ability's own primary targeter, now
	/// passing setupTargeter through.
	/// </summary>
	protected override void BuildTargeter(bool setupTargeter) {
		targeter = ability.GetPrimaryTargeter();
		targeter.SetupAsCard(deckController.myPlayer, ability, setupTargeter);
	}

	/// <summary>
	/// An exception from RemoveAllTiles is logged, not rethrown, so OnDestroy still goes on to
	/// destroy spellObject and run the base teardown.
	/// </summary>
	protected override void CleanUp() {
		try {
			if(targeter != null) {
				targeter.RemoveAllTiles();
			}
		} catch(System.Exception e) {
			UnityEngine.Debug.LogError("Error while cleaning up combat card spell: " + e.Message);
		}
			
	}
	
	/// <summary>
	/// A notification belongs to this card only if its "ability" entry equals this card's ability;
	/// a missing key gives false.
	/// </summary>
	protected override bool CorrespondsToThisCard(Dictionary<string, object> notificationData) {
		if(!notificationData.ContainsKey("ability")) {
			return false;
		}
		
		return notificationData["ability"].Equals(ability);
	}

	public override void BuildCard() {
		base.BuildCard();
		CogSpellCardGUIController.BuildCard((long)this.CardData.id, true);
	}

	/// <summary>
	/// Tiles are cleared while the targeter still exists, before the spell object holding it is
	/// destroyed. spellObject is then nulled so a repeat call skips the destroy.
	/// </summary>
	protected override void OnDestroy()
	{
		CleanUp ();
		
		if (spellObject != null) {
			CogUtil.Destroy(spellObject);
			spellObject = null;
		}
		
		base.OnDestroy();

	}

}
