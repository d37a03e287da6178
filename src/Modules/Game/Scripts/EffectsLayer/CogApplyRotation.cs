/*
 * On Awake, gives the object a random rotation, drawing each Euler angle separately between the
 * matching min and max components.
 */
using UnityEngine;
public class CogApplyRotation : CogMonoBehaviour
{
    public Vector3 minRotation;
    public Vector3 maxRotation;

    protected override void Awake()
    {
        base.Awake();
        if (CogTransform != null)
        {
            Vector3 newRotation = new Vector3(Random.Range(minRotation.x, maxRotation.x), Random.Range(minRotation.y, maxRotation.y), Random.Range(minRotation.z, maxRotation.z));
            CogTransform.rotation = Quaternion.Euler(newRotation);
        }
    }

}
