// Server protocol classes shared by the services (CogNetwork.Shared), written from their callers and handlers.
using System.Collections.Generic;

namespace CogNetwork.Shared
{

/// <summary>
/// A named amount, with contextLong as an extra long value. It appears in Fulfillment and Pack.
/// </summary>
public class Attribute
{
    public int amount;
    public long contextLong;
    public string name;
    public Attribute()
    {
        // empty constructor
    }
}

/// <summary>
/// A currency amount with its id and name. Product.costs and ProductDetail use the same shape.
/// </summary>
public class Currency
{
    public int amount;
    public long currencyId;
    public string currencyName;
    public Currency()
    {
        // empty constructor
    }
}

/// <summary>
/// Its id is what FulfillEntitlementRequest.entitlementIds lists.
/// </summary>
public class Entitlement
{
    public long id;
    public Product product;
    public Entitlement()
    {
        // empty constructor
    }
}

public class FactionExperience
{
    /// <summary>
    /// All three fields are nullable, so a missing value stays null rather than becoming zero.
    /// </summary>
    public int? experience;
    public long? factionId;
    public int? level;
    public FactionExperience()
    {
        // empty constructor
    }
}

/// <summary>
/// One entitlement's grant: attributes, currencies, items and packs, tied by entitlementId.
/// FulfillEntitlementResponse and PurchaseProductResponse return it.
/// </summary>
public class Fulfillment
{
    public List<Attribute> attributes;
    public List<Currency> currencies;
    public long entitlementId;
    public List<Item> items;
    public List<Pack> packs;
    public Fulfillment()
    {
        // empty constructor
    }
}

public class GameType
{
    public int id;
    public GameType()
    {
        // empty constructor
    }
}

public class Goal
{
    public long? contentId;
    public long id;
    public string name;
    public Goal()
    {
        // empty constructor
    }
}

/// <summary>
/// quantity counts copies of the item with this id. notifyType is nullable and may be absent.
/// </summary>
public class Item
{
    public long id;
    public int? notifyType;
    public int quantity;
    public Item()
    {
        // empty constructor
    }
}

public class Notification
{
    public string content;
    public string type;
    public Notification()
    {
        // empty constructor
    }
}

/// <summary>
/// Holds the same three reward lists as Fulfillment, without an entitlement id.
/// </summary>
public class Pack
{
    public List<Attribute> attributes;
    public List<Currency> currencies;
    public List<Item> items;
    public Pack()
    {
        // empty constructor
    }
}

/// <summary>
/// costs is a list, so one product can carry prices in several currencies.
/// </summary>
public class Product
{
    public long? contentId;
    public List<Currency> costs;
    public string description;
    public long id;
    public string name;
    public string prefabDescription;
    public string prefabMain;
    public string title;
    public Product()
    {
        // empty constructor
    }
}

/// <summary>
/// contentId and packId are both nullable, so a detail line can refer to either, or to neither.
/// </summary>
public class ProductDetail
{
    public string attribute;
    public long? contentId;
    public Currency currency;
    public long? packId;
    public long productId;
    public int quantity;
    public ProductDetail()
    {
        // empty constructor
    }
}
/// <summary>
/// Request classes derive from CogMessage and set service in their constructor. Response classes in
/// these files have no base class.
/// </summary>
public class AuthenticateRequest : CogMessage
{
    public string clientVersion;
    public string name;
    public string password;
    public AuthenticateRequest()
    {
        service = "ams/authenticate";
    }
}

public class CreateUserRequest : CogMessage
{
    public string email;
    public string facebookId;
    public string facebookToken;
    public string name;
    public string password;
    public string version;
    public CreateUserRequest()
    {
        service = "ams/create-user";
    }
}

/// <summary>
/// Lists the entitlements to fulfil for userId; the reply is a FulfillEntitlementResponse.
/// </summary>
public class FulfillEntitlementRequest : CogMessage
{
    public List<long> entitlementIds;
    public long userId;
    public FulfillEntitlementRequest()
    {
        service = "ss/fulfill-entitlement";
    }
}

/// <summary>
/// groupId is nullable, so the request can be sent without a group.
/// </summary>
public class GetProductsRequest : CogMessage
{
    public long? groupId;
    public GetProductsRequest()
    {
        service = "ss/get-products";
    }
}


/// <summary>
/// hasInitialDeck reports whether the account already has its first deck.
/// </summary>
public class AuthenticateResponse
{
    public bool hasInitialDeck;
    public string name;
    public string token;
    public long userId;
    public AuthenticateResponse()
    {
        // empty constructor
    }
}

public class CreateUserResponse
{
    public long userId;
    public CreateUserResponse()
    {
        // empty constructor
    }
}

public class GetProductDetailResponse
{
    public List<ProductDetail> productDetails;
    public GetProductDetailResponse()
    {
        // empty constructor
    }
}

public class GetProductsResponse
{
    public List<Product> products;
    public GetProductsResponse()
    {
        // empty constructor
    }
}
}
