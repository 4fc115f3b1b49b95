/*
 * Runs a Google Pay checkout as a short-lived Android activity. OnCreate builds a payment request
 * from the static Amount and LocationConfig and hands it to the Wallet payments client, and the
 * payment sheet reports back through OnActivityResult. A successful result becomes a DigitalWallet
 * holding the gateway token and card info, which is broadcast on the Xamarin.Forms MessagingCenter
 * under "CONFIRME_GOOGLEPAY". Errors and exceptions are shown as a toast. Amount and
 * LocationConfig are shared static state, so callers must set both before starting the activity.
 */
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Gms.Wallet;
using Android.OS;
using Android.Util;
using Android.Widget;
using Android.Content.PM;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SylaFen.Models.AAAA.Location;
using SylaFen.Models.AAAA.Order;
using Xamarin.Forms;

namespace AlveNor
{

    [Activity(Label = "GooglePayActivity", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class GooglePayActivity : Android.App.Activity
    {
        public const int LOAD_PAYMENT_DATA_REQUEST_CODE = 991;
        /// <summary>
        /// OnCreate reads this once and passes it unchanged as the total price string, so "12.50"
        /// becomes a final USD total of 12.50.
        /// </summary>
        public static string Amount { get; set; }
        /// <summary>
        /// createPaymentDataRequest reads Settings from this during OnCreate, outside any try
        /// block, so a null value throws there.
        /// </summary>
        public static DigitalWalletProfile LocationConfig { get; set; }
        private void OpenGooglePay(Android.App.Activity act, string money)
        {
            // The production environment is used, so requests run against the user's real payment
            // methods rather than the Wallet test environment.
            var paymentsClient = Android.Gms.Wallet.WalletClass.GetPaymentsClient(this, new Android.Gms.Wallet.WalletClass.WalletOptions.Builder().SetEnvironment(WalletConstants.EnvironmentProduction).Build());
            var transactionInfo = Android.Gms.Wallet.TransactionInfo.NewBuilder()
            .SetTotalPriceStatus(WalletConstants.TotalPriceStatusFinal)
            .SetTotalPrice(money)
            .SetCurrencyCode("USD")
            .Build();

            var request = createPaymentDataRequest(transactionInfo);

            var task = paymentsClient.LoadPaymentData(request);
             
            // ResolveTask completes the LoadPaymentData task, showing UI when needed, and delivers
            // the outcome to act's OnActivityResult with request code 991.
            AutoResolveHelper.ResolveTask(task, act, LOAD_PAYMENT_DATA_REQUEST_CODE);
        }
        private PaymentDataRequest createPaymentDataRequest(TransactionInfo transactionInfo)
        {
            var config = LocationConfig.Settings;

            // Tokenization goes through a payment gateway whose name and merchant id come from
            // LocationConfig.Settings. The id is converted with ToString because AddParameter
            // takes string values.
            var gatewayOptions = PaymentMethodTokenizationParameters.NewBuilder()
                .SetPaymentMethodTokenizationType(PaymentMethodTokenizationType.PaymentGateway)
                .AddParameter("gateway", config.Gateway)
                 .AddParameter("gatewayMerchantId", config.GatewayMerchantId.ToString());
            return this.createPaymentDataRequest(transactionInfo, gatewayOptions.Build());
        }
        private PaymentDataRequest createPaymentDataRequest(
                      TransactionInfo transactionInfo,
                      PaymentMethodTokenizationParameters paymentMethodTokenizationParameters)
        {
            var paymentDataRequestBuilder = PaymentDataRequest.NewBuilder()
                .SetPhoneNumberRequired(false)
                .SetEmailRequired(false)
                .SetShippingAddressRequired(false)
                .SetTransactionInfo(transactionInfo);

            // Both plain card and tokenized card payment methods are accepted.
            paymentDataRequestBuilder.AddAllowedPaymentMethods(new List<Java.Lang.Integer>() {
        (Java.Lang.Integer)WalletConstants.PaymentMethodCard,
        (Java.Lang.Integer)WalletConstants.PaymentMethodTokenizedCard
                });

            var cardRequirementsBuilder = CardRequirements.NewBuilder();

            // Only the networks in this list are offered, and prepaid cards are also admitted.
            var cardRequirements = cardRequirementsBuilder.AddAllowedCardNetworks(new List<Java.Lang.Integer>() {
             (Java.Lang.Integer)WalletConstants.CardNetworkVisa,
        (Java.Lang.Integer)WalletConstants.CardNetworkAmex,
        (Java.Lang.Integer)WalletConstants.CardNetworkInterac,
        (Java.Lang.Integer)WalletConstants.CardNetworkJcb,
        (Java.Lang.Integer)WalletConstants.CardNetworkDiscover,
        (Java.Lang.Integer)WalletConstants.CardNetworkOther,
        (Java.Lang.Integer)WalletConstants.CardNetworkMasterCard
                 })
            .SetAllowPrepaidCards(true).Build();



            return paymentDataRequestBuilder
                .SetPaymentMethodTokenizationParameters(paymentMethodTokenizationParameters)
                .SetCardRequirements(cardRequirements)
                .SetUiRequired(true).Build();
        }


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            OpenGooglePay(this, Amount);
        }
        private void HandlePaymentCancelled()
        {


        }
        /// <summary>
        /// Only resultCode decides the branch; requestCode is passed to the base call but not
        /// compared with LOAD_PAYMENT_DATA_REQUEST_CODE.
        /// </summary>
        protected async override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Finish is called before the result is processed, and processing then waits 250 ms.
            // The toast or the CONFIRME_GOOGLEPAY message therefore follows after the activity has
            // begun closing.
            Finish();


            await Task.Delay(250);
            try
            {
                switch ((int)resultCode)
                {
                    case (int)Result.Ok:
                        PaymentData res = PaymentData.GetFromIntent(data);
                        HandlePaymentSuccess(res);
                        break;
                    case (int)Result.Canceled:
                        HandlePaymentCancelled();
                        break;
                    // On ResultError the intent carries a Status; its message is toasted, or a
                    // fallback text when the status or its message is null.
                    case AutoResolveHelper.ResultError:
                        Statuses status = AutoResolveHelper.GetStatusFromIntent(data);
                        ShowToast(status?.StatusMessage ?? "status message is empty");

                        break;


                }
            }
            catch (Exception e)
            {
                // Any exception thrown while reading or forwarding the result is logged to the
                // console and reported to the user with a generic toast.
                Console.WriteLine("Exception while google payment :" + e.Message);
                ShowToast("Payment through Google pay failed");
            }


        }
        private void HandlePaymentSuccess(PaymentData paymentData)
        {


            // These values are read straight from the PaymentData without null checks, and
            // CardDetails is stored as Last4 unchanged.
            var token = paymentData.PaymentMethodToken.Token;
            var cardNetwork = paymentData.CardInfo.CardNetwork;
            var cardDetails = paymentData.CardInfo.CardDetails;


            DigitalWallet dw = new DigitalWallet()
            {
                CardNetwork = cardNetwork,
                Token = token,
                DigitalWalletType = "GoogleNative",
                Last4 = cardDetails

            };

            // A new plain object is the sender, so subscribers must register with sender type
            // object and argument type DigitalWallet to receive this message.
            MessagingCenter.Send<object, DigitalWallet>(new object(), "CONFIRME_GOOGLEPAY", dw);
        }
        void ShowToast(string message)
        {
            // The application context is used, which stays valid after this activity has been
            // finished.
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long).Show();
        }


    }
}
