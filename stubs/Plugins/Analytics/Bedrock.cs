// Stand-in for the analytics SDK (Bedrock with KeyValue, KeyValueArray; BedrockUtils): each event,
// purchase and user-information call is logged as one line and kept in Bedrock.LoggedEvents for
// tests to read; the remote user resources hold nothing. The service connects at once: nothing
// stands between the game and its (logging) analytics server.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

#pragma warning disable 67
public static class Bedrock
{
    public struct KeyValue
    {
        public string key;
        public string val;
    }

    /// Event parameters as the SDK takes them: the first `size` pairs of `array`.
    public class KeyValueArray
    {
        public int size;
        public KeyValue[] array = new KeyValue[0];
    }

    /// Stand-in only: one logged call (kind: event, user_info, real_purchase, virtual_purchase,
    /// currency_awarded).
    public class LoggedEvent
    {
        public string kind;
        public string name;
        public Dictionary<string, string> parameters = new Dictionary<string, string>();

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(kind + " " + name + " {");
            bool first = true;
            foreach (KeyValuePair<string, string> p in parameters)
            {
                sb.Append(first ? "" : ", ").Append(p.Key).Append('=').Append(p.Value);
                first = false;
            }
            return sb.Append('}').ToString();
        }
    }

    public static readonly List<LoggedEvent> LoggedEvents = new List<LoggedEvent>();

    public static event EventHandler UserResourcesChanged;

    public static bool isBedrockActive()
    {
        return true;
    }

    /// The SDK has reached its server once it is started; the stand-in's log is reached at once.
    public static bool hasConnectedAfterStartup()
    {
        return true;
    }

    /// An id made once per install and kept in the preferences.
    public static string getAnonymousUserId()
    {
        const string key = "Bedrock.AnonymousUserId";
        if (!PlayerPrefs.HasKey(key))
        {
            PlayerPrefs.SetString(key, Guid.NewGuid().ToString("N"));
        }
        return PlayerPrefs.GetString(key);
    }

    public static void AnalyticsLogEvent(string eventName)
    {
        Log("event", eventName, null);
    }

    public static void AnalyticsLogEvent(string eventName, KeyValueArray parameters)
    {
        Log("event", eventName, parameters);
    }

    public static void AnalyticsLogEvent(string eventName, string key, string value)
    {
        Log("event", eventName, BedrockUtils.Hash(key, value));
    }

    public static void AnalyticsLogRealPurchase(ulong localCost, string localCurrency, string paymentProvider, ulong rewardAmount, string rewardName)
    {
        Log("real_purchase", rewardName, BedrockUtils.Hash("cost", localCost.ToString(), "currency", localCurrency, "provider", paymentProvider, "amount", rewardAmount.ToString()));
    }

    public static void AnalyticsLogVirtualPurchase(string itemName, ulong cost, ulong quantity, string currencyName)
    {
        Log("virtual_purchase", itemName, BedrockUtils.Hash("cost", cost.ToString(), "quantity", quantity.ToString(), "currency", currencyName));
    }

    public static void AnalyticsLogVirtualCurrencyAwarded(ulong amount, string currencyName, KeyValueArray additionalParameters)
    {
        LoggedEvent e = Log("currency_awarded", currencyName, additionalParameters);
        e.parameters["amount"] = amount.ToString();
    }

    public static void AnalyticsSetCustomUserInformation(string key, string value)
    {
        Log("user_info", key, BedrockUtils.Hash("value", value));
    }

    /// Nothing is stored remotely: no resource of any name.
    public static bool GetRemoteUserResources(string resourceName, out Dictionary<string, string> resources)
    {
        resources = null;
        return false;
    }

    public static void AsyncRefreshUserResources(string userId)
    {
        Debug.Log("[analytics] refresh user resources for " + userId + ": nothing stored, nothing changed");
    }

    public static void StartLogOff(string userId)
    {
        Debug.Log("[analytics] log off " + userId);
    }

    static LoggedEvent Log(string kind, string name, KeyValueArray parameters)
    {
        LoggedEvent e = new LoggedEvent { kind = kind, name = name };
        for (int i = 0; parameters != null && i < parameters.size && i < parameters.array.Length; i++)
        {
            e.parameters[parameters.array[i].key ?? ""] = parameters.array[i].val;
        }
        LoggedEvents.Add(e);
        Debug.Log("[analytics] " + e);
        return e;
    }
}

public static class BedrockUtils
{
    /// The SDK's parameter table from alternating keys and values (key, value, key, value ...).
    public static Bedrock.KeyValueArray Hash(params string[] keysAndValues)
    {
        int count = (keysAndValues.Length + 1) / 2;
        Bedrock.KeyValueArray kv = new Bedrock.KeyValueArray { size = count, array = new Bedrock.KeyValue[count] };
        for (int i = 0; i < count; i++)
        {
            kv.array[i].key = keysAndValues[2 * i];
            kv.array[i].val = 2 * i + 1 < keysAndValues.Length ? keysAndValues[2 * i + 1] : string.Empty;
        }
        return kv;
    }
}
