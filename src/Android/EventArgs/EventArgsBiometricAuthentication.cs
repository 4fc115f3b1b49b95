/*
 * Carries the outcome of one biometric attempt as a single Success flag.
 */
namespace SylaFen.Android.EventArgs
{
    public class EventArgsBiometricAuthentication : System.EventArgs
    {
        public bool Success { get; set; }
    }
}
