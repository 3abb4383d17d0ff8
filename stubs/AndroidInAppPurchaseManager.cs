// Stand-in for the Android billing plugin and the store behind it (a billing service, not rebuilt).
// It never takes payment by itself: purchases fail as not paid unless a test's own call sets `pays`.
using System;
using System.Collections.Generic;

public enum BillingResponse
{
    OK,
    NotPaid,
    ItemNotOwned,
}

public class BillingProduct
{
    public string SKU;
}

public class BillingResult
{
    public bool isSuccess;
    public BillingResponse response;
    public string message;
    public BillingProduct purchase;

    public BillingResult(BillingResponse response, string message, string sku = null)
    {
        isSuccess = response == BillingResponse.OK;
        this.response = response;
        this.message = message;
        purchase = new BillingProduct { SKU = sku };
    }
}

public class BillingInventory
{
    public List<BillingProduct> Products = new List<BillingProduct>();
    public HashSet<string> purchased = new HashSet<string>();

    public bool IsProductPurchased(string sku)
    {
        return purchased.Contains(sku);
    }
}

public class AndroidInAppPurchaseManager
{
    public static readonly AndroidInAppPurchaseManager instance = new AndroidInAppPurchaseManager();
    public static AndroidInAppPurchaseManager Instance { get { return instance; } }

    public static Action<BillingResult> ActionBillingSetupFinished = delegate { };
    public static Action<BillingResult> ActionRetrieveProducsFinished = delegate { };
    public static Action<BillingResult> ActionProductPurchased = delegate { };
    public static Action<BillingResult> ActionProductConsumed = delegate { };

    public BillingInventory Inventory = new BillingInventory();
    public bool pays;
    private readonly List<string> skus = new List<string>();

    public void AddProduct(string sku)
    {
        skus.Add(sku);
    }

    public void LoadStore()
    {
        ActionBillingSetupFinished(new BillingResult(BillingResponse.OK, "Billing connected"));
    }

    public void RetrieveProducDetails()
    {
        Inventory.Products.Clear();
        foreach (string sku in skus)
        {
            Inventory.Products.Add(new BillingProduct { SKU = sku });
        }
        ActionRetrieveProducsFinished(new BillingResult(BillingResponse.OK, skus.Count + " products"));
    }

    public void Purchase(string sku)
    {
        // Only pays decides the outcome here. With the real plugin it rests on the user completing
        // payment in the store.
        if (!pays)
        {
            ActionProductPurchased(new BillingResult(BillingResponse.NotPaid, "No payment was made for " + sku, sku));
            return;
        }

        Inventory.purchased.Add(sku);
        ActionProductPurchased(new BillingResult(BillingResponse.OK, "Purchased " + sku, sku));
    }

    public void Consume(string sku)
    {
        if (!Inventory.purchased.Remove(sku))
        {
            ActionProductConsumed(new BillingResult(BillingResponse.ItemNotOwned, sku + " is not owned", sku));
            return;
        }

        ActionProductConsumed(new BillingResult(BillingResponse.OK, "Consumed " + sku, sku));
    }
}
