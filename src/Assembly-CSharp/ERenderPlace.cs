/// <summary>
/// Names where rendering takes place. Spaceport is 0 like Universe, and DemoScene is -1.
/// </summary>
public enum ERenderPlace
{
	Universe,
	Starmap,
	Dysonmap,
	DemoScene = -1,
	Spaceport = 0,
}
