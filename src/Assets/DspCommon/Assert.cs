/// <summary>
/// Assertion helpers, each check offered with and without a message. Every body is empty, so a call
/// returns at once whatever it is passed, and nothing is checked, logged or thrown.
/// </summary>
public static class Assert
{
	public static void True(bool expression) { }
	public static void True(bool expression, string message) { }
	public static void Positive(int number) { }
	public static void Positive(int number, string message) { }
	public static void Zero(int number) { }
	public static void Zero(int number, string message) { }
	public static void False(bool expression) { }
	public static void False(bool expression, string message) { }
	public static void Null(object obj) { }
	public static void Null(object obj, string message) { }
	public static void NotNull(object obj) { }
	public static void NotNull(object obj, string message) { }
	public static void CannotBeReached() { }
	public static void CannotBeReached(string message) { }
}
