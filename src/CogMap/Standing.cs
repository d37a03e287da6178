/*
 * Tilts an object toward the main camera every frame. Awake records the starting rotation. Update
 * asks GetRotation for a new one, which pitches the object about x while keeping the starting y
 * and z angles. It does this only when the camera sits behind the object in z and the object is
 * not on layer 9; otherwise the recorded rotation comes back.
 */
namespace CogMap
{
	public class Standing : CogMonoBehaviour
	{
		private UnityEngine.Quaternion defaultRotation;

		private UnityEngine.Vector3 startingRotation;

		protected override void Awake()
		{
			base.Awake();
			this.defaultRotation = this.CogTransform.rotation;
			this.startingRotation = this.CogTransform.eulerAngles;
		}

		protected override void Update()
		{
			base.Update();
			this.CogTransform.rotation = CogMap.Standing.GetRotation(this.CogTransform, base.gameObject.layer, this.defaultRotation, this.startingRotation);
		}

		public static UnityEngine.Quaternion GetRotation(UnityEngine.Transform trans, int layer, UnityEngine.Quaternion defaultRot, UnityEngine.Vector3 startingRot)
		{
			if (UnityEngine.Camera.main != null)
			{
				if (UnityEngine.Camera.main.transform.position.z < trans.position.z && layer != 9)
				{
					UnityEngine.Camera main = UnityEngine.Camera.main;
					UnityEngine.Vector3 forward = trans.position - main.transform.position;
					// Zeroing x keeps the measured angle a pure pitch in the YZ plane, so a
					// sideways offset adds nothing. Vector3.Angle returns an unsigned 0 to 180
					// degrees.
					forward.x = 0f;
					float x = UnityEngine.Vector3.Angle(forward, UnityEngine.Vector3.forward);
					return UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(x, startingRot.y, startingRot.z));
				}
			}
			return defaultRot;
		}
	}
}
