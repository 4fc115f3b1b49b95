/*
 * Registers a renderer for every Xamarin.Forms Entry on Android. After the base renderer has
 * created the native text field, it makes that field's background transparent.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;



[assembly: ExportRenderer(typeof(Entry), typeof(SylaFen.Android.Renderers.BorderlessEntryRenderer))]
namespace SylaFen.Android.Renderers
{
    class BorderlessEntryRenderer : EntryRenderer
    {
        public BorderlessEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // Styling runs only once the base call has produced a native control.
            if (Control != null)
            {
                 Control.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
            }
        }
    }
}
