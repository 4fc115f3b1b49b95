using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AlveNor;
using Android.Gms.Wallet;
using Card.IO;
using Common.Mobile.Application;
using SylaFen.Abstractions;
using SylaFen.Models.AAAA.Location;
using SylaFen.Models.AAAA.Order;
using Xamarin.Forms;
using Xunit;
using Scanned = SylaFen.Models.AAAA.Payment.ModelScannedCard;

namespace Tests
{
    public class PaymentTests
    {
        // Taps Google Pay; the wallet sent, or null if none within wait ms.
        static DigitalWallet Pay(string gateway, int wait)
        {
            DigitalWallet sent = null;
            var got = new ManualResetEventSlim();
            var me = new object();
            MessagingCenter.Subscribe<object, DigitalWallet>(me, "CONFIRME_GOOGLEPAY", (s, dw) => { sent = dw; got.Set(); });
            try
            {
                Assert.NotNull(App.Main);
                GooglePayActivity.Amount = "12.50";
                GooglePayActivity.LocationConfig = new DigitalWalletProfile { Settings = new DigitalWalletSettings { Gateway = gateway, GatewayMerchantId = "m-42" } };
                MessagingCenter.Send<object, string>(new object(), "TOUCH_GOOGLEPAY", "https://pay");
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
            PaymentSheet.Card = new CardInfo("VISA", "1234");
            try
            {
                var dw = Pay("stripe", 5000);
                var r = PaymentSheet.LastRequest;
                Assert.Equal(("12.50", "USD"), (r.Transaction.TotalPrice, r.Transaction.CurrencyCode));
                Assert.Equal(("stripe", "m-42"), (r.Tokenization.Parameters["gateway"], r.Tokenization.Parameters["gatewayMerchantId"]));
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 1000 }, r.CardNetworks.OrderBy(n => n));
                Assert.Equal(("GoogleNative", "VISA", "1234"), (dw.DigitalWalletType, dw.CardNetwork, dw.Last4));
                Assert.Contains("\"gatewayMerchantId\":\"m-42\",\"totalPrice\":\"12.50\"", dw.Token);
            }
            finally
            {
                PaymentSheet.Card = null;
            }
        }

        [Fact]
        public void GooglePayUnpaidSendsNothingAndARefusedRequestToastsItsStatus()
        {
            var before = PaymentSheet.LastRequest;
            Assert.Null(Pay("stripe", 600));
            Assert.NotSame(before, PaymentSheet.LastRequest);

            PaymentSheet.Card = new CardInfo("VISA", "1234");
            lock (Android.Device.Toasts)
                Android.Device.Toasts.Clear();
            try
            {
                Assert.Null(Pay("", 600));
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
            EventHandler onCard = (s, e) => raised.Add(((EventArgsCardScanned)e).ScannedCard), onCancel = (s, e) => raised.Add("canceled");
            scanner.CardScanned += onCard;
            scanner.Canceled += onCancel;
            CardIOActivity.CardHeldToCamera = card;
            try
            {
                scanner.StartCardScan();
                return raised;
            }
            finally
            {
                CardIOActivity.CardHeldToCamera = null;
                scanner.CardScanned -= onCard;
                scanner.Canceled -= onCancel;
            }
        }

        static CreditCard Card(CardType type) =>
            new CreditCard { CardholderName = "Ann Lee", CardNumber = "4111111111111111", PostalCode = "94016", ExpiryMonth = 7, ExpiryYear = 2031, CardType = type };

        [Fact]
        public void CardScanRaisesCardScannedWithTheCard()
        {
            var card = (Scanned)Assert.Single(Scan(Card(CardType.Visa)));
            Assert.Equal(("Ann Lee", "4111111111111111", "94016", 7, 2031, "Visa"),
                (card.CardHolderName, card.CardNumber, card.ZipCode, card.ExpirationMonth, card.ExpirationYear, card.CardType + ""));
        }

        [Fact]
        public void ScansInARowRaiseOneEventEachWithTheTypeMappedAndNoCardCancels()
        {
            var types = new[] { CardType.Amex, CardType.Visa, CardType.Mastercard, CardType.Discover, CardType.Jcb, CardType.Unrecognized, CardType.Ambiguous };
            var mapped = types.Select(t => ((Scanned)Assert.Single(Scan(Card(t)))).CardType);
            Assert.Equal("AmericanExpress Visa Mastercard Discover None None None", string.Join(" ", mapped));
            Assert.Equal("canceled", Assert.Single(Scan(null)));
            Assert.Equal("canceled", Assert.Single(Scan(null)));
            Assert.Single(Scan(Card(CardType.Visa)));
        }
    }
}
