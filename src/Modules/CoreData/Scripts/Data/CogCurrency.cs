/*
 * Wraps a currency amount taken from either a network Currency or a ProductDetail, and records
 * whether it came from a pack.
 */
using CogNetwork;
using CogNetwork.Shared;

public class CogCurrency
{
    public int amount;
    public ECurrencyType currencyType;
    public string name;
    public bool fromPack;
    public CogCurrency(Currency networkCurrency, bool pack = false)
    {
        // A null source leaves every field at its default: amount 0, fromPack false and
        // currencyType the enum's zero value.
        if (networkCurrency == null)
        {
            return;
        }

        amount = networkCurrency.amount;
        currencyType = (ECurrencyType)networkCurrency.currencyId;
        name = networkCurrency.currencyName;
        fromPack = pack;
    }
    public CogCurrency(ProductDetail networkDetail, bool pack = false)
    {
        if (networkDetail == null || networkDetail.currency == null)
        {
            return;
        }
        // This form takes its amount from quantity and sets no name, so name stays null.
        currencyType = (ECurrencyType)networkDetail.currency.currencyId;
        amount = networkDetail.quantity;
        fromPack = pack;
    }
}
