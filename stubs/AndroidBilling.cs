// Stand-in for the game's Android in-app billing plugin. No store is reached and it answers unpaid:
// Connect and RetrieveProducDetails succeed with nothing bought, and Purchase reports a result that is
// not a success. Only a test's own call (MarkPurchased) marks a product bought. Answers arrive on the
// next frame, as the real service's do.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchaseTemplate
{
    public string SKU;
}

public class GoogleProductTemplate
{
    public string Title, OriginalJson, LocalizedPrice, PriceCurrencyCode;
    public bool IsOpen;
}

public class BillingResult
{
    public const int OK = 0, USER_CANCELED = 1;

    public BillingResult(int response, string message, GooglePurchaseTemplate purchase = null)
    {
        Response = response;
        Message = message;
        Purchase = purchase;
    }

    public int Response { get; private set; }
    public string Message { get; private set; }
    public GooglePurchaseTemplate Purchase { get; private set; }
    public bool IsSuccess { get { return Response == OK; } }
}

public class BillingInventory
{
    readonly HashSet<string> purchased = new HashSet<string>();
    public readonly List<GoogleProductTemplate> Products = new List<GoogleProductTemplate>();

    public bool IsProductPurchased(string sku)
    {
        return purchased.Contains(sku);
    }

    internal void Add(string sku)
    {
        purchased.Add(sku);
    }
}

public class AndroidInAppPurchaseManager
{
    public static event Action<BillingResult> ActionBillingSetupFinished = delegate { };
    public static event Action<BillingResult> ActionRetrieveProducsFinished = delegate { };
    public static event Action<BillingResult> ActionProductPurchased = delegate { };

    public static AndroidInAppPurchaseManager Client { get; private set; } = new AndroidInAppPurchaseManager { Inventory = new BillingInventory() };
    public BillingInventory Inventory { get; private set; }

    public void Connect()
    {
        Engine.NextFrame(() => ActionBillingSetupFinished(new BillingResult(BillingResult.OK, "Setup successful")));
    }

    public void RetrieveProducDetails()
    {
        Engine.NextFrame(() => ActionRetrieveProducsFinished(new BillingResult(BillingResult.OK, "Inventory retrieved")));
    }

    public void Purchase(string sku)
    {
        Engine.NextFrame(() => ActionProductPurchased(new BillingResult(BillingResult.USER_CANCELED, "No payment was made", new GooglePurchaseTemplate { SKU = sku })));
    }

    /// <summary>A test's own call: the product is bought, and the purchase is reported now.</summary>
    public void MarkPurchased(string sku)
    {
        Inventory.Add(sku);
        ActionProductPurchased(new BillingResult(BillingResult.OK, "Purchased", new GooglePurchaseTemplate { SKU = sku }));
    }

    internal static void Reset()
    {
        ActionBillingSetupFinished = ActionRetrieveProducsFinished = ActionProductPurchased = delegate { };
        Client = new AndroidInAppPurchaseManager { Inventory = new BillingInventory() };
    }
}
