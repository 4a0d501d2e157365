/// <summary>
/// Extension form of string.IsNullOrEmpty; it can be called on a null reference.
/// </summary>
public static class StringExtension
{
	public static bool IsNullOrEmpty(this string value)
	{
		return string.IsNullOrEmpty(value);
	}
}
