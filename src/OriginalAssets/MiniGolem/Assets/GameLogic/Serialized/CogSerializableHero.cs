/*
 * Extends the unit snapshot with the hero's stored Amethyst, Emerald and Gold counts. The cast
 * selects the unit constructor, so every unit field is filled by PopulateUnit before the three
 * resource amounts are read through GetResources.
 */
using UnityEngine;

public class CogSerializableHero : CogSerializableUnit {
	//
	// Setup
	//
	private int _storedAmethyst = 0;
	private int _storedEmerald = 0;
	private int _storedGold = 0;
	
	public CogSerializableHero()
	{
	}
	
	public CogSerializableHero(CogHeroController hero) : base((CogUnitController)hero)
	{
		_storedAmethyst = hero.GetResources(CogConstants.ResourceType.Amethyst);
		_storedEmerald = hero.GetResources(CogConstants.ResourceType.Emerald);
		_storedGold = hero.GetResources(CogConstants.ResourceType.Gold);
	}
	
	#region Getter / Setter
	public int StoredAmethyst {
		get { return _storedAmethyst; }
		set { _storedAmethyst = value; }
	}
	public int StoredEmerald {
		get { return _storedEmerald; }
		set { _storedEmerald = value; }
	}
	public int StoredGold {
		get { return _storedGold; }
		set { _storedGold = value; }
	}	
	#endregion
}
