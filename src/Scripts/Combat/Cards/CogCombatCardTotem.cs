/*
 * Sets up a card that places a totem. The icon is loaded from
 * "deck_icons/totem_deck_icons/<lower-case faction>/<CardID>", falling back to the default
 * texture, and the path is registered for cleanup. BuildTargeter adds a CogSpawnTotemTargeter that
 * spawns the card's unit data for the owning player.
 */
using UnityEngine;

public class CogCombatCardTotem : CogCombatCardBehavior {
	public override void InitWithDeckInfo(CogCombatDeckController controller, CogCardData cardData) {
		UnityEngine.Debug.LogError ("[MG] Init Totem: " + cardData);
		base.InitWithDeckInfo(controller, cardData);

		string cardSpritePath = "deck_icons/totem_deck_icons/" + cardData.Faction.ToString().ToLower() + "/" + cardData.CardID;
		tk2dSpriteCollectionData spriteCollection = CogAssetController.Instance.LoadDeckIconSpriteFromAssetBundle(cardSpritePath);


		if(spriteCollection == null) {
			cardSpritePath = "deck_icons/totem_deck_icons/default";
			spriteCollection = CogAssetController.Instance.LoadTexture(cardSpritePath);
		}

		_texturesToCleanUp.Add(cardSpritePath);
		
		sprite.SwitchCollectionAndSprite(spriteCollection);
	}

	/// <summary>
	/// Unlike the unit card, this ignores setupTargeter and adds a fresh targeter component on
	/// every call.
	/// </summary>
	protected override void BuildTargeter(bool setupTargeter) {
		CogUnitData unitData = CardData as CogUnitData;

		targeter = gameObject.AddComponent<CogSpawnTotemTargeter>();
		
		((CogSpawnTotemTargeter)targeter).Card = this;

		((CogSpawnTotemTargeter)targeter).SetupAsSpawner(deckController.myPlayer, unitData);
	}
	
	public override void BuildCard() {
		base.BuildCard();
	}

	protected override void OnDestroy() {
		CleanUp();
		base.OnDestroy();
	}
}
