/*
 * Adds RotationSpeed degrees to the transform's rotation every frame. Spinning can be delayed by
 * Wait seconds and stopped after Duration seconds; a Duration of 0 spins forever.
 */
using UnityEngine;

public class CogAutoRotateEffect : CogMonoBehaviour
{
    public float Duration = 0f;
    public Vector3 RotationSpeed = new Vector3();
    public float Wait = 0f;

    protected override void Start()
    {
        base.Start();
        if (Duration > 0)
        {
            // The stop is scheduled at Duration + Wait so the spin lasts the full Duration after
            // the delay. With Wait 1 and Duration 3, it stops at 4 seconds.
            Invoke("StopRotation", Duration + Wait);
        }
        if (Wait > 0f)
        {
            enabled = false;
            Invoke("StartRotation", Wait);
        }
    }

    protected override void Update()
    {
        base.Update();

        if (CogTransform != null)
        {
            Vector3 newAngle = CogTransform.rotation.eulerAngles;
            // The step is applied once per frame rather than per second, so the spin speed follows
            // the frame rate.
            newAngle += RotationSpeed;

            CogTransform.rotation = Quaternion.Euler(newAngle);
        }
    }

    protected void StartRotation()
    {
        enabled = true;
    }

    protected void StopRotation()
    {
        enabled = false;
    }
}
