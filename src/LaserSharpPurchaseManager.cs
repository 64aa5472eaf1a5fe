/*
 * Wraps the UM_InAppPurchaseManager client for one remove-ads product, offering purchase, restore
 * and an is-purchased check. Callers pass success and failure callbacks, which are kept in fields
 * until the result arrives. If billing is not connected, a request connects first, and
 * OnBillingConnectFinishedAction resumes any request whose success callback is still stored.
 * Completion handlers invoke one callback and then null it, so each callback fires at most once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LaserSharpPurchaseManager : GenericSingleton<LaserSharpPurchaseManager>
{
    private Action removeAdSuccess;
    private Action removeAdFailure;
    private Action onRestoreSuccess;
    private Action onRestoreFailure;
    public string RemoveAdsUniversalId = "RemoveAds";

    private void Start()
    {
        UM_InAppPurchaseManager.Client.Connect();
        UM_InAppPurchaseManager.Client.OnServiceConnected += OnBillingConnectFinishedAction;
    }

    void OnBillingConnectFinishedAction(UM_BillingConnectionResult result)
    {
        // Unsubscribing here means each later connect request, which subscribes again, gets
        // exactly one callback.
        UM_InAppPurchaseManager.Client.OnServiceConnected -= OnBillingConnectFinishedAction;
        if (result.isSuccess)
        {
            Debug.Log("Payment api Connection success!");

            // A non-null success callback means a purchase was requested while disconnected and is
            // still pending.
            if (removeAdSuccess!=null)
            {
                UM_InAppPurchaseManager.Client.OnPurchaseFinished += OnRemoveAdsPurchaseFinish;
                UM_InAppPurchaseManager.Client.Purchase(RemoveAdsUniversalId);
            }

            if (onRestoreSuccess != null)
            {
                UM_InAppPurchaseManager.Client.OnRestoreFinished += OnRestoreFinished;
                UM_InAppPurchaseManager.Client.RestorePurchases();
            }

        }
        else
        {
            Debug.Log("Failed to connect");

            // On connection failure, each pending request is reported as failed and its failure
            // callback is cleared.
            if (removeAdFailure != null)
            {
                removeAdFailure.SafeInvoke();
                removeAdFailure = null;
            }
            if (onRestoreFailure != null)
            {
                onRestoreFailure.SafeInvoke();
                onRestoreFailure = null;
            }
        }
    }

    public void PurchaseRemoveAds(Action OnRemoveAdSuccess, Action OnRemoveAdFailure)
    {
        removeAdSuccess = OnRemoveAdSuccess;
        removeAdFailure = OnRemoveAdFailure;

        // When disconnected, the purchase is deferred to OnBillingConnectFinishedAction after the
        // connection succeeds.
        if (!UM_InAppPurchaseManager.Client.IsConnected)
        {
            UM_InAppPurchaseManager.Client.OnServiceConnected += OnBillingConnectFinishedAction;
            UM_InAppPurchaseManager.Client.Connect();
        }
        else
        {
            UM_InAppPurchaseManager.Client.OnPurchaseFinished += OnRemoveAdsPurchaseFinish;
            UM_InAppPurchaseManager.Client.Purchase(RemoveAdsUniversalId);
        }
    }

    public void RestorePurchases (Action OnSuccess,Action OnFailure)
    {
        onRestoreSuccess = OnSuccess;
        onRestoreFailure = OnFailure;

        // Same deferral as the purchase path, resumed by the stored restore success callback.
        if (!UM_InAppPurchaseManager.Client.IsConnected)
        {
            UM_InAppPurchaseManager.Client.OnServiceConnected += OnBillingConnectFinishedAction;
            UM_InAppPurchaseManager.Client.Connect();
        }
        else
        {
            UM_InAppPurchaseManager.Client.OnRestoreFinished += OnRestoreFinished;
            UM_InAppPurchaseManager.Client.RestorePurchases();
        }
    }

    void OnRestoreFinished(UM_BaseResult result)
    {
        // Only the matching callback runs, and it is then cleared so a later result cannot repeat
        // it.
        if (result.IsSucceeded)
        {
            Debug.Log("Restore Fnished Successfully");

            onRestoreSuccess.SafeInvoke();
            onRestoreSuccess = null;
            
        }
        else
        {
            Debug.Log("Restore Fnished with error");

            onRestoreFailure.SafeInvoke();
            onRestoreFailure = null;
        }
    }

    public bool IsRemoveAdsPurchased()
    {
        // Returns false while the client is not connected, whatever the product's purchase state.
        return (UM_InAppPurchaseManager.Client.IsConnected && UM_InAppPurchaseManager.Client.IsProductPurchased(RemoveAdsUniversalId));
    }

    void OnRemoveAdsPurchaseFinish(UM_PurchaseResult result)
    {
        // Removed first so this handler serves only the one purchase it was subscribed for.
        UM_InAppPurchaseManager.Client.OnPurchaseFinished -= OnRemoveAdsPurchaseFinish;
        if (result.isSuccess)
        {
            // af events
            string eventName = "af_purchase";
            Dictionary<string,string> parameters2 = new Dictionary<string, string>();
            // The "00.00" format pads and rounds the price, so 2.5 becomes "02.50" in a culture
            // that uses a dot decimal separator.
            parameters2.Add("af_revenue",UM_InAppPurchaseManager.GetProductById(RemoveAdsUniversalId).ActualPriceValue.ToString("00.00"));
            parameters2.Add("af_currency",UM_InAppPurchaseManager.GetProductById(RemoveAdsUniversalId).CurrencyCode);
            // The revenue event is sent before the caller's success callback runs.
            AppsFlyer.trackRichEvent (eventName, parameters2);
            
            removeAdSuccess.SafeInvoke();
            removeAdSuccess = null;
        }
        else
        {
            removeAdFailure.SafeInvoke();
            removeAdFailure = null;
        }
    }
}
