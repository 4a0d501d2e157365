/// <summary>
/// How an account signs in. Sent to the server by name (ToString) as "platform".
/// </summary>
public enum PLATFORM_ACCOUNT_TYPE
{
	TELSAVANGames = 0,
	Google = 1,
	Facebook = 2,
	NSTORE = 3,
}
