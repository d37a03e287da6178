// Stand-in for 2D Toolkit's tk2dTextMesh: keeps its text and scale, draws nothing.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour
{
	public Vector3 scale = Vector3.one;

	public string text { get; set; } = "";

	public void Commit()
	{
	}
}
