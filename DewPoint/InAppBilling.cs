/*
 * Wraps the cross-platform billing plugin for one upgrade product. Process buys it and records the
 * purchase in Settings, and WasItemPurchased asks the store whether it is already owned. Each call
 * connects first, returns false on a failed connection or any exception, and disconnects in
 * finally, so no connection outlives a call.
 */
using Plugin.InAppBilling;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DewPoint
{
    public static class InAppBilling
    {
        public static async Task<bool> Process()
        {
            IInAppBilling billing = CrossInAppBilling.Current;
            try
            {
                string productId = "com.kinetic.dewpoint.upgrade1";
                if (!await billing.ConnectAsync(true))
                {
                    return false;
                }
                // The purchase counts only if it is non-null, in the Purchased state, and the app
                // is running on Android. Anything else, a cancellation included, returns false and
                // leaves Settings untouched.
                InAppBillingPurchase purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase);

                //possibility that a null came through.
                if (purchase != null && purchase.State == PurchaseState.Purchased && Device.RuntimePlatform == "Android")
                {
                    // Settings are written before acknowledging. If AcknowledgePurchaseAsync
                    // throws, the catch returns false while UpgradePurchased is already true.
                    Settings.PurchaseId = purchase.Id;
                    Settings.PurchaseToken = purchase.PurchaseToken;
                    Settings.PurchaseState = purchase.State.ToString();
                    Settings.UpgradePurchased = true;

                    //Acknowledge
                    await CrossInAppBilling.Current.AcknowledgePurchaseAsync(purchase.PurchaseToken);

                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Runs on every exit path, including the early return when connecting fails.
                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }

        public static async Task<bool> WasItemPurchased()
        {
            string productId = "com.kinetic.dewpoint.upgrade1";
            IInAppBilling billing = CrossInAppBilling.Current;

            try
            {
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                {
                    return false;
                }

                //check purchases
                var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
                //check for null just in case
                if (purchases?.Any(p => p.ProductId == productId) ?? false)
                {
                    return true;
                }
            }
            catch (InAppBillingPurchaseException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                await billing.DisconnectAsync();
            }
            // Reached when there is no matching ProductId, when the purchase list is null, or when
            // any exception occurs. False therefore does not tell "not owned" apart from "could
            // not check".
            return false;
        }
    }
}
