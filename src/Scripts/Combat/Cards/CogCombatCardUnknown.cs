/*
 * Handles a card whose contents are not shown. Init stores the deck controller and registers the
 * card in the drag area under the player's name. It also creates an empty modifier list for each
 * CardAttribute and an empty condition list. Opacity changes affect only the "Label" child.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogCombatCardUnknown : CogCombatCardBehavior {
	public CogConstants.CardType KnownCardType;

	/// <summary>
	/// Base init is not called, so no icon sprite is loaded for this card.
	/// </summary>
	public override void InitWithDeckInfo(CogCombatDeckController controller, CogCardData cardData) {
		this.deckController = controller;

		CogCombatGuiController.Instance.dragArea.AddEntry(this, deckController.myPlayer.Name());

		attributeModifiers = new Dictionary<CogConstants.CardAttribute, List<CogAttributeModifier>> ();
		foreach (CogConstants.CardAttribute attribute in System.Enum.GetValues(typeof(CogConstants.CardAttribute))) {
			attributeModifiers[attribute] = new List<CogAttributeModifier>();
		}
		cardConditions = new List<CogCardCondition>();

	}
	
	/// <summary>
	/// Only the label material's alpha changes; its RGB values are kept.
	/// </summary>
	protected override void SetOpacity(float opacity) {
		MeshRenderer costLabel = CogTransform.FindChild("Label").GetComponent<MeshRenderer>();
		
		if(costLabel != null) {
			costLabel.material.color = new Color(costLabel.material.color.r, costLabel.material.color.g, costLabel.material.color.b, opacity);
		}
	}
}
