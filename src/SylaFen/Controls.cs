/*
 * Defines Xamarin.Forms controls whose platform renderers do the real work. HybridWebView turns
 * calls into events or a stored callback. KerningLabel adds a bindable Kerning value, and
 * CustomMap carries a list of pins.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace SylaFen.Controls
{
    public class HybridWebView : WebView
    {
        /// <summary>
        /// Holds at most one callback. RegisterAction replaces any earlier one and Cleanup drops
        /// it. InvokeAction, which the Android JavaScriptBridge reaches from the page, does nothing
        /// while none is set.
        /// </summary>
        Action<string> _action;

        public event EventHandler ReloadPageRequest;
        public event EventHandler<string> InvokeJavaRequested;
        public event EventHandler LoadFinished;

        public void RegisterAction(Action<string> callback)
        {
            _action = callback;
        }

        public void Cleanup()
        {
            _action = null;
        }

        public void InvokeAction(string data)
        {
            _action?.Invoke(data);
        }

        public void ReloadPage()
        {
            ReloadPageRequest?.Invoke(this, EventArgs.Empty);
        }

        public void InvokeJava(string function)
        {
            InvokeJavaRequested?.Invoke(this, function);
        }

        public void OnLoadFinished(object sender, EventArgs e)
        {
            LoadFinished?.Invoke(sender, e);
        }
    }

    public class KerningLabel : Label
    {
        /// <summary>
        /// The default value must be the double 0.0; an int literal would not match the double
        /// return type and BindableProperty.Create rejects it.
        /// </summary>
        public static readonly BindableProperty KerningProperty = BindableProperty.Create(nameof(Kerning), typeof(double), typeof(KerningLabel), 0.0);

        public double Kerning
        {
            get => (double)GetValue(KerningProperty);
            set => SetValue(KerningProperty, value);
        }
    }

    public class CustomMap : Map
    {
        public List<Pin> MapPins { get; set; } = new List<Pin>();
    }
}
