/*
 * Tints the object's MeshRenderer material with color on Start; ChangeColor(Color) later updates
 * both the material and the stored field.
 */
using UnityEngine;

public class CogTextColorBehavior : CogMonoBehaviour
{
	public Color color = Color.black;

	protected override void Start()
	{
		base.Start();

		ChangeColor();
	}

	private void ChangeColor()
	{
		MeshRenderer renderer = gameObject.GetComponent<MeshRenderer>();
		
	    if(renderer.material.color == color) {
			return;
		}

		renderer.material.color = color;
	}

	public void ChangeColor(Color newColor)
	{
		// Compares against the stored field, not the material, so a material recoloured elsewhere
		// is not reset when the same colour is passed.
		if(newColor == color) {
			return;
		}
		
		MeshRenderer renderer = gameObject.GetComponent<MeshRenderer>();
		renderer.material.color = newColor;
		this.color = newColor;
	}
}
