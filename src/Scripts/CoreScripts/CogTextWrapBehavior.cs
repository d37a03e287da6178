/*
 * Holds a characters-per-line setting, default 100, and also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CogTextWrapBehavior : CogMonoBehaviour
{
	public int charactersPerLine = 100;

	protected override void Start()
	{
		base.Start();
	}
}
