using UnityEngine;
 
namespace CogCamera
{
  /// <summary>
  ///    Simple Camera Controller that works with dynamically placed SMMiniMod Symbols
  /// </summary>
  public class CogSimpleCamera : CogCombatCameraController
  {
    //Affects to camera when moving on the Z Axis
    //Values feel pretty good right now
    protected float yChange = 1800f;
    protected float zChange = 600f;
    protected float rotChange = 0.65f;


    /// <summary>
    /// Move Camera by the given amount
    /// Amount is the percentage of camera movement on the Z Axis used to move (and Rotate the Camera)
    /// </summary>
    /// <param name="amount">Amount to move the camera</param>
    public override void MoveCameraByAmount(float amount)
    {
      Vector3 newPosition = this.transform.localPosition;
      newPosition.y += yChange * amount;
      newPosition.z += zChange * amount;
      transform.localPosition = newPosition;
      transform.RotateAround(Vector3.right, rotChange * amount);
    }
  }
}
