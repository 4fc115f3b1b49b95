/*
 * Implements ICardScanner on Android by starting ActivityCardScanCardIo and turning its
 * MessagingCenter messages into the CardScanned and Canceled events. Each StartCardScan subscribes
 * to both "CardScanned" and "CardCanceled" before launching the activity. Whichever message
 * arrives first removes both subscriptions, so each scan raises at most one event.
 */
using Android.Content;
using System;
using SylaFen.Abstractions;
using SylaFen;
using SylaFen.Droid.Activities;
using SylaFen.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using SylaFen.Models.AAAA.Payment;

namespace SylaFen.Droid.Implementations
{
    public class CardScannerCardIo : ICardScanner, IDisposable
    {
        public event EventHandler CardScanned;
        public event EventHandler Canceled;

        public void StartCardScan()
        {
            Intent intent = new Intent(Platform.CurrentActivity, typeof(ActivityCardScanCardIo));

            // The sender filter is null, so a message from any ActivityCardScanCardIo is accepted.
            // The card.io fields are copied into ModelScannedCard, and the card type is mapped to
            // this app's enum.
            MessagingCenter.Subscribe(this, "CardScanned", (ActivityCardScanCardIo activity, Card.IO.CreditCard card) =>
            {
                MessagingCenter.Unsubscribe<ActivityCardScanCardIo, Card.IO.CreditCard>(this, "CardScanned");
                MessagingCenter.Unsubscribe<ActivityCardScanCardIo>(this, "CardCanceled");
                CardScanned?.Invoke(this, new Common.Mobile.Application.EventArgsCardScanned()
                {
                    ScannedCard = new ModelScannedCard()
                    {
                        CardHolderName = card.CardholderName,
                        CardNumber = card.CardNumber,
                        ZipCode = card.PostalCode,
                        ExpirationMonth = card.ExpiryMonth,
                        ExpirationYear = card.ExpiryYear,
                        CardType = ConvertCardIoCardTypeToBriroRio(card.CardType)
                    }
                });
            }, null);

            MessagingCenter.Subscribe(this, "CardCanceled", (ActivityCardScanCardIo io) =>
            {
                MessagingCenter.Unsubscribe<ActivityCardScanCardIo>(this, "CardCanceled");
                MessagingCenter.Unsubscribe<ActivityCardScanCardIo, Card.IO.CreditCard>(this, "CardScanned");
                Canceled?.Invoke(this, EventArgs.Empty);
            }, null);

            // The subscriptions above are made before the launch, so the result messages have a
            // listener by the time the activity can send them; request code 101 is not read back
            // here.
            Platform.CurrentActivity.StartActivityForResult(intent, 101);
        }

        private CardType ConvertCardIoCardTypeToBriroRio(Card.IO.CardType cardType)
        {
            // The switch matches on the enum name as text. Amex becomes AmericanExpress, while
            // JCB, Ambiguous, Unrecognized and any unlisted name all map to None.
            switch (cardType.ToString())
            {
                case "Ambiguous":
                    return CardType.None;
                case "Unrecognized":
                    return CardType.None;
                case "JCB":
                    return CardType.None;
                case "Amex":
                    return CardType.AmericanExpress;
                case "Discover":
                    return CardType.Discover;
                case "Mastercard":
                    return CardType.Mastercard;
                case "Visa":
                    return CardType.Visa;
                default:
                    return CardType.None;
            }
        }

        public void Dispose()
        {
            // Only finalization is suppressed; subscriptions still pending from StartCardScan stay
            // registered until one of the two messages arrives.
            GC.SuppressFinalize(this);
        }
    }
}
