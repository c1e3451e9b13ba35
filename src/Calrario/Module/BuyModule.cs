/*
 * Runs in-app purchases as a server transaction wrapped around a store purchase, and finishes
 * purchases left open earlier. MakePurchase asks the server for a transaction id and saves it in
 * local Storage under the product id before calling the store. It then ends the server transaction
 * with the receipt and consumes the store purchase. ProcessPendingPurchases settles anything still
 * open, both store purchases and locally saved transaction ids, and records the outcome in the
 * static _hasPendingPurchases flag. FetchProducts and MakePurchase run that step first whenever
 * the flag is set.
 */
using System;
using System.Threading.Tasks;
using calrario;
using calrario.model;
using calrario.net;
using velleza;
using velleza.binding;

namespace  Calrario.Module
{
    public class BuyModule : ListModule
    {
        string _source;
        /// <summary>
        /// Starts as true, so the first product fetch or purchase in the process always settles
        /// open purchases first.
        /// </summary>
        private static bool _hasPendingPurchases = true;
        
        #region Binding

        public Binding ProductData = new Binding();
        
        #endregion
        
        public Action<Sprite2D> OnInitSuccess;
        public Action<Sprite2D> OnInitError;
        public Action<Sprite2D> OnPurchaseSuccess;
        public Action<Sprite2D> OnPurchaseError;

        /// <summary>
        /// Static guard that makes Initialize run only once per process.
        /// </summary>
        private static bool _initalized;

        public override void Init()
        {
            SetupListBinding();
            FetchProducts();

            // _source is passed to StartTransaction, so it has to be set before any purchase.
            if (Script.Arg(0) != null)
                _source = Script.Arg(0).ToString();
        }

        public async void FetchProducts()
        {
            var products = await ProductModel.Refresh();

            // An empty product list counts as an init failure and pending purchases are not
            // processed.
            if (products.Count == 0)
            {
                OnInitError?.Invoke(this);
                return;
            }
            if(_hasPendingPurchases)
            {
                var success = await ProcessPendingPurchases();
                if (!success)
                {
                    OnInitError?.Invoke(this);
                    return;
                }
            }
            
            if (ListBinding != null)
                ListBinding.Value = products;
            ProductData.Value = products;
            
            // OnInitSuccess goes through Timer.delay instead of being invoked directly, so it runs
            // after the bindings have been assigned.
            Timer.delay(() => OnInitSuccess?.Invoke(this), 1);
        }
        
        /// <summary>
        /// async void and only marked done, never reset, so a failed first attempt is retried by
        /// ProcessPendingPurchases itself (retry true) and not by calling Initialize again.
        /// </summary>
        public static async void Initialize()
        {
                if(_initalized)
                return;
                _initalized = true;
                await ProductModel.Refresh();
                await ProcessPendingPurchases(true);
        }
        /// <summary>
        /// Returns true only when every store purchase was ended and consumed; the first failure
        /// stops the loop. Any exception is also treated as failure.
        /// </summary>
        private static async Task<bool> ProcessPendingPurchases(bool retry = false)
        {
            bool success = true;
            try
            {
                var response = await Billing.GetPurchases();
                if(response.Success)
                {
                    foreach (var purchase in response.Purchases)
                    {
                        var localTid = LoadTransactionId(purchase.ProductId);
                        // A purchase with no saved transaction id and no known player id (myId 0)
                        // cannot be attributed, so processing stops and counts as failed.
                        if(localTid==0&&GlobalModel.myId==0)
                        {
                            success = false;
                            break;
                        }
                        var endTransactionResponse = await Api.EndTransaction(purchase.Receipt,
                                                                            GlobalModel.myId,
                                                                            localTid);
                        // The store purchase is consumed and its saved id deleted only after the
                        // server confirms; otherwise it stays open for the next pass.
                        if (endTransactionResponse.Completed)
                        {
                            await Billing.ConsumePurchase(purchase);
                            Analytics.Singleton.TrackPurchase(purchase.ProductId);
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

                // Second pass: any product that still has a saved transaction id but no store
                // purchase is closed on the server without a receipt. Lookup here uses
                // ExternalRefCode as the storage key.
                if (success && ProductModel.ProductList != null)
                    foreach (var prod in ProductModel.ProductList)
                    {
                        var id = LoadTransactionId(prod.ExternalRefCode);
                        if(id > 0)
                        {
                            var r = await Api.EndTransaction(null, GlobalModel.myId, id, 2);
                            if(r.Completed)
                                DeleteTransactionId(prod.ExternalRefCode);
                        }
                    }
            }
            catch (Exception )
            {
                success = false;
            }

            // With retry, the method reschedules itself after each failure and keeps going until a
            // pass succeeds.
            if (!success && retry)
                Timer.delay(async () => await ProcessPendingPurchases(true), 10000);

            // Every path, success or failure, ends up here and resets the flag used by
            // FetchProducts and MakePurchase.
            _hasPendingPurchases = !success;

            return success;
        }

        public virtual async Task<bool> MakePurchase(string productId)
        {

            if (_hasPendingPurchases)
            {
                bool success = await ProcessPendingPurchases();
                if (!success)
                {
                    OnPurchaseError?.Invoke(this);
                    return false;
                }
            }
            try{
                var startResponse = await Api.StartTransaction(productId, GlobalModel.myId, _source);
                // A missing response, a failed response or a non-positive transaction id all stop
                // the purchase before the store is ever asked.
                if (startResponse == null || !startResponse.Success || startResponse.TransactionId <= 0)
                {
                    OnPurchaseError?.Invoke(this);
                    return false;
                }
                // The id is saved before the store call, so a purchase interrupted after payment
                // can still be closed by ProcessPendingPurchases.
                SaveTransactionId(productId, startResponse.TransactionId);
                var response = await Billing.MakePurchase(productId);
                if(!response.Success)
                { 
                    Analytics.Singleton.TrackTransactionError(startResponse.TransactionId, productId, GlobalModel.myId, (int)response.Code);

                    // Only a user cancel ends the server transaction here and drops the saved id.
                    // Any other store error is thrown into the catch below, which leaves the saved
                    // id in place and falls through to the retry.
                    if(response.Code == Billing.ResponseCode.UserCancelled)
                    {
                        await Api.EndTransaction(null, GlobalModel.myId, startResponse.TransactionId, 1);
                        DeleteTransactionId(productId);
                    }
                    else
                    {
                        throw new Exception("Purchase Error");
                    }
                    OnPurchaseError?.Invoke(this);
                    return false;
                }
                // Only the first returned purchase is used for the receipt.
                var endResponse = await Api.EndTransaction(response.Purchases[0].Receipt,
                                                            GlobalModel.myId,
                                                            startResponse.TransactionId);
                
                // If the server does not complete the transaction, control falls through to the
                // error path and the saved id stays for the scheduled retry.
                if (endResponse.Completed)
                {
                    await Billing.ConsumePurchase(response.Purchases[0]);
                    Analytics.Singleton.TrackPurchase(response.Purchases[0].ProductId);
                    DeleteTransactionId(productId);
                    OnPurchaseSuccess?.Invoke(this);
                    return true;
                }
                
            }catch(Exception) { }


            OnPurchaseError?.Invoke(this);
            // Errors here schedule the retrying pending-purchase pass; the user-cancel path above
            // returns before reaching this.
            Timer.delay(async () => await ProcessPendingPurchases(true), 5);
            return false;
        }

        /// <summary>
        /// Returns 0 when nothing is stored under the key, which the callers read as no open
        /// transaction.
        /// </summary>
        public static long LoadTransactionId(string key)
        {
            return Storage.Load(key, (long)0);
        }

        public static void SaveTransactionId(string productId, long transactionId)
        {
            Storage.Save(productId, transactionId);
        }

        public static void DeleteTransactionId(string key)
        {
            Storage.Delete(key);
        }
    }
}
