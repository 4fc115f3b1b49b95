using Acr.UserDialogs;
using AndroidX.Core.Content;
using AndroidX.Core.Hardware.Fingerprint;
using AndroidX.Core.OS;
using FreshMvvm;
using System;
using System.Threading;
using System.Threading.Tasks;
using SylaFen.Abstractions;
using SylaFen.Android.Classes;
using SylaFen.Android.EventArgs;


namespace SylaFen.Android.Implementations
{
    /// <summary>
    /// Fingerprint is the only biometric this class can confirm; facial and retinal checks always
    /// report unsupported. One attempt's state lives in shared fields, so each instance should run
    /// only one authentication at a time.
    /// </summary>
    public class BioMetricSecurityAndroid : IBioMetricSecurity
    {
        private readonly IUserDialogs _userDialogs;
        private readonly string _keyName;
        private FingerprintManagerCompat _fingerprintManager;
        private bool authenticationHandled;
        private bool? result;
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Created on first use from whichever activity is current then, and reused afterwards.
        /// </summary>
        protected FingerprintManagerCompat FingerprintManager => _fingerprintManager ?? (_fingerprintManager = FingerprintManagerCompat.From(Xamarin.Essentials.Platform.CurrentActivity));

        public BioMetricSecurityAndroid(string key) : this(FreshIOC.Container.Resolve<IUserDialogs>(), key) { }

        public BioMetricSecurityAndroid(IUserDialogs userDialogs, string keyName)
        {
            _userDialogs = userDialogs;
            _keyName = keyName;
        }

        /// <summary>
        /// Check if the device supports the biometrics given.
        /// This method assumes the app has been granted the required android.permission.USE_BIOMETRIC in the manifest.
        /// </summary>
        /// <param name="biometricType">Biometric type.</param>
        /// <returns>The biometrics available to the user.</returns>
        public BiometricType BioMetricsAvailable(BiometricType biometricType)
        {
            switch (biometricType)
            {
                // Checks run in the order face, retina, fingerprint, and the first supported one
                // wins. Face and retina always return false, so this resolves to Fingerprint or
                // None.
                case BiometricType.Any:

                    if (SupportsFacialRecognition())
                        return BiometricType.FacialRecognition;
                    if (SupportedRetinalScan())
                        return BiometricType.RetinalScan;
                    if (SupportsFingerprintAuthentication())
                        return BiometricType.Fingerprint;

                    break;
                case BiometricType.FacialRecognition:

                    break;
                case BiometricType.Fingerprint:

                    if (!SupportsFingerprintAuthentication())
                        return BiometricType.None;

                    return BiometricType.Fingerprint;

                case BiometricType.RetinalScan:

                    break;
            }

            return BiometricType.None;
        }

        /// <summary>
        /// Checks if the user has the biometric type available on their device and then authenticates them using those properties.
        /// This method assumes the app has been granted the required android.permission.USE_BIOMETRIC in the manifest.
        /// </summary>
        /// <returns>Returns true if the user successfully authenticates using the biometric type, false if the type is not supported or they fail auth.</returns>
        /// <param name="biometricType">Biometric type.</param>
        public async Task<bool> AuthenticateBiometrics(BiometricType biometricType = BiometricType.Fingerprint)
        {
            if (biometricType == BiometricType.Fingerprint)
            {
                return await AuthenticateUsingFingerprint();
            }

            return false;
        }

        private bool SupportsFacialRecognition()
        {
            return false;
        }

        private bool SupportedRetinalScan()
        {
            return false;
        }

        /// <summary>
        /// Queries the built-in fingerprint authenticator for compatibility.
        /// This method assumes the app has been granted the required android.permission.USE_BIOMETRIC in the manifest.
        /// </summary>
        /// <returns><c>true</c>, if fingerprint authentication was supportsed, <c>false</c> otherwise.</returns>
        private bool SupportsFingerprintAuthentication()
        {
            //Belt and Suspenders, check for permission in addition to just below
            if (ContextCompat.CheckSelfPermission(Xamarin.Essentials.Platform.CurrentActivity, global::Android.Manifest.Permission.UseBiometric) != global::Android.Content.PM.Permission.Granted)
            {
                return false;
            }

            // Both conditions are required: a sensor must exist and at least one finger must be
            // enrolled.
            return FingerprintManager.IsHardwareDetected && FingerprintManager.HasEnrolledFingerprints;
        }

        /// <summary>
        /// Queries the fingerprint sensor and returns the authentication result.
        /// This method assumes the app has been granted the required android.permission.USE_BIOMETRIC in the manifest.
        /// </summary>
        /// <returns>The fingerprint authentication.</returns>
        private async Task<bool> AuthenticateUsingFingerprint()
        {
            //Shouldn't be possible this would get here...but being safe.
            if (!SupportsFingerprintAuthentication())
                return false;

            // Reset so that an earlier attempt's outcome is never returned for this one.
            result = default;

            try
            {
                authenticationHandled = false;

                CryptoObjectHelper cryptoObjectHelper = new CryptoObjectHelper(_keyName);

                CancellationSignal cancellationSignal = new CancellationSignal();

                cancellationTokenSource = new CancellationTokenSource();
                var cancelToken = cancellationTokenSource.Token;

                FingerprintAuthenticationHandler authenticationHandler = new FingerprintAuthenticationHandler();

                authenticationHandler.AuthenticationHandled += FingerprintHandled;

                // Passing a null handler delivers sensor callbacks on the main looper.
                // FingerprintHandled may run while the alert below is still open.
                FingerprintManager.Authenticate(cryptoObjectHelper.BuildCryptoObject(), 0, cancellationSignal, authenticationHandler, null);

                // The await ends when the user taps CANCEL, or when FingerprintHandled cancels the
                // token, which closes the alert.
                await _userDialogs.AlertAsync("Authenticating using Fingerprint, please place your finger on the reader.", null, "CANCEL", cancelToken);


                // With no result and no callback, the user dismissed the dialog. The handler is
                // flagged before the sensor request is cancelled.
                if (!result.HasValue && !authenticationHandled)
                {
                    if (cancellationSignal != null)
                    {
                        authenticationHandler.WasCanceled = true;
                        cancellationSignal.Cancel();
                    }

                    return false;

                }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Debug.WriteLine(exc.Message);
            }

            // A result still null, for example after an exception before any callback, becomes
            // false.
            return result.GetValueOrDefault();
        }

        private void FingerprintHandled(object sender, EventArgsBiometricAuthentication authentication)
        {
            authenticationHandled = true;
            // The result must be set before the token is cancelled, because cancelling resumes the
            // awaiting method, which reads it.
            result = authentication.Success;

            //Cancel the cancel request task as it is no longer needed.
            cancellationTokenSource.Cancel();
        }
    }
}
