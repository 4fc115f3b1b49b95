// Stand-in for Xamarin.Forms.Maps and its Android renderer: a map of pins, drawn as markers on a GoogleMap.
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms.Maps
{
    public readonly record struct Position(double Latitude, double Longitude);

    public class Pin
    {
        public string Label { get; set; }
        public Position Position { get; set; }
    }

    public class Map : View
    {
        public IList<Pin> Pins { get; } = new List<Pin>();
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, MapView>
    {
        public MapRenderer(Context context) : base(context)
        {
        }

        protected GoogleMap NativeMap { get; private set; }

        /// <summary>The map view comes with the first element, and its map is ready at once.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            if (e.NewElement == null || Control != null)
                return;
            SetNativeControl(new MapView(Context));
            OnMapReady(Control.Map);
        }

        /// <summary>Draws each of the element's pins as a marker.</summary>
        protected virtual void OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            foreach (var pin in Element.Pins)
                map.AddMarker(CreateMarker(pin));
        }

        protected virtual MarkerOptions CreateMarker(Pin pin) => new MarkerOptions().SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
    }
}
