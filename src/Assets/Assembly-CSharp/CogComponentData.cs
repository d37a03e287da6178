/// <summary>
/// Item data whose constructor presets CardType to Component for every new instance.
/// </summary>
public class CogComponentData : CogItemData
{
	public CogComponentData()
	{
		this.CardType = CogConstants.CardType.Component;
	}
}
