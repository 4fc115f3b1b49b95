/*
 * Sets the status bar colour, picks light or dark status-bar icons from that colour's luminance,
 * and reports the status bar height in pixels. SetStatusBarColor computes the luminance and hands
 * off to SetLightText or SetDarkText. Both post the window changes to the main thread and apply
 * them to the current Xamarin.Essentials activity. Below API 23, colour calls change nothing.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.App;
using Android.OS;
using Android.Views;
using static Android.Views.View;
using Color = Xamarin.Forms.Color;
using AndroidX.Core.Graphics;
using SylaFen.Abstractions;

namespace SylaFen.Android
{
    public class StatusBar : IStatusBarPlatformSpecific
    {
        public StatusBar()
        {

        }

        void SetLightText(Color formsColor)
        {

            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 23)
            {
                {
                    // Window changes must run on the UI thread, so they are posted instead of
                    // applied directly.
                    global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        var androidColor = formsColor.ToAndroid();
                        Window window = Xamarin.Essentials.Platform.CurrentActivity.Window;
                        // Visible alone clears LightStatusBar, which gives light icons; it also
                        // replaces any other system UI flags on the decor view.
                        window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.Visible;
                        window.SetStatusBarColor(androidColor);
                    });
                }

            }
        }

        void SetDarkText(Color formsColor)
        {

            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 23)
            {

                {
                    global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        var androidColor = formsColor.ToAndroid();
                        Window window = Xamarin.Essentials.Platform.CurrentActivity.Window;
                        // LightStatusBar switches the icons to dark so they stay readable on a
                        // pale bar.
                        window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.Visible | SystemUiFlags.LightStatusBar);
                        window.SetStatusBarColor(androidColor);
                    });
                }
            }
        }

        public static Activity Activity { get; set; }

        public void SetStatusBarColor(Color formsColor)
        {
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 23)
            {
                var androidColor = formsColor.ToAndroid();
                double luminance = ColorUtils.CalculateLuminance(androidColor);
                // Luminance runs from 0 to 1; a colour below 0.55 counts as dark and gets light
                // icons. For example, black (0) goes to SetLightText and white (1) goes to
                // SetDarkText.
                if (luminance < 0.55)
                {
                    SetLightText(formsColor);
                }
                else
                {
                    SetDarkText(formsColor);
                }
            }

        }

        public int GetStatusBarHeight()
        {
            Activity activity = Xamarin.Essentials.Platform.CurrentActivity;
            int result = -1;
            // GetIdentifier returns 0 when the platform dimension isn't found, in which case the
            // method returns -1.
            int resourceId = activity.Resources.GetIdentifier("status_bar_height", "dimen", "android");

            if (resourceId > 0)
            {
                result = activity.Resources.GetDimensionPixelSize(resourceId);
            }

            return result;
        }
    }
}
