/*
 * Shows in-game offers and a pager of dots for the offer list. Refresh fetches the offer list from
 * the server when the refresh period has passed, when forced, or on the first call, adds local
 * store prices, and stores the list in static state shared by all instances. Init binds the list
 * and dots, refreshes, and then PrepareOffers queues the offers that are due. ShowNextOffer takes
 * queued ids one at a time, and ShowOffer gets each offer's XML from a cache or the server before
 * CheckXML places it on the scene and records analytics.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using velleza;
using velleza.binding;
using calrario.model;
using calrario;
using calrario.net;
using Calrario.model;
using Microsoft.AppCenter.Crashes;
using Mathf = velleza.Mathf;

namespace Calrario.Module
{
    public class OfferModule : UISprite, IBindingContext
    {
        public Sprite2D Container;
        public Sprite2D DotContainer;
        public Action<Sprite2D> OnError;
        public Action<Sprite2D> OnFinish;
        public Action<Sprite2D> OnTick;
        public Action<Sprite2D> OfferListRefreshed;

        /// <summary>
        /// Offers plus the children already in Container, e.g. 3 offers and 2 existing children
        /// give 5.
        /// </summary>
        public static Binding ItemCount = new Binding(0);
        public static ListBinding DotListBinding;
        public static ListBinding ListBinding;

        private const string OfferListTag = "OfferList";
        /// <summary>
        /// Compared against the time since LastRefreshTime, in the same units as Platform.RealTime.
        /// </summary>
        private static long _refreshFrequency = 1800000; //30 Mins
        /// <summary>
        /// Children found in Container before any offers are bound; counted in Init and added to
        /// every item total.
        /// </summary>
        private static int _nonOfferChildCount;
        /// <summary>
        /// Offer XML replies cached by offer id, shared across instances; created in Init after the
        /// first Refresh.
        /// </summary>
        private static System.Collections.Generic.List<OfferXMLModel> _offers;

        public int Index { get; set; }
        public string DotXml { get; set; }
        public static long LastRefreshTime { get; set; }
        public string Xml { get; set; }
        
        public override async void Init() {
            if (Container != null && Xml != null)
            {
                // Counted before the list binding is created, so only children already present are
                // included.
                _nonOfferChildCount = GetNonOfferChildCount();
                ListBinding = new ListBinding
                {
                    Container = Container,
                    XmlPath = Xml
                };
            }
            
            if (DotContainer != null && DotXml != null)
            {
                DotListBinding = new ListBinding (OfferListTag)
                {
                    Container = DotContainer,
                    XmlPath = DotXml,
                };
            }


            if (ListBinding != null)
            {
                ListBinding.OnChange = (sender, value, old) =>
                {
                    OfferListRefreshed?.Invoke(this);

                    // One zero per item, offers plus existing children, is sent through the tag to
                    // the dot list.
                    int totalItems = (value as System.Collections.Generic.List<OfferListModel>).Count + _nonOfferChildCount;
                    Binding.DispatchByTag(OfferListTag, Enumerable.Repeat(0, totalItems).ToList());

                    return true;
                };
                // Binds the list already cached statically, so a new instance shows the last
                // fetched offers before Refresh finishes.
                ListBinding.Value = _offerList;
                ItemCount.Value = _offerList.Count + _nonOfferChildCount;

                if (DotListBinding != null)
                {
                    DotListBinding.Value = Enumerable.Range(0, _offerList.Count + _nonOfferChildCount).ToList();
                }
            }
            
            // Refresh may leave the list untouched if the period has not passed; in both cases
            // PrepareOffers runs on the current list.
            await Refresh();

            
            
            if (_offers == null)
                _offers = new System.Collections.Generic.List<OfferXMLModel>();

            PrepareOffers();
        }

        private int GetNonOfferChildCount()
        {
            // Counts every direct child by walking the sibling chain.
            Sprite2D tmpChild = Container.FirstChild;
            int count = 0;
            while (tmpChild != null)
            {
                count++;
                tmpChild = tmpChild.Next;                
            }

            return count;
        }

        private OfferListModel GetOfferById(int offerId)
        {
            for (var i = 0; i < _offerList.Count; i++)
            {
                var offer = _offerList[i];
                if (offer.Id == offerId)
                    return offer;
            }

            return null;
        }

        /// <summary>
        /// Set by Refresh after each real fetch and cleared by PrepareOffers, so only the first
        /// preparation after a fetch queues the AutoShow offers.
        /// </summary>
        private static bool _autoShow;

        private System.Collections.Generic.List<int> _showQueue = new System.Collections.Generic.List<int>();
        
        /// <summary>
        /// Static, so every instance reads the same list; Refresh swaps in a new list instead of
        /// editing this one.
        /// </summary>
        private static System.Collections.Generic.List<OfferListModel> _offerList = new System.Collections.Generic.List<OfferListModel>();

        private void PrepareOffers()
        {
            // Each call starts a fresh queue, discarding offers not yet shown.
            _showQueue = new System.Collections.Generic.List<int>();
            for (var i = 0; i < _offerList.Count; i++)
            {
                var offer = _offerList[i];
                // Right after a fetch, only AutoShow offers are queued, and interval timing is
                // ignored for that pass.
                if (_autoShow)
                {
                    if (offer.AutoShow)
                    {
                        offer.LastShow = Platform.RealTime;
                        _showQueue.Add(offer.Id);
                    }
                }
                else if (offer.Interval != -1 && offer.LastShow + offer.Interval - Platform.RealTime <= 0)
                {
                    // Reached when Interval is not -1 and LastShow plus Interval is not in the
                    // future, e.g. LastShow 1000, Interval 500 and now 1600 gives -100, so the
                    // offer is due; LastShow then restarts its interval.
                    offer.LastShow = Platform.RealTime;
                    _showQueue.Add(offer.Id);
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

        public void ShowNextOffer() {
            if (_showQueue.Count > 0) {
                var id = _showQueue[0];
                ShowOffer(id, true);
                // The id is removed after ShowOffer returns or reaches its first await, so a
                // server request still pending does not keep it in the queue.
                _showQueue.Remove(id);
            }
            else {
                OnFinish?.Invoke(this);
            }
        }

        private void XmlLoadError()
        {
            // Also clears the queue, so the remaining queued offers are not shown after a failure.
            OnFinish?.Invoke(this);
            OnError?.Invoke(this);
            _showQueue = new System.Collections.Generic.List<int>();
        }

        public async void ShowOffer(int offerId, bool isAuto = false)
        {
            for (var i = 0; i < _offers.Count; i++)
            {
                var offer = _offers[i];
                // A cached reply of -1 is not reused; the offer is requested from the server
                // again.
                if (offerId == offer.OfferId && offer.XML.ToInt() != -1)
                {
                    CheckXML(offer.XML, offerId, isAuto);
                    return;
                }
            }
            string response = await Api.ShowOffer(offerId);

            // Every server reply is cached, including -1, which the check above skips on later
            // calls.
            _offers.Add(new OfferXMLModel
            {
                OfferId = offerId,
                XML = response
            });
            CheckXML(response, offerId, isAuto);
        }

        private void CheckXML(string response, int offerId, bool isAuto = false)
        {
            // A reply that parses to -1 counts as a load failure and is reported with show type 0.
            if (response.ToInt() == -1)
            {
                XmlLoadError();
                SendAnalytics(offerId, 0);
                return;
            }

            try
            {
                Sprite2D result = XmlLoader.loadFromString(response);
                if (result == null)
                {
                    XmlLoadError();
                    SendAnalytics(offerId, 0);
                    return;
                }

                var priceLabel = result.GetChildByNameRecursive<Label>("PRICE");

                OfferListModel offerModel = GetOfferById(offerId);
                if (priceLabel != null && offerModel != null)
                {
                    // The label is overwritten only when Refresh found a local store price.
                    if (!string.IsNullOrEmpty(offerModel.LocalPrice))
                    {
                        priceLabel.Text = offerModel.LocalPrice;
                    }
                }

                // If the module was disposed while the XML loaded, the offer is not shown and the
                // queue is dropped.
                if (IsDisposed)
                {
                    OnFinish?.Invoke(this);
                    _showQueue = new System.Collections.Generic.List<int>();
                    return;
                }

                Scene2D.currentScene.AddChild(result);
                // Show type 1 for queued automatic shows and 2 for direct calls.
                SendAnalytics(offerId, isAuto ? 1 : 2);
            }
            catch (Exception e)
            {
                XmlLoadError();
                SendAnalytics(offerId, 0);
                Crashes.TrackError(e);
            }
        }
        
        public static async Task<bool> Refresh(bool forced = false) {
            var elapsed = Platform.RealTime - LastRefreshTime;
            // Fetches when the period has passed, on the first call with LastRefreshTime 0, or
            // when forced; otherwise it returns true without changes.
            if (elapsed > _refreshFrequency || (LastRefreshTime == 0 || forced)) {
                // Set before the await, so the next PrepareOffers after this fetch queues the
                // AutoShow offers.
                _autoShow = true;

                var list = await Api.OfferList();
                for (var i = list.Count - 1; i >= 0; i--)
                {
                    var offer = list[i];
                    // Fresh offers start their interval from now, so interval-based showing waits
                    // a full interval after each fetch.
                    offer.LastShow = Platform.RealTime;
                }
                
                list = await UpdateProductInfoAsync(list);
                
                LastRefreshTime = Platform.RealTime;

                _offerList = list;
                if (ListBinding != null)
                {
                    ListBinding.Value = _offerList;
                    ItemCount.Value = _offerList.Count + _nonOfferChildCount;
                }
            }

            return true;
        }

        private static async Task<System.Collections.Generic.List<OfferListModel>> UpdateProductInfoAsync(System.Collections.Generic.List<OfferListModel> list)
        {
            try
            {
                // Looks up all store products in one call, keyed by ExternalRefCode.
                var response = await Billing.GetProducts(list.Select(p => p.ExternalRefCode).ToArray());
                if (response.Success)
                {
                    foreach (var prod in list)
                    {
                        var product = response.Products.FirstOrDefault(p => p.ProductId == prod.ExternalRefCode);

                        // The price is micros divided by a million, rounded to two decimals, with
                        // the currency code appended, e.g. 1990000 and USD give "1.99USD".
                        if (product != null)
                            prod.LocalPrice = (System.Math.Round(product.MicrosPrice / 1000000D, 2)) + product.CurrencyCode;
                    }
                }
            }
            catch (Exception) { }

            // Any billing failure is swallowed, and the list comes back without local prices.
            return list;
        }

        private void SendAnalytics(int offerId, int showType)
        {
            // The int is cast directly to OfferShowType; 0 is used for failures, and 1 or 2 for
            // shown offers.
            OfferShowType type = (OfferShowType)showType;
            // Offer id 0 gets its own event name; every other id shares one.
            Analytics.Singleton.TrackOffer(offerId == 0 ? "offer_NonPayer" : "offer_Other", type.ToString());
        }
    }
}
