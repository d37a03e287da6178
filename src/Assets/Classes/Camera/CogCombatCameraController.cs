using UnityEngine;

namespace CogCamera
{
  /// <summary>
  /// <para>Camera controller for CogCamera Controllers.</para>
  /// <para>Interface is Sort of hacky (mostly to do with positioning Symbols on screen),</para>
  /// <para>But should probably be expanded to handle future Camera Controllers</para>
  /// <para>Makes more sense than adding all said methods directly to a Cog Mono Behavior</para>
  /// </summary>
  public abstract class CogCombatCameraController : CogMonoBehaviour
  {

    public abstract void MoveCameraByAmount(float amount);

  }
}
