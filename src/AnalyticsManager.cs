/// <summary>
/// Game analytics: screen views, events and purchases. This build sends them nowhere; each one is
/// written to the log.
/// </summary>
public class AnalyticsManager
{
	/// <summary>
	/// Created by the first Get call and never replaced afterwards.
	/// </summary>
	static AnalyticsManager _instance;

	public static AnalyticsManager Get()
	{
		if (_instance == null)
			_instance = new AnalyticsManager();
		return _instance;
	}

	/// <summary>
	/// Both start empty, so a line logged before SetUserId or SetVersionName ends in the tag " [
	/// ]".
	/// </summary>
	string userId = string.Empty;
	string versionName = string.Empty;

	public void SetUserId(string id)
	{
		userId = id;
	}

	public void SetVersionName(string name)
	{
		versionName = name;
	}

	public void SendView(string screen, string detail = "")
	{
		TELSAVAN.Log("[Analytics] view " + screen + (string.IsNullOrEmpty(detail) ? string.Empty : " " + detail) + Who());
	}

	public void LogEvent(string name, bool timed = false)
	{
		TELSAVAN.Log("[Analytics] event " + name + (timed ? " (timed)" : string.Empty) + Who());
	}

	/// <summary>
	/// The value uses the default long formatting: ("ui","tap","shop",3) logs "[Analytics] event
	/// ui/tap/shop = 3" followed by the user tag.
	/// </summary>
	public void LogEvent(string category, string action, string label, long value)
	{
		TELSAVAN.Log("[Analytics] event " + category + "/" + action + "/" + label + " = " + value + Who());
	}

	public void Purchase(float price, int quantity, string itemId, string itemName, string currency)
	{
		TELSAVAN.Log("[Analytics] purchase " + itemName + " (" + itemId + ") x" + quantity + " " + price + " " + currency + Who());
	}

	/// <summary>
	/// Every log line here ends with this suffix: a space, then the user id and version in
	/// brackets.
	/// </summary>
	string Who()
	{
		return " [" + userId + " " + versionName + "]";
	}
}
