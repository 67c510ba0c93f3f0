/// <summary>
/// Lists supported languages. Max comes after the three entries, so its value 3 equals their count.
/// </summary>
public enum Language
{
	zhCN,
	enUS,
	frFR,
	Max,
}
