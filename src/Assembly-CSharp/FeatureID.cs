/// <summary>
/// Holds integer feature and tip identifiers as constants so callers can compare against names. The
/// ids fall in clusters: 1000100 to 1000110, then 1001001, 1010000 and 1020000, then 2000000 with
/// 2011001 and 2011002. Each value is distinct, and because they are const, every use is compiled
/// in as the literal number.
/// </summary>
public static class FeatureID
{
	public const int TECH_STATE = 1000100;

	public const int VEIN_SCAN = 1000101;

	public const int FUEL_PANEL = 1000102;

	public const int SPACE_CAPSULE_RECYCLED = 1000103;

	public const int REPLICATOR_PANEL = 1000104;

	public const int PLANET_VIEW_USED = 1000105;

	public const int STARMAP_MODE_USED = 1000106;

	public const int STATISTICS_PANEL = 1000107;

	public const int FUEL_CHAMBER_USED = 1000108;

	public const int ANY_RECIPE_SET = 1000109;

	public const int LOW_FLIGHT_USED = 1000110;

	public const int STARMAP_SHOW_ALL = 1001001;

	public const int STARMAP_STAR_VIEW = 1010000;

	public const int STARMAP_PLANET_VIEW = 1020000;

	public const int ADVISOR_TIP_START = 2000000;

	public const int TUTORIAL_TIP_LOWFLIGHT = 2011001;

	public const int TUTORIAL_TIP_LOW_RESEARCH_SPEED = 2011002;
}
