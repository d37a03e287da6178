/// <summary>
/// Holds a start and end float pair and has no behaviour of its own.
/// </summary>
public class CogRamp
{
    public float start;
    public float end;

    public CogRamp()
    {

    }
}
