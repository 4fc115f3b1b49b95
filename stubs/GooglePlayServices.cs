// Stand-in for Google Play Services (Base, Tasks, Wallet, Maps): the availability check, the
// Google Pay payment sheet, and the map with its markers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
        public const int ServiceInvalid = 9;
        public const int DeveloperError = 10;
    }

    /// <summary>Answers from the device's Play Services status.</summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        static readonly Dictionary<int, string> Errors = new Dictionary<int, string>
        {
            [ConnectionResult.Success] = "SUCCESS",
            [ConnectionResult.ServiceMissing] = "SERVICE_MISSING",
            [ConnectionResult.ServiceVersionUpdateRequired] = "SERVICE_VERSION_UPDATE_REQUIRED",
            [ConnectionResult.ServiceDisabled] = "SERVICE_DISABLED",
            [ConnectionResult.ServiceInvalid] = "SERVICE_INVALID",
            [ConnectionResult.DeveloperError] = "DEVELOPER_ERROR"
        };

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// The context is ignored and the value comes from Android.Device in this stub. Google Play
        /// Services inspects the Play Services installed on the device.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => global::Android.Device.PlayServicesStatus;

        /// <summary>A missing, outdated, disabled or invalid Play Services the user can fix from the store or settings.</summary>
        public bool IsUserResolvableError(int errorCode) =>
            errorCode == ConnectionResult.ServiceMissing || errorCode == ConnectionResult.ServiceVersionUpdateRequired
            || errorCode == ConnectionResult.ServiceDisabled || errorCode == ConnectionResult.ServiceInvalid;

        public string GetErrorString(int errorCode) => Errors.TryGetValue(errorCode, out var text) ? text : $"UNKNOWN_ERROR_CODE({errorCode})";
    }
}

namespace Android.Gms.Common.Apis
{
    public class Statuses : Java.Lang.Object
    {
        public Statuses(int statusCode, string statusMessage)
        {
            StatusCode = statusCode;
            StatusMessage = statusMessage;
        }

        public int StatusCode { get; }
        public string StatusMessage { get; }
    }

    public class ApiException : Java.Lang.Exception
    {
        public ApiException(Statuses status) : base(status.StatusCode + ": " + status.StatusMessage) => Status = status;

        public Statuses Status { get; }
    }

    /// <summary>Fails until the user acts: its resolution shows them a screen and gives its activity result.</summary>
    public class ResolvableApiException : ApiException
    {
        internal ResolvableApiException(Statuses status, Func<(Result, Intent)> resolution) : base(status) => Resolution = resolution;

        internal Func<(Result, Intent)> Resolution { get; }
    }
}

namespace Android.Gms.Tasks
{
    /// <summary>A finished task and the exception it failed with.</summary>
    public class Task : Java.Lang.Object
    {
        /// <summary>
        /// A task in this stub is already finished when created and holds only its failure. A Play
        /// Services Task may complete later and reports to its listeners.
        /// </summary>
        internal Task(Exception exception) => Exception = exception;

        public Exception Exception { get; }
    }
}

namespace Android.Gms.Wallet
{
    public static class WalletConstants
    {
        public const int EnvironmentProduction = 1;
        public const int TotalPriceStatusFinal = 3;
        public const int PaymentMethodCard = 1;
        public const int PaymentMethodTokenizedCard = 2;
        public const int CardNetworkAmex = 1;
        public const int CardNetworkDiscover = 2;
        public const int CardNetworkJcb = 3;
        public const int CardNetworkMasterCard = 4;
        public const int CardNetworkVisa = 5;
        public const int CardNetworkInterac = 6;
        public const int CardNetworkOther = 1000;
    }

    public static class PaymentMethodTokenizationType
    {
        public const int PaymentGateway = 1;
    }

    /// <summary>
    /// The payment sheet the user sees. Unpaid: the user closes it. Only a test hands it a card,
    /// and then the user pays with that card.
    /// </summary>
    public static class PaymentSheet
    {
        public static CardInfo Card { get; set; }
        public static PaymentDataRequest LastRequest { get; private set; }

        internal static (Result, Intent) Show(PaymentDataRequest request)
        {
            LastRequest = request;
            var card = Card;
            if (card == null || !request.CardNetworks.Contains(card.NetworkCode))
                return (Result.Canceled, null);

            var tokenization = request.Tokenization.Parameters;
            // The token is assembled locally from the request's gateway values, price, currency
            // and card network. In Google Pay the token is produced for the named gateway and is
            // not built from these plain fields.
            var token = $"{{\"gateway\":\"{tokenization["gateway"]}\",\"gatewayMerchantId\":\"{tokenization["gatewayMerchantId"]}\","
                + $"\"totalPrice\":\"{request.Transaction.TotalPrice}\",\"currencyCode\":\"{request.Transaction.CurrencyCode}\",\"cardNetwork\":\"{card.CardNetwork}\"}}";
            var data = new PaymentData { CardInfo = card, PaymentMethodToken = new PaymentMethodToken(token) };
            return (Result.Ok, new Intent().PutExtra(PaymentData.Extra, data));
        }
    }

    public class CardInfo : Java.Lang.Object
    {
        static readonly Dictionary<string, int> Networks = new Dictionary<string, int>
        {
            ["AMEX"] = WalletConstants.CardNetworkAmex, ["DISCOVER"] = WalletConstants.CardNetworkDiscover, ["JCB"] = WalletConstants.CardNetworkJcb,
            ["MASTERCARD"] = WalletConstants.CardNetworkMasterCard, ["VISA"] = WalletConstants.CardNetworkVisa, ["INTERAC"] = WalletConstants.CardNetworkInterac
        };

        public CardInfo(string cardNetwork, string cardDetails)
        {
            CardNetwork = cardNetwork;
            CardDetails = cardDetails;
        }

        public string CardNetwork { get; }
        /// <summary>The last four digits.</summary>
        public string CardDetails { get; }
        internal int NetworkCode => Networks.TryGetValue(CardNetwork, out var code) ? code : WalletConstants.CardNetworkOther;
    }

    public class PaymentMethodToken : Java.Lang.Object
    {
        internal PaymentMethodToken(string token) => Token = token;

        public string Token { get; }
    }

    public class PaymentData : Java.Lang.Object
    {
        internal const string Extra = "com.google.android.gms.wallet.PaymentData";

        public CardInfo CardInfo { get; internal set; }
        public PaymentMethodToken PaymentMethodToken { get; internal set; }

        public static PaymentData GetFromIntent(Intent data) => data.GetParcelableExtra(Extra) as PaymentData;
    }

    public class TransactionInfo : Java.Lang.Object
    {
        public int TotalPriceStatus { get; private set; }
        public string TotalPrice { get; private set; }
        public string CurrencyCode { get; private set; }

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            readonly TransactionInfo _info = new TransactionInfo();

            public Builder SetTotalPriceStatus(int status)
            {
                _info.TotalPriceStatus = status;
                return this;
            }

            public Builder SetTotalPrice(string price)
            {
                _info.TotalPrice = price;
                return this;
            }

            public Builder SetCurrencyCode(string code)
            {
                _info.CurrencyCode = code;
                return this;
            }

            public TransactionInfo Build() => _info;
        }
    }

    public class PaymentMethodTokenizationParameters : Java.Lang.Object
    {
        public int TokenizationType { get; private set; }
        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            readonly PaymentMethodTokenizationParameters _parameters = new PaymentMethodTokenizationParameters();

            public Builder SetPaymentMethodTokenizationType(int type)
            {
                _parameters.TokenizationType = type;
                return this;
            }

            public Builder AddParameter(string name, string value)
            {
                _parameters.Parameters[name] = value;
                return this;
            }

            public PaymentMethodTokenizationParameters Build() => _parameters;
        }
    }

    public class CardRequirements : Java.Lang.Object
    {
        public List<int> AllowedCardNetworks { get; } = new List<int>();
        public bool AllowPrepaidCards { get; private set; }

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            readonly CardRequirements _requirements = new CardRequirements();

            public Builder AddAllowedCardNetworks(ICollection<Java.Lang.Integer> networks)
            {
                _requirements.AllowedCardNetworks.AddRange(networks.Select(n => n.IntValue));
                return this;
            }

            public Builder SetAllowPrepaidCards(bool allow)
            {
                _requirements.AllowPrepaidCards = allow;
                return this;
            }

            public CardRequirements Build() => _requirements;
        }
    }

    public class PaymentDataRequest : Java.Lang.Object
    {
        public bool PhoneNumberRequired { get; private set; }
        public bool EmailRequired { get; private set; }
        public bool ShippingAddressRequired { get; private set; }
        public bool UiRequired { get; private set; }
        public TransactionInfo Transaction { get; private set; }
        public List<int> AllowedPaymentMethods { get; } = new List<int>();
        public PaymentMethodTokenizationParameters Tokenization { get; private set; }
        public CardRequirements Cards { get; private set; }
        public IEnumerable<int> CardNetworks => Cards?.AllowedCardNetworks ?? Enumerable.Empty<int>();

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            readonly PaymentDataRequest _request = new PaymentDataRequest();

            public Builder SetPhoneNumberRequired(bool required)
            {
                _request.PhoneNumberRequired = required;
                return this;
            }

            public Builder SetEmailRequired(bool required)
            {
                _request.EmailRequired = required;
                return this;
            }

            public Builder SetShippingAddressRequired(bool required)
            {
                _request.ShippingAddressRequired = required;
                return this;
            }

            public Builder SetTransactionInfo(TransactionInfo info)
            {
                _request.Transaction = info;
                return this;
            }

            public Builder AddAllowedPaymentMethods(ICollection<Java.Lang.Integer> methods)
            {
                _request.AllowedPaymentMethods.AddRange(methods.Select(m => m.IntValue));
                return this;
            }

            public Builder SetPaymentMethodTokenizationParameters(PaymentMethodTokenizationParameters parameters)
            {
                _request.Tokenization = parameters;
                return this;
            }

            public Builder SetCardRequirements(CardRequirements requirements)
            {
                _request.Cards = requirements;
                return this;
            }

            public Builder SetUiRequired(bool required)
            {
                _request.UiRequired = required;
                return this;
            }

            public PaymentDataRequest Build() => _request;
        }
    }

    public class PaymentsClient : Java.Lang.Object
    {
        const int ResolutionRequired = 6;

        internal PaymentsClient()
        {
        }

        /// <summary>
        /// A request with no price, currency, card network or gateway parameters fails with a
        /// developer error; a valid one needs the payment sheet, which ResolveTask shows.
        /// </summary>
        public global::Android.Gms.Tasks.Task LoadPaymentData(PaymentDataRequest request)
        {
            // This stub checks only price, currency, card networks and the two gateway parameters,
            // and it returns a finished task. Google Play Services validates the request itself
            // and completes the task asynchronously.
            var gateway = request.Tokenization?.Parameters;
            string problem = null;
            if (string.IsNullOrEmpty(request.Transaction?.TotalPrice) || string.IsNullOrEmpty(request.Transaction.CurrencyCode))
                problem = "Transaction price and currency are required.";
            else if (!request.CardNetworks.Any())
                problem = "At least one allowed card network is required.";
            else if (gateway == null || new[] { "gateway", "gatewayMerchantId" }.Any(p => !gateway.TryGetValue(p, out var v) || string.IsNullOrEmpty(v)))
                problem = "Tokenization parameters gateway and gatewayMerchantId are required.";

            return new global::Android.Gms.Tasks.Task(problem == null
                ? new ResolvableApiException(new Statuses(ResolutionRequired, "RESOLUTION_REQUIRED"), () => PaymentSheet.Show(request))
                : new ApiException(new Statuses(global::Android.Gms.Common.ConnectionResult.DeveloperError, problem)));
        }
    }

    public static class WalletClass
    {
        /// <summary>
        /// The activity and the options, including the environment, are ignored here, and every
        /// client behaves the same. In Google Play Services the environment decides between test
        /// and production payments.
        /// </summary>
        public static PaymentsClient GetPaymentsClient(Activity activity, WalletOptions options) => new PaymentsClient();

        public class WalletOptions : Java.Lang.Object
        {
            public int Environment { get; private set; }

            public class Builder : Java.Lang.Object
            {
                readonly WalletOptions _options = new WalletOptions();

                public Builder SetEnvironment(int environment)
                {
                    _options.Environment = environment;
                    return this;
                }

                public WalletOptions Build() => _options;
            }
        }
    }

    public static class AutoResolveHelper
    {
        public const int ResultError = 1;
        const string StatusExtra = "com.google.android.gms.common.api.AutoResolveHelper.status";

        /// <summary>Hands the task's outcome to the activity's OnActivityResult, through the payment sheet when it needs one.</summary>
        public static void ResolveTask(global::Android.Gms.Tasks.Task task, Activity activity, int requestCode)
        {
            // In this stub OnActivityResult runs synchronously inside ResolveTask. Google Play
            // Services shows its screen and delivers the result to the activity later, after this
            // call has returned.
            if (task.Exception is ResolvableApiException resolvable)
            {
                var (result, data) = resolvable.Resolution();
                activity.OnActivityResult(requestCode, result, data);
            }
            else if (task.Exception is ApiException failure)
                activity.OnActivityResult(requestCode, (Result)ResultError, new Intent().PutExtra(StatusExtra, failure.Status));
        }

        public static Statuses GetStatusFromIntent(Intent data) => data?.GetParcelableExtra(StatusExtra) as Statuses;
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// Values are stored as given in this stub. The Maps LatLng clamps latitude to -90..90 and
        /// wraps longitude into the range from -180 to 180.
        /// </summary>
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(int resourceId) => ResourceId = resourceId;

        public int ResourceId { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(resourceId);
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }
    }

    public class Marker : Java.Lang.Object
    {
        internal Marker(string id, MarkerOptions options)
        {
            Id = id;
            Position = options.Position;
            Icon = options.Icon;
        }

        public string Id { get; }
        public LatLng Position { get; }
        public BitmapDescriptor Icon { get; }
    }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public class MapView : global::Android.Views.View
    {
        public MapView(Context context) : base(context)
        {
        }

        public GoogleMap Map { get; } = new GoogleMap();
    }

    public class GoogleMap : Java.Lang.Object
    {
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        public List<Marker> Markers { get; } = new List<Marker>();
        public IInfoWindowAdapter InfoWindowAdapter { get; private set; }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker("m" + Markers.Count, options);
            Markers.Add(marker);
            return marker;
        }

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => InfoWindowAdapter = adapter;

        /// <summary>The user taps a marker's info window.</summary>
        public void ClickInfoWindow(Marker marker) => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));

        public interface IInfoWindowAdapter
        {
            global::Android.Views.View GetInfoContents(Marker marker);
            global::Android.Views.View GetInfoWindow(Marker marker);
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker) => Marker = marker;

            public Marker Marker { get; }
        }
    }
}
