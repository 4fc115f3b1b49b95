/*
 * Registers a renderer for every Xamarin.Forms Editor on Android. Once the native control exists,
 * it clears the control's background to transparent and aligns its text to the view's end edge.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(Editor), typeof(SylaFen.Android.Renderers.BorderlessEditorRenderer))]
namespace SylaFen.Android.Renderers
{
    class BorderlessEditorRenderer : EditorRenderer
    {
        public BorderlessEditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            // Control is only available after the base call has built the native view, so styling
            // must come after it.
            if (Control != null)
            {
                Control.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
                Control.TextAlignment = global::Android.Views.TextAlignment.ViewEnd;
            }

        }
    }
}
