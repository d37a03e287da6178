/*
 * Pairs a target with whether it may be targeted and a location, defaulting to targetable at the
 * origin.
 */
using UnityEngine;

public class CogTargetInfo
{
	public ICogTargetable Target;
	public bool CanTarget = true;
	public Vector2 Location = Vector2.zero;
}
