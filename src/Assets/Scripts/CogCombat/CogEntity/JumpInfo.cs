/// <summary>
/// What a jumping unit remembers of its start, to fade its shadow and land at its height again.
/// </summary>
public class JumpInfo
{
	public bool reachedApex;
	public float initialShadowAlpha;
	public float initialShadowScale;
	public float initialUnitZ;
}
