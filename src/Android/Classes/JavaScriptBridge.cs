using System;
using Android.Webkit;
using Java.Interop;
using SylaFen.Android.Renderers;

namespace SylaFen.Android.Classes
{
    /// <summary>
    /// The object the page reaches as jsBridge: invokeAction(data) hands the data to the renderer's
    /// HybridWebView.
    /// </summary>
    public class JavaScriptBridge : Java.Lang.Object
    {
        readonly WeakReference<HybridWebViewRenderer> _hybridWebViewRenderer;

        public JavaScriptBridge(HybridWebViewRenderer hybridRenderer)
        {
            _hybridWebViewRenderer = new WeakReference<HybridWebViewRenderer>(hybridRenderer);
        }

        [JavascriptInterface]
        [Export("invokeAction")]
        public void InvokeAction(string data)
        {
            if (_hybridWebViewRenderer.TryGetTarget(out var hybridRenderer))
                hybridRenderer.Element?.InvokeAction(data);
        }
    }
}
