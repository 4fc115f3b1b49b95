/*
 * Holds the Android pieces for push registration: a Google Play Services availability check,
 * creation of a notification channel, and an event carrying a ModelRegisterPushResponse.
 */
using Android.App;
using Android.Content;
using Android.Gms.Common;
using AndroidX.Core.App;
using System;
using SylaFen.Abstractions;
using SylaFen.Models.AAAA.Application;

namespace SylaFen.Android.Implementations
{
    public class RegisterPushServiceDroid : IRegisterPushService
    {
        readonly Context _context;
        readonly NotificationManager _notificationManager;
        internal static readonly string Tag = "MainActivity";
        /// <summary>
        /// Id given to the channel that CreateNotificationChannel registers.
        /// </summary>
        internal static readonly string ChannelId = "my_notification_channel";
        internal static readonly int NotificationId = 100;
        public event EventHandler<ModelRegisterPushResponse> RegisteredWithBrirorio;

        public RegisterPushServiceDroid(Context context, NotificationManager notificationManager)
        {
            _context = context;
            _notificationManager = notificationManager;
        }

        /// <summary>
        /// True only when Play Services reports Success; any other status, resolvable or not, gives
        /// false.
        /// </summary>
        bool IsPlayServicesAvailable()
        {
            var resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(_context);
            return resultCode == ConnectionResult.Success;
        }

        void CreateNotificationChannel()
        {
            // Notification channels exist only from API 26, so nothing is created on earlier
            // levels. Creating a channel whose id already exists does not add a second one.
            if((int)global::Android.OS.Build.VERSION.SdkInt < 26)
                return;

            var channel = new NotificationChannel(ChannelId, "FCM Notifications", NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            _notificationManager.CreateNotificationChannel(channel);
        }
    }
}
