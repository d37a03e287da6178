/// <summary>
/// Plain holder for a grid's row and column counts, set by the constructor.
/// </summary>
public class Grid
{
	public int rows;

	public int columns;

	public Grid(int rows, int columns)
	{
		this.rows = rows;
		this.columns = columns;
	}
}
