/*
 * Checks app startup on a device: the main entry exists, the launch opened SplashActivity and then
 * MainActivity, and the container resolves each listed service interface to its Android
 * implementation class. IsType demands the exact class, so a subclass or wrapper registered in its
 * place fails the test.
 */
using System.Linq;
using SylaFen.Abstractions;
using SylaFen.Android;
using SylaFen.Android.Implementations;
using SylaFen.Android.Services;
using SylaFen.Droid.Implementations;
using SylaFen.Services;
using SylaFen.Services.Interfaces;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void LauncherBringsUpMainActivityWhichRegistersEveryPlatformClass()
        {
            Assert.NotNull(App.Main);
            // Take(2) compares only the first two activities in the snapshot, in order; any later
            // ones are ignored.
            Assert.Equal(new[] { "SplashActivity", "MainActivity" }, Android.Device.Snapshot().Select(a => a.GetType().Name).Take(2));

            Assert.IsType<SettingsProviderAndroid>(App.Resolve<ISettingsProvider>());
            Assert.IsType<BioMetricSecurityAndroid>(App.Resolve<IBioMetricSecurity>());
            Assert.IsType<DeviceHelper>(App.Resolve<IDeviceHelper>());
            Assert.IsType<NetworkHelper>(App.Resolve<INetworkHelper>());
            Assert.IsType<FileDownloader>(App.Resolve<IFileDownloader>());
            Assert.IsType<LoyaltyHelper>(App.Resolve<ILoyaltyHelper>());
            Assert.IsType<RegisterPushServiceDroid>(App.Resolve<IRegisterPushService>());
            Assert.IsType<CardScannerCardIo>(App.Resolve<ICardScanner>());
            Assert.IsType<StatusBar>(App.Resolve<IStatusBarPlatformSpecific>());
            Assert.IsType<AndroidDateTimeService>(App.Resolve<IDateTimeService>());
            Assert.IsType<AndroidFirebaseService>(App.Resolve<IFirebaseLogger>());
            Assert.IsType<DroidUpdateService>(App.Resolve<IUpdateService>());
        }
    }
}
