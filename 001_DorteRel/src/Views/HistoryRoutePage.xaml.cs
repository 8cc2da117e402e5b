/*
 * Shows a recorded travel history on a map. The constructor picks a stroke width by platform,
 * centres and zooms the map on the history points, draws the path as a red line with pins for
 * non-moving details, and then fetches zones from the web service and draws each one as a filled
 * red polygon. The route and the pins both read Helper.myHistory, which must be filled before the
 * page is built. A handler on the map-type labels switches the map type and moves the highlight
 * colours between their boxes and labels.
 */
using DorteRel.Customs;
using DorteRel.Models;
using DorteRel.Services;
using DorteRel.Services.DistanceCalculation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace DorteRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryRoutePage : ContentPage
    {
        /// <summary>
        /// Stays 0 on any platform other than iOS or Android, since neither branch sets it there.
        /// </summary>
        int StrokeWidth;
        public HistoryRoutePage()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == Device.iOS)
            {
                StrokeWidth = Constants.IOS_STROKE_WIDTH;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                StrokeWidth = Constants.ANDROID_STROKE_WIDTH;
            }
            // FitMap and DrawRoute finish before the constructor returns. DrawGeoFences is async
            // void, so the zone polygons appear later, and its exceptions are not caught here.
            FitMap();
            DrawRoute();
            DrawGeoFences();
        }
        /// <summary>
        /// The polyline joins the history points in the order Histories yields them. Pins go into
        /// both map.HistoryPins and map.Pins, one per detail whose Route is not Moving.
        /// </summary>
        private void DrawRoute()
        {
            IList<Position> route = new List<Position>();

            foreach (var s in Helper.myHistory.Histories)
            {
                route.Add(new Position(s.lat, s.lng));
            }
            Polyline poly = new Polyline
            {
                StrokeWidth = StrokeWidth,
                StrokeColor = Xamarin.Forms.Color.Red,

            };
            foreach (Position p in route) { poly.Geopath.Add(p); }
            map.MapElements.Add(poly);
            map.HistoryPins.Clear();
            foreach (var s in Helper.myHistory.HistoryDetails)
            {
                if (s.Route!= RouteType.Moving)
                {
                    var pin = new HistoryRoutePin
                    {
                        Label = "",
                        Address = "",
                        RType = s.Route,
                        Route = s.Route.ToString(),
                        RouteTime = s.From.ToString(),
                        Position = new Position(s.Lat, s.Lng)
                    };
                    if (map.HistoryPins == null)
                        map.HistoryPins = new List<HistoryRoutePin>();
                    map.HistoryPins.Add(pin);
                    map.Pins.Add(pin);
                }
            }
        }
        /// <summary>
        /// Each Zone.Vertices string is a flat comma-separated list of alternating latitude and
        /// longitude. For example, "1.5,2.5,3.5,4.5" gives the vertices (1.5,2.5) and (3.5,4.5). If
        /// GetZones returns null, nothing is drawn.
        /// </summary>
        public async void DrawGeoFences()
        {
            WebService webService = new WebService();
            List<Zone> zones=await webService.GetZones();
            if (zones != null)
            {
                foreach (var zone in zones)
                {
                    IList<Position> positions = new List<Position>();
                    var vertices = zone.Vertices.Split(',');
                    for (int i = 0; i < vertices.Length; i = i + 2)
                    {
                        // Invariant culture makes '.' the decimal separator whatever the device
                        // locale is, so a value such as "1.5" parses the same everywhere.
                        double lat = Double.Parse(vertices[i], CultureInfo.InvariantCulture);
                        double lng = Double.Parse(vertices[i + 1], CultureInfo.InvariantCulture);
                        positions.Add(new Position(lat, lng));
                    }
                    Polygon poly = new Polygon
                    {
                        StrokeWidth = StrokeWidth,
                        StrokeColor = Xamarin.Forms.Color.Red,
                        FillColor = Color.FromHex("#77FF0000")

                    };
                    foreach (Position p in positions) { poly.Geopath.Add(p); }
                    map.MapElements.Add(poly);
                }

            }

        }
        /// <summary>
        /// The map is centred on the midpoint of the points' bounding box. The radius is 0.7 times
        /// the diagonal distance between its corners. A 10 km diagonal gives a 7 km radius, which
        /// covers the box's 5 km half-diagonal with some margin.
        /// </summary>
        private void FitMap()
        {
            //get min and max 
            var positions = Helper.myHistory.Histories.Select(h => new Position(h.lat, h.lng));

            List<double> lats = new List<double>();
            List<double> lngs = new List<double>();
            foreach (Position position in positions)
            {
                lats.Add(position.Latitude);
                lngs.Add(position.Longitude);
            }
            // Min and Max throw InvalidOperationException when Histories is empty, so this page
            // expects at least one history point.
            double minLat = lats.Min();
            double maxLat = lats.Max();
            double minLng = lngs.Min();
            double maxLng = lngs.Max();
            double lat = (minLat + maxLat) / 2;
            double lng = (minLng + maxLng) / 2;
            double mapDist = GeoCodeCalc.CalcDistance(minLat, minLng, maxLat, maxLng, GeoCodeCalcMeasurement.Kilometers);
            // The distance is zero when every point is the same, which would make an empty region.
            // A 1 km substitute gives a 0.7 km radius instead.
            if (mapDist == 0) mapDist = 1;
            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(lat, lng), Distance.FromKilometers(mapDist * 0.7)));
        }

        /// <summary>
        /// Only a Label sender is handled, and it is chosen by its exact Text, so a label whose
        /// text matches no case changes nothing. The chosen pair gets a Primary box with white
        /// text, and the other two get white boxes with Primary text. The pairs are box1/lbl1 for
        /// Road, box2/lbl2 for Satellite and box3/lbl3 for Hybird.
        /// </summary>
        private void MapType_Changed(object sender, EventArgs e)
        {
            if (sender is Label l)
            {
                switch (l.Text)
                {
                    case "Road":
                        map.MapType = MapType.Street;
                        box1.Color = (Xamarin.Forms.Color)Application.Current.Resources["Primary"];
                        box2.Color = Xamarin.Forms.Color.White;
                        box3.Color = Xamarin.Forms.Color.White;
                        lbl1.TextColor = Xamarin.Forms.Color.White;
                        lbl2.TextColor = (Xamarin.Forms.Color)Application.Current.Resources["Primary"];
                        lbl3.TextColor = (Xamarin.Forms.Color)Application.Current.Resources["Primary"];
                        break;
                    case "Satellite":
                        map.MapType = MapType.Satellite;
                        box2.Color = (Xamarin.Forms.Color)Application.Current.Resources["Primary"];
                        box1.Color = Xamarin.Forms.Color.White;
                        box3.Color = Xamarin.Forms.Color.White;
                        lbl2.TextColor = Xamarin.Forms.Color.White;
                        lbl1.TextColor = (Xamarin.Forms.Color)Application.Current.Resources["Primary"];
                        lbl3.TextColor = (Xamarin.Forms.Color)Application.Current.Resources["Primary"];
                        break;
                    case "Hybird":
                        map.MapType = MapType.Hybrid;
                        box3.Color = (Xamarin.Forms.Color)Application.Current.Resources["Primary"];
                        box1.Color = Xamarin.Forms.Color.White;
                        box2.Color = Xamarin.Forms.Color.White;
                        lbl3.TextColor = Xamarin.Forms.Color.White;
                        lbl2.TextColor = (Xamarin.Forms.Color)Application.Current.Resources["Primary"];
                        lbl1.TextColor = (Xamarin.Forms.Color)Application.Current.Resources["Primary"];
                        break;
                }
            }
        }
    }
}
