// Stand-in for the in-app billing plugin: a store that answers unpaid unless a test's own call made the next purchase paid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Velleza.Plugin.Billing
{
    /// <summary>
    /// The app store: product prices, purchases, and the purchases still waiting to be consumed.
    /// </summary>
    public static class Billing
    {
        /// <summary>Store answer codes, numbered as Google Play's.</summary>
        public enum ResponseCode
        {
            Ok = 0,
            UserCancelled = 1,
            NotOwned = 8,
        }

        public class Product
        {
            public string ProductId;
            /// <summary>Price in millionths of the currency unit.</summary>
            public long MicrosPrice;
            public string CurrencyCode;
        }

        public class Purchase
        {
            public string ProductId;
            public string Receipt;
        }

        public class Response
        {
            public bool Success;
            public ResponseCode Code;
            public List<Product> Products = new List<Product>();
            public List<Purchase> Purchases = new List<Purchase>();
        }

        static bool nextPurchasePaid;
        static readonly List<Purchase> pending = new List<Purchase>();

        /// <summary>Makes the next MakePurchase succeed; only a test calls this.</summary>
        public static void SetNextPurchasePaid()
        {
            nextPurchasePaid = true;
        }

        public static async Task<Response> GetProducts(string[] productIds)
        {
            // The store knows every id asked for, at 4.99 TRY.
            var known = productIds.Select(id => new Product { ProductId = id, MicrosPrice = 4990000, CurrencyCode = "TRY" }).ToList();
            await Task.Yield();
            return new Response { Success = true, Products = known };
        }

        public static async Task<Response> GetPurchases()
        {
            var list = pending.ToList();
            await Task.Yield();
            return new Response { Success = true, Purchases = list };
        }

        public static async Task<Response> MakePurchase(string productId)
        {
            var paid = nextPurchasePaid;
            nextPurchasePaid = false;
            await Task.Yield();
            if (!paid)
                return new Response { Code = ResponseCode.UserCancelled };
            var purchase = new Purchase { ProductId = productId, Receipt = "receipt-" + Guid.NewGuid().ToString("N") };
            pending.Add(purchase);
            return new Response { Success = true, Purchases = { purchase } };
        }

        public static async Task ConsumePurchase(Purchase purchase)
        {
            await Task.Yield();
            pending.Remove(purchase);
        }
    }
}
