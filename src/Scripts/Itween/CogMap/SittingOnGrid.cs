namespace CogMap
{
	public class SittingOnGrid : CogMonoBehaviour
	{
		private UnityEngine.Vector3 startingRotation;

		protected override void Awake()
		{
			base.Awake();
			this.startingRotation = base.transform.eulerAngles;
		}

		protected override void Update()
		{
			base.Update();
			// Tilts only while the camera sits at a lower z than this object; otherwise the last
			// rotation set here is kept.
			if (UnityEngine.Camera.main.transform.position.z < base.transform.position.z)
			{
				UnityEngine.Camera main = UnityEngine.Camera.main;
				UnityEngine.Vector3 forward = base.transform.position - main.transform.position;
				// Dropping x leaves a y-z direction, so the angle below measures pitch alone.
				forward.x = 0f;
				// The angle is unsigned (0 to 180), e.g. camera (0,10,0) to object (0,0,10) gives
				// 45.
				float x = UnityEngine.Vector3.Angle(forward, UnityEngine.Vector3.forward);
				// Only x is driven; y and z stay at their values from Awake.
				base.transform.rotation = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(x, this.startingRotation.y, this.startingRotation.z));
			}
		}
	}
}
