/*
 * Renders Xamarin.Forms elements with the app's custom Android renderers onto the fake views and
 * checks what those views receive. Render places each renderer inside a parent ViewGroup, so the
 * tests can see whether a touch asks the parent not to intercept. The HybridWebView tests cover
 * page loads, the JavaScript bridge and the messages the renderer sends for payment URLs; the rest
 * cover label spacing, map markers and the plain renderers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TextAlignment = Android.Views.TextAlignment;
using MotionEvent = Android.Views.MotionEvent;
using ViewGroup = Android.Views.ViewGroup;
using Android.Widget;
using SylaFen.Android;
using SylaFen.Android.Classes;
using SylaFen.Android.Renderers;
using SylaFen.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Tests
{
    public class RendererTests
    {
        static (T R, ViewGroup Parent) Render<T>(VisualElement element)
        {
            // The parent exists so that DisallowIntercept can be read after a touch.
            var parent = new ViewGroup(App.Main);
            var renderer = Platform.CreateRendererWithContext(element, App.Main);
            parent.AddView((Android.Views.View)renderer);
            return ((T)renderer, parent);
        }

        [Fact]
        public void HybridWebViewLoadsBridgesAndRunsJavaScript()
        {
            var page = new HybridWebView { Source = "https://a/" };
            string got = null;
            int finished = 0;
            page.RegisterAction(data => got = data);
            page.LoadFinished += (s, e) => finished++;
            var (r, parent) = Render<HybridWebViewRenderer>(page);
            var web = r.Control;
            // Rendering loads the source and then injects invokeMobileMethod, which forwards data
            // to jsBridge.invokeAction.
            Assert.Equal(new[] { "https://a/", "javascript: function invokeMobileMethod(data){jsBridge.invokeAction(data);}" }, web.Loaded);
            // LoadFinished fires once for each page load.
            Assert.Equal(1, finished);
            ((JavaScriptBridge)web.JavascriptInterfaces["jsBridge"]).InvokeAction("{1}");
            Assert.Equal("{1}", got);
            page.InvokeJava("go()");
            page.Source = "https://b/";
            page.ReloadPage();
            // The filter drops only the injected lines, which carry a space after javascript:;
            // InvokeJava loads javascript:go() with no space. Skip(1) drops the first page.
            Assert.Equal(new[] { "javascript:go()", "https://b/", "https://b/" }, web.Loaded.Where(u => !u.StartsWith("javascript: ")).Skip(1));
            // The loads counted are the first page, the new source and the reload.
            Assert.Equal(3, finished);
            r.DispatchTouchEvent(new MotionEvent());
            Assert.True(parent.DisallowIntercept);

            // Once the renderer moves to a new element, the old page's action and JavaScript calls
            // no longer take effect.
            r.SetElement(new HybridWebView());
            web.Loaded.Clear();
            page.InvokeAction("x");
            page.InvokeJava("old()");
            Assert.Equal("{1}", got);
            Assert.Empty(web.Loaded);
        }

        [Fact]
        public void HybridWebViewSendsGooglePayAndCnon()
        {
            var sent = new List<string>();
            var me = new object();
            // An order with a gateway is set before the pay URL is loaded.
            PaymentTests.Order(1m, "g");
            MessagingCenter.Subscribe<object, string>(me, "TOUCH_GOOGLEPAY", (s, url) => sent.Add("G " + url));
            MessagingCenter.Subscribe<object, string>(me, "CNON", (s, url) => sent.Add("C " + url));
            try
            {
                var page = new HybridWebView();
                Render<HybridWebViewRenderer>(page);
                const string pay = "https://pay.google.com/gp/p/ui/pay?ng=true", sq = "https://s/web/Square/Payment?";
                // Only the pay URL with returnUrl sends TOUCH_GOOGLEPAY, and only the Square URL
                // with a parameter before card=cnon sends CNON.
                foreach (var url in new[] { pay + "&returnUrl=r", pay, sq + "x=1&card=cnon", sq + "card=cnon" })
                    page.Source = url;
                Assert.Equal(new[] { "G " + pay + "&returnUrl=r", "C " + sq + "x=1&card=cnon" }, sent);
            }
            finally
            {
                MessagingCenter.Unsubscribe<object, string>(me, "TOUCH_GOOGLEPAY");
                MessagingCenter.Unsubscribe<object, string>(me, "CNON");            }
        }

        [Fact]
        public void KerningLabelShowsTextSpacedByKerning()
        {
            var label = new KerningLabel { Text = "Hi", Kerning = 5 };
            var text = Render<KerningLabelRenderer>(label).R.Control;
            // Letter spacing is the kerning divided by 10: 5 gives 0.5 and 12 gives 1.2, and it is
            // updated when the property changes.
            Assert.Equal(("Hi", 0.5f), (text.Text, text.LetterSpacing));
            label.Kerning = 12;
            label.Text = "Yo";
            Assert.Equal(("Yo", 1.2f), (text.Text, text.LetterSpacing));
        }

        [Fact]
        public void CustomMapDrawsPinsAndFindsClickedPin()
        {
            // The USERLOCATION pin gets its own icon, and every other pin gets the logo.
            var user = new Pin { Label = "USERLOCATION", Position = new Position(1, 2) };
            var shop = new Pin { Label = "Shop", Position = new Position(3, 4) };
            var map = new CustomMap { MapPins = { user, shop } };
            foreach (var pin in new[] { user, shop, new Pin { Label = "Gone", Position = new Position(5, 6) } })
                map.Pins.Add(pin);
            var google = Render<CustomMapRenderer>(map).R.Control.Map;
            var logo = Resource.Drawable.nightlogo5;
            Assert.Equal(new[] { (1.0, 2.0, Resource.Drawable.nighthglogo5), (3.0, 4.0, logo), (5.0, 6.0, logo) },
                google.Markers.Select(m => (m.Position.Latitude, m.Position.Longitude, m.Icon.ResourceId)));
            google.ClickInfoWindow(google.Markers[1]);
            // The Gone pin is drawn because it is in Pins, but it is not in MapPins, so clicking
            // its info window throws.
            Assert.Equal("Custom pin not found", Assert.Throws<Exception>(() => google.ClickInfoWindow(google.Markers[2])).Message);
        }

        [Fact]
        public void PlainEntryEditorWebViewAndLabel()
        {
            var entry = Render<ViewRenderer<Entry, EditText>>(new Entry()).R.Control;
            var editor = Render<ViewRenderer<Editor, EditText>>(new Editor()).R.Control;
            // Both edit controls get a background of 0; the entry keeps Inherit alignment while
            // the editor gets ViewEnd.
            Assert.Equal((0, TextAlignment.Inherit), (entry.BackgroundColor, entry.TextAlignment));
            Assert.Equal((0, TextAlignment.ViewEnd), (editor.BackgroundColor, editor.TextAlignment));
            var (web, parent) = Render<WebViewRenderer>(new WebView());
            // The stock web view renderer also asks its parent not to intercept touches.
            web.DispatchTouchEvent(new MotionEvent());
            Assert.True(parent.DisallowIntercept);
            Assert.Equal("Hello", Render<NormalLabelRenderer>(new Label { Text = "Hello" }).R.Control.Text);
        }
    }
}
