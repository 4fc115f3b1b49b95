/*
 * Plain data classes spread over several namespaces. They hold the order and merchant location
 * that MainActivity reads before starting Google Pay, the application profile, and the wallet,
 * card and barcode types.
 */
namespace SylaFen.Models
{
    /// <summary>
    /// These values are passed as the codeType argument of ILoyaltyHelper.GenerateCode.
    /// </summary>
    public enum CodeGenerationType { QrCode, Ean13, Code128, Pdf47, UpcA }

    public class ModelOrderData
    {
        /// <summary>
        /// MainActivity formats this with "0.00" in the invariant culture for GooglePayActivity.
        /// </summary>
        public decimal Total { get; set; }
        public ModelMerchantLocation CurrentMerchantLocation { get; set; }
    }

    public class ModelMerchantLocation
    {
        public ModelLocationData LocationData { get; set; }
        /// <summary>
        /// MainActivity hands this object to GooglePayActivity.LocationConfig unchanged.
        /// </summary>
        public AAAA.Location.DigitalWalletProfile DigitalWalletProfile { get; set; }
    }

    public class ModelLocationData
    {
        /// <summary>Minutes from UTC.</summary>
        public int TimeZoneOffset { get; set; }
    }
}

namespace SylaFen.Models.AAAA.Application
{
    public class ModelRegisterPushResponse
    {
    }

    public class ModelApplicationProfile
    {
        public ModelAppVersion LastVersion { get; set; }
    }

    public class ModelAppVersion
    {
        public string Version { get; set; }
    }
}

namespace SylaFen.Models.AAAA.CartOrder
{
    public class CartOrderItem
    {
    }
}

namespace SylaFen.Models.AAAA.Location
{
    public class DigitalWalletProfile
    {
        public DigitalWalletSettings Settings { get; set; }
    }

    public class DigitalWalletSettings
    {
        public string Gateway { get; set; }
        public string GatewayMerchantId { get; set; }
    }
}

namespace SylaFen.Models.AAAA.Order
{
    public class DigitalWallet
    {
        public string CardNetwork { get; set; }
        public string Token { get; set; }
        public string DigitalWalletType { get; set; }
        public string Last4 { get; set; }
    }
}

namespace SylaFen.Models.AAAA.Payment
{
    /// <summary>
    /// None is listed first, so a new ModelScannedCard has CardType None until it is set.
    /// </summary>
    public enum CardType { None, AmericanExpress, Discover, Mastercard, Visa }

    public class ModelScannedCard
    {
        public string CardHolderName { get; set; }
        public string CardNumber { get; set; }
        public string ZipCode { get; set; }
        public int ExpirationMonth { get; set; }
        public int ExpirationYear { get; set; }
        public CardType CardType { get; set; }
    }
}
