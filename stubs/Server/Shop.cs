// The stand-in game server (part): the shop (payment/product, androidstartpay, androidendpay) and the offers (getOfferList, offer).
using System.Collections.Generic;
using System.Linq;
using Com.Android.Vending.Billing;
using velleza;

namespace StandIn
{
    public class Product
    {
        public int Id;
        public string Sku;
        public long Chips;
        public double Price;
    }

    public class Offer
    {
        public int Id;
        public bool AutoShow;
        public long Interval = -1;
        public Product Product;
    }

    public class Transaction
    {
        public long Id;
        public Player Player;
        public string Sku;
        public string State = "started";
    }

    public partial class StandInServer
    {
        public readonly List<Product> Products = new List<Product> {
            new Product { Id = 1, Sku = "coins_10000", Chips = 10000, Price = 0.99 },
            new Product { Id = 2, Sku = "coins_60000", Chips = 60000, Price = 4.99 },
            new Product { Id = 3, Sku = "coins_150000", Chips = 150000, Price = 9.99 },
        };
        public readonly List<Offer> Offers = new List<Offer> {
            new Offer { Id = 1, AutoShow = true, Interval = 120000, Product = new Product { Id = 101, Sku = "offer_starter", Chips = 25000, Price = 0.99 } },
        };
        public readonly Dictionary<long, Transaction> Transactions = new Dictionary<long, Transaction>();
        public readonly HashSet<string> PurchaseTokens = new HashSet<string>();
        long nextTransactionId = 1;

        Product ProductBySku(string sku)
        {
            return Products.Concat(Offers.Select(o => o.Product)).FirstOrDefault(p => p.Sku == sku);
        }

        [Api("payment/product")]
        object ProductList(Player player, Dynamic args)
        {
            return Products.Select(p => new Dynamic {
                { "success", true },
                { "id", p.Id },
                { "chipamount", p.Chips },
                { "price", p.Price },
                { "externalref", p.Sku },
            }).ToList();
        }

        [Api("payment/androidstartpay")]
        object StartPay(Player player, Dynamic args)
        {
            string sku = args.ToString("product");
            if (player == null || ProductBySku(sku) == null) return Success(false);
            var transaction = new Transaction { Id = nextTransactionId++, Player = player, Sku = sku };
            Transactions[transaction.Id] = transaction;
            return new Dynamic { { "success", true }, { "transactionid", transaction.Id } };
        }

        // completed for a receipt signed as the billing stand-in signs, its coins once per purchase token; and for an error code
        // (1 cancelled, 2 stale) on this player's own unfinished transaction, which it closes with nothing credited
        [Api("payment/androidendpay")]
        object EndPay(Player player, Dynamic args)
        {
            Transaction transaction = Transactions.GetValueOrDefault(args.ToLong("transactionid"));
            if (transaction != null && (transaction.Player != player || transaction.State != "started")) transaction = null;
            var receipt = Json.parse<Dynamic>(args.ToString("receipt"));
            var data = Json.parse<Dynamic>(receipt?.ToString("data"));
            if (args.ToInt("errorcode") != 0 || data == null || IInAppBillingServiceStub.Sign(receipt.ToString("data")) != receipt.ToString("signature")
                || data.ToInt("purchaseState") != 0 || player == null)
            {
                if (transaction != null) transaction.State = "cancelled";
                return new Dynamic { { "chip", 0 }, { "verified", false }, { "completed", transaction != null && args.ToInt("errorcode") != 0 } };
            }
            Product product = ProductBySku(data.ToString("productId"));
            if (product == null) return new Dynamic { { "chip", 0 }, { "verified", true }, { "completed", false } };
            long chips = PurchaseTokens.Add(data.ToString("purchaseToken")) ? product.Chips : 0;
            if (transaction != null) transaction.State = "completed";
            if (chips > 0) Credit(player, chips, "purchase");
            return new Dynamic { { "chip", chips }, { "verified", true }, { "completed", true } };
        }

        [Api("getOfferList")]
        object OfferList(Player player, Dynamic args)
        {
            return Offers.Select(o => new Dynamic {
                { "id", o.Id },
                { "autoShow", o.AutoShow },
                { "interval", o.Interval },
                { "externalref", o.Product.Sku },
            }).ToList();
        }

        [Api("offer")]
        object OfferLayout(Player player, Dynamic args)
        {
            Offer offer = Offers.FirstOrDefault(o => o.Id == args.ToInt("id"));
            if (offer == null) return "-1";
            return "<BuyModule Name=\"Offer\" Position=\"300,700\" Depth=\"100\">" +
                "<Label Face=\"regular\" Size=\"36\" Color=\"#ffffff\" Text=\"" + offer.Product.Chips + " coins\"/>" +
                "<Label Name=\"PRICE\" Face=\"regular\" Size=\"36\" Color=\"#ffffff\" Position=\"0,50\"/>" +
                "<Label Name=\"OfferBuyButton\" Face=\"regular\" Size=\"40\" Color=\"#ffffff\" Text=\"Buy\" Position=\"0,110\"><ButtonBehaviour Click=\"{call($,'MakePurchase','" + offer.Product.Sku + "')}\"/></Label>" +
                "<Label Name=\"OfferCloseButton\" Face=\"regular\" Size=\"40\" Color=\"#ffffff\" Text=\"Close\" Position=\"200,110\"><ButtonBehaviour Click=\"{call($,'RemoveSelf');call(^OfferModule,'ShowNextOffer')}\"/></Label>" +
                "</BuyModule>";
        }
    }
}
