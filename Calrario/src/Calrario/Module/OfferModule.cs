/*
 * Loads the server's offer list, prices it through the billing plugin and shows offer screens
 * built from server XML. The list, the cached XML and the refresh clock are static, so all
 * instances share them. Refresh replaces the list at most every 30 minutes unless forced, then
 * dispatches it by tag to list bindings. Init binds the list and a page-dot list, awaits Refresh,
 * then PrepareOffers queues due offers. ShowNextOffer shows one queued offer per call, fetching
 * XML only when it is not cached, and OnFinish fires when the queue is empty or loading fails.
 */
using Calrario.Model;
using Calrario.Net;
using Velleza;
using Velleza.Plugin.Billing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Calrario.Module
{
	public class OfferModule : UISprite, IBindingContext
	{
		const string OfferListTag = "OfferList";
		public Sprite2D Container;
		public Sprite2D DotContainer;
		public bool ShowOffers { get; set; } = true;

		public int Index { get; set; }
		public string DotXml { get; set; }
		public string Xml { get; set; }

		public Action<Sprite2D> OnLoading;
		public Action<Sprite2D> OnLoaded;
		public Action<Sprite2D> OnError;
		public Action<Sprite2D> OnFinish;
		public Action<Sprite2D> OnTick;
		public Action<Sprite2D> OfferListRefreshed;


		public static long LastRefreshTime
		{
			get; set;
		}
		/// <summary>
		/// Set by a Refresh that refetched and cleared by the next PrepareOffers, so only the first
		/// preparation after a refetch queues AutoShow offers.
		/// </summary>
		static bool _autoShow;
		private static long _refreshFrequency = 30 * 60 * 1000; // 30 minutes in milliseconds
		private static List<OfferListModel> _offerList = new List<OfferListModel>();
		public static List<OfferListModel> OfferList => _offerList;
		private static List<OfferXMLModel> _offers;
		public Binding ItemCount = new Binding(0);
		private List<int> _showQueue = new List<int>();
		public ListBinding DotListBinding;
		public ListBinding ListBinding;

		/// <summary>
		/// Counts visible children whose name contains the static-offer marker. These pages are
		/// added to the item and dot counts, so 3 server offers plus 2 static pages give 5 dots.
		/// </summary>
		int StaticOffers
		{
			get
			{
				var child = Container.FirstChild as UISprite;
				var count = 0;
				while (child != null)
				{
					if (!child.Hidden && child.Name != null && child.Name.Contains("@StaticOffer@"))
						++count;
					child = child.Next as UISprite;
				}
				return count;
			}
		}

		/// <summary>
		/// Init returns at the await, and offers are prepared only after Refresh completes.
		/// </summary>
		public override async void Init()
		{
			if (DotContainer != null && DotXml != null)
			{
				DotListBinding = new ListBinding() { Container = DotContainer, XmlPath = DotXml };
			}

			if (Container != null && Xml != null)
			{
				ListBinding = new ListBinding(OfferListTag) { Container = Container, XmlPath = Xml };
				ListBinding.OnChange = (sender, value, old) =>
				{
					var count = (value as List<OfferListModel>).Count + StaticOffers;
					ItemCount.Value = count;
					if (DotListBinding != null)
						DotListBinding.Value = Enumerable.Range(0, count).ToList();
					OfferListRefreshed?.Invoke(this);
					return true;
				};

				ListBinding.Value = _offerList;
				var count = _offerList.Count + StaticOffers;
				ItemCount.Value = count;
				if (DotListBinding!=null)
					DotListBinding.Value = Enumerable.Range(0, count).ToList();
			}

			await Refresh();

			// Caches fetched offer XML by offer id for all instances; created on first use.
			_offers ??= new();
			PrepareOffers();
		}

		public void RefreshNonOffers()
		{
			ListBinding.Value = _offerList;

		}

		private OfferListModel GetOfferById(int offerId)
		{
			for (int i = 0; i < _offerList.Count; i++)
			{
				var item = _offerList[i];
				if (item.Id == offerId)
				{
					return item;
				}
			}
			return null;
		}

		private void PrepareOffers()
		{
			if (!ShowOffers)
				return;

			_showQueue = new();
			// After a refetch, only offers flagged AutoShow are queued. Otherwise an offer whose
			// Interval is not -1 is queued once LastShow + Interval is no later than now: LastShow
			// 10,000 with Interval 5,000 is due from RealTime 15,000. Queuing resets LastShow.
			for (int i = 0; i < _offerList.Count; i++)
			{
				var item = _offerList[i];
				if (_autoShow)
				{
					if (item.AutoShow)
					{
						item.LastShow = Platform.RealTime;
						_showQueue.Add(item.Id);
					}
				}
				else
				{
					// For non persistent offers
					if (item.Interval != -1 && (item.LastShow + item.Interval - Platform.RealTime) <= 0)
					{
						item.LastShow = Platform.RealTime;
						_showQueue.Add(item.Id);
					}
				}
			}
			_autoShow = false;
			if (_showQueue.Count > 0)
			{
				ShowNextOffer();
			}
			else
			{
				OnFinish?.Invoke(this);
			}
		}
		public void ShowNextOffer()
		{
			if (_showQueue.Count > 0)
			{
				// Shows the first queued id and removes it; the next offer needs another call.
				var offerId = _showQueue[0];
				ShowOffer(offerId, true);
				_showQueue.Remove(offerId);
			}
			else
			{
				OnFinish?.Invoke(this);
			}
		}

		private void XmlLoadError()
		{
			OnFinish?.Invoke(this);
			OnError?.Invoke(this);
			_showQueue = new List<int>();
		}

		public async void ShowOffer(int offerId, bool isAuto = false, string source = "AutoShow")
		{
			for (int i = 0; i < _offers.Count; i++)
			{
				var item = _offers[i];
				// A cached entry is used only when its XML is not the -1 error body; otherwise the
				// offer is fetched again and another entry is appended.
				if (offerId == item.OfferId && item.XML.ToInt() != -1)
				{
					CheckXML(item.XML, offerId, isAuto, source);
					return;
				}
			}

			OnLoading?.Invoke(this);
			// OnLoading and OnLoaded fire just before and after the network request.
			var response = await Api.ShowOffer(offerId);
			OnLoaded?.Invoke(this);
			_offers.Add(new OfferXMLModel() { OfferId = offerId, XML = response });
			CheckXML(response, offerId, isAuto, source);
		}

		private void CheckXML(string response, int offerId, bool isAuto = false, string source = "AutoShow")
		{
			// A body that parses to -1 is the error signal: the queue is dropped and the failure
			// is reported under the Fail show type.
			if (response.ToInt() == -1)
			{
				XmlLoadError();
				SendAnalytics(offerId, (int)OfferShowType.Fail);
				return;
			}
			try
			{
				var offerSprite = XmlLoader.loadFromString(response);
				if (offerSprite == null)
				{
					XmlLoadError();
					SendAnalytics(offerId, (int)OfferShowType.Fail);
					return;
				}
				// CalculatedTime is in milliseconds and the countdown in whole seconds, so 90,500
				// becomes 90.
				var timer = offerSprite.GetChildByNameRecursive<TimerSprite>("OFFERTIMER");
				if (timer != null && GetOfferById(offerId) != null)
				{
					timer.CountDown = (int)(GetOfferById(offerId).CalculatedTime / 1000);
				}
				var priceObjs = offerSprite.GetChildByTagRecursive("PRICE");
				var offerInfo = GetOfferById(offerId);
				var count = priceObjs.Count;
				// Every PRICE-tagged label gets the store's local price; without one, the XML's
				// own text stays.
				if (count > 0 && offerInfo != null && !String.IsNullOrEmpty(offerInfo.LocalPrice))
				{
					for (int i = 0; i < count; i++)
					{
						(priceObjs[i] as Label).Text = offerInfo.LocalPrice;
					}
				}

				// If this module was disposed while the XML loaded, the offer is dropped and the
				// queue cleared.
				if (IsDisposed)
				{
					OnFinish?.Invoke(this);
					_showQueue = new List<int>();
					return;
				}

				var buyModule = offerSprite.GetChildByNameRecursive<BuyModule>("BUY");
				if (buyModule != null)
				{
					// Hands the opening source to the buy button inside the offer.
					buyModule._source = source;
				}

				// Added to the current scene rather than under this module.
				Scene2D.currentScene.AddChild(offerSprite);
				SendAnalytics(offerId, isAuto ? (int)OfferShowType.AutoShow : (int)OfferShowType.LobbyClick);

			}
			catch (Exception ex)
			{
				XmlLoadError();
				SendAnalytics(offerId, (int)OfferShowType.Fail);
				Analytics.Singleton.LogError(ex);
			}
		}

		public static async Task<bool> Refresh(bool forced = false)
		{
			// Refreshes when more than 30 minutes have passed, when no refresh has happened yet,
			// or when forced; otherwise it returns true without fetching.
			if (Platform.RealTime - LastRefreshTime > _refreshFrequency || LastRefreshTime == 0 || forced)
			{
				// Stamped before the await, so calls made while the fetch is running do not start
				// a second fetch.
				LastRefreshTime = Platform.RealTime;
				_autoShow = true;
				var list = await Api.OfferList();
				for (int i = list.Count - 1; i >= 0 ; i--)
				{
					var offer = list[i];
					// LastShow starts at now, so interval offers first become due one interval
					// after the refresh. The timer end is the actual timer plus Rem.
					offer.LastShow = Platform.RealTime;

					offer.currentTimerStartedAt = Platform.GetActualTimer();
					offer.currentTimerEndsAt = offer.currentTimerStartedAt + offer.Rem;
				}
				list = await UpdateProductInfoAsync(list);
				_offerList = list;
				Binding.DispatchByTag(OfferListTag, _offerList);
			}
			return true;
		}

		private static async Task<List<OfferListModel>> UpdateProductInfoAsync(List<OfferListModel> list)
		{
			// Billing failures are swallowed and the list is returned without local prices.
			try
			{
				var response = await Billing.GetProducts(list.Select(p => p.ExternalRefCode).ToArray());
				if (response.Success)
				{
					foreach (var prod in list)
					{
						var data = response.Products.FirstOrDefault(p => p.ProductId == prod.ExternalRefCode);
						if (data != null)
						{
							// Micros are millionths: 4,990,000 micros in USD give "4.99USD" and a
							// Price of 4.99.
							prod.LocalPrice = Math.Round(data.MicrosPrice / 1000000.0, 2).ToString() + data.CurrencyCode;
							prod.Price = (float)Math.Round(data.MicrosPrice / 1000000.0, 2);
							prod.Currency = data.CurrencyCode;
						}
					}
				}
			}
			catch (Exception) { }
			return list;
		}

		void SendAnalytics(int offerId, int showType)
		{
			var type = (OfferShowType)showType;
			// Offer id 0 is tracked under its own event name, and every other id shares one name.
			Analytics.Singleton.TrackOffer(offerId == 0 ? "offer_NonPayer" : "offer_Other", type.ToString());
		}
	}
}
