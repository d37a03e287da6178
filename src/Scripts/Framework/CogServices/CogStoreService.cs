// Server protocol classes of the store (CogNetwork.StoreService), written from their callers and handlers.
using System.Collections.Generic;
using CogNetwork.Shared;

namespace CogNetwork.StoreService
{

/// <summary>
/// A currency id and amount, like Currency without the name.
/// </summary>
public class Balance
{
    public int amount;
    public long currencyId;
    public Balance()
    {
        // empty constructor
    }
}
/// <summary>
/// Carries no payload; the service path alone selects the call.
/// </summary>
public class GetBalancesRequest : CogMessage
{
    public GetBalancesRequest()
    {
        service = "ams/get-balances";
    }
}

public class GetEntitlementsRequest : CogMessage
{
    public GetEntitlementsRequest()
    {
        service = "ss/get-entitlements";
    }
}

public class GetProductDetailRequest : CogMessage
{
    public List<long> productIds;
    public GetProductDetailRequest()
    {
        service = "ss/get-product-detail";
    }
}

/// <summary>
/// Picks the product and the currency to pay in. The reply is a PurchaseProductResponse with one
/// Fulfillment.
/// </summary>
public class PurchaseProductRequest : CogMessage
{
    public int currencyId;
    public int productId;
    public PurchaseProductRequest()
    {
        service = "ss/purchase-product";
    }
}


/// <summary>
/// One Fulfillment for each entitlement fulfilled.
/// </summary>
public class FulfillEntitlementResponse
{
    public List<Fulfillment> fulfillments;
    public FulfillEntitlementResponse()
    {
        // empty constructor
    }
}

public class GetBalancesResponse
{
    public List<Balance> balances;
    public GetBalancesResponse()
    {
        // empty constructor
    }
}

public class GetEntitlementsResponse
{
    public List<Entitlement> entitlements;
    public GetEntitlementsResponse()
    {
        // empty constructor
    }
}

/// <summary>
/// Holds a single Fulfillment, unlike the list in FulfillEntitlementResponse.
/// </summary>
public class PurchaseProductResponse
{
    public Fulfillment fulfillment;
    public PurchaseProductResponse()
    {
        // empty constructor
    }
}
}
