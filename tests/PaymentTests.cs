/*
 * Tests Google Pay and card scanning. Pay sets the shared order, renders a HybridWebView and
 * points it at the Google Pay URL. The fake PaymentSheet records the request in LastRequest and
 * pays with whatever Card holds, or pays nothing when Card is null. The wallet is then caught from
 * the CONFIRME_GOOGLEPAY message. Scan holds a CreditCard to the fake card.io camera and collects
 * the scanner's events. Subscriptions reads the messaging center's private table, so a test can
 * show that scans leave no subscriptions behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Gms.Wallet;
using Card.IO;
using Common.Mobile.Application;
using SylaFen.Abstractions;
using SylaFen.Controls;
using SylaFen.Models;
using SylaFen.Models.AAAA.Location;
using SylaFen.Models.AAAA.Order;
using SylaFen.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Scanned = SylaFen.Models.AAAA.Payment.ModelScannedCard;

namespace Tests
{
    public class PaymentTests
    {
        // The shared app's current order.
        internal static void Order(decimal total, string gateway) =>
            App.Resolve<IStorageService>().OrderData = new ModelOrderData { Total = total, CurrentMerchantLocation = new ModelMerchantLocation
            { DigitalWalletProfile = new DigitalWalletProfile { Settings = new DigitalWalletSettings { Gateway = gateway, GatewayMerchantId = "acct_9KQ2" } } } };

        // Taps Google Pay on the web page for an order; the wallet sent, or null if none within wait ms.
        static DigitalWallet Pay(decimal total, string gateway, int wait)
        {
            // A private subscriber object lets the finally block remove only this call's
            // subscription.
            DigitalWallet sent = null;
            var got = new ManualResetEventSlim();
            var me = new object();
            MessagingCenter.Subscribe<object, DigitalWallet>(me, "CONFIRME_GOOGLEPAY", (s, dw) => { sent = dw; got.Set(); });
            try
            {
                Order(total, gateway);
                var page = new HybridWebView();
                // The page needs a renderer, because the renderer is what reacts to the page's
                // Source changing.
                Platform.CreateRendererWithContext(page, App.Main);
                // The returnUrl parameter matters: the plain pay URL without it sends no Google
                // Pay message.
                page.Source = "https://pay.google.com/gp/p/ui/pay?ng=true&returnUrl=r";
                // The wait ends after wait milliseconds if nothing is sent; sent then stays null.
                got.Wait(wait);
                return sent;
            }
            finally
            {
                MessagingCenter.Unsubscribe<object, DigitalWallet>(me, "CONFIRME_GOOGLEPAY");
            }
        }

        [Fact]
        public void GooglePayPaidSendsTheWalletBuiltFromThePaymentData()
        {
            // A card on the fake sheet makes the payment succeed with that network and those last
            // four digits.
            PaymentSheet.Card = new CardInfo("VISA", "1234");
            try
            {
                var dw = Pay(23.75m, "stripe", 5000);
                var r = PaymentSheet.LastRequest;
                // The total is sent with two decimals in USD; 8.4 becomes 8.40, as the last check
                // shows.
                Assert.Equal(("23.75", "USD"), (r.Transaction.TotalPrice, r.Transaction.CurrencyCode));
                // The networks are sorted, so only the set of networks is compared, not their
                // order.
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 1000 }, r.CardNetworks.OrderBy(n => n));
                Assert.Equal(("GoogleNative", "VISA", "1234"), (dw.DigitalWalletType, dw.CardNetwork, dw.Last4));
                // The token is JSON that begins with the order's gateway settings and then the
                // total.
                Assert.StartsWith("{\"gateway\":\"stripe\",\"gatewayMerchantId\":\"acct_9KQ2\",\"totalPrice\":\"23.75\"", dw.Token);
                Assert.Contains("\"totalPrice\":\"8.40\"", Pay(8.4m, "stripe", 5000).Token);
            }
            finally
            {
                PaymentSheet.Card = null;
            }
        }

        [Fact]
        public void GooglePayUnpaidSendsNothingAndARefusedRequestToastsItsStatus()
        {
            // With no card nothing is sent, but a new request must still have reached the sheet.
            var before = PaymentSheet.LastRequest;
            Assert.Null(Pay(1m, "stripe", 600));
            Assert.NotSame(before, PaymentSheet.LastRequest);

            PaymentSheet.Card = new CardInfo("VISA", "1234");
            lock (Android.Device.Toasts)
                Android.Device.Toasts.Clear();
            try
            {
                // An empty gateway makes the request be refused; the toast arrives on its own
                // time, so the test polls for up to 100 × 20 ms = 2 seconds.
                Assert.Null(Pay(1m, "", 600));
                for (var i = 0; i < 100 && Android.Device.Toasts.Count == 0; i++)
                    Thread.Sleep(20);
                Assert.Equal(new[] { "Tokenization parameters gateway and gatewayMerchantId are required." }, Android.Device.Toasts);
            }
            finally
            {
                PaymentSheet.Card = null;
                lock (Android.Device.Toasts)
                    Android.Device.Toasts.Clear();
            }
        }

        // Scans with the card held to the camera; what the scanner raised.
        static List<object> Scan(CreditCard card)
        {
            var raised = new List<object>();
            var scanner = App.Resolve<ICardScanner>();
            // The handlers cast the event args to EventArgsCardScanned and record either the card
            // or the text canceled.
            EventHandler onCard = (s, e) => raised.Add(((EventArgsCardScanned)e).ScannedCard), onCancel = (s, e) => raised.Add("canceled");
            scanner.CardScanned += onCard;
            scanner.Canceled += onCancel;
            CardIOActivity.CardHeldToCamera = card;
            try
            {
                // The list is returned right after StartCardScan, so the callers' Assert.Single
                // needs the event to have been raised by the time the call returns.
                scanner.StartCardScan();
                return raised;
            }
            finally
            {
                // The camera is emptied and the handlers are removed even if the scan throws, so a
                // later scan does not raise into an old list.
                CardIOActivity.CardHeldToCamera = null;
                scanner.CardScanned -= onCard;
                scanner.Canceled -= onCancel;
            }
        }

        // Subscriptions held by the messaging center: a scan that has ended leaves none behind.
        static int Subscriptions() => ((System.Collections.IDictionary)typeof(MessagingCenter).GetField("_subscriptions", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(MessagingCenter.Instance)).Values.Cast<System.Collections.ICollection>().Sum(l => l.Count);

        /// <summary>
        /// Only the card type changes between scans; all other fields stay fixed so they can be
        /// compared.
        /// </summary>
        static CreditCard Card(CardType type) =>
            new CreditCard { CardholderName = "Ann Lee", CardNumber = "4111111111111111", PostalCode = "94016", ExpiryMonth = 7, ExpiryYear = 2031, CardType = type };

        [Fact]
        public void CardScanRaisesCardScannedWithTheCard()
        {
            var card = (Scanned)Assert.Single(Scan(Card(CardType.Visa)));
            // PostalCode maps to ZipCode and Expiry* maps to Expiration*, and the type's name must
            // be Visa.
            Assert.Equal(("Ann Lee", "4111111111111111", "94016", 7, 2031, "Visa"),
                (card.CardHolderName, card.CardNumber, card.ZipCode, card.ExpirationMonth, card.ExpirationYear, card.CardType + ""));
        }

        [Fact]
        public void ScansInARowRaiseOneEventEachWithTheTypeMappedAndNoCardCancels()
        {
            // The app is started before counting, so that starting it inside Scan cannot change
            // the subscription count.
            Assert.NotNull(App.Main);
            var held = Subscriptions();
            var types = new[] { CardType.Amex, CardType.Visa, CardType.Mastercard, CardType.Discover, CardType.Jcb, CardType.Unrecognized, CardType.Ambiguous };
            var mapped = types.Select(t => ((Scanned)Assert.Single(Scan(Card(t)))).CardType);
            // Amex becomes AmericanExpress, and Jcb, Unrecognized and Ambiguous all become None.
            Assert.Equal("AmericanExpress Visa Mastercard Discover None None None", string.Join(" ", mapped));
            // A scan with no card raises one cancel each time, also twice in a row, and a scan
            // after that still raises exactly one card.
            Assert.Equal("canceled", Assert.Single(Scan(null)));
            Assert.Equal("canceled", Assert.Single(Scan(null)));
            Assert.Single(Scan(Card(CardType.Visa)));
            // An unchanged count shows that no scan left a subscription behind.
            Assert.Equal(held, Subscriptions());
        }
    }
}
