/*
 * Registers a renderer for every Xamarin.Forms Label on Android. It only defers to LabelRenderer
 * and adds no behaviour of its own.
 */
using SylaFen.Android;
using SylaFen.Android.Renderers;
using SylaFen.Controls;
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(Label), typeof(NormalLabelRenderer))]
namespace SylaFen.Android.Renderers
{
    public class NormalLabelRenderer : LabelRenderer
    {
        public NormalLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
        }

    }
}
