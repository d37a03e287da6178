/*
 * Flattens one or more network fulfillments into four lists: entitlement ids, items, currencies
 * and attributes. Both constructors go through Refresh, which clears and rebuilds each list, so
 * the pack reflects only the fulfillments last passed in. Entries taken from a fulfillment's
 * nested packs are flagged fromPack. The public getters and amount helpers filter on that flag to
 * keep direct grants apart from pack contents.
 */
using System.Collections.Generic;
using CogNetwork.Shared;

public class CogFulfillmentPack
{
    public List<long> entitlementIds = new List<long>();
    public List<CogItem> items = new List<CogItem>();
    public List<CogCurrency> currencies = new List<CogCurrency>();
    public List<CogAttribute> attributes = new List<CogAttribute>();
    public CogFulfillmentPack(Fulfillment networkFulfillment)
    {
        // A single fulfillment is wrapped in a one-element list so it takes the same path as the
        // list constructor.
        var fulfillments = new List<Fulfillment>();
        fulfillments.Add(networkFulfillment);
        Refresh(fulfillments);
    }
    public CogFulfillmentPack(List<Fulfillment> networkFulfillments)
    {
        Refresh(networkFulfillments);
    }

    void Refresh(List<Fulfillment> networkFulfillments)
    {

        GetEntitlementIds(networkFulfillments);
        GetItems(networkFulfillments);
        GetCurrencies(networkFulfillments);
        GetAttributes(networkFulfillments);
    }

    void GetEntitlementIds(List<Fulfillment> fulfillments)
    {
        // A linear Contains check skips duplicates, so fulfillments that share an entitlement add
        // its id once, in first-seen order.
        entitlementIds.Clear();
        foreach (var fulfillment in fulfillments)
        {
            if (!entitlementIds.Contains(fulfillment.entitlementId))
            {
                entitlementIds.Add(fulfillment.entitlementId);
            }
        }
    }

    void GetItems(List<Fulfillment> fulfillments)
    {
        items.Clear();
        foreach (var fulfillment in fulfillments)
        {
            // Items listed directly on the fulfillment keep fromPack false; null lists are skipped
            // rather than treated as errors.
            if (fulfillment.items != null)
            {
                foreach (var item in fulfillment.items)
                {
                    items.Add(new CogItem(item));
                }
            }

            if (fulfillment.packs != null)
            {
                foreach (var pack in fulfillment.packs)
                {
                    if (pack.items != null)
                    {
                        foreach (var item in pack.items)
                        {
                            // Items inside each pack are flagged true so that GetItems(true) can
                            // return them apart from direct items. The same item appearing twice
                            // is added twice.
                            items.Add(new CogItem(item, true));
                        }
                    }
                }
            }
        }
    }

    void GetCurrencies(List<Fulfillment> fulfillments)
    {
        currencies.Clear();
        foreach (var fulfillment in fulfillments)
        {
            if (fulfillment.currencies != null)
            {
                foreach (var currency in fulfillment.currencies)
                {
                    currencies.Add(new CogCurrency(currency, false));
                }
            }

            if (fulfillment.packs != null)
            {
                foreach (var pack in fulfillment.packs)
                {
                    if (pack.currencies != null)
                    {
                        foreach (var currency in pack.currencies)
                        {
                            currencies.Add(new CogCurrency(currency, true));
                        }
                    }
                }
            }
        }
    }



    void GetAttributes(List<Fulfillment> fulfillments)
    {
        attributes.Clear();
        foreach (var fulfillment in fulfillments)
        {
            if (fulfillment.attributes != null)
            {
                foreach (var attribute in fulfillment.attributes)
                {
                    attributes.Add(new CogAttribute(attribute));
                }
            }

            if (fulfillment.packs != null)
            {
                foreach (var pack in fulfillment.packs)
                {
                    if (pack.attributes != null)
                    {
                        foreach (var attribute in pack.attributes)
                        {
                            attributes.Add(new CogAttribute(attribute, true));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns a new list on each call, holding only the items whose fromPack matches inPack; the
    /// stored list is left unchanged. For example, with two direct items and one pack item,
    /// GetItems(false) yields two.
    /// </summary>
    public List<CogItem> GetItems(bool inPack)
    {
        var netItems = new List<CogItem>();
        foreach (var item in items)
        {
            if (item.fromPack == inPack)
            {
                netItems.Add(item);
            }
        }
        return netItems;
    }

    public List<CogCurrency> GetCurrencies(bool inPack)
    {
        var netCurrencies = new List<CogCurrency>();
        foreach (var currency in currencies)
        {
            if (currency.fromPack == inPack)
            {
                netCurrencies.Add(currency);
            }
        }
        return netCurrencies;
    }

    public List<CogAttribute> GetAttributes(bool inPack)
    {
        var netAttributes = new List<CogAttribute>();
        foreach (var attribute in attributes)
        {
            if (attribute.fromPack == inPack)
            {
                netAttributes.Add(attribute);
            }
        }
        return netAttributes;
    }

    /// <summary>
    /// Sums the amounts of the given currency type from the chosen source only. For example, direct
    /// entries of 100 and 50 and a pack entry of 25 give 150 for inPack false and 25 for true. It
    /// returns 0 when nothing matches.
    /// </summary>
    public int CurrencyAmount(CogNetwork.ECurrencyType currencyType, bool inPack)
    {
        int amount = 0;

        var currenciesFiltered = GetCurrencies(inPack);
        foreach (var currency in currenciesFiltered)
        {
            if (currency.currencyType == currencyType)
            {
                amount += currency.amount;
            }
        }
        return amount;
    }

    /// <summary>
    /// Adds up every attribute amount in the chosen source, whatever its faction or name, so
    /// attributes for different factions are summed together.
    /// </summary>
    public int AttributeAmount(bool inPack)
    {
        int amount = 0;
        var attrs = GetAttributes(inPack);
        foreach (var att in attrs)
        {
            amount += att.amount;
        }
        return amount;
    }
}
