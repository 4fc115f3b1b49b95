using System;
using AndroidX.Core.Hardware.Fingerprint;
using SylaFen.Android.EventArgs;

namespace SylaFen.Android.Classes
{
    /// <summary>
    /// Reports the sensor's outcome once: a recognised finger as success, a failure or an error as
    /// no success. Once WasCanceled is set, nothing is reported.
    /// </summary>
    public class FingerprintAuthenticationHandler : FingerprintManagerCompat.AuthenticationCallback
    {
        public event EventHandler<EventArgsBiometricAuthentication> AuthenticationHandled;

        public bool WasCanceled { get; set; }

        public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
        {
            Handled(true);
        }

        public override void OnAuthenticationFailed()
        {
            Handled(false);
        }

        public override void OnAuthenticationError(int errMsgId, string errString)
        {
            Handled(false);
        }

        private void Handled(bool success)
        {
            if (!WasCanceled)
                AuthenticationHandled?.Invoke(this, new EventArgsBiometricAuthentication { Success = success });
        }
    }
}
