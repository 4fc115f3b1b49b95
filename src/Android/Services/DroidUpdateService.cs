using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using FreshMvvm;
using Java.Lang;
using SylaFen.Abstractions;
using SylaFen.Services.Interfaces;
using Xamarin.Essentials;
using Webkit = Android.Webkit;
using Xamarin.Forms;
using Xamarin.Google.Android.Play.Core.AppUpdate;


namespace SylaFen.Android.Services
{
    /// <summary>
    /// Compares the installed app's version code with the last version published in the service
    /// layer's application profile, and opens the Play Store listing for this package.
    /// CheckForUpdates returns true only when the profile's version is strictly greater, and
    /// returns false when the installed code can't be read. OnUpdateAvailible runs the same
    /// comparison and, when a newer version exists, broadcasts UPDATE through MessagingCenter.
    /// OpenStore tries the market: URI first and falls back to the web listing if starting that
    /// activity throws.
    /// </summary>
    public class DroidUpdateService : Java.Lang.Object, IUpdateService
    {
        IAppUpdateManager AppUpdateManager;
        AppUpdateInfo AppUpdateInfo;

        Context _context;

        public static int FORCE_UPDATE_REQUEST_CODE = 1717;

        public DroidUpdateService(Context context)
        {
            _context = context;
        }

        public async Task<bool> CheckForUpdates()
        {
            var code =  GetVersionCode();
            if(code == null)
            {
                return false;
            }
               
            var manager = FreshIOC.Container.Resolve<IServiceLayer>();
            var ver = manager.CurrentApplicationProfile.LastVersion;
            // Both sides are parsed as ints, e.g. profile 105 against installed 104 returns true,
            // while 104 against 104 returns false. A non-numeric or out-of-range value throws.
            if (int.Parse(ver.Version) <= int.Parse(code))
            {
                return false;
            }
            return true;
        }

        private void OnUpdateAvailible()
        {
            var code = GetVersionCode();
            if (code == null)
            {
                return;
            }
            var manager = FreshIOC.Container.Resolve<IServiceLayer>();
            var ver = manager.CurrentApplicationProfile.LastVersion;
            if(int.Parse(ver.Version) <= int.Parse(code))
            {
                return;
            }

            // Subscribers receive this service as the sender and true as the payload.
            Xamarin.Forms.MessagingCenter.Send<DroidUpdateService, bool>(this, "UPDATE", true);
        }

        private string GetVersionCode()
        {

            try
            {
                PackageInfo pInfo = _context.PackageManager.GetPackageInfo(_context.PackageName, 0);
                // Below API 28 the int VersionCode is read; from 28 on, LongVersionCode is read,
                // which also carries the major-version bits.
                if ((int)Build.VERSION.SdkInt < 28)
                {
                    return pInfo.VersionCode.ToString();
                }
                else
                {
                    return pInfo.LongVersionCode.ToString();
                }
                
            }
            catch (PackageManager.NameNotFoundException e)
            {
                e.PrintStackTrace();
            }
            catch (System.Exception)
            {
            }

            // Any failure to read package info gives null, which both callers treat as no update.
            return null;
        }

        public async Task OpenStore()
        {
            var appPackageName = _context.PackageName;

            try
            {
                // The market: scheme opens the store app; when no activity can handle it, the
                // catch opens the browser URL instead.
                Xamarin.Essentials.Platform.CurrentActivity.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("market://details?id=" + appPackageName)));
            }
            catch (System.Exception exeption)
            {
                Xamarin.Essentials.Platform.CurrentActivity.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + appPackageName)));
            }
        }
    }
}
