using UnityEngine;


	/// <summary>
	/// Simple script to set material render queue at a situation when there is no access to scene file.
	/// </summary>
    [AddComponentMenu("Rendering/SetRenderQueue")]
	public class SetRenderQueue : MonoBehaviour {

		[SerializeField] protected int[] m_queues = new int[] {3000};

		protected void Awake () {
			// Unity's renderer.materials returns per-renderer material instances.
			Material[] materials = renderer.materials;
			// Pairs queues with materials by index; surplus entries on either side are ignored.
			for (int i = 0; i < materials.Length && i < m_queues.Length; i++) {
				materials[i].renderQueue = m_queues[i];
			}
		}
	}
