/*
 * Restores Android in-app purchases on an object that survives scene loads: Restore creates it,
 * Awake subscribes to the billing events and Start initialises billing. The billing-supported
 * answer queries every hard-currency pack that has an in-app id. The inventory answer puts owned
 * hard-currency purchases into m_consumables for consuming and restores style bonuses at once.
 * Each successful consume credits that pack's currency, saves, and drops its id from the list. The
 * object unbinds and destroys itself once the list is empty or a query or consume fails, and
 * OnDestroy detaches the handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Restores Android in app purchases.
/// </summary>
[AddComponentMenu("Misc/GoogleIABPurchaseRestore")]
public class GoogleIABPurchaseRestore : MonoBehaviour
{
    /// <summary>
    /// Product ids still waiting for a consume answer; the list running empty is what ends the
    /// restore.
    /// </summary>
    List<string> m_consumables = new List<string>();

    /// <summary>
    /// Creating the object is all a caller does; Awake and Start drive the rest of the restore.
    /// </summary>
    public static void Restore()
    {
        GameObject go = new GameObject("GoogleIABPurchaseRestore");
        go.AddComponent<GoogleIABPurchaseRestore>();
    }

    void Awake()
    {
        DontDestroyOnLoad(this.gameObject);

        // listen for any events. these are not necessary but can be helpful for GUI updating or troubleshooting
        GoogleIABManager.billingSupportedEvent += HandleIABBillingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent += HandleIABBillingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent += HandleIABQueryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent += HandleIABQueryInventoryFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent += HandleIABConsumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent += HandleIABConsumePurchaseFailedEvent;
    }

    /// <summary>
    /// Every handler looks items up in ItemDataBank, so a missing bank stops the restore here,
    /// before billing is initialised and any answer can arrive.
    /// </summary>
    void Start()
    {
        if (ItemDataBank.Instance == null)
        {
            Debug.LogError("ItemDataBank not initialised", this);
            Destroy(gameObject);
            return;
        }

        GoogleIAB.init(AppSettings.AndroidPublicKey);
    }

    void OnDestroy()
    {
        // remove all the event handlers
        GoogleIABManager.billingSupportedEvent -= HandleIABBillingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent -= HandleIABBillingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent -= HandleIABQueryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent -= HandleIABQueryInventoryFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent -= HandleIABConsumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent -= HandleIABConsumePurchaseFailedEvent;
    }

    void HandleIABBillingSupportedEvent()
    {
        Debug.Log("IAB: Billing supported");

        List<string> allSkus = new List<string>();
        // Only hard-currency packs are queried, and packs with an empty IAPId are skipped.
        foreach (var i in ItemDataBank.Instance.HardCurrencyPacks)
        {
            if (!string.IsNullOrEmpty(i.IAPId))
                allSkus.Add(i.IAPId);
        }

        GoogleIAB.queryInventory(allSkus.ToArray());
    }

    void HandleIABBillingNotSupportedEvent(string reason)
    {
        Debug.Log("IAB: Billing NOT supported: " + reason);
        // This path destroys the object without calling unbindService, unlike Destruct.
        Destroy(gameObject);
    }

    void HandleIABQueryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        m_consumables.Clear();

        foreach (GooglePurchase p_IterPurchase in purchases)
        {
            ItemDataBank.ShopItem item = ItemDataBank.Instance.FindShopItemFromInAppId(p_IterPurchase.productId);
            // Hard currency is consumable, so it is credited only after its consume succeeds; a
            // style bonus stays owned, so its Count is set back to its Value here and saved.
            switch (item.Type)
            {
                case ItemDataBank.ShopItem.ItemType.HardCurrency:
                    m_consumables.Add(p_IterPurchase.productId);
                    break;
                case ItemDataBank.ShopItem.ItemType.StyleBonus:
                    item.Count = item.Value;
                    GameManager.Instance.SaveGame();
                    break;
                default: break;
            }
        }

        foreach (string sku in m_consumables)
            GoogleIAB.consumeProduct(sku);
        // With nothing to consume no consume answer will ever come, so teardown happens here.
        if (m_consumables.Count == 0)
            Destruct(true);
    }

    void HandleIABQueryInventoryFailedEvent(string reason)
    {
        Debug.Log("IAB: Failed product query: " + reason);
        Destruct(true);
    }

    void HandleIABConsumePurchaseSucceededEvent(GooglePurchase purchase)
    {
        ItemDataBank.ShopItem item = ItemDataBank.Instance.FindShopItemFromInAppId(purchase.productId);
        switch (item.Type)
        {
            case ItemDataBank.ShopItem.ItemType.HardCurrency:
                {
                    GameManager.Instance.m_userData.m_hardCurrencyCollected += (int)item.Value;
                    GameManager.Instance.IncrementHardCurrency(item.Value);
                    GameManager.Instance.SaveGame();
                }
                break;
            default: break;
        }

        // Remove takes only the first match: with two entries for one id, one success leaves one,
        // and teardown waits for the second answer.
        m_consumables.Remove(purchase.productId);
        if (m_consumables.Count == 0)
            Destruct(true);
    }

    void HandleIABConsumePurchaseFailedEvent(string reason)
    {
        Debug.Log("IAB: Consume Purchase failed: " + reason);
        Destruct(true);
    }

    /// <summary>
    /// The unbind flag is ignored; the service is always unbound before the object goes, and
    /// OnDestroy then removes the handlers.
    /// </summary>
    void Destruct(bool unbind = true)
    {
        GoogleIAB.unbindService();
        Destroy(gameObject);
    }
}
