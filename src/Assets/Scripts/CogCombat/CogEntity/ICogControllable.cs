/// <summary>
/// Anything owned by one player and controlled by a player, who may be another.
/// </summary>
public interface ICogControllable
{
	CogCombatPlayerController OwningPlayer { get; set; }
	CogCombatPlayerController ControllingPlayer { get; set; }
}
