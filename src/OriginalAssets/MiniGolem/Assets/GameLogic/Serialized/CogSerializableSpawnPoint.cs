/*
 * Snapshot of a spawn tile's instance ID and owner; unlike the other snapshots it doesn't derive
 * from CogSerializableObject.
 */
using UnityEngine;

public class CogSerializableSpawnPoint {
	//
	// Setup
	//
	private int _spawnPointInstanceID;
	public int SpawnPointInstanceID {
		get { return _spawnPointInstanceID; }
		set { _spawnPointInstanceID = value; }
	}
	
	private int _playerID;
	public int PlayerID {
		get { return _playerID; }
		set { _playerID = value; }
	}
	
	public CogSerializableSpawnPoint()
	{
	}
	
	public CogSerializableSpawnPoint(CogSpawnTile spawnTile)
	{
		_spawnPointInstanceID = spawnTile.SpawnPointInstanceId;
		// -1 for no owner, 1 for playerOne, 2 for any other player.
		_playerID = spawnTile.player == null ? -1 : spawnTile.player == CogCombatController.Instance.playerOne ? 1 : 2;
	}
}
