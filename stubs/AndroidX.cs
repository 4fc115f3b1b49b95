// Stand-in for AndroidX (AppCompat, Core): the compat activity, permission check, luminance, and
// the fingerprint manager over the device's sensor.
using System;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : global::Android.App.Activity
    {
    }
}

namespace AndroidX.Core.App
{
    /// <summary>Only the namespace is imported by the app.</summary>
    internal static class NotificationCompat
    {
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}

namespace AndroidX.Core.Graphics
{
    public static class ColorUtils
    {
        /// <summary>Relative luminance (WCAG) of an ARGB colour: 0 for black, 1 for white.</summary>
        public static double CalculateLuminance(int color)
        {
            static double Linear(int channel)
            {
                var c = channel / 255.0;
                return c <= 0.03928 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
            }

            return 0.2126 * Linear((color >> 16) & 0xFF) + 0.7152 * Linear((color >> 8) & 0xFF) + 0.0722 * Linear(color & 0xFF);
        }
    }
}

namespace AndroidX.Core.OS
{
    public class CancellationSignal : Java.Lang.Object
    {
        internal event Action Canceled;

        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            if (IsCanceled)
                return;
            IsCanceled = true;
            Canceled?.Invoke();
        }
    }
}

namespace AndroidX.Core.Hardware.Fingerprint
{
    /// <summary>
    /// Listens to the device's sensor from Authenticate until a recognised finger, an error or
    /// the cancellation signal; an unrecognised finger fails and it goes on listening.
    /// </summary>
    public class FingerprintManagerCompat : Java.Lang.Object
    {
        public const int FingerprintErrorCanceled = 5;

        public static FingerprintManagerCompat From(Context context) => new FingerprintManagerCompat();

        /// <summary>
        /// The answer comes from the Android.Device settings in this stub rather than from the
        /// sensor hardware.
        /// </summary>
        public bool IsHardwareDetected => global::Android.Device.FingerprintSensor;
        public bool HasEnrolledFingerprints => global::Android.Device.FingerprintSensor && global::Android.Device.FingerprintEnrolled;

        /// <summary>
        /// Here flags and handler are ignored and the crypto object is only passed through to the
        /// result, with callbacks run inside the FingerTouched event. AndroidX posts callbacks
        /// through the given handler, and a successful match authorises the crypto object's key for
        /// use.
        /// </summary>
        public void Authenticate(CryptoObject crypto, int flags, global::AndroidX.Core.OS.CancellationSignal cancel, AuthenticationCallback callback, global::Android.OS.Handler handler)
        {
            Action<bool> touched = null;
            touched = recognised =>
            {
                if (!recognised)
                {
                    callback.OnAuthenticationFailed();
                    return;
                }
                global::Android.Device.FingerTouched -= touched;
                callback.OnAuthenticationSucceeded(new AuthenticationResult(crypto));
            };
            cancel.Canceled += () =>
            {
                global::Android.Device.FingerTouched -= touched;
                callback.OnAuthenticationError(FingerprintErrorCanceled, "Fingerprint operation canceled.");
            };
            global::Android.Device.FingerTouched += touched;
        }

        public class CryptoObject : Java.Lang.Object
        {
            public CryptoObject(global::Javax.Crypto.Cipher cipher) => Cipher = cipher;

            public global::Javax.Crypto.Cipher Cipher { get; }
        }

        public class AuthenticationResult : Java.Lang.Object
        {
            public AuthenticationResult(CryptoObject crypto) => CryptoObject = crypto;

            public CryptoObject CryptoObject { get; }
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationError(int errMsgId, string errString)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }
        }
    }
}
