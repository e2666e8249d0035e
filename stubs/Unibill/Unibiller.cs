// Stand-in for Unibill (Unibiller billing): every purchase answers unpaid; only a test's own call completes one.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum UnibillState { SUCCESS, SUCCESS_WITH_ERRORS, CRITICAL_ERROR }

public class PurchasableItem
{
    public string Id;
    public string name;
    public decimal localizedPrice;
    public string localizedPriceString;
    public string localizedTitle;
    public string isoCurrencySymbol;
    public decimal priceInLocalCurrency;
}

public class PurchaseEvent
{
    public PurchasableItem PurchasedItem { get; private set; }
    public string Receipt { get; private set; }

    public PurchaseEvent(PurchasableItem item, string receipt)
    {
        PurchasedItem = item;
        Receipt = receipt;
    }
}

public static class Unibiller
{
    public static event Action<UnibillState> onBillerReady;
    public static event Action<bool> onTransactionsRestored;
    public static event Action<PurchasableItem> onPurchaseCancelled;
    public static event Action<PurchasableItem> onPurchaseFailed;
    public static event Action<PurchaseEvent> onPurchaseCompleteEvent;

    static Dictionary<string, int> purchased = new Dictionary<string, int>();

    static Unibiller()
    {
        Engine.onReset += () =>
        {
            onBillerReady = null;
            onTransactionsRestored = null;
            onPurchaseCancelled = null;
            onPurchaseFailed = null;
            onPurchaseCompleteEvent = null;
            purchased.Clear();
        };
    }

    static PurchasableItem Item(string id)
    {
        return new PurchasableItem { Id = id, name = id, localizedTitle = id, localizedPriceString = "", isoCurrencySymbol = "" };
    }

    /// <summary>
    /// The product list is ignored, and onBillerReady fires with SUCCESS at once, inside this call,
    /// unlike Unibill, which reports readiness only after the store answers; a handler added after
    /// this call never hears it.
    /// </summary>
    public static void Initialise(List<PurchasableItem> runtimeProducts)
    {
        if (onBillerReady != null)
        {
            onBillerReady(UnibillState.SUCCESS);
        }
    }

    // A store answers after the call has returned: on the next frame.
    public static void initiatePurchase(string id, string developerPayload)
    {
        Action<float> answer = null;
        answer = dt =>
        {
            Engine.tweenStep -= answer;
            if (onPurchaseFailed != null)
            {
                onPurchaseFailed(Item(id));
            }
        };
        Engine.tweenStep += answer;
    }

    public static int GetPurchaseCount(PurchasableItem item)
    {
        int n;
        // Only CompletePurchaseForTest calls since the last Engine.Reset are counted, keyed by Id.
        return purchased.TryGetValue(item.Id ?? "", out n) ? n : 0;
    }

    public static void CompletePurchaseForTest(string id)
    {
        PurchasableItem item = Item(id);
        purchased[id] = GetPurchaseCount(item) + 1;
        if (onPurchaseCompleteEvent != null)
        {
            onPurchaseCompleteEvent(new PurchaseEvent(item, "test-receipt-" + id + "-" + purchased[id]));
        }
    }
}
