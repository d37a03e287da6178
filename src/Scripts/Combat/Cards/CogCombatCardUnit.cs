/*
 * Sets up a card that spawns a soldier. Init stores unitId, precaches the unit's assets and loads
 * an icon, falling back to a placeholder. Dragging hides the card and spawns a soldier on the GUI
 * layer to follow the pointer, then sends "cogBeginUnitDrag". The drop data carries the unit and
 * the card. When the drag ends, the drag state is reset and the card shown again, and the soldier
 * is despawned unless its drop succeeded.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogCombatCardUnit : CogCombatCardBehavior {
	public string unitId { get; private set; }
	
	public CogSoldierController DraggingUnit { get; set; }
	
	/// <summary>
	/// This is the pointer-to-unit offset, and it is replaced by the measured head offset once the
	/// drag has settled.
	/// </summary>
	protected Vector2 _mouseOffset = new Vector2(0, -80);
	
	public override void InitWithDeckInfo(CogCombatDeckController controller, CogCardData cardData) {
		
		base.InitWithDeckInfo(controller, cardData);
		
		unitId = cardData.CardID;
		
		CogUnitData unitData = cardData as CogUnitData;

		// The precache runs as a coroutine on the asset controller, so it does not depend on this
		// card's own coroutines.
		CogAssetController.Instance.StartCoroutine(
			CogAssetController.Instance.Precache(unitData)
		);

		string cardSpritePath = "deck_icons/unit_deck_icons/" + CardData.Faction.ToString().ToLower() + "/" + CardData.CardID;
		
		tk2dSpriteCollectionData spriteCollection = CogAssetController.Instance.LoadDeckIconSpriteFromAssetBundle(cardSpritePath);
		
		if(spriteCollection == null) {
			cardSpritePath = "deck_icons/unit_deck_icons/placeholder";
			spriteCollection = CogAssetController.Instance.LoadTexture(cardSpritePath);
		}

		_texturesToCleanUp.Add(cardSpritePath);

		sprite.SwitchCollectionAndSprite(spriteCollection);
	}

	/// <summary>
	/// A targeter is created only when setupTargeter is true; otherwise targeter keeps whatever it
	/// held before.
	/// </summary>
	protected override void BuildTargeter(bool setupTargeter) {
		if(setupTargeter) {
			CogUnitData unitData = CardData as CogUnitData;
			
			targeter = gameObject.AddComponent<CogSpawnSoldierTargeter>();

			((CogSpawnSoldierTargeter)targeter).SetupAsSpawner(deckController.myPlayer, unitData, this);
		}
	}

	public override void BuildCard() {
		base.BuildCard();
		
		CogCardGUIController.BuildCard(CardInstance);
	}

	protected override void CreateDragAndDropObject() {
		HideItem();
		
		CogUnitData unitData = CardData as CogUnitData;

		_dragAndDropObject = CogAssetController.Instance.Spawn(unitData, false, true, deckController.myPlayer);

		CogUtil.ChangeDisplayLayer(_dragAndDropObject.transform, CogConstants.DisplayLayers.GUI);

		DraggingUnit = _dragAndDropObject.GetComponent<CogSoldierController>();
	
		DraggingUnit.Dragging = true;
		DraggingUnit.DroppedSucceeded = false;
		DraggingUnit.AnimateDrag();
		
		DraggingUnit.OwningPlayer = deckController.myPlayer;
		
		// Ties the spawned soldier back to this card instance.
		DraggingUnit.CardInstanceId = CardInstanceID;
		
		Dictionary <string, object> gameData = new Dictionary<string, object>();
		gameData.Add("unit", DraggingUnit);
		gameData.Add("card", this);
		CogNotificationController.Instance.SendNotification("cogBeginUnitDrag", gameData);
	}
	
	/// <summary>
	/// These two fields delay the head measurement during a drag and are reset in
	/// DestroyDragAndDropObject.
	/// </summary>
	public bool _offsetInitialized;
	public int _ticksWaited;

	#region implemented abstract members of CogDraggableObject

	/// <summary>
	/// For the first five calls the unit sits 80 units below the pointer, scaled by deviceScale;
	/// pointer (100,200) at scale 2 gives (100,40). From the sixth call on, the head offset is
	/// measured once and applied unscaled. Z is always -900.
	/// </summary>
	protected override Vector3 GetPositionForDragAndDropObject(Vector3 position) {
		Vector2 result = CogUtil.Vector2From3(position) + CogCommonController.deviceScale * new Vector2(0, -80);

		if(_ticksWaited < 5) {
			_ticksWaited++;
		} else {
			if(!_offsetInitialized) {
				RefreshUnitHeadOffset();
			}

			result = CogUtil.Vector2From3(position) + new Vector2(_mouseOffset.x, _mouseOffset.y);
		}

		return new Vector3(result.x, result.y, -900) ;
	}

	protected override Dictionary<string, object> GetDropData() {
		Dictionary<string, object> data = new Dictionary<string, object>();
		
		data.Add("unit", DraggingUnit);       
		data.Add("card", this);
		
		return data;
	}


	protected void RefreshUnitHeadOffset() {
		_offsetInitialized = true;
		Transform headTransform = DraggingUnit.GetBoneTransform("head");
		
		if(headTransform) {
			// The offset is the unit's y minus its head bone's y, which puts the head at the
			// pointer. With the unit at y 0 and the head at 120, the offset is -120.
			_mouseOffset = new Vector2(0, DraggingUnit.transform.position.y - headTransform.position.y);
		} else {
			// _offsetInitialized is already true, so the offset keeps its previous value and no
			// retry happens during this drag.
			Debug.LogError("Could not find bone head on " + DraggingUnit);
		}
	}

	protected override void DestroyDragAndDropObject()
	{
		// Without a drag object this call does nothing, so calling it again is harmless.
		if(_dragAndDropObject == null) {
			return;
		}
		_offsetInitialized = false;
		_ticksWaited = 0;

		ShowItem();
		
		// After a successful drop the spawned soldier is left in place; only a failed drop
		// despawns it.
		if(DraggingUnit.DroppedSucceeded == false) {
			CogAssetController.Instance.Despawn(_dragAndDropObject);
		}
		
		_dragAndDropObject = null;
		dragAndDropScaleBehavior = null;
		
		DraggingUnit = null;
		
	}
	#endregion
	
}
