// Stands in for Google Play's in-app billing service (Com.Android.Vending.Billing, IInAppBillingService API 3): it lists each SKU at a local price, owns nothing a test has not marked as bought, and a buy of anything else ends cancelled.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Android.App;
using Android.Content;
using Android.OS;

namespace Com.Android.Vending.Billing
{
	public interface IInAppBillingService : IDisposable
	{
		int IsBillingSupported(int apiVersion, string packageName, string type);
		Bundle GetSkuDetails(int apiVersion, string packageName, string type, Bundle skusBundle);
		Bundle GetBuyIntent(int apiVersion, string packageName, string sku, string type, string developerPayload);
		Bundle GetPurchases(int apiVersion, string packageName, string type, string continuationToken);
		int ConsumePurchase(int apiVersion, string packageName, string purchaseToken);
	}

	public class IInAppBillingServiceStub : Binder, IInAppBillingService
	{
		const long PriceMicros = 990000;

		// Only a test sets this: purchases it marks as bought (INAPP_PURCHASE_DATA JSON with productId and purchaseToken, and its signature).
		public static readonly List<(string Sku, string Data, string Signature)> Bought = new List<(string, string, string)>();

		public static IInAppBillingService AsInterface(IBinder obj) => obj as IInAppBillingService;

		// Play's signature over the purchase data; here an HMAC with a plain key that the stand-in server knows too
		public static string Sign(string data) => Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes("stand-in play key"), Encoding.UTF8.GetBytes(data)));

		public int IsBillingSupported(int apiVersion, string packageName, string type) => apiVersion == 3 && type == "inapp" ? 0 : 3;

		public Bundle GetSkuDetails(int apiVersion, string packageName, string type, Bundle skusBundle)
		{
			var culture = CultureInfo.CurrentCulture;
			var currency = culture.Name == "" ? RegionInfo.CurrentRegion : new RegionInfo(culture.Name);
			var details = skusBundle.GetStringArrayList("ITEM_ID_LIST").Select(sku => JsonSerializer.Serialize(new Dictionary<string, object>
			{
				["productId"] = sku,
				["type"] = type,
				["price"] = (PriceMicros / 1000000m).ToString("C", culture),
				["price_amount_micros"] = PriceMicros,
				["price_currency_code"] = currency.ISOCurrencySymbol,
				["title"] = sku,
				["description"] = sku,
			})).ToList();
			var bundle = Response(0);
			bundle.PutStringArrayList("DETAILS_LIST", details);
			return bundle;
		}

		public Bundle GetBuyIntent(int apiVersion, string packageName, string sku, string type, string developerPayload)
		{
			var result = new Intent();
			(string Sku, string Data, string Signature) bought;
			lock (Bought) bought = Bought.FirstOrDefault(p => p.Sku == sku);
			result.PutExtra("RESPONSE_CODE", bought.Sku == null ? 1 : 0);
			result.PutExtra("INAPP_PURCHASE_DATA", bought.Data);
			result.PutExtra("INAPP_DATA_SIGNATURE", bought.Signature);
			var bundle = Response(0);
			bundle.PutParcelable("BUY_INTENT", new PendingIntent(null, result, false, bought.Sku == null ? Result.Canceled : Result.Ok));
			return bundle;
		}

		public Bundle GetPurchases(int apiVersion, string packageName, string type, string continuationToken)
		{
			var bundle = Response(0);
			lock (Bought)
			{
				bundle.PutStringArrayList("INAPP_PURCHASE_ITEM_LIST", Bought.Select(p => p.Sku).ToList());
				bundle.PutStringArrayList("INAPP_PURCHASE_DATA_LIST", Bought.Select(p => p.Data).ToList());
				bundle.PutStringArrayList("INAPP_DATA_SIGNATURE_LIST", Bought.Select(p => p.Signature).ToList());
			}
			return bundle;
		}

		public int ConsumePurchase(int apiVersion, string packageName, string purchaseToken)
		{
			lock (Bought)
				return Bought.RemoveAll(p => JsonDocument.Parse(p.Data).RootElement.GetProperty("purchaseToken").GetString() == purchaseToken) > 0 ? 0 : 8;
		}

		static Bundle Response(int code)
		{
			var bundle = new Bundle();
			bundle.PutInt("RESPONSE_CODE", code);
			return bundle;
		}
	}
}
