/*
 * Loads the chip product catalogue from the game API and merges in store prices from Billing,
 * caching the result in the static ProductList. Refresh refetches only on the first call, after a
 * previous empty merge, or once the refresh interval has passed since the last fetch.
 * UpdateProductInfoAsync keeps only the products the store knows about and sets their Price and
 * Currency from the store. Display text is picked from the tr, en and de attention fields by
 * UserPreferences.Language.
 */
using velleza;
using calrario.net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace calrario.model
{
	public class ProductModel : JsonModel
	{
		public static List<ProductModel> ProductList = new List<ProductModel>();
        private static long _refreshFrequency = 1000 * 60 * 30; // half an hour

		private string _Currency;
		public bool Success { get; set; }
		public string ErrorMessage { get; set; }
		public int ErrorCode { get; set; }
		public int ProductId { get; set; }
		public long ChipAmount { get; set; }
		public float Price { get; set; }
		public string Attention { get; set; }
		public string AttentionEn { get; set; }
		public string AttentionDe { get; set; }
		public long FakeChipAmount { get; set; }
		public float FakePrice { get; set; }
		public string ExternalRefCode { get; set; }
		public string Path { get; set; }
		public string Icon { get; set; }
		public string Currency
		{
			get
			{
				// A store-provided currency wins; until one is set the code is chosen from the
				// user's language.
				if(_Currency == null)
				{
					var language = UserPreferences.Language;
					switch (language)
					{
						case "tr":
							return "TRY";
						case "en":
							return "EUR";
						case "de":
							return "EUR";
						default:
							return language;
					}
				}
				else
				{
					return _Currency;
				}

            }
			set
			{
				_Currency = value;
            }
		}
        public string LocaleLanguage
		{
			get
			{
                // Unknown languages fall back to the English attention text.
                _LocaleLanguage = UserPreferences.Language;
                switch (_LocaleLanguage)
                {
                    case "tr":
						return Attention;
                    case "en":
                        return AttentionEn;
                    case "de":
                        return AttentionDe;
                    default:
                        return AttentionEn;
                }
			}
			set
			{
				_LocaleLanguage = value;
			}

        }
		private string _LocaleLanguage;

		public static ProductModel GetProductByExternalRef(string externalRef)
		{
			// Linear search returning the first product with that external reference, or null.
			for(var i = 0; i < ProductList.Count; i++)
			{
				var p = ProductList[i];
				if(p.ExternalRefCode == externalRef)
				{
					return p;
				}
			}
			return null;
		}
		private static long _lastRefreshTime = 0;
		public static async Task<List<ProductModel>> Refresh()
		{
            // The interval is 1800000 units, matching the 30-minute comment on _refreshFrequency.
            if (Platform.GetActualTimer() - _lastRefreshTime > _refreshFrequency || _lastRefreshTime == 0)
            {
				var products = await Api.Product<List<ProductModel>>();
                // A null or empty API result leaves both ProductList and the refresh time
                // unchanged.
                if (products != null && products.Count > 0)
                {
					var list = await UpdateProductInfoAsync(products);
					// An empty merge resets the time to 0, so the next call fetches again;
					// ProductList is still replaced with the empty list.
					_lastRefreshTime = list.Count > 0 ? Platform.RealTime : 0;
					ProductList = list;
                }
            }
			return ProductList;
        }

		private static async Task<List<ProductModel>> UpdateProductInfoAsync(List<ProductModel> list)
		{
			var result = new List<ProductModel>();
			try
			{
				// Every external reference goes to the store in one request; the passed product
				// objects are modified in place.
				var response = await Billing.GetProducts(list.Select(p => p.ExternalRefCode).ToArray());
				if (response.Success)
				{
					foreach (ProductModel prod in list)
					{
						var found = response.Products.FirstOrDefault(p => p.ProductId == prod.ExternalRefCode);
						if (found != null)
						{
							// Store prices arrive in micros and are rounded to two decimals:
							// 4990000 becomes 4.99.
							prod.Price = (float)Math.Round(found.MicrosPrice / 1000000.0, 2);
							prod.Currency = found.CurrencyCode;
							result.Add(prod);
						}
					}
				}
			}
			catch(Exception)
			{
				// Any failure in the billing call yields an empty list, which Refresh treats as a
				// failed merge.
				result = new List<ProductModel>();
			}
			return result;
		}

		public override void Deserialize(object json)
		{
			if (json == null) return;
			base.Deserialize(json);
			Success = json.ToBool("success");
			ErrorMessage = json.ToString("msg");
			ErrorCode = json.ToInt("code");
			ProductId = json.ToInt("id");
			ChipAmount = json.ToLong("chipamount");
			Price = json.ToFloat("price");
			Attention = json.ToString("attention");
			AttentionEn = json.ToString("attention_en");
			AttentionDe = json.ToString("attention_de");
			// The cast requires json to be a Dynamic; missing fake values keep their current
			// value.
			if (((Dynamic)json).ContainsKey("fakechipamount"))
			{
				FakeChipAmount = json.ToLong("fakechipamount");
			}
			if (((Dynamic)json).ContainsKey("fakeprice"))
			{
				FakePrice = json.ToFloat("fakeprice");
			}
			ExternalRefCode = json.ToString("externalref");
			Path = json.ToString("path");
			Icon = json.ToString("icon");
		}
	}
}
