/*
 * Copies a network product detail into local fields.
 */
using CogNetwork;
using CogNetwork.Shared;

public class CogProductDetail
{
    public string attribute;
    public long? contentId;
    public CogCurrency currency;
    public long? packId;
    public long productId;
    public int quantity;

    public CogProductDetail(ProductDetail networkProductDetails)
    {
        attribute = networkProductDetails.attribute;
        contentId = networkProductDetails.contentId;
        packId = networkProductDetails.packId;
        productId = networkProductDetails.productId;
        quantity = networkProductDetails.quantity;
        // The same detail is wrapped as a CogCurrency whose amount is the detail's quantity. If
        // the detail has no currency, the object is still created with default values rather than
        // left null.
        currency = new CogCurrency(networkProductDetails);
    }
}
