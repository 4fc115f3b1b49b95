/*
 * Tests fingerprint sign-in through the app's IBioMetricSecurity against the fake device's
 * fingerprint sensor, its enrolled-finger flag, its granted permissions and the UserDialogs alert
 * list. SignIn starts an authentication, waits for the alert it opens, lets the test act as the
 * user, then awaits the result. Tests that turn off the sensor, the enrolment or the permission
 * restore them in finally blocks, because the device is shared by all tests.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SylaFen.Abstractions;
using Xunit;
using D = Android.Device;

namespace Tests
{
    public class BiometricTests
    {
        static IBioMetricSecurity Bio => App.Resolve<IBioMetricSecurity>();

        /// <summary>
        /// The alert list is locked here and wherever this class reads it.
        /// </summary>
        static int AlertCount()
        {
            lock (UserDialogs.Alerts)
                return UserDialogs.Alerts.Count;
        }

        // Starts a fingerprint sign-in, waits for its alert, lets the user act, and gives the result.
        static async Task<(bool Result, Alert Alert)> SignIn(Action<Alert> user)
        {
            // The count is taken before the call so that SignIn picks up the alert this call
            // opens, even when earlier tests left alerts in the list.
            var before = AlertCount();
            var task = Bio.AuthenticateBiometrics(BiometricType.Fingerprint);
            // The authentication task is already running; this polls for up to 5 seconds until a
            // new alert appears.
            Assert.True(SpinWait.SpinUntil(() => AlertCount() > before, 5000));
            Alert alert;
            lock (UserDialogs.Alerts)
                alert = UserDialogs.Alerts.Last();
            Assert.True(alert.IsOpen);
            user(alert);
            // If no result arrives within 5 seconds, WaitAsync throws a TimeoutException and the
            // test fails.
            return (await task.WaitAsync(TimeSpan.FromSeconds(5)), alert);
        }

        [Fact]
        public async Task RecognisedFingerSignsIn()
        {
            Assert.Equal(BiometricType.Fingerprint, Bio.BioMetricsAvailable(BiometricType.Fingerprint));
            var (result, alert) = await SignIn(_ => D.TouchFingerprintSensor(true));
            Assert.True(result);
            Assert.StartsWith("Authenticating using Fingerprint", alert.Message);
            // The alert's only button is labelled CANCEL, and a recognised finger closes the
            // alert.
            Assert.Equal("CANCEL", alert.OkText);
            Assert.False(alert.IsOpen);
        }

        [Fact]
        public void AvailabilityNeedsPermissionSensorAndEnrolledFinger()
        {
            // Any resolves to Fingerprint, the one type this device offers, while the other types
            // give None.
            Assert.Equal(BiometricType.Fingerprint, Bio.BioMetricsAvailable(BiometricType.Any));
            Assert.Equal(BiometricType.None, Bio.BioMetricsAvailable(BiometricType.FacialRecognition));
            Assert.Equal(BiometricType.None, Bio.BioMetricsAvailable(BiometricType.RetinalScan));
            try
            {
                // Each of enrolment, sensor and the UseBiometric permission is taken away on its
                // own, and each alone makes fingerprint unavailable.
                D.FingerprintEnrolled = false;
                Assert.Equal(BiometricType.None, Bio.BioMetricsAvailable(BiometricType.Fingerprint));
                Assert.Equal(BiometricType.None, Bio.BioMetricsAvailable(BiometricType.Any));
                D.FingerprintEnrolled = true;
                D.FingerprintSensor = false;
                Assert.Equal(BiometricType.None, Bio.BioMetricsAvailable(BiometricType.Fingerprint));
                D.FingerprintSensor = true;
                D.GrantedPermissions.Remove(Android.Manifest.Permission.UseBiometric);
                Assert.Equal(BiometricType.None, Bio.BioMetricsAvailable(BiometricType.Fingerprint));
                Assert.Equal(BiometricType.None, Bio.BioMetricsAvailable(BiometricType.Any));
            }
            finally
            {
                D.FingerprintEnrolled = D.FingerprintSensor = true;
                D.GrantedPermissions.Add(Android.Manifest.Permission.UseBiometric);
            }
        }

        [Fact]
        public async Task UnrecognisedFingerCancelNoPermissionAndOtherTypesFail()
        {
            Assert.True((await SignIn(_ => D.TouchFingerprintSensor(true))).Result);
            // Tapping the alert's cancel button gives false, and so does an unrecognised finger.
            Assert.False((await SignIn(a => a.Tap())).Result);
            var (result, alert) = await SignIn(_ => D.TouchFingerprintSensor(false));
            Assert.False(result);
            Assert.False(alert.IsOpen);

            // None of the next three calls may open an alert, which the count check at the end
            // confirms.
            var before = AlertCount();
            Assert.False(await Bio.AuthenticateBiometrics(BiometricType.Any));
            Assert.False(await Bio.AuthenticateBiometrics(BiometricType.FacialRecognition));
            try
            {
                D.GrantedPermissions.Remove(Android.Manifest.Permission.UseBiometric);
                Assert.False(await Bio.AuthenticateBiometrics(BiometricType.Fingerprint));
            }
            finally
            {
                D.GrantedPermissions.Add(Android.Manifest.Permission.UseBiometric);
            }
            Assert.Equal(before, AlertCount());
        }
    }
}
