// Stand-in for the store behind Plugin.InAppBilling, which NuGet does not serve here: only the
// members DewPoint uses. It connects but answers unpaid: it holds no purchase and completes none.
// Only a test's own call to HoldPurchase or CompletePurchases changes that.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseState
    {
        Unknown,
        Purchased,
        Canceled,
        Pending
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(string message) : base(message)
        {
        }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases);
        Task DisconnectAsync();
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
        Task<bool> AcknowledgePurchaseAsync(string purchaseToken);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
    }

    public class StoreStandIn : IInAppBilling
    {
        readonly List<InAppBillingPurchase> purchases = new List<InAppBillingPurchase>();
        bool completesPurchases;
        bool connected;

        public void HoldPurchase(string productId)
        {
            purchases.Add(NewPurchase(productId));
        }

        public void CompletePurchases()
        {
            completesPurchases = true;
        }

        public Task<bool> ConnectAsync(bool enablePendingPurchases)
        {
            connected = true;
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            connected = false;
            return Task.CompletedTask;
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
        {
            if (!connected)
            {
                throw new InAppBillingPurchaseException("Not connected to the store.");
            }
            if (!completesPurchases)
            {
                return Task.FromResult<InAppBillingPurchase>(null);
            }
            InAppBillingPurchase purchase = NewPurchase(productId);
            purchases.Add(purchase);
            return Task.FromResult(purchase);
        }

        public Task<bool> AcknowledgePurchaseAsync(string purchaseToken)
        {
            // Only checks the token against purchases held here, where the plugin sends the
            // acknowledgement to the store.
            return Task.FromResult(purchases.Exists(p => p.PurchaseToken == purchaseToken));
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            if (!connected)
            {
                throw new InAppBillingPurchaseException("Not connected to the store.");
            }
            // itemType is ignored, so every held purchase comes back for either type, where the
            // plugin asks the store for that type only.
            return Task.FromResult<IEnumerable<InAppBillingPurchase>>(purchases.ToArray());
        }

        static InAppBillingPurchase NewPurchase(string productId)
        {
            return new InAppBillingPurchase { Id = Guid.NewGuid().ToString(), ProductId = productId, PurchaseToken = Guid.NewGuid().ToString(), State = PurchaseState.Purchased };
        }
    }

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; set; } = new StoreStandIn();
    }
}
