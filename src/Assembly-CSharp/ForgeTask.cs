// A task of the mecha's forge: its recipe, how many times it is still to be made, and the ticks done of the one being made.
public class ForgeTask
{
	/// <summary>
	/// tick starts at 0, so a new task begins with nothing done
	/// </summary>
	public ForgeTask(int _recipeId, int _count)
	{
		this.recipeId = _recipeId;
		this.count = _count;
	}

	public int recipeId;

	public int count;

	public float tick;
}
