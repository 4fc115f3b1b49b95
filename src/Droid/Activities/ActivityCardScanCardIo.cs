/*
 * Hosts a card.io scan. OnCreate launches the scanner with cardholder name and expiry required,
 * postal code not required, the logo hidden and manual entry suppressed. OnActivityResult relays
 * the outcome on MessagingCenter as "CardScanned" with the CreditCard, or as "CardCanceled", then
 * finishes.
 */
using Android.Content;
using Android.Runtime;
using Card.IO;
using Xamarin.Forms;

namespace SylaFen.Droid.Activities
{
    //https://www.card.io/docs/android
    [global::Android.App.Activity(Label = "Scan Card", MainLauncher = false)]
    public class ActivityCardScanCardIo : global::Android.App.Activity
    {
        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Intent scanIntent = new Intent(this, typeof(CardIOActivity));

            scanIntent.PutExtra(CardIOActivity.ExtraRequireCardholderName, true);
            scanIntent.PutExtra(CardIOActivity.ExtraRequireExpiry, true);
            scanIntent.PutExtra(CardIOActivity.ExtraRequirePostalCode, false);
            scanIntent.PutExtra(CardIOActivity.ExtraHideLogo, true);
            scanIntent.PutExtra(CardIOActivity.ExtraSuppressManual, true);

            StartActivityForResult(scanIntent, 101);
        }
        protected override void OnActivityResult(int requestCode, global::Android.App.Result resultCode, Intent data)
        {
            // requestCode and resultCode are not checked; only the contents of data decide the
            // outcome. Non-null data without a scan result sends no message and leaves this
            // activity open.
            base.OnActivityResult(requestCode, resultCode, data);

            //if no scanning happened.
            if (data == null)
            {
                MessagingCenter.Send(this, "CardCanceled");
                Finish();
                return;
            }

            //if scan happened.
            if (data != null && data.HasExtra(CardIOActivity.ExtraScanResult))
            {
                // GetParcelableExtra returns a Java object, so JavaCast is needed to reach the
                // card.io CreditCard binding.
                CreditCard card = data.GetParcelableExtra(CardIOActivity.ExtraScanResult).JavaCast<CreditCard>();

                MessagingCenter.Send(this, "CardScanned", card);

                Finish();
            }
        }
    }
}
