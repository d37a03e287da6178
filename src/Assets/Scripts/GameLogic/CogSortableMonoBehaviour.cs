/*
 * Sorts behaviours and targetables by an integer compare value that subclasses override, and gives
 * each instance its own map from notification name to response callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogSortableMonoBehaviour : CogMonoBehaviour, System.IComparable<CogSortableMonoBehaviour>, System.IComparable<ICogTargetable>
{
	public Dictionary<string, List<CogNotificationController.RespondingFunc>> notificationResponders = new Dictionary<string, List<CogNotificationController.RespondingFunc>>();

	public virtual int GetCompareValue()
	{
		return 0;
	}

	public int CompareTo(CogSortableMonoBehaviour other)
	{
		// Only the sign of the difference matters: values 3 and 7 return -4, so this instance
		// sorts first.
		return GetCompareValue() - other.GetCompareValue();
	}

	public int CompareTo(ICogTargetable other)
	{
		return GetCompareValue() - other.GetCompareValue();
	}
}
