/*
 * Holds whether a unit may move and where to, defaulting to allowed and the origin.
 */
using UnityEngine;

public class CogMovementInfo
{
	public bool CanMove = true;

	public Vector2 Destination = Vector2.zero;
}
