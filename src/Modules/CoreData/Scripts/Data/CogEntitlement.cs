/*
 * Holds an entitlement id together with a local CogProduct built from the entitlement's network
 * product.
 */
using CogNetwork;
using CogNetwork.Shared;

public class CogEntitlement
{
    public long id;
    public CogProduct product;
    public CogEntitlement(Entitlement networkEntitlement)
    {
        id = networkEntitlement.id;
        product = new CogProduct(networkEntitlement.product);
    }
}
