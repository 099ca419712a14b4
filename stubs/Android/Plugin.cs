// Stand-in for the Android plug-ins Plugin.CurrentActivity and Plugin.InAppBilling (v1 API, with its
// Plugin.InAppBilling.Abstractions types). The store knows no products and answers every purchase
// unpaid (null); only a test's own call to StandIn.Device.TestStore.AnswerPaid() changes that.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        void Init(Application application);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            Application application;

            /// <summary>
            /// Only keeps the application; the plug-in also registers activity lifecycle callbacks
            /// so that it can follow the current activity.
            /// </summary>
            public void Init(Application application) => this.application = application;
        }
    }
}

namespace Plugin.InAppBilling.Abstractions
{
    /// <summary>
    /// Only Subscription is declared here; the plug-in also has InAppPurchase (0), and its
    /// PurchaseState has more states than Purchased.
    /// </summary>
    public enum ItemType
    {
        Subscription = 1,
    }

    public enum PurchaseState
    {
        Purchased = 0,
    }

    public class InAppBillingProduct
    {
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string Payload { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
        public DateTime TransactionDateUtc { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        internal InAppBillingPurchaseException(string message) : base(message) { }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload);
    }
}

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        static readonly InAppBillingImplementation implementation = new InAppBillingImplementation();

        public static bool IsSupported => true;

        public static IInAppBilling Current => implementation;
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        internal static bool AnswerPaid;
        static readonly List<(ItemType type, InAppBillingPurchase purchase)> owned = new List<(ItemType, InAppBillingPurchase)>();
        bool connected;

        /// <summary>The real plug-in finishes a purchase from the store's activity result; this store
        /// answers without starting an activity, so no result is ever pending.</summary>
        public static void HandleActivityResult(int requestCode, Result resultCode, Intent data) { }

        public Task<bool> ConnectAsync()
        {
            connected = true;
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            connected = false;
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            CheckConnected();
            return Task.FromResult(Enumerable.Empty<InAppBillingProduct>());
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            CheckConnected();
            lock (owned)
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(owned.Where(o => o.type == itemType).Select(o => o.purchase).ToList());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            CheckConnected();
            if (!AnswerPaid)
                return Task.FromResult<InAppBillingPurchase>(null);
            var purchase = new InAppBillingPurchase
            {
                Id = "GPA.STANDIN-" + Guid.NewGuid().ToString("N").Substring(0, 12),
                ProductId = productId,
                Payload = payload,
                PurchaseToken = Guid.NewGuid().ToString("N"),
                State = PurchaseState.Purchased,
                TransactionDateUtc = DateTime.UtcNow,
            };
            lock (owned)
                owned.Add((itemType, purchase));
            return Task.FromResult(purchase);
        }

        void CheckConnected()
        {
            if (!connected)
                throw new InAppBillingPurchaseException("You are not connected to the store.");
        }
    }
}
