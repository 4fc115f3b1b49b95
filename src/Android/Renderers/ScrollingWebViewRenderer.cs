/*
 * Registers a renderer for every Xamarin.Forms WebView on Android. On each touch dispatch it asks
 * its parent to stop intercepting touch events, so a WebView inside a scrolling container receives
 * its own scroll gestures.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;


[assembly: ExportRenderer(typeof(WebView), typeof(SylaFen.Android.Renderers.ScrollingWebViewRenderer))]
namespace SylaFen.Android.Renderers
{
    class ScrollingWebViewRenderer : WebViewRenderer
    {
        public ScrollingWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            
            base.OnElementChanged(e);
        }

        public override bool DispatchTouchEvent(global::Android.Views.MotionEvent e)
        {
            
            Parent.RequestDisallowInterceptTouchEvent(true);
            return base.DispatchTouchEvent(e);
        }
    }
}
