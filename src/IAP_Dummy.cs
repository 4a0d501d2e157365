/*
 * InitInstance creates one IAP_Dummy on its own GameObject, kept across scene loads, and returns
 * it as IAPInterface on every call, so callers work only through the interface.
 */
using System.Collections.Generic;
using UnityEngine;

using System;

/// <summary>
/// IAPInterface implementation with no store behind it: nothing can be paid, so a payment request
/// answers at once as failed (1); the other members do nothing.
/// </summary>
public class IAP_Dummy : MonoBehaviour, IAPInterface
{
    static IAPInterface _instance = null;
    /// <summary>
    /// After the first call the same instance is returned; DontDestroyOnLoad keeps the GameObject
    /// when scenes change.
    /// </summary>
    public static IAPInterface InitInstance()
    {
        if(_instance == null)
        {
            GameObject go = new GameObject("IAP_Dummy");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<IAP_Dummy>();
        }
        return _instance;
    }

    // ============================================
    // Interface
    // ============================================
    public void Init()
    {
    }

    public void AddProduct()
    {
    }

    public void GetProductDetails(List<string> productCodeList, Action<int, object> onResult)
    {
    }

    /// <summary>
    /// onResult runs synchronously inside this call, before it returns, so callers must be ready
    /// for the answer before calling. A null callback is skipped.
    /// </summary>
    public void RequestPayment(object info, string productCode, int niapRequestCode, Action<int, object> onResult)
    {
        TELSAVAN.Log("IAP_Dummy : no store to pay " + productCode);
        if (onResult != null)
            onResult(1, null);
    }

    /// <summary>
    /// Here, as in GetProductDetails, GetSinglePurchases and TELSAVANServerProcess, the callback is
    /// never called, so a caller waiting on it gets no answer.
    /// </summary>
    public void GetPurchases(Action<int, object> onResult)
    {
    }

    public void GetSinglePurchases(string paymentSeq, Action<int, object> onResult)
    {
    }

    public void CheckPurchaseError()
    {
    }

    public void TELSAVANServerProcess(string jsonString, string orderID, string signature, string store, Action<int, object> onResult)
    {
    }
}
