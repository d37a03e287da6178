/// <summary>
/// An amount of each resource: a card's cost or what a player has to spend.
/// </summary>
public class Cost
{
	public int Amethyst;
	public int Emerald;
	public int Gold;
}
