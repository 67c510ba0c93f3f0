/// <summary>
/// Lists view modes numbered 0 to 4. OrbitView is explicitly 3, the same value as Globe.
/// </summary>
public enum EViewMode
{
	Normal,
	Build,
	Sail,
	Globe,
	Starmap,
	OrbitView = 3,
}
