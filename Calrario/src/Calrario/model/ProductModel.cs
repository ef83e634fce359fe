/*
 * Defines the product catalog entries and their shared price fields. Refresh runs at most once
 * every thirty minutes and fetches the list from the API. On clients other than Digimobiljet it
 * narrows the list to the products the billing store also returns and fills in the store price and
 * currency. The result becomes the static ProductList that lookups by external reference search.
 * ProductBaseModel supplies the price pair and a currency that falls back to a code chosen by
 * language until one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calrario.Net;
using Velleza;
using Velleza.Plugin.Billing;

namespace Calrario.Model
{
	public class ProductModel : ProductBaseModel
	{
		/// <summary>
		/// Static catalog that Refresh replaces as a whole.
		/// </summary>
		public static List<ProductModel> ProductList = new List<ProductModel>();

		private string _LocaleLanguage;
		private static long _lastRefreshTime;
		private static long _refreshFrequency = 1000 * 60 * 30; //30 minute

		public bool Success { get; set; }
		public string ErrorMessage { get; set; }
		public int ErrorCode { get; set; }

		public int ProductId { get; set; }
		public long ChipAmount { get; set; }

		public string Attention { get; set; }
		public string AttentionEn { get; set; }
		public string AttentionDe { get; set; }

		public long FakeChipAmount {get; set; }
		public float FakePrice { get; set; }

		public string Path { get; set; }
		public string Icon { get; set; }
		public int ProductGroupId { get; set; }
		
		/// <summary>
		/// Returns the banner text for tr, en or de; any other language gets the English text.
		/// </summary>
		public string LocaleLanguage {
			get {
				_LocaleLanguage = UserPreferences.Language;
				switch (_LocaleLanguage) {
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
			set { 
				_LocaleLanguage = value;
			}
			
		} 

		/// <summary>
		/// Linear search that returns the first product whose ExternalRefCode matches, or null when
		/// none match or the list is empty.
		/// </summary>
		public static ProductModel GetProductByExternalRef(string externalRef)
		{
			for(var i=0; i<ProductList.Count; i++)
			{
				var prod = ProductList[i];
				if(prod.ExternalRefCode == externalRef) { return prod; }
			}
			return null;
		}

		public static async Task<List<ProductModel>> Refresh()
		{
			if(Platform.GetActualTimer() - _lastRefreshTime > _refreshFrequency || _lastRefreshTime == 0)
			{
				var model = await Api.Product<List<ProductModel>>();
				if(model != null && model.Count > 0)
				{
					if(Platform.ClientType != ClientType.Digimobiljet)
					{
						model = await UpdateProductInfoAsync(model);
					}
				
					// If the store matched no product, the timestamp resets to 0 so the next call
					// fetches again, and ProductList still becomes the empty list.
					_lastRefreshTime = model.Count > 0 ? Platform.RealTime : 0L;
					ProductList = model;
				}				
			}
			
			return ProductList;
		}

		private static async Task<List<ProductModel>> UpdateProductInfoAsync(List<ProductModel> list)
		{
			// Only products whose ExternalRefCode the store returns are kept; a failed response or
			// any exception gives an empty list.
			var onlyIds = list.Select(p => p.ExternalRefCode).ToArray();

			var result = new List<ProductModel>();
			
			try 
			{				
				var response = await Billing.GetProducts(onlyIds);         
				if(response.Success)
				{				
					foreach(var prod in list)
					{ 
						var product = response.Products.FirstOrDefault(p => p.ProductId == prod.ExternalRefCode);
						if(product != null)
						{
							// Converts micros to units rounded to two places, so 12,990,000 micros
							// gives 12.99.
							prod.Price = (float)Math.Round(product.MicrosPrice / Math.Pow(10f, 6), 2);
							prod.Currency = product.CurrencyCode;
							result.Add(prod);
						}
					}
				}
			} catch(Exception) {
				result = new List<ProductModel>();
			}
			
			return result;
		}

		public override void Deserialize(object json)
		{
			if (json == null) { return; }
			base.Deserialize(json);
			
			Success = json.ToBool("success");
			ErrorMessage = json.ToString("msg");
			ErrorCode = json.ToInt("code");

			ProductId = json.ToInt("id");
			ChipAmount = json.ToLong("chipamount");
			// Both start at the server price; the store price can later overwrite Price while
			// OriginalPrice keeps the server value.
			Price = OriginalPrice = json.ToFloat("price");

			Attention = json.ToString("attention");
			AttentionEn = json.ToString("attention_en");
			AttentionDe = json.ToString("attention_de");
			ProductGroupId = json.ToInt("productgroupid");

			// The fake values are read only when their keys exist; otherwise they keep their
			// current values.
			if(((Dynamic)json).ContainsKey("fakechipamount"))
			{
				FakeChipAmount = json.ToLong("fakechipamount");
			}

			if(((Dynamic)json).ContainsKey("fakeprice"))
			{
				FakePrice = json.ToFloat("fakeprice");
			}


			ExternalRefCode = json.ToString("externalref");

			Path = json.ToString("path");
			Icon = json.ToString("icon");
		}
	}

	public class ProductBaseModel : JsonModel
	{
		public float OriginalPrice { get; set; }
		public float Price { get; set; }
		
		private string _Currency = null;
		public string Currency
		{
			get
			{	
				// With no currency set, tr maps to TRY, en and de map to EUR, and any other
				// language string is returned as the currency itself.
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
				
				return _Currency;
			}
			set
			{
				_Currency = value;
			}
		}

		public string ExternalRefCode;
	}
}
