/*
 * Empty abstract MonoBehaviour base for the control field types.
 */
namespace CogAI
{
    public abstract class ControlField : CogMonoBehaviour
    {
    }
}
