/*
 * Renders CustomMap on Android with Google Maps. OnElementChanged captures the map's MapPins
 * collection. OnMapReady hooks the info-window click handler and installs this renderer as the
 * info-window adapter. CreateMarker picks one of two drawable icons for each pin by its label. On
 * an info-window click, the marker's coordinates are matched back against the captured pins, and
 * the click throws when no pin matches. Both adapter methods return null, which leaves the map's
 * default info window in place.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using SylaFen.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomMap), typeof(SylaFen.Android.Renderers.CustomMapRenderer))]
namespace SylaFen.Android.Renderers
{
    public class CustomMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        /// <summary>
        /// Pins of the current CustomMap, searched by GetCustomPin; this must be set before any
        /// info-window click arrives.
        /// </summary>
        IEnumerable<Pin> customPins;

        public CustomMapRenderer(Context context) : base(context)
        {
        }
        

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);
            // Unhooks the handler that OnMapReady subscribed, so a detached element no longer
            // receives clicks.
            if (e.OldElement != null)
            {
                NativeMap.InfoWindowClick -= OnInfoWindowClick;
            }

            if (e.NewElement != null)
            {
                // The cast relies on the export attribute binding this renderer to CustomMap.
                var customMap = (CustomMap)e.NewElement;
                customPins = customMap.MapPins;
               
            }
        }


        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);
            
            // Subscribed here rather than in OnElementChanged because NativeMap is only usable
            // once the map is ready.
            NativeMap.InfoWindowClick += OnInfoWindowClick;
            NativeMap.SetInfoWindowAdapter(this);
        }

        protected override MarkerOptions CreateMarker(Pin pin)
        {
            var marker = new MarkerOptions();
            marker.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
          
            // Only a label exactly equal to USERLOCATION gets nighthglogo5; every other pin,
            // including one with a null label, gets nightlogo5.
            if ("USERLOCATION".Equals(pin.Label))
            {
                marker.SetIcon(BitmapDescriptorFactory.FromResource(SylaFen.Android.Resource.Drawable.nighthglogo5));
            }
            else
            {
                marker.SetIcon(BitmapDescriptorFactory.FromResource(SylaFen.Android.Resource.Drawable.nightlogo5));
            }
           
            return marker;
        }

        void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            var customPin = GetCustomPin(e.Marker);
            if(customPin == null)
            {
                throw new System.Exception("Custom pin not found");
            }
        }

        global::Android.Views.View GoogleMap.IInfoWindowAdapter.GetInfoContents(Marker marker)
        {
            return null;
        }

        global::Android.Views.View GoogleMap.IInfoWindowAdapter.GetInfoWindow(Marker marker)
        {
            return null;
        }

        private Pin GetCustomPin(Marker annotation)
        {
            var position = new Xamarin.Forms.Maps.Position(annotation.Position.Latitude, annotation.Position.Longitude);

            // Returns the first pin whose Position equals the marker's, so pins that share
            // coordinates resolve to whichever comes first.
            foreach (var pin in customPins)
            {
                if (pin.Position == position)
                {
                    return pin;
                }
            }
            return null;
        }
    }
}
