/*
 * Replays the deployment of a unit card at a stored location, together with the resources spent on
 * it. Play first adds to the game manager's pool any ability versions named in AbilityRevisions
 * that the pool lacks. It then resolves the card in the active player's deck and fills in missing
 * card data and level. It keeps the combat controller's next unit ID ahead of the recorded one,
 * spawns the unit, deducts the resources and sends cogPhaseInfoUpdated.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogSerializableDeployAction : CogSerializableAction
{
	private long _cardInstanceID;
	private long _unitID;
	private int _unitRevision;
	private int _unitInstanceID;
	private int _unitLevel;
	private Vector2 _location;
	/// <summary>
	/// Maps ability keys to revision numbers. The full constructor starts it empty, while the
	/// parameterless one leaves it null until it is set through the property.
	/// </summary>
	private Dictionary<string, int> _abilityRevisions;
	private int _spentAmethyst;
	private int _spentEmerald;
	private int _spentGold;
	
	public CogSerializableDeployAction()
		: base () 
	{
		ActionType = CogActionType.Deploy.ToString();
	}
	
	public CogSerializableDeployAction(long cardInstanceID, long unitID, int unitRevision, int unitInstanceID, int unitLevel, Vector2 newLocation,
	                                   int spentAmethyst, int spentEmerald, int spentGold)
		: this()
	{
		_cardInstanceID = cardInstanceID;
		_unitID = unitID;
		_unitRevision = unitRevision;
		_unitInstanceID = unitInstanceID;
		_unitLevel = unitLevel;
		_location = newLocation;
		_abilityRevisions = new Dictionary<string, int>();
		
		_spentAmethyst = spentAmethyst;
		_spentEmerald = spentEmerald;
		_spentGold = spentGold;
	}
	
	public long CardInstanceID { get { return _cardInstanceID; } set { _cardInstanceID = value; } }
	public long UnitID { get { return _unitID; } set { _unitID = value; } }
	public int UnitRevision { get { return _unitRevision; } set { _unitRevision = value; } }
	public int UnitInstanceID { get { return _unitInstanceID; } set { _unitInstanceID = value; } }
	public int UnitLevel { get { return _unitLevel; } set { _unitLevel = value; } }
	public Vector2 Location { get { return _location; } set { _location = value; } }
	public Dictionary<string, int> AbilityRevisions { get { return _abilityRevisions; } set { _abilityRevisions = value; } }
	public int SpentAmethyst { get { return _spentAmethyst; } set { _spentAmethyst = value; } }
	public int SpentEmerald { get { return _spentEmerald; } set { _spentEmerald = value; } }
	public int SpentGold { get { return _spentGold; } set { _spentGold = value; } }
	
	public override bool IsPlayerInitiatedAction() {
		return true;
	}
	
	public override void Play ()
	{
		base.Play ();
		if (AbilityRevisions != null) {
			foreach (KeyValuePair<string, int> pair in AbilityRevisions) {
				// Existing pool entries win: a key already present is never overwritten, and a
				// revision with no available data is skipped.
				if (!CogGameManager.Instance.AbilityVersionPool.ContainsKey(pair.Key) && CogDataManager.HasAbilityData(pair.Key, pair.Value)) {
					CogGameManager.Instance.AbilityVersionPool[pair.Key] = CogDataManager.GetAbilityData(pair.Key, pair.Value);
				}
			}
		}
		
		// The unit is always deployed for the current active player; the action stores no player
		// of its own.
		CogCombatPlayerController player = CogGamePhaseController.Instance.activePlayer;
		CogCombatCardUnit cardUnit = player.deckController.GetCardByInstanceId(_cardInstanceID) as CogCombatCardUnit;
		
		CogCardInstance cardInstance = player.deckController.GetCardInstanceForCardInstanceId(_cardInstanceID);

		if (cardInstance != null && cardInstance.ItemData == null)
		{
			cardInstance.ItemData = CogDataManager.GetCardData(_unitID, _unitRevision);
		}
		
		// A level of zero or below leaves the card's existing level untouched.
		if(cardInstance != null && _unitLevel > 0)
		{
			cardInstance.CardLevel = _unitLevel;
		}

		// This keeps new IDs from colliding with replayed ones. If the next ID is 7 and the
		// recorded ID is 9, the next ID becomes 10; if it is already 12, it stays 12.
		if (CogCombatController.Instance.NextUnitInstanceID <= _unitInstanceID) {
			CogCombatController.Instance.NextUnitInstanceID = _unitInstanceID + 1;
		}

		// A card that resolves as a unit card spawns with its dragging unit. Otherwise, an unknown
		// card gets its data from the recorded unit ID and revision, and the unit spawns from the
		// card instance with no dragging unit.
		if (cardUnit != null) {
			CogCombatController.Instance.SpawnUnit(CogGamePhaseController.Instance.activePlayer, cardUnit.DraggingUnit, cardUnit.CardInstance, UnitInstanceID, _location, CogConstants.SpawnType.Deployment, true);
		} else {
			CogCombatCardUnknown cardUnknown = player.deckController.GetCardByInstanceId(_cardInstanceID) as CogCombatCardUnknown;
			if (cardUnknown != null) {
				cardUnknown.CardData = CogDataManager.GetUnitData(_unitID, _unitRevision);
			}
			if (cardInstance != null) {
				CogCombatController.Instance.SpawnUnit(player, null, cardInstance, _unitInstanceID, _location, CogConstants.SpawnType.Deployment, true);
			} else {
				Debug.LogError(player.Username + " is attempting to deploy '" + _unitID + "' from invalid card instance (" + _cardInstanceID + ")");
			}
		}

		CogGamePhaseController.Instance.SpendResources(_spentAmethyst, _spentEmerald, _spentGold);
		CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
	}
	
	public override string ToString ()
	{
		return base.ToString() + " UnitID: " + _unitID + " UnitInstanceID: " + _unitInstanceID + " CardID: " + _cardInstanceID;
	}
}
