/*
 * Renders KerningLabel on Android. It copies the label's text to the native TextView and applies
 * the label's Kerning as letter spacing whenever an element is attached or its Kerning or Text
 * property changes.
 */
using SylaFen.Android;
using SylaFen.Android.Renderers;
using SylaFen.Controls;
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using System.ComponentModel;

[assembly: ExportRenderer(typeof(KerningLabel), typeof(KerningLabelRenderer))]
namespace SylaFen.Android.Renderers
{
   
    public class KerningLabelRenderer : LabelRenderer
    {
        public KerningLabelRenderer(Context context) : base(context)
        {
            AutoPackage = false;

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            // Kerning is applied on attach only when both the new element and the native control
            // exist.
            if (e.NewElement != null && Control != null)
            {
                SetKerning();
            }
        }

        private void SetKerning()
        {
            // Does nothing for plain Labels, since only KerningLabel carries a Kerning value.
            if (Element is KerningLabel kerningLabel && Control != null)
            {
                Control.Text = kerningLabel.Text;

                // LetterSpacing exists only from API 21 on; older devices get the text but no
                // spacing. Kerning is scaled down by ten, and Android measures LetterSpacing in
                // ems.
                if ((int)global::Android.OS.Build.VERSION.SdkInt >= 21)
                    Control.LetterSpacing = (float)( kerningLabel.Kerning / 10);

            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Text changes also re-run SetKerning, so the copied text and the spacing stay in
            // step.
            if (e.PropertyName == KerningLabel.KerningProperty.PropertyName ||
                e.PropertyName == Label.TextProperty.PropertyName)
            {
                SetKerning();
            }
        }

    }
}
