/*
 * Android implementation of the device-helper abstraction: it reports package, device and OS
 * facts, requests runtime permissions, checks Google Play Services, picks an HTTP handler and
 * starts call, email and SMS intents. Most members read from Application.Context or start
 * activities from Xamarin.Essentials' current activity. The injected context is read only by the
 * permission check. Nothing is cached, so each property queries the platform again on every read.
 * HandlePermissions requests CallPhone, which Android requires before DialNumber can place an
 * ACTION_CALL call.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms;
using Android.Gms.Common;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using System;
using System.Collections.Generic;
using System.Net.Http;
using SylaFen.Abstractions;
using SylaFen.Android;
using SylaFen.Models;
using Xamarin.Android.Net;
using Xamarin.Essentials;
using Application = Android.App.Application;
using Console = System.Diagnostics.Debug;
using Debug = System.Diagnostics.Debug;
using IntentFlags = Android.Content.ActivityFlags;
using Version = Android.OS.Build.VERSION;

namespace SylaFen.Android.Implementations
{
    public class DeviceHelper : IDeviceHelper
    {
        /// <summary>
        /// Only HandlePermissions reads this context; the other members use the application context
        /// or the current activity.
        /// </summary>
        readonly Context _context;

        public string ActualApplicationIdentifier => Application.Context.PackageName;

        /// <summary>
        /// A running package name equal to the literal below is reported as a different fixed
        /// identifier; every other package name is returned unchanged.
        /// </summary>
        public string ApplicationIdentifier
        {
            get
            {
                if(!ActualApplicationIdentifier.Equals("com.zennovel.SylaFen"))
                    return ActualApplicationIdentifier;

                return "com.drarovik.sellabex";
            }
        }

        /// <summary>
        /// The Settings.Secure Android ID, read through the application's content resolver on every
        /// access.
        /// </summary>
        public string GetDeviceId => Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);


        public string DeviceModel => Build.Model;
        public string DeviceOsVersion => Version.Release;
        /// <summary>
        /// VersionName from the package info of this app's own package; flags 0 asks for no extra
        /// package data.
        /// </summary>
        public string ApplicationVersion => Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;

        public DeviceOsType Platform => DeviceOsType.Android;

        public DeviceTheme DeviceTheme
        {
            get
            {
                if ((int)Version.SdkInt < 30)
                    return DeviceTheme.NotSupported;

                return DeviceTheme.NotSupported;
            }
        }

        public DeviceHelper(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Joins the file and font name with '#', e.g. ("a.ttf", "Bold") gives "a.ttf#Bold"; if
        /// either part is null or whitespace the result is an empty string.
        /// </summary>
        public string ReturnFontName(string fileName, string fontName)
        {
            if (string.IsNullOrWhiteSpace(fileName) || string.IsNullOrWhiteSpace(fontName))
                return "";

            return fileName + "#" + fontName;
        }

        public void HandlePermissions()
        {
            //So the below will try to request location permissions
            //As well as request bio permissions

            if ((int)Version.SdkInt < 23)
                return;

            // Runtime permission prompts exist only from API 23, hence the early return above.
            // Only permissions not yet granted are collected, so when all four are already granted
            // no prompt appears.
            var permissionsToRequest = new[]
            {
                Manifest.Permission.AccessCoarseLocation,
                Manifest.Permission.AccessFineLocation,
                Manifest.Permission.CallPhone,
                Manifest.Permission.UseBiometric
            };

            var permissionsToPrompt = new List<string>();

            foreach (var permission in permissionsToRequest)
            {
                if (_context.CheckSelfPermission(permission) != Permission.Granted)
                    permissionsToPrompt.Add(permission);
            }

            // Request code 0 is what the activity's permission-result callback receives; an empty
            // list makes no request at all.
            if (permissionsToPrompt.Count > 0)
                Xamarin.Essentials.Platform.CurrentActivity.RequestPermissions(permissionsToPrompt.ToArray(), 0);
        }

        /// <summary>
        /// Returns true only when Play Services reports Success. A user-resolvable status puts the
        /// platform's error text in message, and any other status puts a generic message there.
        /// </summary>
        public bool LocationPrerequisites(out string message)
        {
            message = string.Empty;

            var googleAvailability = GoogleApiAvailability.Instance;
            var statusCode = googleAvailability.IsGooglePlayServicesAvailable(Xamarin.Essentials.Platform.CurrentActivity);
            if (statusCode == ConnectionResult.Success)
                return true;

            if (googleAvailability.IsUserResolvableError(statusCode))
            {
                message = $"Google Play Service: {googleAvailability.GetErrorString(statusCode)}";

                return false;
            }

            message = "Unknown Google Play Service error";
            return false;
        }

        /// <summary>
        /// API 21 and later get AndroidClientHandler, which uses the native Android network stack;
        /// older levels fall back to the managed HttpClientHandler. The caller owns the returned
        /// handler.
        /// </summary>
        public HttpClientHandler GetHttpClientHandler()
        {
            HttpClientHandler httpHandler;
            if ((int)Version.SdkInt >= 21)
                httpHandler = new AndroidClientHandler();
            else
                httpHandler = new HttpClientHandler();

            return httpHandler;
        }

        /// <summary>
        /// Blank numbers are ignored. A probe intent first checks that some activity handles
        /// ACTION_CALL; if none resolves the method returns silently, otherwise a new intent
        /// carrying the number is started from the current activity.
        /// </summary>
        public void DialNumber(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                return;

            var packageManager = Application.Context.PackageManager;
            var uri = global::Android.Net.Uri.Parse($"tel:{0}");

            var intent = new Intent(Intent.ActionCall, uri);
            var resolvedActivity = intent.ResolveActivity(packageManager);

            if (resolvedActivity == null)
                return;

            // The probe intent is released once resolution is known; the call itself uses a
            // freshly built intent.
            intent.Dispose();

            var callIntent = new Intent(Intent.ActionCall, global::Android.Net.Uri.Parse("tel:" + number));
            Xamarin.Essentials.Platform.CurrentActivity.StartActivity(callIntent);
        }


        /// <summary>
        /// Each extra is added only when its argument is non-blank, so missing fields are left for
        /// the user to fill in. ExtraEmail takes a string array, hence the one-element array, and
        /// the message/rfc822 type steers the chooser toward mail apps.
        /// </summary>
        public void SendEmail(string to = null, string subject = null, string body = null)
        {
            var email = new Intent(Intent.ActionSend);
            if (!string.IsNullOrWhiteSpace(to))
                email.PutExtra(Intent.ExtraEmail, new[] { to });
            if (!string.IsNullOrWhiteSpace(subject))
                email.PutExtra(Intent.ExtraSubject, subject);
            if (!string.IsNullOrWhiteSpace(body))
                email.PutExtra(Intent.ExtraText, body);
            email.SetType("message/rfc822");
            Xamarin.Essentials.Platform.CurrentActivity.StartActivity(Intent.CreateChooser(email, "Share using:"));
        }

        /// <summary>
        /// Builds an smsto: URI and passes the text in the sms_body extra; a null sendTo gives a
        /// URI with no recipient. Any exception while starting the activity is caught and shown as
        /// a native alert whose OK button only dismisses it.
        /// </summary>
        public void SendSms(string sendTo = null, string message = null)
        {
            try
            {
                var smsUri = global::Android.Net.Uri.Parse("smsto:" + sendTo);
                var smsIntent = new Intent(Intent.ActionSendto, smsUri);
                smsIntent.PutExtra("sms_body", message);

                Xamarin.Essentials.Platform.CurrentActivity.StartActivity(smsIntent);
            }
            catch
            {
                var alert = new AlertDialog.Builder(Xamarin.Essentials.Platform.CurrentActivity);

                alert.SetTitle("Issue sending SMS");

                alert.SetMessage("There was an issue attempting to display SMS");
                alert.SetPositiveButton("OK", (sender, args) => { return; });

                var dialog = alert.Create();
                dialog.Show();
            }
        }
    }
}
