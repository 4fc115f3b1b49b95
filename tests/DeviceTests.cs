/*
 * Tests IDeviceHelper, INetworkHelper and IFileDownloader against the fake Android device. The
 * device records opened intents, permission requests and dialogs, and keeps a set of URI schemes
 * that have a handler, a set of granted permissions and the Play Services status. Sdk and the
 * try/finally blocks change the API level or the device state only for the length of one check and
 * then restore it. A local HttpListener serves the download test.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.OS;
using Android.Webkit;
using SylaFen.Abstractions;
using Xamarin.Android.Net;
using Xunit;

namespace Tests
{
    public class DeviceTests
    {
        static IDeviceHelper H => App.Resolve<IDeviceHelper>();
        /// <summary>
        /// Email is sent through a chooser, so Mail unwraps the intent the chooser carries under
        /// ExtraIntent.
        /// </summary>
        static Intent Last => Device.Opened.Last();
        static Intent Mail => (Intent)Last.GetParcelableExtra(Intent.ExtraIntent);

        /// <summary>
        /// SdkInt is restored in finally, so an assertion that throws inside act leaves the API
        /// level unchanged.
        /// </summary>
        static void Sdk(int sdk, Action act)
        {
            var old = Build.VERSION.SdkInt;
            Build.VERSION.SdkInt = (BuildVersionCodes)sdk;
            try { act(); } finally { Build.VERSION.SdkInt = old; }
        }

        [Fact]
        public void DeviceInfo()
        {
            // The package that is actually running and the configured application identifier are
            // expected to differ.
            Assert.Equal(("com.zennovel.SylaFen", "com.drarovik.sellabex"), (H.ActualApplicationIdentifier, H.ApplicationIdentifier));
            Assert.Equal((Device.AndroidId, Build.Model, Build.VERSION.Release, "1.0"), (H.GetDeviceId, H.DeviceModel, H.DeviceOsVersion, H.ApplicationVersion));
            // The three results, joined, must equal exactly a#B, which pins how a blank family
            // name and a null style are handled.
            Assert.Equal("a#B", H.ReturnFontName("a", "B") + H.ReturnFontName(" ", "B") + H.ReturnFontName("a", null));
            Assert.IsType<AndroidClientHandler>(H.GetHttpClientHandler());
            // At API 20 the helper falls back to the plain HttpClientHandler instead of
            // AndroidClientHandler.
            Sdk(20, () => Assert.IsType<HttpClientHandler>(H.GetHttpClientHandler()));
        }

        [Fact]
        public void PermissionsOnlyMissingFromApi23()
        {
            // Only the first HandlePermissions call may add a request: at API 22 nothing is asked,
            // and once all three permissions are granted nothing is missing, so the total grows by
            // one.
            var n = Device.PermissionRequests.Count;
            H.HandlePermissions();
            var (perms, code) = Device.PermissionRequests.Last();
            Assert.Equal(0, code);
            // Only the last dotted segment of each permission name is compared.
            Assert.Equal(new[] { "ACCESS_COARSE_LOCATION", "ACCESS_FINE_LOCATION", "CALL_PHONE" }, perms.Select(p => p.Split('.').Last()));
            Sdk(22, H.HandlePermissions);
            Device.GrantedPermissions.UnionWith(perms);
            try { H.HandlePermissions(); }
            finally { Device.GrantedPermissions.ExceptWith(perms); }
            Assert.Equal(n + 1, Device.PermissionRequests.Count);
        }

        [Fact]
        public void PlayServicesCheck()
        {
            try
            {
                // Status 0 passes with an empty message, status 1 names its status in the message,
                // and status 10 gets the generic message.
                Assert.Equal((true, ""), (H.LocationPrerequisites(out var m), m));
                Device.PlayServicesStatus = 1;
                Assert.Equal((false, "Google Play Service: SERVICE_MISSING"), (H.LocationPrerequisites(out m), m));
                Device.PlayServicesStatus = 10;
                Assert.Equal((false, "Unknown Google Play Service error"), (H.LocationPrerequisites(out m), m));
            }
            finally { Device.PlayServicesStatus = 0; }
        }

        [Fact]
        public void DialUnlessBlankOrNoDialer()
        {
            H.DialNumber("555");
            Assert.Equal((Intent.ActionCall, "tel:555"), (Last.Action, Last.Data.ToString()));
            var n = Device.Opened.Count;
            // A blank number opens nothing, and neither does a valid number once no handler for
            // tel is registered; the unchanged count covers both.
            H.DialNumber(" ");
            Device.Handlers.Remove("tel");
            try { H.DialNumber("555"); }
            finally { Device.Handlers.Add("tel"); }
            Assert.Equal(n, Device.Opened.Count);
        }

        [Fact]
        public void EmailChooserWithNonBlankExtras()
        {
            H.SendEmail("a@b.c", "Hi", "Text");
            // The chooser is titled Share using: and wraps an ACTION_SEND intent of type
            // message/rfc822.
            Assert.Equal((Intent.ActionChooser, "Share using:", Intent.ActionSend, "message/rfc822"), (Last.Action, Last.Extras.GetString(Intent.ExtraTitle), Mail.Action, Mail.Type));
            Assert.Equal(new object[] { new[] { "a@b.c" }, "Hi", "Text" }, new[] { Intent.ExtraEmail, Intent.ExtraSubject, Intent.ExtraText }.Select(Mail.Extras.Get));
            // A blank subject and an omitted body are left out, so only the address extra remains.
            H.SendEmail("a@b.c", " ");
            Assert.Equal(new[] { Intent.ExtraEmail }, Mail.Extras.KeySet());
        }

        [Fact]
        public void SmsOrAlert()
        {
            H.SendSms("555", "Hi");
            Assert.Equal(("smsto:555", "Hi"), (Last.Data.ToString(), Last.Extras.GetString("sms_body")));
            var n = Device.Opened.Count;
            // With no smsto handler nothing is opened, and an error dialog is shown instead.
            Device.Handlers.Remove("smsto");
            try { H.SendSms("555"); }
            finally { Device.Handlers.Add("smsto"); }
            Assert.Equal(n, Device.Opened.Count);
            Assert.True(Device.Dialogs.Last() is { Title: "Issue sending SMS", IsShowing: true });
        }

        [Fact]
        public void NetworkInfo()
        {
            var (net, ssid) = (App.Resolve<INetworkHelper>(), Device.WifiSsid);
            // The expected address is the first one that DNS returns for the host name.
            var ip = Dns.GetHostAddresses(Dns.GetHostName())[0];
            Assert.Equal((ip.ToString(), ssid), (net.IpAddress, net.WirelessSsid));
            Assert.Equal(ip.GetAddressBytes(), net.IpAddressBytes);
            // A null SSID from the device is reported as an empty string.
            Device.WifiSsid = null;
            try { Assert.Equal("", net.WirelessSsid); }
            finally { Device.WifiSsid = ssid; }
        }

        [Fact]
        public void ClearCookie()
        {
            // The cache-clear count is read first, so the test can show that ClearCookie also
            // clears the WebView cache.
            var (url, jar, clears) = ("https://shop.example", CookieManager.Instance, WebView.CacheClears);
            jar.SetCookie(url, "b=2; Max-Age=3600");
            App.Resolve<INetworkHelper>().ClearCookie(url);
            Assert.Null(jar.GetCookie(url));
            Assert.True(WebView.CacheClears > clears);
        }

        [Fact]
        public async Task DownloadPerApi()
        {
            // Binding to port 0 lets the OS pick a free port; the listener is then stopped so that
            // HttpListener can take that port.
            var (tcp, server) = (new TcpListener(IPAddress.Loopback, 0), new HttpListener());
            tcp.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)tcp.LocalEndpoint).Port}/";
            tcp.Stop();
            server.Prefixes.Add(url);
            server.Start();
            var (body, old, d) = (new byte[] { 1, 2, 250 }, Build.VERSION.SdkInt, App.Resolve<IFileDownloader>());
            // Every request gets the same body: /f is answered with 200 and any other path with
            // 404.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var c = await server.GetContextAsync();
                    c.Response.StatusCode = c.Request.Url.AbsolutePath == "/f" ? 200 : 404;
                    c.Response.Close(body, false);
                }
            });
            try
            {
                Assert.Equal(body, await d.DownloadFile(url + "f"));
                // At the default API level a 404 throws HttpRequestException, while at API 23 the
                // same 404 gives null.
                await Assert.ThrowsAsync<HttpRequestException>(() => d.DownloadFile(url + "x"));
                Build.VERSION.SdkInt = (BuildVersionCodes)23;
                Assert.Equal(body, await d.DownloadFile(url + "f"));
                Assert.Null(await d.DownloadFile(url + "x"));
            }
            finally { Build.VERSION.SdkInt = old; server.Stop(); }
        }
    }
}
