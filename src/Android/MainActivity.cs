/*
 * Starts the Xamarin.Forms app on Android. OnCreate initialises Forms, Essentials, the dialogs
 * library and the community toolkit. It then registers one instance per platform service in the
 * shared FreshIOC container, so shared code resolves each by its interface. It also subscribes to
 * the TOUCH_GOOGLEPAY message; on each message it copies the stored order's total and wallet
 * profile into GooglePayActivity's static members and then starts that activity.
 */
using Acr.UserDialogs;
using AlveNor;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using FreshMvvm;
using SylaFen.Abstractions;
using SylaFen.Android.Implementations;
using SylaFen.Android.Services;
using SylaFen.Droid.Implementations;
using SylaFen.Services;
using SylaFen.Services.Interfaces;
using System.Globalization;
using Xamarin.CommunityToolkit.Initializer;
using Xamarin.Forms;

namespace SylaFen.Android
{
    /// <summary>
    /// Listing ScreenSize and Orientation means rotating the device does not recreate the activity,
    /// so OnCreate and the registrations below do not run again on rotation.
    /// </summary>
    [Activity(Label = "TalriDex", Theme = "@style/MainTheme", Icon = "@mipmap/ic_launcher", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            global::Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // This must come before the registration below, which reads UserDialogs.Instance; that
            // value is only set by Init.
            UserDialogs.Init(this);
            new XCTInitCaller().CallInit();

            var container = FreshIOC.Container;
            container.Register<IUserDialogs>(UserDialogs.Instance);
            container.Register<IStorageService>(new StorageService());
            container.Register<IServiceLayer>(new ServiceLayer());

            // Services built with ApplicationContext are not tied to this activity's lifetime,
            // while DeviceHelper, the push, Firebase and update services are given the activity
            // itself.
            container.Register<ISettingsProvider>(new SettingsProviderAndroid(ApplicationContext));
            container.Register<IBioMetricSecurity>(new BioMetricSecurityAndroid(PackageName));
            container.Register<IDeviceHelper>(new DeviceHelper(this));
            container.Register<INetworkHelper>(new NetworkHelper(ApplicationContext));
            container.Register<IFileDownloader>(new FileDownloader());
            container.Register<ILoyaltyHelper>(new LoyaltyHelper());
            container.Register<IRegisterPushService>(new RegisterPushServiceDroid(this, (NotificationManager)GetSystemService(NotificationService)));
            container.Register<ICardScanner>(new CardScannerCardIo());
            container.Register<IStatusBarPlatformSpecific>(new StatusBar());
            container.Register<IDateTimeService>(new AndroidDateTimeService());
            container.Register<IFirebaseLogger>(new AndroidFirebaseService(this));
            container.Register<IUpdateService>(new DroidUpdateService(this));

            // The order is read from storage each time the message arrives, not captured here. The
            // handler assumes the order and its merchant location are set, and it throws if either
            // is null.
            MessagingCenter.Subscribe<object, string>(this, "TOUCH_GOOGLEPAY", (sender, url) =>
            {
                var order = container.Resolve<IStorageService>().OrderData;
                // The invariant culture keeps a dot as the decimal separator on any device locale.
                // For example, a Total of 12.5 becomes "12.50".
                GooglePayActivity.Amount = order.Total.ToString("0.00", CultureInfo.InvariantCulture);
                GooglePayActivity.LocationConfig = order.CurrentMerchantLocation.DigitalWalletProfile;
                StartActivity(new Intent(this, typeof(GooglePayActivity)));
            });
        }
    }
}
