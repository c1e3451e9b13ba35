/*
 * Puts Google Play In-App Billing v3, reached through a bound service, behind a task API. The
 * task-returning GetProducts, GetPurchases, MakePurchase and ConsumePurchase each queue a Request,
 * and _ProcessQueue runs one request at a time. Each request calls the matching callback overload,
 * which awaits ServiceConnection.Start, talks to the service and passes a Response to Callback.
 * Callback runs the stored action on the game thread, and that action calls _Complete, which
 * fulfils the task and starts the next request. A purchase finishes only in HandleActivityResult,
 * so the queue waits until the Play dialog returns.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Com.Android.Vending.Billing;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using Velleza;
using Math = System.Math;
using Android.Runtime;

namespace velleza
{
	[Android.Runtime.PreserveAttribute(AllMembers = true)]
    public static class Billing
    {
		internal enum RequestType {
			GetProducts,
			GetPurchases,
			MakePurchase,
			Consume
		}
		
		internal class Request {
			public RequestType Type;
			public object Data;
			public TaskCompletionSource<Response> Source;

			/// <summary>
			/// Each case starts the callback overload and returns at once; the request stays in
			/// progress, with _working true, until its lambda calls _Complete.
			/// </summary>
			public void Run() {
				Exception err = null;
				for (var retries = 0; retries < 2; retries++) {
					try {
						switch (Type) {
							case RequestType.GetProducts:
								GetProducts(Data as string[], (Response response)  =>  {
									_Complete(response);
								});
								return;
							case RequestType.GetPurchases:
								Billing.GetPurchases((Response response) =>  {
									_Complete(response);
								});
								return;
							case RequestType.MakePurchase:
								Billing.MakePurchase(Data as string, (Response response)  =>  {
									_Complete(response);
								});
								return;
							case RequestType.Consume:
								Billing.ConsumePurchase(Data as Purchase, (Response response)  =>  {
									_Complete(response);
								});
								return;
						}
					}
					catch (Exception e) {
						err = e;
						Billing.Reset();
						Task.Delay(150);
					}
				}
				// Reached only when neither pass returned, so the task still completes, with
				// Other, and the queue moves on.
				_Complete(new Response {
					Code = ResponseCode.Other
				});
				if (err != null) {
					try 
					{
						Microsoft.AppCenter.Crashes.Crashes.TrackError(err);
					}
					catch (Exception) {}
				}
			}
			
			/// <summary>
			/// Clears _working before setting the result and pumping the queue, so the next request
			/// can start. The lock is taken again inside _ProcessQueue, which Monitor allows on the
			/// same thread. TrySetResult on a finished task is skipped.
			/// </summary>
			internal void _Complete(Response response) {
				lock (_requestQueue) {
					_working = false;
					if (Source != null && !Source.Task.IsCompleted) Source.TrySetResult(response);
					_ProcessQueue();
				}
			}
		}
		
		#region Android.Constants
		/// <summary>
		/// Billing response codes
		/// </summary>
		public enum ResponseCode
		{
			/// <summary>
			/// These values are this class's own, not the service's integers: 2 here is Other,
			/// while the service's 2 means service unavailable, so map service codes through the
			/// switches below rather than casting.
			/// </summary>
			Success = 0,
			UserCancelled,
			Other,
			BillingUnavailable,
			DeveloperError,
			ItemUnavailable,
			AppStoreUnavailable,
			PaymentNotAllowed,
			PaymentInvalid,
			InvalidProduct,
			ProductRequestFailed,
			RestoreFailed,
			ServiceUnavailable,
			AlreadyOwned,
			NotOwned
		}
		
		private const String SKU_DETAILS_LIST = "DETAILS_LIST";
		private const String SKU_ITEM_ID_LIST = "ITEM_ID_LIST";
		
		private const String ITEM_TYPE_INAPP = "inapp";
		private const String ITEM_TYPE_SUBSCRIPTION = "subs";
		
		private const String RESPONSE_CODE = "RESPONSE_CODE";
		private const String RESPONSE_BUY_INTENT = "BUY_INTENT";
		private const String RESPONSE_IAP_DATA = "INAPP_PURCHASE_DATA";
		private const String RESPONSE_IAP_DATA_SIGNATURE = "INAPP_DATA_SIGNATURE";
		private const String RESPONSE_IAP_DATA_SIGNATURE_LIST = "INAPP_DATA_SIGNATURE_LIST";
		private const String RESPONSE_IAP_PURCHASE_ITEM_LIST = "INAPP_PURCHASE_ITEM_LIST";
		private const String RESPONSE_IAP_PURCHASE_DATA_LIST = "INAPP_PURCHASE_DATA_LIST";
		private const String RESPONSE_IAP_CONTINUATION_TOKEN = "INAPP_CONTINUATION_TOKEN";
		
		/// <summary>
		/// Tags the launch of the Play purchase dialog so that HandleActivityResult can ignore
		/// other activity results.
		/// </summary>
		const int PURCHASE_REQUEST_CODE = 1001;
		
		/// <summary>
		/// Raw codes from the billing service; 0, success, is tested directly.
		/// </summary>
		private const int RESPONSE_CODE_RESULT_USER_CANCELED = 1;
		private const int RESPONSE_CODE_RESULT_SERVICE_UNAVAILABLE = 2;
		private const int BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE = 3;
		private const int BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE = 4;
		private const int BILLING_RESPONSE_RESULT_DEVELOPER_ERROR = 5;
		private const int BILLING_RESPONSE_RESULT_ERROR = 6;
		private const int BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED = 7;
		private const int BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED = 8;
		#endregion
		
		#region Android.InAppBillingProxy
		#region ServiceConnection
		/// <summary>
		/// Service connection that holds the IInAppBillingService given to us by Android.
		/// This is the proxy that makes all the call to Android to query and complete purchases.
		/// </summary>
		[Android.Runtime.PreserveAttribute(AllMembers = true)]
		class ServiceConnection : Java.Lang.Object, IServiceConnection
		{
			/// <summary>
			/// Kept only when the service reports v3 in-app support; null means Start has to bind
			/// again.
			/// </summary>
			public IInAppBillingService Service { get; private set; }
			/// <summary>
			/// Pending result of a bind in progress, completed and cleared by OnServiceConnected or
			/// OnServiceDisconnected.
			/// </summary>
			TaskCompletionSource<bool> _StartTask;
			
			/// <summary>
			/// The task gets true only when IsBillingSupported for version 3 and "inapp" returns 0;
			/// otherwise the service is unbound and dropped, and the task gets false.
			/// </summary>
			public void OnServiceConnected(ComponentName name, IBinder service) {
				Service = IInAppBillingServiceStub.AsInterface(service);
				
				if (Service == null || Context == null) {
					_StartTask?.TrySetResult(false);
					_StartTask = null;
					return;
				}
				
				var packageName = Context.PackageName;
				var type = ITEM_TYPE_INAPP;
				
				//Check if the IAB V3 is supported
				//https://developer.android.com/google/play/billing/billing_subscriptions.html
				try {
					var response = Service.IsBillingSupported(3, packageName, type);
					if (response == 0) {
						_StartTask?.TrySetResult(true);
						_StartTask = null;
						return;
					}
				}
				catch (Exception) {}
				Context?.UnbindService(this);
				Service = null;
				_StartTask?.TrySetResult(false);
				_StartTask = null;
			}

			public void OnServiceDisconnected(ComponentName name) {
				Service = null;
				_StartTask?.TrySetResult(false);
				_StartTask = null;
			}
			
			/// <summary>
			/// Returns true at once when already bound, and hands back the same pending task while
			/// a bind is in flight, so concurrent callers share one bind. Otherwise it binds only
			/// if the Play Store package resolves the billing intent; it returns false when none
			/// does or when anything throws.
			/// </summary>
			public Task<bool> Start() {
				if (Service != null) return Task.FromResult(true);
				if (_StartTask != null) return _StartTask.Task;
				
				var serviceIntent = new Intent("com.android.vending.billing.InAppBillingService.BIND");
				if (serviceIntent == null) return Task.FromResult(false);
				
				try {
					serviceIntent.SetPackage("com.android.vending");
					var services = Context.PackageManager.QueryIntentServices(serviceIntent, 0);
					if (services.Any()) {
						_StartTask = new TaskCompletionSource<bool>();
						Context.BindService(serviceIntent, this, Bind.AutoCreate);
						return _StartTask?.Task ?? Task.FromResult(false);
					}
				}
				catch (Exception) {
				}
				return Task.FromResult(false);
			}
			
			/// <summary>
			/// If this connection completes and working fine, it should be reused for all new
			/// connections to the in app billing service. </br>
			/// However, if we are getting unknown errors constantly due to a corrupt connection, it may
			/// be prudent to use this method to force the system to create a new one, and wipe the current
			/// bad one from memory.
			/// </summary>
			public void Reset() {
				// Also drops _StartTask, so the next Start binds afresh.
				try 
				{
					if (Service != null) {
						Context?.UnbindService(this);
					}
					Service?.Dispose();
					Service = null;
					_StartTask = null;
				} catch (Exception) {
				}
			}
		}
		#endregion
		
		static ServiceConnection _ServiceConnection = new ServiceConnection();
		#endregion
		
		#region Models
		/// <summary>
		/// Product as it is returned from Android
		/// </summary>
		public class Product
		{
			public string Name;
			public string Description;
			public string ProductId;
			public string LocalizedPrice;
			public string CurrencyCode;
			public long   MicrosPrice;
		}

		/// <summary>
		/// Purchase that has been made and can be consumed
		/// </summary>
		public class Purchase
		{
			public string ProductId;
			public string Receipt;
			public string Token;
		}

		/// <summary>
		/// This class is what is passed to the user callbacks
		/// </summary>
		public class Response
		{
			public ResponseCode       Code;
			public Product[]          Products;
			public Purchase[]         Purchases;
			public bool Success => Code == ResponseCode.Success;
		}
		#endregion
		
		/// <summary>
		/// The game's activity, used for the package name, for binding and for launching the
		/// purchase dialog.
		/// </summary>
		static Android.App.Activity Context => GameActivity.I;
		/// <summary>
		/// FIFO of pending requests; it is also the lock object for _working.
		/// </summary>
		static List<Request> _requestQueue = new List<Request>();
		/// <summary>
		/// True from the moment a request is dequeued until its _Complete, so a second request
		/// cannot start.
		/// </summary>
		static bool _working;
		
		/// <summary>
		/// Enqueues under the lock and starts the queue only when it is idle; otherwise the request
		/// waits for the current request's _Complete. The task is completed from inside the action
		/// that Callback posts to the game thread.
		/// </summary>
		private static Task<Response> _MakeRequest(RequestType type, object data = null) {
			var request = new Request {Type = type, Data = data, Source = new TaskCompletionSource<Response>()};
			lock (_requestQueue) {
				_requestQueue.Add(request);
				if (!_working) _ProcessQueue();
			}
			return request.Source.Task;
		}
		
		private static void _ProcessQueue() {
			lock (_requestQueue) {
				if (_working) return;
				
				if (_requestQueue.Count > 0) {
					var r = _requestQueue[0];
					_requestQueue.RemoveAt(0);
					_working = true;
					r.Run();
				}
			}
		}

		public static Task<Response> GetProducts(params string[] productIds) {
			return _MakeRequest(RequestType.GetProducts, productIds);
		}
		
		public static Task<Response> GetPurchases() {
			return _MakeRequest(RequestType.GetPurchases);
		}
		
		public static Task<Response> MakePurchase(string productId) {
			return _MakeRequest(RequestType.MakePurchase, productId);
		}
		
		public static Task<Response> ConsumePurchase(Purchase purchase) {
			return _MakeRequest(RequestType.Consume, purchase);
		}

		/// <summary>
		/// The single pending callback; a second running request would overwrite it, which the
		/// one-at-a-time queue prevents.
		/// </summary>
		static Action<Response> _currentAction;
		/// <summary>
		/// Product being bought, used when the purchase result carries no data.
		/// </summary>
		static string _purchasingProductId;
		
		/// <summary>
		/// Unbinds and throws away the connection object, so the next Start binds a new one; errors
		/// while unbinding are ignored.
		/// </summary>
		public static void Reset() {
			try {
				_ServiceConnection?.Reset();
			} catch (Exception) {
			}
			_ServiceConnection = new ServiceConnection();
		}
		
		static Billing()
		{
			//Our OnActivityResult will catch the returned Google Play purchase dialog request
			GameActivity.ActivityResultEvent += new GameActivity.OnActivityResultEvent(HandleActivityResult);
		}
		
		/// <summary>
		/// Reads and clears _currentAction now but invokes the action later on the game thread, so
		/// a following request may set _currentAction before this action runs. With no action set,
		/// the response is dropped.
		/// </summary>
		static void Callback(Response response) {
			var action = _currentAction;
			if (action != null) Velleza.Threading.RunOnGameThread(() => {
				action?.Invoke(response);
			});
			_currentAction = null;
		}
		
		/// <summary>
		/// Binds if needed, then queries details on a worker thread. A missing DETAILS_LIST or an
		/// empty one gives Other, not Success with no products.
		/// </summary>
		public static async void GetProducts(string[] productRefs, Action<Response> action)
		{
			_currentAction = action;
			if (!await _ServiceConnection.Start())
			{
				Callback(new Response { Code = ResponseCode.Other });
				return;
			}
			
			Task.Run(() => {
				try {
					var skus = new Bundle();
					skus.PutStringArrayList(SKU_ITEM_ID_LIST, productRefs);
					var query = _ServiceConnection.Service.GetSkuDetails(3, Context.PackageName, ITEM_TYPE_INAPP, skus);
					
					if (query == null || !query.ContainsKey(SKU_DETAILS_LIST))
					{
						Callback(new Response { Code = ResponseCode.Other });
						return;
					}
					
					var responseList = query.GetStringArrayList(SKU_DETAILS_LIST);
					if (responseList == null || !responseList.Any())
					{
						Callback(new Response { Code = ResponseCode.Other });
						return;
					}
						
					var rp = new Response
					{
						Code = ResponseCode.Success,
						Products = new Product[responseList.Count]
					};
					
					for (var i = 0; i < responseList.Count; i++)
					{
						var info = Json.parse<Dynamic>(responseList[i]);
						rp.Products[i] = new Product
						{
							ProductId      = info.ToString("productId"),
							CurrencyCode   = info.ToString("price_currency_code"),
							Description    = info.ToString("description"),
							LocalizedPrice = info.ToString("price"),
							MicrosPrice    = info.ToLong("price_amount_micros"),
						};
					}
					
					Callback(rp);
				}
				catch (Exception) {
					Callback(new Response { Code = ResponseCode.Other });
				}
			});
		}

		/// <summary>
		/// Gets a buy intent and opens the Play dialog. Its outcome arrives later in
		/// HandleActivityResult, and until then _currentAction and the queue stay held.
		/// </summary>
		public static async void MakePurchase(string productId, Action<Response> action) {
			try {
				_currentAction = action;
				
				if (!await _ServiceConnection.Start())
				{
					Callback(new Response { Code = ResponseCode.Other });
					return;
				}
				
				// 3 is the billing API version; the last argument is the developer payload sent
				// with the purchase.
				var result = _ServiceConnection.Service.GetBuyIntent(3, Context.PackageName, productId, ITEM_TYPE_INAPP, "wellevex");
				var responseCode = GetResponseCodeFromBundle(result);
				
				// Code 8, not owned, has no case here and ends as Other, as does any code above 8.
				if (responseCode != 0) {
					var r = ResponseCode.Other;
					
					switch (responseCode)
					{
						case RESPONSE_CODE_RESULT_USER_CANCELED: 
							r = ResponseCode.UserCancelled;
							break;
						case RESPONSE_CODE_RESULT_SERVICE_UNAVAILABLE: 
							r = ResponseCode.ServiceUnavailable;
							break;
						case BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE: 
							r = ResponseCode.BillingUnavailable;
							break;
						case BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE: 
							r = ResponseCode.ItemUnavailable;
							break;
						case BILLING_RESPONSE_RESULT_DEVELOPER_ERROR: 
							r = ResponseCode.DeveloperError;
							break;
						case BILLING_RESPONSE_RESULT_ERROR: 
							r = ResponseCode.Other;
							break;
						case BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED: 
							r = ResponseCode.AlreadyOwned;
							break;
						default:
							break;
					}
					Callback(new Response { Code = r });
					return;
				}
				
				// Stored before the dialog opens so that HandleActivityResult can find the
				// purchase by id if the result holds no data.
				_purchasingProductId = productId;
				
				var buyIntent = result.GetParcelable(RESPONSE_BUY_INTENT) as PendingIntent;
				if (buyIntent == null) {
					Callback(new Response { Code = ResponseCode.Other });
					return;
				}
				
				//This pops up the google play dialog using the meta data in buyIntent,
				//we will catch the response in HandleActivityResult
				Context.StartIntentSenderForResult(buyIntent.IntentSender, PURCHASE_REQUEST_CODE,
					new Intent(), ActivityFlags.None, ActivityFlags.None, 0);
			}
			catch (Exception) {
				Callback(new Response { Code = ResponseCode.Other });
			}
		}
		
		/// <summary>
		/// Called when the user returns from the google play app/website
		/// </summary>
		public static async void HandleActivityResult(int requestCode, Result resultCode, Intent intentData) {
			if (PURCHASE_REQUEST_CODE != requestCode || intentData == null) return;
			
			// A missing RESPONSE_CODE extra reads as 0, success.
			var responseCode = intentData.GetIntExtra(RESPONSE_CODE, 0);
			if (responseCode == 0) {
				var data = intentData.GetStringExtra(RESPONSE_IAP_DATA);
				var sign = intentData.GetStringExtra(RESPONSE_IAP_DATA_SIGNATURE);
				// With no purchase data, the owned purchases are queried and the one for
				// _purchasingProductId is reported; no match gives Other.
				if (String.IsNullOrWhiteSpace(data))
				{
					var purchases = await _GetPurchases();

					if (purchases != null)
					{
						var purchase = purchases.FirstOrDefault(p => p.ProductId == _purchasingProductId);
						if (purchase != null)
						{
							Callback(new Response
							{
								Code = ResponseCode.Success,
								Purchases = new[] { purchase }
							});
							return;
						}
					}
					Callback(new Response { Code = ResponseCode.Other });
					return;
				}
				
				var dataObject = Json.parse<Dynamic>(data);
				var purchaseState = dataObject.ToInt("purchaseState");
				if (purchaseState != 0) {
					Callback(new Response { Code = ResponseCode.Other });
				} else {
					Callback(new Response {
						Code = ResponseCode.Success,
						Purchases = new[] {
							new Purchase {
								// Receipt is a JSON object with the raw purchase JSON under "data"
								// and its signature under "signature".
								ProductId = dataObject.ToString("productId"),
								Token = dataObject.ToString("purchaseToken"),
								Receipt = Json.stringify(new Dynamic {["data"] = data, ["signature"] = sign})
							}
						}
					});
				}
			} else {
				// Unlike MakePurchase, code 3 (billing unavailable) has no case here and stays
				// Other, while 8 becomes NotOwned.
				var r = new Response {	Code = ResponseCode.Other	};
				
				switch (responseCode)
				{
					case RESPONSE_CODE_RESULT_USER_CANCELED:
						r.Code = ResponseCode.UserCancelled;
						break;
					case RESPONSE_CODE_RESULT_SERVICE_UNAVAILABLE:
						r.Code = ResponseCode.ServiceUnavailable;
						break;
					case BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE:
						r.Code = ResponseCode.ItemUnavailable;
						break;
					case BILLING_RESPONSE_RESULT_DEVELOPER_ERROR:
						r.Code = ResponseCode.DeveloperError;
						break;
					case BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED:
						r.Code = ResponseCode.AlreadyOwned;
						break;
					case BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED:
						r.Code = ResponseCode.NotOwned;
						break;
				}
				Callback(r);
			}
		}

		/// <summary>
		/// Pages through owned in-app purchases on a worker thread, passing null as the first token
		/// and then each page's continuation token until one is blank. It uses Service as it is,
		/// without Start. Any exception, a null Service included, discards all pages and returns an
		/// empty array, while a non-zero page code just stops with what has been collected.
		/// </summary>
		internal static Task<Purchase[]> _GetPurchases() {
			var t = Task.Run(() =>{
				var token = string.Empty;
				var purchases = new List<Purchase>();
				
				try {
					do {
						var activeProducts = _ServiceConnection.Service.GetPurchases(3, Context.PackageName, ITEM_TYPE_INAPP, String.IsNullOrEmpty(token) ? null : token);
						int responseCode = GetResponseCodeFromBundle(activeProducts);
						if (responseCode != 0) break;
						
						var purchaseIds = activeProducts.GetStringArrayList(RESPONSE_IAP_PURCHASE_ITEM_LIST);
						var data = activeProducts.GetStringArrayList(RESPONSE_IAP_PURCHASE_DATA_LIST);
						var signature = activeProducts.GetStringArrayList(RESPONSE_IAP_DATA_SIGNATURE_LIST);
						
						// The three lists run in parallel: entry i of data and of signature belong
						// to purchase i.
						for (var i = 0; i < purchaseIds.Count; i++) {
							var transactionData = data[i];
							var transactionSign  = signature[i];
							var dataObject = Json.parse<Dynamic>(transactionData);
							var purchaseState = dataObject.ToInt("purchaseState");
							var ptoken = dataObject.ToString("purchaseToken");
							
							//If it is not in the purchased state, consume it and skip this purchase
							if (purchaseState != 0) {
								if (!string.IsNullOrEmpty(ptoken)) _ServiceConnection.Service.ConsumePurchase(3, Context.PackageName, ptoken);
							} else {
								purchases.Add(new Purchase {
									ProductId = dataObject.ToString("productId"),
									Token = ptoken,
									Receipt = Json.stringify(new Dynamic {["data"] = transactionData, ["signature"] = transactionSign})
								});
							}
						}
						token = activeProducts.GetString(RESPONSE_IAP_CONTINUATION_TOKEN);
					} while (!String.IsNullOrWhiteSpace(token));
				}
				catch (Exception) {
					purchases = new List<Purchase>();
				}
				return purchases.ToArray();
			});
			return t;
		}

		/// <summary>
		/// Reports Success whenever binding works, because _GetPurchases turns errors into an empty
		/// array; an empty Purchases can mean that nothing is owned or that the query failed.
		/// </summary>
		public static async void GetPurchases(Action<Response> action)
		{
			_currentAction = action;
			if (!await _ServiceConnection.Start()) 
			{
				Callback(new Response { Code = ResponseCode.Other });
				return;
			}
			
			var purchases = await _GetPurchases();
			Callback(new Response {
				Code = ResponseCode.Success,
				Purchases = purchases.ToArray()
			});
		}
		
		/// <summary>
		/// Unlike the queries, the consume call is not moved to a worker thread.
		/// </summary>
		public static async void ConsumePurchase(Purchase purchase, Action<Response> action) {
			_currentAction = action;
			if (!await _ServiceConnection.Start()) 
			{
				Callback(new Response { Code = ResponseCode.Other });
				return;
			}
			
			var response = _ServiceConnection.Service.ConsumePurchase(3, Context.PackageName, purchase.Token);
			Callback(new Response { Code = ParseConsumeResult(response) });
		}

		/// <summary>
		/// Codes 7 and 8, and any unknown code, map to Other.
		/// </summary>
		private static ResponseCode ParseConsumeResult(int response) {
			switch (response)
			{
				case 0: return ResponseCode.Success;
				case RESPONSE_CODE_RESULT_USER_CANCELED: return ResponseCode.UserCancelled;
				case RESPONSE_CODE_RESULT_SERVICE_UNAVAILABLE: return ResponseCode.ServiceUnavailable;
				case BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE: return ResponseCode.BillingUnavailable;
				case BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE: return ResponseCode.ItemUnavailable;
				case BILLING_RESPONSE_RESULT_DEVELOPER_ERROR: return ResponseCode.DeveloperError;
				default: return ResponseCode.Other;
			}
		}

		/// <summary>
		/// A bundle without RESPONSE_CODE counts as success (0); a value of any Java Number type is
		/// read as an int, and anything else, such as a string, becomes 6, the generic error.
		/// </summary>
		private static int GetResponseCodeFromBundle(Bundle bunble) {
			var o = bunble.Get(RESPONSE_CODE);
			if (o == null) return 0;
			if (o is Java.Lang.Number) return ((Java.Lang.Number)o).IntValue();
			return BILLING_RESPONSE_RESULT_ERROR;
		}
	}
}
