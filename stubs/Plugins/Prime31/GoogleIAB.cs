// Stand-in for the store billing plugin (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo):
// a store that answers UNPAID. It lists no products and owns nothing unless a test registers
// products, and a purchase fails unless a test's own call lets that one purchase through.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchase
{
    public string productId;
    public string orderId;

    public override string ToString()
    {
        return "<GooglePurchase> productId: " + productId + ", orderId: " + orderId;
    }
}

public class GoogleSkuInfo
{
    public string productId;
    public string price;

    public override string ToString()
    {
        return "<GoogleSkuInfo> productId: " + productId + ", price: " + price;
    }
}

public static class GoogleIAB
{
    static readonly List<GoogleSkuInfo> s_products = new List<GoogleSkuInfo>();
    static readonly List<string> s_allowed = new List<string>();
    static readonly List<GooglePurchase> s_owned = new List<GooglePurchase>();
    static int s_orders;

    /// The key is not used: there is no licence check here, the store simply answers unpaid.
    public static void init(string publicKey)
    {
        Debug.Log("[billing] init");
        PluginAnswers.Later(GoogleIABManager.RaiseBillingSupported);
    }

    /// <summary>
    /// Only logs in this stub; the Prime31 plugin unbinds from the Play billing service.
    /// </summary>
    public static void unbindService()
    {
        Debug.Log("[billing] unbindService");
    }

    /// <summary>
    /// Answers only from the lists tests fill and never raises queryInventoryFailedEvent, whereas
    /// the plugin asks the Play store and can report failure; ids not listed are dropped silently.
    /// </summary>
    public static void queryInventory(string[] skus)
    {
        Debug.Log("[billing] queryInventory " + string.Join(", ", skus));
        List<GoogleSkuInfo> found = new List<GoogleSkuInfo>();
        foreach (string sku in skus)
        {
            GoogleSkuInfo info = s_products.Find(p => p.productId == sku);
            if (info != null)
            {
                found.Add(new GoogleSkuInfo { productId = info.productId, price = info.price });
            }
        }
        List<GooglePurchase> owned = new List<GooglePurchase>(s_owned);
        PluginAnswers.Later(() => GoogleIABManager.RaiseQueryInventorySucceeded(owned, found));
    }

    public static void purchaseProduct(string productId)
    {
        Debug.Log("[billing] purchaseProduct " + productId);
        if (!s_allowed.Remove(productId))
        {
            PluginAnswers.Later(() => GoogleIABManager.RaisePurchaseFailed("Purchase not completed: unpaid"));
            return;
        }
        GooglePurchase purchase = new GooglePurchase { productId = productId, orderId = "test-order-" + (++s_orders) };
        s_owned.Add(purchase);
        PluginAnswers.Later(() => GoogleIABManager.RaisePurchaseSucceeded(purchase));
    }

    public static void consumeProduct(string productId)
    {
        Debug.Log("[billing] consumeProduct " + productId);
        GooglePurchase purchase = s_owned.Find(p => p.productId == productId);
        if (purchase == null)
        {
            PluginAnswers.Later(() => GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + productId));
            return;
        }
        s_owned.Remove(purchase);
        PluginAnswers.Later(() => GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase));
    }

    /// Stand-in only, for tests and the host: the products the store lists, with their prices.
    public static void TestSetProducts(IDictionary<string, string> pricesByProductId)
    {
        s_products.Clear();
        foreach (KeyValuePair<string, string> p in pricesByProductId)
        {
            s_products.Add(new GoogleSkuInfo { productId = p.Key, price = p.Value });
        }
    }

    /// Stand-in only, for tests: the next purchase of this product succeeds (once).
    public static void TestAllowNextPurchase(string productId)
    {
        s_allowed.Add(productId);
    }

    /// Stand-in only, for tests: back to a store with nothing listed, allowed or owned.
    public static void TestReset()
    {
        s_products.Clear();
        s_allowed.Clear();
        s_owned.Clear();
    }
}

#pragma warning disable 67
/// <summary>
/// billingNotSupportedEvent, queryInventoryFailedEvent and
/// purchaseCompleteAwaitingVerificationEvent have no Raise method here, so this stub never fires
/// them; the plugin raises them from its native callbacks.
/// </summary>
public class GoogleIABManager : MonoBehaviour
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    internal static void RaiseBillingSupported()
    {
        Debug.Log("[billing] billing supported");
        if (billingSupportedEvent != null)
        {
            billingSupportedEvent();
        }
    }

    internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        Debug.Log("[billing] inventory: " + purchases.Count + " owned, " + skus.Count + " listed");
        if (queryInventorySucceededEvent != null)
        {
            queryInventorySucceededEvent(purchases, skus);
        }
    }

    internal static void RaisePurchaseSucceeded(GooglePurchase purchase)
    {
        Debug.Log("[billing] purchase succeeded " + purchase.productId);
        if (purchaseSucceededEvent != null)
        {
            purchaseSucceededEvent(purchase);
        }
    }

    internal static void RaisePurchaseFailed(string reason)
    {
        Debug.Log("[billing] purchase failed: " + reason);
        if (purchaseFailedEvent != null)
        {
            purchaseFailedEvent(reason);
        }
    }

    internal static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase)
    {
        Debug.Log("[billing] consumed " + purchase.productId);
        if (consumePurchaseSucceededEvent != null)
        {
            consumePurchaseSucceededEvent(purchase);
        }
    }

    internal static void RaiseConsumePurchaseFailed(string reason)
    {
        Debug.Log("[billing] consume failed: " + reason);
        if (consumePurchaseFailedEvent != null)
        {
            consumePurchaseFailedEvent(reason);
        }
    }
}
