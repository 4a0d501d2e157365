/// <summary>
/// Result code of a server reply (rcode); rnSuccess is success.
/// </summary>
public enum RCODE
{
	rnSuccess = 0,
}
