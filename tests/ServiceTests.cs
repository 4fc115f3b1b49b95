/*
 * Tests the date-time service, the analytics logger, the update service and the status bar against
 * the shared storage and service layer and the fake device. Each test saves the order, the
 * application profile, the API level and the device values it changes, and puts them back in a
 * finally block, because all tests share one running app.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using SylaFen.Abstractions;
using SylaFen.Models;
using SylaFen.Models.AAAA.Application;
using SylaFen.Models.AAAA.CartOrder;
using SylaFen.Services;
using SylaFen.Services.Interfaces;
using Xunit;
using static Android.OS.Build;
using Dev = Android.Device;

namespace Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Times may differ by up to 61 seconds, since GetLocalTimeNow drops its seconds and the
        /// two clocks are read at different moments.
        /// </summary>
        static void Near(DateTime e, DateTime a) => Assert.InRange((e - a).TotalSeconds, -61, 61);

        [Fact]
        public void MerchantTimeIsUtcPlusOffsetElseLocalNow()
        {
            var store = App.Resolve<IStorageService>();
            var (order, sdk) = (store.OrderData, VERSION.SdkInt);
            var time = App.Resolve<IDateTimeService>();
            try
            {
                store.OrderData = new ModelOrderData();
                // An order with no merchant location gives the device's local time.
                Near(DateTime.Now, time.GetLocalTimeNow());
                // An offset of −330 minutes puts merchant time 5.5 hours behind UTC, the same at
                // API 34 and at API 33.
                store.OrderData.CurrentMerchantLocation = new ModelMerchantLocation { LocationData = new ModelLocationData { TimeZoneOffset = -330 } };
                foreach (var level in new[] { 34, 33 })
                {
                    VERSION.SdkInt = (BuildVersionCodes)level;
                    Near(DateTime.UtcNow.AddMinutes(-330), time.GetLocalTimeNow());
                }
                // The result always has its seconds set to zero.
                Assert.Equal(0, time.GetLocalTimeNow().Second);
            }
            finally
            {
                (store.OrderData, VERSION.SdkInt) = (order, sdk);
            }
        }

        [Fact]
        public void EachAnalyticsCallLogsItsEvent()
        {
            var log = App.Resolve<IFirebaseLogger>();
            var p = new mParticle.Xamarin.Product[0].ToList();
            log.AddPaymentMethod("v", 7); log.AddShippingInfo("a", "z"); log.AddToCart(new CartOrderItem()); log.AppOpen();
            log.BeginCheckout("m"); log.ECommercePurchase(p); log.Login(3); log.LogOut("e", "4"); log.Purchase(p);
            log.RemoveFromCart(p); log.SelectItem("m", "i"); log.SelectPromotion("p"); log.SignUp(5); log.ViewCard("v");
            log.ViewItem("i"); log.ViewItemList("l");
            // The last 16 events must appear in call order, each as its name followed by key=value
            // pairs. LogOut("e", "4") logs userId=4 and email=e, and ViewCard logs view_cart with
            // no parameters.
            Assert.Equal(new[]
            {
                "add_payment_info card=v userId=7", "add_shipping_info user=a deliveryZoneId=z", "add_to_cart cartOrderItem={}", "app_open",
                "begin_checkout menuId=m", "ecommerce_purchase products=[]", "login userId=3", "Logout userId=4 email=e", "purchase products=[]",
                "remove_from_cart products=[]", "select_item menuId=m menuItemId=i", "select_promotion item=p", "sign_up userId=5", "view_cart",
                "view_item itemId=i", "view_item_list listId=l"
            }, Firebase.Analytics.FirebaseAnalytics.Events.TakeLast(16).Select(e => string.Join(" ", e.Parameters.KeySet().Select(k => k + "=" + e.Parameters.GetString(k)).Prepend(e.Name))));
        }

        [Fact]
        public async Task UpdateOnlyAboveVersionCodeStoreFallsBackToWeb()
        {
            var sl = App.Resolve<IServiceLayer>();
            var (profile, sdk) = (sl.CurrentApplicationProfile, VERSION.SdkInt);
            var update = App.Resolve<IUpdateService>();
            var id = "details?id=com.zennovel.SylaFen";
            try
            {
                // At both API levels, a latest version of 1 means no update and 2 means an update.
                foreach (var (level, version, expected) in new[] { (27, "1", false), (27, "2", true), (28, "1", false), (28, "2", true) })
                {
                    VERSION.SdkInt = (BuildVersionCodes)level;
                    sl.CurrentApplicationProfile = new ModelApplicationProfile { LastVersion = new ModelAppVersion { Version = version } };
                    Assert.Equal(expected, await update.CheckForUpdates());
                }
                await update.OpenStore();
                // OpenStore opens the market: link first; without a market handler it opens the
                // Play Store web page instead.
                Assert.Equal("market://" + id, Dev.Opened.Last().Data.ToString());
                Dev.Handlers.Remove("market");
                await update.OpenStore();
                Assert.Equal("https://play.google.com/store/apps/" + id, Dev.Opened.Last().Data.ToString());
            }
            finally
            {
                (sl.CurrentApplicationProfile, VERSION.SdkInt) = (profile, sdk);
                // The market handler is put back even if a check failed after it was removed.
                Dev.Handlers.Add("market");
            }
        }

        [Fact]
        public void StatusBarColourPicksTextShadeAndHeight()
        {
            var bar = App.Resolve<IStatusBarPlatformSpecific>();
            var w = App.Main.Window;
            var (color, ui, sdk, height) = (w.StatusBarColor, w.DecorView.SystemUiVisibility, VERSION.SdkInt, Dev.StatusBarHeight);
            (int, int) Bar() => (w.StatusBarColor, (int)w.DecorView.SystemUiVisibility);
            try
            {
                bar.SetStatusBarColor(Xamarin.Forms.Color.FromRgb(20, 30, 90));
                // A dark colour is set as is, with visibility flags of 0; white gives −1, the ARGB
                // for opaque white, together with flag 8192.
                Assert.Equal((unchecked((int)0xFF141E5A), 0), Bar());
                bar.SetStatusBarColor(Xamarin.Forms.Color.White);
                Assert.Equal((-1, 8192), Bar());
                VERSION.SdkInt = (BuildVersionCodes)22;
                bar.SetStatusBarColor(Xamarin.Forms.Color.Black);
                // At API 22 the call changes nothing, so the values from the white call remain.
                Assert.Equal((-1, 8192), Bar());
                Assert.Equal(63, bar.GetStatusBarHeight());
                Dev.StatusBarHeight = null;
                // With no height from the device the result is −1.
                Assert.Equal(-1, bar.GetStatusBarHeight());
            }
            finally
            {
                (w.DecorView.SystemUiVisibility, VERSION.SdkInt, Dev.StatusBarHeight) = (ui, sdk, height);
                w.SetStatusBarColor(new Android.Graphics.Color(color));
            }
        }
    }
}
