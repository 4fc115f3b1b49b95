/*
 * Reports the device's IP address and Wi-Fi SSID and clears web cookies and the WebView cache.
 * Both address properties resolve the host name through DNS on each read and take only the first
 * address returned, so two reads can differ if the addresses change in between.
 */
using Android.Content;
using Android.Webkit;
using Android.Net.Wifi;
using System;
using Android.Net;
using SylaFen.Abstractions;
using System.Net;

using Console = System.Diagnostics.Debug;

using Xamarin.Essentials;

namespace SylaFen.Android.Implementations
{
    public class NetworkHelper : INetworkHelper
    {
        private readonly Context _appContext;

        public NetworkHelper(Context appContext)
        {
            _appContext = appContext;
        }

        public string IpAddress
        {
            get
            {
                var ipAddress = GetIpAddressObject();
                return ipAddress?.ToString();
            }
        }

        public byte[] IpAddressBytes
        {
            get
            {
                var ipAddress = GetIpAddressObject();
                return ipAddress?.GetAddressBytes();
            }
        }

        public string WirelessSsid
        {
            get
            {
                WifiManager manager = (WifiManager)_appContext.GetSystemService(Context.WifiService);
                // Gives an empty string when the Wi-Fi system service is not available.
                return manager?.ConnectionInfo.SSID ?? "";
            }
        }

        /// <summary>
        /// Removes every cookie and session cookie through CookieManager, then creates a temporary
        /// WebView only to clear the shared cache, including disk files. Any exception is
        /// swallowed, so callers get no failure signal.
        /// </summary>
        public void ClearCookie(string cookieSite)
        {
            try
            {
                var cookieManager = CookieManager.Instance;
                cookieManager.RemoveAllCookies(null);
                cookieManager.RemoveSessionCookies(null);


                var webView = new WebView(_appContext);
                webView.ClearCache(true);
                webView.ClearCache(false);

                webView.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Returns null when DNS gives no addresses, which makes IpAddress and IpAddressBytes null
        /// too; the first entry may be IPv4 or IPv6.
        /// </summary>
        private IPAddress GetIpAddressObject()
        {
            IPAddress[] ipAddress = Dns.GetHostAddresses(Dns.GetHostName());

            if (ipAddress.Length == 0)
                return null;

            return ipAddress[0];
        }
    }
}
