/*
 * Local copy of a store product that keeps one cost per currency type. The first usable cost sets
 * currentCurrency, which GetCost and GetDisplayCost read to report a single price.
 */
using System.Collections.Generic;
using CogNetwork;
using CogNetwork.Shared;

public class CogProduct
{
    public long id;
    public long? contentId;
    public string mainPrefab;
    public string descriptionPrefab;
    public string name;
    public string title;
    public string description;

    public ECurrencyType currentCurrency;
    public Dictionary<ECurrencyType, int> costs = new Dictionary<ECurrencyType, int>();

    public CogProduct(Product storeServiceProduct)
    {
        id = storeServiceProduct.id;
        contentId = storeServiceProduct.contentId;
        mainPrefab = storeServiceProduct.prefabMain;
        descriptionPrefab = storeServiceProduct.prefabDescription;
        name = storeServiceProduct.name;
        title = storeServiceProduct.title;
        description = storeServiceProduct.description;
        foreach (var currency in storeServiceProduct.costs)
        {
            costs.Add((ECurrencyType)currency.currencyId, currency.amount);
            // Only the first cost whose type isn't None becomes current. With costs listed as
            // types A then B, A is current.
            if (currentCurrency == ECurrencyType.None)
            {
                currentCurrency = (ECurrencyType)currency.currencyId;
            }
        }
    }

    /// <summary>
    /// Builds a product from the given prefab and text values only, so costs stays empty and
    /// GetCost returns 0.
    /// </summary>
    public CogProduct(string prefab1, string prefab2, string testName, string testTitle, string testDescription)
    {
        mainPrefab = prefab1;
        descriptionPrefab = prefab2;
        name = testName;
        title = testTitle;
        description = testDescription;
    }

    public string GetDisplayCost()
    {
        if (currentCurrency != ECurrencyType.REAL_MONEY)
        {
            return GetCost().ToString();
        }
        // Real-money costs are held in hundredths, so a cost of 499 displays as "$4.99".
        float cost = (float)GetCost() / 100;
        return "$" + cost.ToString("0.00");
    }

    public ECurrencyType GetCostType()
    {
        return currentCurrency;
    }

    public int GetCost()
    {
        // Returns 0 when no currency is set or the current type has no cost entry.
        if ((currentCurrency != ECurrencyType.None) && costs.ContainsKey(currentCurrency))
        {
            return costs[currentCurrency];
        }
        return 0;
    }

}
