/// <summary>
/// Anything that can be attacked.
/// </summary>
public interface ICogDefendable
{
	int Defend(CogAttackInfo attackInfo);
}
