// Stand-in for card.io: the scan activity reads the card held to the camera (state a test sets)
// and hands it back as its result.
using Android.App;
using Android.Content;

namespace Card.IO
{
    public sealed class CardType : Java.Lang.Object
    {
        readonly string _name;

        CardType(string name) => _name = name;

        public static CardType Amex { get; } = new CardType("Amex");
        public static CardType Discover { get; } = new CardType("Discover");
        public static CardType Jcb { get; } = new CardType("JCB");
        public static CardType Mastercard { get; } = new CardType("Mastercard");
        public static CardType Visa { get; } = new CardType("Visa");
        public static CardType Unrecognized { get; } = new CardType("Unrecognized");
        public static CardType Ambiguous { get; } = new CardType("Ambiguous");

        public override string ToString() => _name;
    }

    public class CreditCard : Java.Lang.Object
    {
        public string CardholderName { get; set; }
        public string CardNumber { get; set; }
        public string PostalCode { get; set; }
        public int ExpiryMonth { get; set; }
        public int ExpiryYear { get; set; }
        public CardType CardType { get; set; }
    }

    public class CardIOActivity : Activity
    {
        public const string ExtraRequireCardholderName = "io.card.payment.requireCardholderName";
        public const string ExtraRequireExpiry = "io.card.payment.requireExpiry";
        public const string ExtraRequirePostalCode = "io.card.payment.requirePostalCode";
        public const string ExtraHideLogo = "io.card.payment.hideLogo";
        public const string ExtraSuppressManual = "io.card.payment.suppressManual";
        public const string ExtraScanResult = "io.card.payment.scanResult";

        /// <summary>The card held to the camera; null when there is none, and the user backs out.</summary>
        public static CreditCard CardHeldToCamera { get; set; }

        /// <summary>
        /// This stub opens no camera and ignores the Extra options in the starting intent,
        /// finishing at once. Card.io's activity shows a live scanner and applies those options
        /// first. With no card the result stays Canceled, as when the user backs out.
        /// </summary>
        protected internal override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var card = CardHeldToCamera;
            if (card != null)
                SetResult(Result.Ok, new Intent().PutExtra(ExtraScanResult, card));
            Finish();
        }
    }
}
