/*
 * Pairs a unit with whether it may be selected, selectable by default.
 */
using UnityEngine;

public class CogUnitSelectionInfo
{
 	public CogUnitController Unit;
	public bool CanSelect = true;	
}
