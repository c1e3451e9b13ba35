using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Android.OS;
using calrario;
using Calrario.Module;
using calrario.model;
using Com.Android.Vending.Billing;
using gin.ui;
using GinRummyExtra.Example;
using StandIn;
using velleza;
using Xunit;
using static GinRummyExtra.Tests.App;

namespace GinRummyExtra.Tests
{
	// Each job logs in, works the shop or an offer in the lobby, and logs out; the billing stand-in is left unpaid.
	[Collection("app")]
	public class ShopTests
	{
		static void Tap(Sprite2D b) => App.Tap(() => b);

		// from the test, unlike App.Named
		static Sprite2D Named(string name) => Host.OnGame(() => Stage2D.I.GetChildByNameRecursive(name));

		// on the game thread: the shop's product rows
		static List<Label> Rows()
		{
			var rows = new List<Label>();
			for (var row = ((BuyModule)Stage2D.I.GetChildByNameRecursive("Shop"))?.Container.FirstChild; row != null; row = row.Next) rows.Add((Label)row);
			return rows;
		}

		static List<Label> OpenShop()
		{
			Tap(Named("ShopButton"));
			Assert.True(Host.WaitFor(() => Rows().Count > 0), "no products");
			return Host.OnGame(Rows);
		}

		static void CloseShop()
		{
			Tap(Named("ShopCloseButton"));
			Assert.True(Host.WaitFor(() => Stage2D.I.GetChildByNameRecursive("Shop") == null), "the shop did not close");
		}

		// the billing stand-in's price of a SKU, as Play lists it
		static (long Micros, string Currency) PlayPrice(string sku)
		{
			var skus = new Bundle();
			skus.PutStringArrayList("ITEM_ID_LIST", new List<string> { sku });
			var details = JsonDocument.Parse(new IInAppBillingServiceStub().GetSkuDetails(3, "", "inapp", skus).GetStringArrayList("DETAILS_LIST")[0]).RootElement;
			return (details.GetProperty("price_amount_micros").GetInt64(), details.GetProperty("price_currency_code").GetString());
		}

		// the test's own call that makes Play hold a purchase of the SKU
		static void Pay(string sku)
		{
			string data = JsonSerializer.Serialize(new { orderId = "GPA." + Guid.NewGuid(), productId = sku, purchaseState = 0, purchaseToken = Guid.NewGuid().ToString("N"), developerPayload = "wellevex" });
			lock (IInAppBillingServiceStub.Bought) IInAppBillingServiceStub.Bought.Add((sku, data, IInAppBillingServiceStub.Sign(data)));
		}

		static void Unpay()
		{
			lock (IInAppBillingServiceStub.Bought) IInAppBillingServiceStub.Bought.Clear();
		}

		static bool Owned()
		{
			lock (IInAppBillingServiceStub.Bought) return IInAppBillingServiceStub.Bought.Count > 0;
		}

		// the player update shows the credited coins through Coins, which goes when done
		static void CoinsShow(long chips)
		{
			string amount = "+" + Host.OnGame(() => velleza.util.Format.moneyFormat(chips));
			Assert.True(Host.WaitFor(() => Stage2D.I.GetChild<Coins>() != null && ((Label)Stage2D.I.GetChildByNameRecursive("CoinsAmount")).Text == amount), "no coins update");
			Assert.True(Host.WaitFor(() => Stage2D.I.GetChild<Coins>() == null), "the coins update stayed");
		}

		[Fact]
		public void TheShopListsTheProductsWithTheBillingStandInsLocalPrices()
		{
			App.LoginAsGuest();
			var rows = OpenShop();
			var products = OnServer(() => App.Server.Products.ToList());
			Assert.Equal(products.Count, rows.Count);
			for (int i = 0; i < rows.Count; i++)
			{
				var (micros, currency) = PlayPrice(products[i].Sku);
				Assert.Equal(Host.OnGame(() => velleza.util.Format.numberFormat(products[i].Chips)) + " coins  " + micros / 1000000f + " " + currency + "  Buy", Host.OnGame(() => rows[i].Text));
			}
			CloseShop();
			App.Logout();
		}

		[Fact]
		public void APurchaseEndsCancelledAndIsReportedCancelled()
		{
			long id = App.LoginAsGuest();
			long money = OnServer(() => App.Server.Players[id].Money);
			int before = OnServer(() => App.Server.Transactions.Count);
			Tap(OpenShop()[0]);
			Assert.True(Host.WaitFor(() => OnServer(() => App.Server.Transactions.Values.Any(t => t.Id > before && t.Player.Id == id && t.State == "cancelled"))), "not reported cancelled");
			var transaction = OnServer(() => App.Server.Transactions.Values.Single(t => t.Id > before));
			Assert.Equal(OnServer(() => App.Server.Products[0].Sku), transaction.Sku);
			Assert.Equal(money, OnServer(() => App.Server.Players[id].Money));
			Assert.Equal(money, Host.OnGame(() => GlobalModel.myMoney));
			CloseShop();
			App.Logout();
		}

		[Fact]
		public void APaidPurchaseCompletesAndTheCreditedCoinsShowThroughCoins()
		{
			long id = App.LoginAsGuest();
			try
			{
				var product = OnServer(() => App.Server.Products[1]);
				long money = OnServer(() => App.Server.Players[id].Money);
				var row = OpenShop()[1];
				Pay(product.Sku);
				Tap(row);
				Assert.True(Host.WaitFor(() => OnServer(() => App.Server.Transactions.Values.Any(t => t.Player.Id == id && t.Sku == product.Sku && t.State == "completed"))), "not completed");
				Assert.Equal(money + product.Chips, OnServer(() => App.Server.Players[id].Money));
				CoinsShow(product.Chips);
				Assert.Equal(money + product.Chips, Host.OnGame(() => GlobalModel.myMoney));
				Assert.True(Host.WaitFor(() => !Owned()), "not consumed");
				CloseShop();
			}
			finally
			{
				Unpay();
			}
			App.Logout();
		}

		[Fact]
		public void APendingPurchaseFoundAtStartIsCompleted()
		{
			var product = OnServer(() => App.Server.Products[0]);
			Pay(product.Sku);
			try
			{
				// as a new start of the app finds it: BuyModule has not yet looked for pending purchases
				typeof(BuyModule).GetField("_initalized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
				string device = Host.OnGame(() => Key.Value);
				long money = OnServer(() => App.Server.Players.Values.SingleOrDefault(p => p.DeviceKey == device)?.Money ?? App.Server.StartMoney);
				long id = App.LoginAsGuest();
				Assert.True(Host.WaitFor(() => !Owned()), "not consumed");
				Assert.Equal(money + product.Chips, OnServer(() => App.Server.Players[id].Money));
				CoinsShow(product.Chips);
			}
			finally
			{
				Unpay();
			}
			App.Logout();
		}

		[Fact]
		public void AStaleTransactionStoredAtStartIsClosedOnceAndThenForgotten()
		{
			long id = App.LoginAsGuest();
			string sku = OnServer(() => App.Server.Products[0].Sku);
			long money = OnServer(() => App.Server.Players[id].Money);
			// a purchase left unfinished: the server started it, the app kept its id
			long stale = OnServer(() => ((Dynamic)App.Server.Actions["payment/androidstartpay"](App.Server.Players[id], new Dynamic { { "product", sku } })).ToLong("transactionid"));
			Host.OnGame(() => BuyModule.SaveTransactionId(sku, stale));
			App.Logout();
			int sent = 0;
			App.Server.Log = line => { if (line.Contains("/api/payment/androidendpay")) System.Threading.Interlocked.Increment(ref sent); };
			try
			{
				// two new starts of the app: BuyModule has not yet looked for pending purchases
				var initialized = typeof(BuyModule).GetField("_initalized", BindingFlags.NonPublic | BindingFlags.Static);
				initialized.SetValue(null, false);
				App.LoginAsGuest();
				Assert.True(Host.WaitFor(() => BuyModule.LoadTransactionId(sku) == 0), "the stale id stayed");
				Assert.Equal((1, "cancelled", money), OnServer(() => (sent, App.Server.Transactions[stale].State, App.Server.Players[id].Money)));
				App.Logout();
				initialized.SetValue(null, false);
				App.LoginAsGuest();
				Assert.False(Host.WaitFor(() => sent > 1, 2000), "sent again");
			}
			finally
			{
				App.Server.Log = null;
			}
			App.Logout();
		}

		[Fact]
		public void OffersAutoShowAtTheirIntervalAndOpenWithTheirPrice()
		{
			var later = new Offer { Id = 2, Interval = 4000, Product = new Product { Id = 102, Sku = "offer_later", Chips = 50000, Price = 1.99 } };
			lock (App.Server.Sync) App.Server.Offers.Add(later);
			try
			{
				App.LoginAsGuest();
				var loggedIn = DateTime.UtcNow;
				Assert.True(Host.WaitFor(() => Scene2D.currentScene.GetChildByNameRecursive("PRICE") != null), "no offer");
				var (micros, currency) = PlayPrice(OnServer(() => App.Server.Offers[0].Product.Sku));
				Assert.Equal((micros / 1000000D) + currency, Host.OnGame(() => ((Label)Scene2D.currentScene.GetChildByNameRecursive("PRICE")).Text));
				Assert.Contains("\"" + OnServer(() => App.Server.Offers[0].Product.Chips) + " coins\"", Host.Screen());
				Tap(Named("OfferCloseButton"));
				Assert.True(Host.WaitFor(() => Scene2D.currentScene.GetChildByNameRecursive("Offer") == null), "the offer did not close");

				// back in the lobby before and after its interval, as from a table
				Host.OnGame(() => Scene2D.GotoByLayout("layout/lobby.scene.xml"));
				Assert.False(Host.WaitFor(() => Scene2D.currentScene.GetChildByNameRecursive("Offer") != null, 500), "shown before its interval");
				System.Threading.Thread.Sleep(Math.Max(0, 4500 - (int)(DateTime.UtcNow - loggedIn).TotalMilliseconds));
				Host.OnGame(() => Scene2D.GotoByLayout("layout/lobby.scene.xml"));
				Assert.True(Host.WaitFor(() => Scene2D.currentScene.GetChildByNameRecursive("Offer") != null), "not shown at its interval");
				Assert.Contains("\"" + later.Product.Chips + " coins\"", Host.Screen());
			}
			finally
			{
				lock (App.Server.Sync) App.Server.Offers.Remove(later);
			}
			App.Logout();
		}
	}
}
