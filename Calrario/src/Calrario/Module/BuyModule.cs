/*
 * Loads the store catalog and carries in-app purchases through a server transaction:
 * StartTransaction, the store purchase, EndTransaction with the receipt, then consumption. Between
 * start and end, the server's transaction id is saved in Storage under the product id, so a
 * purchase cut off midway can be finished later by ProcessPendingPurchases. The static
 * _hasPendingPurchases flag is shared by every instance and by Initialize. It makes FetchProducts
 * and MakePurchase settle such leftovers first, and stop while that fails. Progress is reported
 * through the Buy: animations and the On callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calrario.Model;
using Calrario.Net;
using Velleza;
using Velleza.Plugin.Billing;

namespace Calrario.Module
{
    public class BuyModule : ListModule
    {
        public Binding ProductData = new Binding();

        /// <summary>
        /// Starts true so the first fetch or purchase checks the store; ProcessPendingPurchases
        /// sets it to the opposite of its result.
        /// </summary>
        static bool _hasPendingPurchases = true;
        /// <summary>
        /// Per instance; blocks a second MakePurchase while one is running.
        /// </summary>
        private bool _makingPurchase = false;
        public string _source;
        public Action<Sprite2D> OnInitSuccess;
        public Action<Sprite2D> OnInitError;
        public Action<Sprite2D> OnPurchaseSuccess;
        public Action<Sprite2D> OnPurchaseError;
        public static Action<List<ProductModel>> OnProductLoaded;
        public long ProductAmount = 0;
        /// <summary>
        /// Makes Initialize run once per process, even when its first run fails.
        /// </summary>
        private static bool _initalized = false;

        public override void Init()
        {
            SetupListBinding();

            FetchProducts();

            if (Script.Arg(0) != null)
                _source = Script.Arg(0).ToString();
        }
        async public void FetchProducts()
        {
            var products = await ProductModel.Refresh();

            if (products.Count == 0)
            {
                OnInitError?.Invoke(this);
                Stage2D.I.Animation = "Buy:Error";
                return;
            }

            // Products are shown only after leftovers are settled; a failure stops here and the
            // list stays unfilled.
            if (_hasPendingPurchases)
            {
                bool procesed = await ProcessPendingPurchases();
                if (!procesed)
                {
                    OnInitError?.Invoke(this);
                    Stage2D.I.Animation = "Buy:Error";
                    return;
                }
            }

            if (ListBinding != null)
                ListBinding.Value = products;

            ProductData.Value = products;
            Timer.delay(() =>
            {
                OnInitSuccess?.Invoke(this);
            }, 1);

            Stage2D.I.Animation = "Buy:Loaded";
        }

        /// <summary>
        /// Static start-up path: refreshes the catalog, passes a non-empty one to OnProductLoaded,
        /// then settles pending purchases with retry on.
        /// </summary>
        public static async void Initialize()
        {
            if (_initalized)
                return;
            _initalized = true;

            await ProductModel.Refresh();

            if (ProductModel.ProductList.Count > 0)
                OnProductLoaded?.Invoke(ProductModel.ProductList);

            await ProcessPendingPurchases(true);
        }

        private static async Task<bool> ProcessPendingPurchases(bool retry = false)
        {
            bool success = true;

            try
            {
                Billing.Response response = await Billing.GetPurchases();

                if (response.Success)
                {

                    // Each purchase the store reports is closed on the server with its receipt and
                    // the transaction id saved for its product.
                    foreach (Billing.Purchase purchase in response.Purchases)
                    {
                        var transaction = LoadTransactionId(purchase.ProductId);

                        // A purchase with no saved id while no player is logged in (myId 0) fails
                        // the pass; with a player id, EndTransaction is called with id 0.
                        if (transaction == 0 && GlobalModel.myId == 0)
                        {
                            success = false;
                            break;
                        }

                        EndTransactionModel api = await Api.EndTransaction(purchase.Receipt, GlobalModel.myId, transaction);

                        // Consumption follows only a completed server end, so an unconfirmed
                        // purchase stays with the store and is reported again on the next pass.
                        if (api.Completed)
                        {
                            await Billing.ConsumePurchase(purchase);

                            var productGroupId = api.ProductGroupId;

                            // playerMaxProductGroupId on ME only rises: a group of 3 replaces a
                            // max of 2, while a group of 1 leaves it unchanged.
                            if (productGroupId >= GlobalModel.MyMaxProductGroupId)
                            {

                                if (GlobalModel.ME.ContainsKey("playerMaxProductGroupId"))
                                {
                                    GlobalModel.ME["playerMaxProductGroupId"] = productGroupId;
                                } 
                                else
                                {
                                    GlobalModel.ME.Add("playerMaxProductGroupId", productGroupId);
                                }
                            }

                            // Track purchase
                            if (api.ChipAmount > 0)
                                Analytics.Singleton.TrackPurchase(purchase, FindProduct(purchase.ProductId), transaction);

                            DeleteTransactionId(purchase.ProductId);
                        }
                        else
                        {
                            success = false;
                            break;
                        }
                    }
                }
                else
                    success = false;

                // Second pass: transaction ids still saved for catalog products had no store
                // purchase left to close. They are ended on the server with no receipt and code 2,
                // and each saved id is dropped once its end completes.
                if (success && (ProductModel.ProductList != null))
                {
                    foreach (ProductModel prod in ProductModel.ProductList)
                    {
                        var transactionId = LoadTransactionId(prod.ExternalRefCode);
                        if (transactionId > 0)
                        {
                            EndTransactionModel endTransactionModel = await Api.EndTransaction(null, GlobalModel.myId, transactionId, 2);
                            if (endTransactionModel.Completed)
                                DeleteTransactionId(prod.ExternalRefCode);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                success = false;
            }

            // With retry, the pass repeats after a delay of 10000 until it succeeds, each retry
            // scheduling the next.
            if (!success & retry)
            {
                Timer.delay(async () =>
                {
                    await ProcessPendingPurchases(true);
                }, 10000);
            }

            _hasPendingPurchases = !success;
            return success;
        }
        
        public virtual async Task<bool> MakePurchase(string productId)
        {
            Stage2D.I.Animation = "Buy:Purchasing";

            // A second call on the same instance while one is running returns false at once.
            if (_makingPurchase)
                return false;

            _makingPurchase = true;

            if (_hasPendingPurchases)
            {
                bool procesed = await ProcessPendingPurchases();
                if (!procesed)
                {
                    OnPurchaseError?.Invoke(this);
                    Stage2D.I.Animation = "Buy:PurchasingFailed";
                    // Cleared by hand because this return lies outside the try whose finally
                    // clears the flag.
                    _makingPurchase = false;
                    return false;
                }
            }

            try
            {
                StartTransactionModel startResponse = await Api.StartTransaction(productId, GlobalModel.myId, _source, ProductAmount);

                // Returns inside the try block, so the finally still clears _makingPurchase.
                if (startResponse == null || !startResponse.Success || startResponse.TransactionId <= 0)
                {
                    OnPurchaseError?.Invoke(this);
                    Stage2D.I.Animation = "Buy:PurchasingFailed";
                    return false;
                }

                // Saved before the store is asked, so if the app stops after payment the id
                // remains for ProcessPendingPurchases to close.
                SaveTransactionId(productId, startResponse.TransactionId);

                Analytics.Singleton.TrackPurchaseIntent(productId);

                // Make purchase
                Billing.Response response = await Billing.MakePurchase(productId);

                if (!response.Success) {

                    Analytics.Singleton.TrackTransactionError(startResponse.TransactionId, productId, GlobalModel.myId, (int)response.Code);

                    // User cancelled or product is not consumable
                    if (response.Code == Billing.ResponseCode.UserCancelled || response.Code == Billing.ResponseCode.NotOwned)
                    {
                        // Cancelled or NotOwned purchases are ended on the server with the store
                        // code and forgotten, with no retry.
                        await Api.EndTransaction(null, GlobalModel.myId, startResponse.TransactionId, (int)response.Code);
                        DeleteTransactionId(productId);
                    }
                    else
                    {
                        // Any other store error jumps to the catch, leaving the saved id for the
                        // retry scheduled below.
                        throw (new Exception("Purchase Error"));
                    }

                    OnPurchaseError?.Invoke(this);
                    Stage2D.I.Animation = "Buy:PurchasingFailed";

                    return false;
                }

                // Complete transaction on server
                EndTransactionModel endResponse = await Api.EndTransaction(response.Purchases[0].Receipt, GlobalModel.myId, startResponse.TransactionId, 0, ProductAmount);

                // An end that is not completed falls out of the try to the failure path and keeps
                // the saved id.
                if (endResponse.Completed)
                {
                    // Consume purchase
                    await Billing.ConsumePurchase(response.Purchases[0]);

                    var productGroupId = endResponse.ProductGroupId;

                    if (productGroupId >= GlobalModel.MyMaxProductGroupId)
                    {
                     
                        if (GlobalModel.ME.ContainsKey("playerMaxProductGroupId"))
                        {
                            GlobalModel.ME["playerMaxProductGroupId"] = productGroupId;
                        }
                        else
                        {
                            GlobalModel.ME.Add("playerMaxProductGroupId", productGroupId);
                        }
                    }

                    // Track purchase
                    if (endResponse.ChipAmount > 0)
                        Analytics.Singleton.TrackPurchase(response.Purchases[0], FindProduct(response.Purchases[0].ProductId), startResponse.TransactionId);

                    DeleteTransactionId(productId);

                    OnPurchaseSuccess?.Invoke(this);
                    Stage2D.I.Animation = "Buy:Purchased";

                    return true;
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                _makingPurchase = false;
            }

            // Reached through a caught error or an incomplete end; pending processing is scheduled
            // with retry after a delay of 5.
            OnPurchaseError?.Invoke(this);
            Stage2D.I.Animation = "Buy:PurchasingFailed";

            Timer.delay(async () =>
            {
                await ProcessPendingPurchases(true);
            }, 5);

            return false;
        }

        /// <summary>
        /// Transaction ids are stored under the product id, so each product holds one id at a time
        /// and a new save replaces it; 0 means none is saved.
        /// </summary>
        public static long LoadTransactionId(string key)
        {
            return Storage.Load<long>(key, 0);
        }

        public static void SaveTransactionId(string productId, long transactionId)
        {
            Storage.Save(productId, transactionId);
        }

        public static void DeleteTransactionId(string key)
        {
            Storage.Delete(key);
        }

        /// <summary>
        /// Looks in the catalog first and then in OfferModule.OfferList; returns null when neither
        /// has the store id.
        /// </summary>
        public static ProductBaseModel FindProduct(string productId)
        {
            ProductBaseModel prod = ProductModel.ProductList.FirstOrDefault(prod => prod.ExternalRefCode == productId);

            if (prod == null)
                prod = OfferModule.OfferList.FirstOrDefault(prod => prod.ExternalRefCode == productId);

            return prod;
        }
    }
}
