/// <summary>
/// The signed-in account: what the player chose at login (id, password, account type), what the
/// auth reply gave (usn, token, lobby address, grade, flags) and what happened since.
/// </summary>
public class UserAccount
{
	public static string AccountID = string.Empty;
	public static string Password = string.Empty;
	public static PLATFORM_ACCOUNT_TYPE AccountType;
	/// <summary>"ANDROID", "IOS" or "PC", set by ResourceDB from the running platform.</summary>
	public static string Platform = string.Empty;

	public static string SessionID = string.Empty;
	public static string USN = string.Empty;
	public static string AuthToken = string.Empty;
	public static string LobbyIP = string.Empty;
	public static int LobbyPORT;
	/// <summary>0 is an ordinary player; any other grade is staff (test commands, raw error codes).</summary>
	public static int Grade;
	/// <summary>Login days counted by the server for the monthly attendance event.</summary>
	public static int SLogin;

	public static bool NewUser;
	public static bool DoChatBanned;
	public static bool DoFirstBilling;
	public static bool DoReview;
	public static bool DoStartPackage;
}
