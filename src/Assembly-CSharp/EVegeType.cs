/// <summary>
/// Lists vegetation kinds as Stone 0, Tree 1 and Ice 2, with Detail set apart at 9.
/// </summary>
public enum EVegeType
{
	Stone,
	Tree,
	Ice,
	Detail = 9,
}
