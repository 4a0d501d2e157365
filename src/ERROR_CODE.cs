/// <summary>
/// Result code of a server reply (rcode); NONE is success.
/// </summary>
public enum ERROR_CODE
{
	NONE = 0,
}
