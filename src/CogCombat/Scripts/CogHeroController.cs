/*
 * Hero unit that always counts as essential, occupies several map cells and keeps a resource pool
 * capped at MAX_RESOURCE_COUNT in total across all types. AddResources fills the pool. On
 * "cogAssaultStarted" during its owner's turn, a full pool with no activated ability is spent to
 * transcend. That step sends "cogHeroTranscend" before the spend and "cogHeroTranscended" after.
 * Die drops the hero from the essential units and from its owner. CleanUp empties the pool and
 * restores the normal helmet.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogHeroController : CogSoldierController
{
	/// <summary>
	/// The cap applies to the sum of all resource types, not to each type.
	/// </summary>
	public const int MAX_RESOURCE_COUNT = 10;
	
	//Hero stats
	public int startingGoldMines;
	public int startingEmeraldMines;
	public int startingAmethystMines;
	
	/// <summary>
	/// Types never added have no key; GetResources reports them as 0.
	/// </summary>
	private Dictionary<CogConstants.ResourceType, int> resources = new Dictionary<CogConstants.ResourceType, int>();
	
	private List<GameObject> _effects;
	
	//Hero Effect Paths
	string _briarwoodEffects = "Effects/Transcend_Ready_BW";
	string _embercultEffects = "Effects/Transcend_Ready_EC";
	string _strongholdEffects = "Effects/Transcend_Ready_SH";

	/*
	 * Properties
	 */
	public override CogCombatPlayerController OwningPlayer
	{
		set
		{
			_owningPlayer = value;
			if(ControllingPlayer == null)
			{
				ControllingPlayer = value;
			}
			RefreshFacingDirection();
			
			CogCombatController.Instance.EssentialUnitAdded(this);
		}
		get
		{
			return _owningPlayer;
		}
	}
	
	public bool HasTranscended
	{
		get
		{
			// Any condition whose key contains "Transcend" counts, including longer keys.
			foreach(CogUnitCondition condition in UnitConditions)
			{
				if(condition.ConditionKey != null && condition.ConditionKey.Contains("Transcend"))
				{
					return true;
				}
			}
			
			return false;
		}
	}
	
	/*
	 * Methods
	 */
	protected override void Start()
	{
		base.Start();
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogAssaultStarted", OnAssaultPhaseStarted);
	}
	
	/**
	 * Is this unit essential to winning the battle? Hero/Keep units are in our army this way
	 */
	public override bool IsEssential()
	{
		return true;
	}
	
	public int GetResources(CogConstants.ResourceType resourceType)
	{
		if(resources.ContainsKey(resourceType))
		{
			return resources[resourceType];
		}
		
		return 0;
	}
	
	public void SetResources(CogConstants.ResourceType resourceType, int amount)
	{
		// Writes directly and does not apply the cap.
		resources[resourceType] = amount;
	}
	
	public void AddResources(CogConstants.ResourceType resourceType, int amount = 1)
	{
        Debug.Log("Adding " + amount + " " + resourceType.ToString() + " to hero");
		// Adds only while the total is below the cap, then trims any overflow from this type. For
		// example, at a total of 8, adding 5 gold raises gold by 5 and then removes 3, leaving a
		// total of 10. At 10, nothing changes.
		int total = GetTotalResourceCount();
		if(total < MAX_RESOURCE_COUNT)
		{
			if(!resources.ContainsKey(resourceType))
			{
				resources[resourceType] = amount;
			}
			else
			{
				resources[resourceType] += amount;
			}
			
			total += amount;
			if(total > MAX_RESOURCE_COUNT)
			{
				int amountToRemove = total - MAX_RESOURCE_COUNT;
				resources[resourceType] -= amountToRemove;
			}
		}
	}
	
	public int GetTotalResourceCount()
	{
		int total = 0;
		foreach(CogConstants.ResourceType key in resources.Keys)
		{
			total += resources[key];
		}
		
		return total;
	}
	
	public void UseResources(int numToUse)
	{
		// Takes one unit at a time, cycling through enum values by index, so the spending is
		// spread across types. The loop stops once the pool is empty, so asking for more than is
		// held takes everything.
		int used = 0;
		int index = 0;
		while(used < numToUse && GetTotalResourceCount() > 0)
		{
			CogConstants.ResourceType tType = (CogConstants.ResourceType)index;
			// None is never spent. Types absent from the pool or at zero are skipped.
			if(tType != CogConstants.ResourceType.None && resources.ContainsKey(tType) && resources[tType] > 0)
			{
				UseResources(1, tType);
				used++;
			}
			
            // The index wraps at the number of enum names and is cast back to the type.
            index = (index + 1) % System.Enum.GetNames(typeof(CogConstants.ResourceType)).Length;
		}
	}
	
	public void UseResources(int numToUse, CogConstants.ResourceType type)
	{
		// No partial spend: if the type holds fewer than requested, nothing is removed. The type
		// must already be a key, or the dictionary lookup throws.
		if(numToUse > resources[type])
		{
			return;
		}
		
		resources[type] -= numToUse;
	}
	
	public override CogAbility GetEnhancementAbility()
	{
		return null;
	}
	
	public override Vector3 GetPositionFromMapForTile(Vector2 tile, bool includeOffsets)
	{
		Vector3 mapPosition = CogMapController.Instance.GetHeroPositionForEntry(tile, 10f);
		
		if(includeOffsets)
		{
			mapPosition += GetOffset();
		}
		
		return mapPosition;
	}
	
	/**
     * Get position(s) for this hero
     */
	public override List<Vector2> GetOccupiedTiles(Vector2 anchor)
	{
		return CogMapController.GetHeroPositionsForPosition(anchor);
	}
	
	protected override void SetOfficialTile(Vector2 next)
	{
		// Clears old cells only where they still point at this hero, then claims every new cell.
		// This order leaves overlapping cells owned by the hero.
		foreach(Vector2 tile in GetOccupiedTiles(_officialTile))
		{
			CogMap.Node node = CogMapController.Instance.GetSmallNode(tile);
			if(node != null && node.Unit == this)
				node.Unit = null;
		}
		
		_officialTile = next;
		
		foreach(Vector2 tile in GetOccupiedTiles(_officialTile))
		{
			CogMap.Node node = CogMapController.Instance.GetSmallNode(tile);
			node.Unit = this;
		}
	}
	
	public override void Die(bool playAnimation = true, bool unitKilled = true, bool playDefendSound = true, bool addToGraveYard = true)
	{
		// Repeated deaths return here, so the essential-unit removal runs once.
		if(IsDead())
		{
			return;
		}

		// Always passes true for unitKilled and playDefendSound, whatever the caller gave.
		// addToGraveYard keeps its default, and the AddToGraveyard override below does nothing.
		base.Die(playAnimation, true, true);
		
		CogCombatController.Instance.EssentialUnitRemoved(this);
		_owningPlayer.hero = null;
	}
	
	protected override void AddToGraveyard()
	{
	}
	
	public void SetToTranscendedState()
	{
	}
	
	public override void ShowHelmet(bool transcended = false)
	{
		base.ShowHelmet(transcended);
		
		if(transcended)
		{
			//Swap sprite in hero helmet bone
			CogUtil.SwapBoneAnimationTextures(boneAnimation, "helmet", "idle 1", UnitData.UnitAtlas, "helmet_transcend");
		}
	}
	
	private void OnAssaultPhaseStarted(Dictionary<string, object> notificationData)
	{	
		// Transcends only with no activated ability, on the owner's turn and with a full pool.
		if(GetActivatedAbility() == null && CogGamePhaseController.Instance.activePlayer == this.OwningPlayer && GetTotalResourceCount() >= MAX_RESOURCE_COUNT)
		{
			Dictionary<string, object> tData = new Dictionary<string, object>();
			tData["unit"] = this;
			CogNotificationController.Instance.SendNotification("cogHeroTranscend", tData);
			UseResources(MAX_RESOURCE_COUNT);
			SetToTranscendedState();
			CogNotificationController.Instance.SendNotification("cogHeroTranscended", tData);
		}
		
		// Checked after the block above. It plays the effect when the activated ability's hero
		// resource cost is affordable.
		if(GetActivatedAbility() != null && CogGamePhaseController.Instance.activePlayer == this.OwningPlayer && GetActivatedAbility().AbilityData.DeployCostHeroResources <= GetTotalResourceCount())
		{
			CogCombatUtil.ApplyEffect(this, "Effects/Transcend_Ability", null, null, true);
		}
	}

	public override void CleanUp()
	{
		base.CleanUp();
		// A fresh dictionary replaces the pool, so every type reads 0 afterward.
		resources = new Dictionary<CogConstants.ResourceType, int>();
		
		//Swap sprite out of hero helmet bone, resume normal idle animation
		CogUtil.SwapBoneAnimationTextures(boneAnimation, "helmet", "idle 1", UnitData.UnitAtlas, "helmet");
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAssaultStarted", OnAssaultPhaseStarted);
	}
}
