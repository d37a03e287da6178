/// <summary>
/// Anything a unit condition can be put on.
/// </summary>
public interface ICogUnitConditionAffectable
{
	void RemoveUnitCondition(CogUnitCondition unitCondition);
}
