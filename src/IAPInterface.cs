using System;

/// <summary>
/// In-app purchases of the store. RequestPayment answers through onResult (0 paid, 1 failed,
/// 2 cancelled) once the store and the game server have settled it.
/// </summary>
public interface IAPInterface
{
	void Init();
	void RequestPayment(object info, string productCode, int niapRequestCode, Action<int, object> onResult);
	/// <summary>Settles purchases left unfinished by an earlier session.</summary>
	void CheckPurchaseError();
}
