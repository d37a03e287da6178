/// <summary>
/// The language files, each Resources/Localization/<name>.txt.
/// </summary>
public class LocalizationSettings
{
	public enum LanguageFiles
	{
		Game,
		Menus,
		Tutorial,
		Campaigns,
		CardNames,
		UnitNames,
		SpellNames,
		SpellDescriptions,
		AbilityNames,
		AbilityDescriptions,
		ProTips,
		BackStories,
		MapNames
	}
}
