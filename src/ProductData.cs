/*
 * Holds shop products: each has item ids and price options, and each price option lists granted
 * items and events. ProductData keeps the products in a static list and, after PrepareData, in an
 * Id dictionary and per-type lists, and it also derives the CostumeSale flag. Load and
 * UpdateCrystal both end in PrepareData, so the indexes and the flag match the list. The search
 * helpers without an index scan the list in order and return the first match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProductCountInfo
{
	public string Id;
	public string ProductType;
	public int ExpireHour;
	public int Count;
}
public class EventInfo
{
    public string Id;
    public string EventType;
    public int Count;
}
public class ProductPriceInfo
{
    /// <summary>
    /// ProductInfo.PrepareData overwrites this with the owning product's Id, so a price found by
    /// SubId or StoreCode can lead back to its product.
    /// </summary>
    public string productID;
    public string SubId;
    public string Desc;
    public string PriceType;
	public float Price;
    public int ExpireHour;
	public int Sale;
    public int DayCount;
	public string StoreCode;

	public List<ProductCountInfo> Product = new List<ProductCountInfo>();
	public List<EventInfo> Event = new List<EventInfo>();
};

public class ProductInfo
{
	public string Id;
	public string Type;
	public string SellStart;
	public string SellEnd;
	public DateTime StartTime;
	public DateTime EndTime;
	public List<String> ItemId = new List<String>();
	public List<ProductPriceInfo> PriceInfo = new List<ProductPriceInfo>();

    /// <summary>
    /// DateTime.Parse throws FormatException on unreadable text. When a string is empty, its time
    /// keeps its default value.
    /// </summary>
    public void PrepareData()
	{
		if (!string.IsNullOrEmpty(SellStart))
			StartTime = DateTime.Parse(SellStart);
		if (!string.IsNullOrEmpty(SellEnd))
			EndTime = DateTime.Parse(SellEnd);

        foreach (ProductPriceInfo info in PriceInfo)
        {
            info.productID = Id;
        }           
    }

	/// <summary>
	/// Compares against the parsed times, so PrepareData must run first. Both bounds are exclusive:
	/// with a window from 10:00 to 12:00, 11:00 gives true and exactly 12:00 gives false. If either
	/// string is empty, the product counts as purchasable at any time.
	/// </summary>
	public bool IsBuyDate()
	{
		if (!string.IsNullOrEmpty(SellStart) && !string.IsNullOrEmpty(SellEnd))
		{
			if (StartTime < DateTime.Now && DateTime.Now < EndTime)
				return true;
			return false;
		}

		return true;
	}
}

public class ProductData
{
	/// <summary>
	/// Set by PrepareData from the first price of the first Costume product that has prices: Sale
	/// 20 gives true and Sale 0 gives false. It keeps its previous value when no such product
	/// exists.
	/// </summary>
	public static bool CostumeSale = false;
	public static string dataPath = UnityEngine.Application.streamingAssetsPath + "/ProductData.txt";

    static Dictionary<string, ProductInfo> InfoContents = new Dictionary<string, ProductInfo>();
	public static List<ProductInfo> ProductInfoList = new List<ProductInfo>();
	static Dictionary<string, List<ProductInfo>> ProductInfoListByType = new Dictionary<string, List<ProductInfo>>();

    public static ProductInfo GetProduct(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

		ProductInfo foundData = null;
        InfoContents.TryGetValue(id, out foundData);

		if (foundData == null)
			TELSAVAN.Log("RewardInfo not found!  = " + id);

        return foundData;
    }

	/// <summary>
	/// Returns null for an empty type but an empty list when nothing matches. It scans the full
	/// list rather than the per-type index.
	/// </summary>
	public static List<ProductInfo> GetProductByType(string type)
    {
        if (string.IsNullOrEmpty(type))
        {
            return null;
        }

		List<ProductInfo> rewardInfoList = new List<ProductInfo>();
		foreach(ProductInfo rewardInfo in ProductInfoList)
		{
			if (rewardInfo.Type == type)
			{
				rewardInfoList.Add(rewardInfo);
			}			
		}

        return rewardInfoList;
    }

    /// <summary>
    /// Checks every price option of every product in list order and returns the first whose SubId
    /// matches; GetProductByStoreCode does the same on StoreCode.
    /// </summary>
    public static ProductPriceInfo GetProductBySubID(string subID)
    {
        if (string.IsNullOrEmpty(subID))
        {

            return null;
        }

        foreach (ProductInfo product in ProductInfoList)
        {
            foreach (ProductPriceInfo price in product.PriceInfo)
            {
                if (price.SubId == subID)
                {
                    return price;
                }
            }            
        }

        return null;
    }

    public static ProductPriceInfo GetProductByStoreCode(string storeCode)
    {
        if (string.IsNullOrEmpty(storeCode))
        {

            return null;
        }

        foreach (ProductInfo product in ProductInfoList)
        {
            foreach (ProductPriceInfo price in product.PriceInfo)
            {
                if (price.StoreCode == storeCode)
                {
                    return price;
                }
            }
        }

        return null;
    }

    public static ProductInfo GetProductByItemID(string ItemID)
    {
        if (string.IsNullOrEmpty(ItemID))
        {

            return null;
        }

        foreach (ProductInfo product in ProductInfoList)
        {
            foreach(string id in product.ItemId)
            {
                if (id == ItemID)
                {
                    return product;
                }
            }
        }

        return null;
    }
	
	/// <summary>
	/// Only itemId is guarded; productType must be non-null for the dictionary lookup, and the
	/// index exists only after PrepareData. Within that type's list, the first product whose ItemId
	/// contains itemId wins, and a miss is logged.
	/// </summary>
	public static ProductInfo GetProduct(string productType, string itemId)
	{
		if (string.IsNullOrEmpty(itemId))
		{
			return null;
		}
		
		List<ProductInfo> productInfos;
		ProductInfoListByType.TryGetValue(productType, out productInfos);

		if (productInfos == null) return null;

		ProductInfo foundData = null;
		foreach(ProductInfo rewardInfo in productInfos)
		{
			if (rewardInfo.ItemId.Contains(itemId) == true)
			{
				foundData = rewardInfo;
				break;
			}			
		}
		
		if (foundData == null)
			TELSAVAN.Log("RewardInfo not found!  = " + productType + " - " + itemId);
		
		return foundData;
	}

    /// <summary>
    /// Rebuilds both indexes from ProductInfoList on every call, so it can be rerun after the list
    /// changes. Each product needs a unique non-null Id and a non-null Type, or the dictionary
    /// calls throw.
    /// </summary>
    public static void PrepareData()
    {
		InfoContents.Clear();
		ProductInfoListByType.Clear();
		ProductPriceInfo sale = null;

		for (int i = 0; i < ProductInfoList.Count; ++i)
		{
			ProductInfoList[i].PrepareData();
			InfoContents.Add(ProductInfoList[i].Id, ProductInfoList[i]);

			string key = ProductInfoList[i].Type;
			if (sale == null)
			{
				if (key == "Costume" && ProductInfoList[i].PriceInfo.Count > 0)
					sale = ProductInfoList[i].PriceInfo[0];
			}

			if (!ProductInfoListByType.ContainsKey(key))
				ProductInfoListByType.Add(key, new List<ProductInfo>());
			ProductInfoListByType[key].Add(ProductInfoList[i]);
		}

		if (sale != null)
			CostumeSale = (sale.Sale == 0) ? false : true;
    }

	public static void Load(string json)
	{
		InfoContents.Clear();
		ProductInfoList.Clear();
		ProductInfoListByType.Clear();

        ProductData data = JSONSerializer.Deserialize<ProductData>(json);
        PrepareData();

		TELSAVAN.Log("[ ProductData ] Loaded!");
    }

    public static void Load(fastJSON.JsonData json)
    {
        // Converts the parsed data back to text and reuses the string overload.
        Load(json.ToString());
    }

	/// <summary>
	/// Replaces the product whose Id matches the one under the "crystal" key, or appends it when
	/// none matches. It then reruns PrepareData so the indexes and CostumeSale reflect the change.
	/// </summary>
	public static void UpdateCrystal(JSONObject jdata)
	{
        ProductInfo info = JSONSerializer.Deserialize<ProductInfo>(jdata["crystal"].ToString());
        int i = 0;
		for (i = 0; i < ProductInfoList.Count; ++i)
		{
            if (ProductInfoList[i].Id == info.Id)
			{
                ProductInfoList[i] = info;
				break;
			}
		}

		// i equals Count only when the loop ran out without a break. With three products and no
		// match, i ends at 3 and the new product is appended.
		if (i == ProductInfoList.Count)
            ProductInfoList.Add(info);

        PrepareData();

		TELSAVAN.Log("[ ProductData ] UpdateCrystal!");
	}
}
