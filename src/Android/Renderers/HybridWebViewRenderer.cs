/*
 * Hosts HybridWebView in an Android WebView with JavaScript and DOM storage enabled, and relays
 * calls between the Forms element and page script. OnElementChanged creates the native view if it
 * is missing, moves the element's reload and script-invoke events from the old element to the new
 * one, registers the jsBridge interface and loads the element's URL. Later Source changes reload
 * the URL. The Client class reports finished loads back through a weak reference; the renderer
 * then injects the invokeMobileMethod helper and raises the element's load-finished callback.
 * Client also catches two payment URLs at page start, forwards them through MessagingCenter and
 * skips the base OnPageStarted for them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using Java.Interop;
using SylaFen.Android;
using SylaFen.Android.Classes;
using SylaFen.Android.Renderers;
using SylaFen.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(HybridWebViewRenderer))]
namespace SylaFen.Android.Renderers
{
    public class HybridWebViewRenderer : ViewRenderer<HybridWebView, global::Android.Webkit.WebView>
    {
        /// <summary>
        /// Injected after every finished load so page script can call invokeMobileMethod(data),
        /// which forwards to the jsBridge interface added in OnElementChanged.
        /// </summary>
        const string JavaScriptFunction = "function invokeMobileMethod(data){jsBridge.invokeAction(data);}";
        global::Android.Webkit.WebView _webView;

        /// <summary>
        /// Static hook: while it is set, every renderer that builds its native control uses the
        /// client it returns instead of a default Client.
        /// </summary>
        public static Func<HybridWebViewRenderer, Client> GetWebViewClientDelegate;

        public HybridWebViewRenderer() : this(null)
        {
        }

        public HybridWebViewRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Webkit.WebView CreateNativeControl()
        {
            _webView = new global::Android.Webkit.WebView(Context);
            _webView.SetWebChromeClient(new WebChromeClient());
            _webView.Settings.JavaScriptEnabled = true;
            _webView.Settings.DomStorageEnabled = true;
            // This bridge is registered under the name CSharp at creation; a separate bridge named
            // jsBridge is added for each element in OnElementChanged.
            _webView.AddJavascriptInterface(new JavaScriptBridge(this), "CSharp");
            
            _webView.SetWebViewClient(GetWebViewClient());
            return _webView;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            base.OnElementChanged(e);

            // Builds and attaches the WebView only when none exists, so moving the renderer to a
            // new element reuses the same native view.
            if (Control == null)
            {
                var webView = CreateNativeControl();

                SetNativeControl(webView);
            }

            if(e.OldElement != null)
            {
                e.OldElement.InvokeJavaRequested -= ElementOnInvokeJavaRequested;
                e.OldElement.ReloadPageRequest -= ElementOnReloadPageRequest;

                // Removing the old jsBridge before the new element adds its own keeps only one
                // jsBridge registration on the view.
                Control?.RemoveJavascriptInterface("jsBridge");
                e.OldElement.Cleanup();
            }

            if (e.NewElement != null && Element != null && Control != null)
            {
                Element.ReloadPageRequest += ElementOnReloadPageRequest;

                Element.InvokeJavaRequested += ElementOnInvokeJavaRequested;

                Control.AddJavascriptInterface(new JavaScriptBridge(this), "jsBridge");

                // With no source, the events and the bridge stay wired, but nothing is loaded.
                if(Element.Source == null)
                {
                    return;
                }

                // Source must be a UrlWebViewSource; the cast throws for any other WebViewSource
                // type.
                HandleNavigationInjection((Xamarin.Forms.UrlWebViewSource)Element.Source);
            }
        }

        private void ElementOnInvokeJavaRequested(object sender, string function)
        {
            // Runs the given script by loading a javascript: URL, e.g. "foo()" becomes
            // "javascript:foo()".
            Control.LoadUrl("javascript:" + function);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == HybridWebView.SourceProperty.PropertyName)
            {
                // The sender is the element itself, and the same UrlWebViewSource cast rule
                // applies.
                HandleNavigationInjection((Xamarin.Forms.UrlWebViewSource)((HybridWebView)sender).Source);
            }
        }

        protected virtual Client GetWebViewClient()
        {
            // The static delegate, when set, takes precedence over the default Client.
            if(GetWebViewClientDelegate != null)
            {
                return GetWebViewClientDelegate(this);
            }

            return new Client(this);
        }

        public void OnPageFinished()
        {
            InjectJs(JavaScriptFunction);
            // The element may already be detached when a load finishes, hence the null-conditional
            // call.
            Element?.OnLoadFinished(this, System.EventArgs.Empty);
        }

        private void HandleNavigationInjection(UrlWebViewSource source)
        {
            // A null source or a null URL loads an empty string.
            Control.LoadUrl(source?.Url ?? "");
        }


        private void InjectJs(string script)
        {
            // Any exception from the load is swallowed, so a failed injection doesn't stop
            // OnPageFinished from raising the load-finished callback.
            if (Control != null && script != null)
            {
                try
                {
                    Control.LoadUrl($"javascript: {script}");
                }
                catch (Exception)
                {
                }
            }
        }

        public override bool DispatchTouchEvent(global::Android.Views.MotionEvent e)
        {

            // Asks ancestors not to intercept this gesture, so scrolls reach the WebView instead
            // of an enclosing scroll container.
            Parent.RequestDisallowInterceptTouchEvent(true);
            return base.DispatchTouchEvent(e);
        }

        void ElementOnReloadPageRequest(object sender, System.EventArgs args)
        {
            Control?.Reload();
        }
    }
    
    public class Client : WebViewClient
    {
        /// <summary>
        /// A weak reference keeps the client from holding the renderer alive; once the renderer is
        /// collected, finished-load callbacks are dropped.
        /// </summary>
        protected readonly WeakReference<HybridWebViewRenderer> WebHybrid;

        public Client(HybridWebViewRenderer webHybrid)
        {
            WebHybrid = new WeakReference<HybridWebViewRenderer>(webHybrid);
        }

    
        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);

            if (WebHybrid != null && WebHybrid.TryGetTarget(out var hybridWebView))
            {
                hybridWebView.OnPageFinished();
            }
        }

        public override void OnPageStarted(global::Android.Webkit.WebView view, string url, Bitmap favicon)
        {
            // A URL with this Google Pay prefix that carries returnUrl is sent as TOUCH_GOOGLEPAY.
            // A URL containing both web/Square/Payment and &card=cnon is sent as CNON. Both
            // messages come from a new object each time, and neither case calls
            // base.OnPageStarted.
            if (url.StartsWith("https://pay.google.com/gp/p/ui/pay?ng=true") && url.Contains("returnUrl"))
            {
                MessagingCenter.Send<object, string>(new object(), "TOUCH_GOOGLEPAY", url);
                return;
            }
            else if (url.Contains("web/Square/Payment") && url.Contains( "&card=cnon"))
            {
                MessagingCenter.Send<object, string>(new object(), "CNON", url);
                return;
            }

            base.OnPageStarted(view, url, favicon);
        }
    }
}
