/*
 * Shows tracked GPS objects and geofence zones on a map, and lets the user draw and save new zones
 * or delete existing ones. On each appearance, a loop on the main thread calls RefreshObjects over
 * and over. Each call positions the map once, appends new fixes from Helper.myObjects to the
 * shared Helper.ObjectPositions history, then redraws trail polylines and custom pins. Each redraw
 * first removes the previous round's elements through the removeElements, removePins and
 * removeZones lists, so every drawn element must be recorded in one of them. In zone drawing mode,
 * map taps collect vertices, and Save_Clicked sends them to WebService as a comma-joined lat,lng
 * list before reloading the zones and leaving drawing mode.
 */
using DorteRel.Customs;
using DorteRel.Services;
using DorteRel.Services.DistanceCalculation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using DorteRel.Models;
using Newtonsoft.Json;

namespace DorteRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : ContentPage
    {
        /// <summary>
        /// While true, map taps add vertices to geoFencePositions. GeoFence_Clicked sets it and
        /// CancelGeoFence clears it.
        /// </summary>
        bool IsSetGeofence;
        /// <summary>
        /// Condition of the refresh loop, made false by OnDisappearing.
        /// </summary>
        bool IsMapDisplay;
        /// <summary>
        /// Lets RefreshObjects move the map only once per appearance. OnAppearing resets it.
        /// </summary>
        bool IsMapPositioned;
        /// <summary>
        /// Generation counter for refresh loops. Each appearance increments it and its loop keeps
        /// that value, so a loop from an earlier appearance sees a mismatch and stops.
        /// </summary>
        int refreshLoop;
        /// <summary>
        /// Trail polylines from the last refresh, which ClearMapElements removes before the next
        /// round draws.
        /// </summary>
        List<MapElement> removeElements = new List<MapElement>();
        /// <summary>
        /// Zone polygons that DrawGeoFences removes from the map before it draws the reloaded
        /// zones.
        /// </summary>
        List<MapElement> removeZones = new List<MapElement>();
        List<Pin> removePins = new List<Pin>();

        /// <summary>
        /// Vertices tapped in drawing mode, in tap order, which become the saved zone outline.
        /// </summary>
        List<Position> geoFencePositions = new List<Position>();
        /// <summary>
        /// The preview line or polygon for the tapped vertices, replaced on every tap.
        /// </summary>
        List<MapElement> TempGeoFence = new List<MapElement>();
        /// <summary>
        /// Zones from the last non-null load. The picker is filled from the same list, so its
        /// indexes match this list's order.
        /// </summary>
        List<Zone> CurrentZones = new List<Zone>();
        /// <summary>
        /// Stroke width for trails and zone outlines. It stays 4 unless a platform branch below
        /// replaces it.
        /// </summary>
        int StrokeWidth = 4;

        public MapPage()
        {
            InitializeComponent();

            // Platforms other than iOS and Android keep the default of 4.
            if (Device.RuntimePlatform == Device.iOS)
            {
                StrokeWidth = Constants.IOS_STROKE_WIDTH;
            } else if (Device.RuntimePlatform == Device.Android)
            {
                StrokeWidth = Constants.ANDROID_STROKE_WIDTH;
            }
        }

        protected override void OnAppearing()
        {
            // Clearing the position history as well makes the trails restart from the first fix
            // seen after this appearance.
            map.MapElements.Clear();
            Helper.ObjectPositions.Clear();
            IsMapDisplay = true;
            IsMapPositioned = false;
            // This appearance's generation; the loop compares it with refreshLoop on each pass.
            int loop = ++refreshLoop;
            // The refresh loop runs on the main thread because it changes map elements. Setting
            // IsMapDisplay to false in OnDisappearing ends the loop after its current delay, and
            // so does a newer loop of a later appearance.
            _ = Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Zones load once per appearance, before the first object refresh.
                    // DrawGeoFences is async void, so the loop does not wait for them.
                    DrawGeoFences();

                    // The "User" key must exist in Properties, because the dictionary indexer
                    // throws when it is absent. A null value ends the loop.
                    while (IsMapDisplay && loop == refreshLoop && Application.Current.Properties["User"] != null)
                    {
                        try
                        {
                            // Any exception from a refresh is swallowed, so one failed round does
                            // not end the loop; the next round runs after the delay.
                            _ = await RefreshObjects();
                        }
                        catch 
                        {
                        }
                        await Task.Delay(Constants.MAP_INTERVAL);
                    }
                });
            });
            base.OnAppearing();
        }

        private void FitMap()
        {
            // A tracker that has never reported has no fix to fit.
            var positions = Helper.myObjects.Where(s => s.Data != null).Select(s => new Position(s.Data.lat, s.Data.lng));

            // Latitudes and longitudes are collected separately to form a bounding box around all
            // fixes.
            List<double> lats = new List<double>();
            List<double> lngs = new List<double>();

            foreach(Position pos in positions)
            {
                lats.Add(pos.Latitude);
                lngs.Add(pos.Longitude);
            }

            // Min needs at least one fix. If every object lacks data, it throws, the refresh
            // loop's catch absorbs it, and IsMapPositioned stays false so the next round tries
            // again.
            double minLat = lats.Min();
            double maxLat = lats.Max();

            double minLng = lngs.Min();
            double maxLng = lngs.Max();

            // Midpoint of the bounding box; for example, latitudes 10 and 12 give a center
            // latitude of 11.
            double centerLat = (minLat + maxLat) / 2;
            double centerLng = (minLng + maxLng) / 2;

            // The box diagonal in kilometres becomes the radius. The corners lie about half that
            // distance from the center, so the span covers every fix with room to spare.
            double dist = GeoCodeCalc.CalcDistance(minLat, minLng, maxLat, maxLng, GeoCodeCalcMeasurement.Kilometers);
            // A single fix, or fixes at one spot, give zero distance, so a 1 km radius is used
            // instead.
            if(dist == 0d)
            {
                dist = 1d;
            }

            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(centerLat, centerLng), Distance.FromKilometers(dist)));
        }

        protected override void OnDisappearing()
        {
            IsMapDisplay = false;
            ClearMapElements();

            // The visible region is saved as JSON so that the "last" start setting can restore it
            // on the next appearance.
            Application.Current.Properties["LastMapPosition"] = JsonConvert.SerializeObject(map.VisibleRegion);

            base.OnDisappearing();
        }

        private async Task<bool> RefreshObjects()
        {
            // Settings are read on every round, so a changed start position or speed unit takes
            // effect on the next refresh.
            var setting = await Helper.GetSetting();
            // Positioning waits until objects exist, so "fit" has fixes to fit.
            if (!IsMapPositioned && Helper.myObjects.Count > 0)
            {
                if(setting.MapStartPosition == "fit")
                {
                    FitMap();
                } else if(setting.MapStartPosition == "last" && Application.Current.Properties.ContainsKey("LastMapPosition"))
                {
                    try
                    {
                        string lastPos = (string)Application.Current.Properties["LastMapPosition"];
                        var pos = JsonConvert.DeserializeObject<MapSpan>(lastPos);
                        map.MoveToRegion(pos);
                    } catch
                    {
                        // A saved region that cannot be deserialized or moved to falls back to the
                        // default 1 km view.
                        map.MoveToRegion(MapSpan.FromCenterAndRadius(Constants.DEFAULT_POSITION, Distance.FromKilometers(1.0)));
                    }
                } else
                {
                    // Any other setting value, or "last" with nothing saved, uses the default
                    // view.
                    map.MoveToRegion(MapSpan.FromCenterAndRadius(Constants.DEFAULT_POSITION, Distance.FromKilometers(1.0)));
                }
                IsMapPositioned = true;
            }

            foreach (GPSObject theObj in Helper.myObjects)
            {
                if (theObj.Data == null) continue;
                // A zero latitude or longitude counts as no fix and is skipped.
                if (theObj.Data.lat == 0 || theObj.Data.lng == 0) continue;
                if (Helper.ObjectPositions.ContainsKey(theObj.Imei))
                {
                    List<GPSObjectInfo> positions = Helper.ObjectPositions[theObj.Imei];
                    // A fix is appended only when its tracker time differs from the newest stored
                    // one, so polling the same report twice adds no duplicate point.
                    double timeDiff = (positions.Last().dt_tracker - theObj.Data.dt_tracker).TotalSeconds;
                    if (timeDiff != 0)
                    {
                        positions.Add(theObj.Data);
                        // Each object keeps its four most recent fixes; a fifth distinct fix drops
                        // the oldest.
                        if (positions.Count > 4)
                        {
                            positions.RemoveAt(0);
                        }
                    }
                }
                else
                {
                    // The first valid fix starts this object's history, keyed by IMEI.
                    Helper.ObjectPositions.Add(theObj.Imei, new List<GPSObjectInfo>() { theObj.Data });
                }
            }


            ClearMapElements();
            // Vehicles are drawn from the stored position history, not directly from the polled
            // list. A vehicle whose fix was never valid has no entry and is not drawn, nor is one
            // that the polled list no longer holds.
            foreach (KeyValuePair<string, List<GPSObjectInfo>> objPos in Helper.ObjectPositions)
            {
                var theObj = Helper.myObjects.FirstOrDefault(s => s.Imei == objPos.Key);
                if (theObj == null) continue;

                // Red with the red arrow is the default for any status other than "m" and "i".
                Color color = Color.Red;
                string imageFile = "DorteRel.arrow_red.png";

                if (theObj.Status == "m")
                {
                    color = Color.Green;
                    imageFile = "DorteRel.arrow_green.png";
                }
                else if (theObj.Status == "i")
                {
                    color = Color.Blue;
                    imageFile = "DorteRel.arrow_blue.png";
                }
                else if (theObj.Status == "s")
                {
                    color = Color.Red;
                }
                // A trail is drawn only with three or four stored fixes; with one or two, only the
                // pin appears.
                if (objPos.Value.Count > 2)
                {
                    Polyline polyLine = new Polyline { StrokeWidth = StrokeWidth, StrokeColor = Color.LawnGreen };
                    foreach (GPSObjectInfo pos in objPos.Value)
                    {
                        polyLine.Geopath.Add(new Position(pos.lat, pos.lng));
                    }
                    map.MapElements.Add(polyLine);
                    removeElements.Add(polyLine);
                }

                // The arrow is an embedded resource named by namespace and file name. The stream
                // is disposed once Helper.GetImageWithString has built the image string.
                using (Stream imageStream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream(imageFile))
                {
                    // Pin position and speed come from the newest stored fix, while the heading
                    // angle comes from the polled theObj.Data.
                    GPSObjectInfo gpsInfo = objPos.Value.Last();
                    string imgContent = Helper.GetImageWithString(imageStream, (int)theObj.Data.angle, theObj.Name + "(" + gpsInfo.speed + " " + setting.GetSpeedUnit() + ")");

                    CustomPin customPin = new CustomPin
                    {
                        Label = theObj.Name + "(" + gpsInfo.speed + " " + setting.GetSpeedUnit() + ")",
                        Name = theObj.Name,
                        Address = "",
                        Type = PinType.Place,
                        Info = theObj,
                        Image = imgContent,
                        Position = new Position(gpsInfo.lat, gpsInfo.lng)
                    };
                    // The custom pin list is created on first use. Pins are added to both lists
                    // and removed from both on refresh.
                    if (map.CustomPins == null)
                    {
                        map.CustomPins = new List<CustomPin>();
                    }
                    // The pin goes into both collections, and ClearMapElements removes it from
                    // both.
                    map.CustomPins.Add(customPin);
                    map.Pins.Add(customPin);

                    removePins.Add(customPin);
                }
            }
            return true;
        }

        public void ClearMapElements()
        {
            // Both lists are emptied after removal, so a second call in a row finds nothing to
            // remove.
            foreach (MapElement map_ele in removeElements)
            {
                map.MapElements.Remove(map_ele);
            }

            foreach (Pin pin in removePins)
            {
                // RefreshObjects adds only CustomPin objects to removePins, and it creates
                // map.CustomPins before the first add, so the cast and the list access hold.
                map.CustomPins.Remove((CustomPin)pin);
                map.Pins.Remove(pin);
            }
            removeElements.Clear();
            removePins.Clear();
        }

        /// <summary>
        /// With IsRefresh false, the picker's items are left as they are. The zone whose name
        /// equals selected gets a DodgerBlue outline instead of red.
        /// </summary>
        public async void DrawGeoFences(bool IsRefresh = true, string selected = "")
        {
            // Old polygons are removed before the await, so no zones are shown while the fetch
            // runs.
            foreach (MapElement el in removeZones)
            {
                map.MapElements.Remove(el);
            }

            WebService webService = new WebService();
            List<Zone> zones = await webService.GetZones();
            // A null result leaves the map without zones and CurrentZones unchanged.
            if (zones != null)
            {
                CurrentZones = zones;
                foreach (var zone in zones)
                {
                    IList<Position> positions = new List<Position>();

                    // Vertices holds alternating latitudes and longitudes, the format Save_Clicked
                    // sends. For example, "1.5,2.5,3.5,4.5" gives positions (1.5,2.5) and
                    // (3.5,4.5). An odd count makes vertices[i + 1] throw.
                    string[] vertices = zone.Vertices.Split(',');
                    for (int i = 0; i < vertices.Length;)
                    {
                        // Invariant culture matches how points are saved, so a device locale with
                        // comma decimals does not change parsing.
                        double lat = double.Parse(vertices[i], CultureInfo.InvariantCulture);
                        double lng = double.Parse(vertices[i + 1], CultureInfo.InvariantCulture);
                        positions.Add(new Position(lat, lng));

                        i += 2;
                    }

                    Color color = Color.Red;
                    if (zone.ZoneName == selected)
                    {
                        color = Color.DodgerBlue;
                    }


                    // Every zone gets the same semi-transparent red fill; only the stroke marks
                    // the selected one.
                    Polygon polygon = new Polygon { StrokeWidth = StrokeWidth, StrokeColor = color, FillColor = Color.FromHex("#77FF0000") };

                    foreach (Position pos in positions)
                    {
                        polygon.Geopath.Add(pos);
                    }

                    Helper.GetCenterPosition(positions.ToList());

                    removeZones.Add(polygon);
                    map.MapElements.Add(polygon);
                }

                if (IsRefresh)
                {
                    // The picker lists names in CurrentZones order, which lets SelectedIndex index
                    // CurrentZones directly.
                    pic_zone.ItemsSource = zones.Select(s => s.ZoneName).ToList();
                }
            }
        }

        public void SetPosition(Position pos)
        {
            // The current zoom radius is kept when the map has a visible region; otherwise a
            // 0.04-degree span is used.
            if (map.VisibleRegion != null)
            {
                var span = MapSpan.FromCenterAndRadius(pos, map.VisibleRegion.Radius);
                map.MoveToRegion(span);
            }
            else
            {
                var span = new MapSpan(pos, 0.04, 0.04);
                map.MoveToRegion(span);
            }
        }

        void map_MapClicked(object sender, MapClickedEventArgs e)
        {
            // Taps outside drawing mode are ignored.
            if (IsSetGeofence)
            {
                geoFencePositions.Add(e.Position);
                DrawGeoFenceTemp();
            }
        }
        private void DrawGeoFenceTemp()
        {
            ClearGeoFenceSet();
            // One vertex draws nothing after the preview is cleared, two draw a line, and three or
            // more draw a filled polygon.
            if (geoFencePositions.Count == 1)
            {
                return;
            }
            else if (geoFencePositions.Count == 2)
            {
                Polyline polyLine = new Polyline { StrokeWidth = 4, StrokeColor = Color.DodgerBlue };

                foreach (Position pos in geoFencePositions)
                {
                    polyLine.Geopath.Add(pos);
                }
                TempGeoFence.Add(polyLine);
                map.MapElements.Add(polyLine);

                return;
            }

            Polygon poly = new Polygon
            {
                StrokeWidth = 4,
                StrokeColor = Color.DodgerBlue,
                FillColor = Color.FromHex("#771E90FF")
            };

            foreach (Position pos in geoFencePositions)
            {
                poly.Geopath.Add(pos);
            }
            TempGeoFence.Add(poly);
            map.MapElements.Add(poly);
        }
        void Clear_Clicked(object sender, EventArgs e)
        {
            ClearGeoFenceSet();
            geoFencePositions.Clear();
        }
        private void ClearGeoFenceSet()
        {
            if (TempGeoFence != null)
            {
                foreach (MapElement m in TempGeoFence)
                {
                    map.MapElements.Remove(m);
                }
                TempGeoFence.Clear();
            }
        }
        async void Save_Clicked(object sender, EventArgs e)
        {
            // Saving needs at least three vertices, the same count that makes the preview a
            // polygon.
            if (geoFencePositions.Count <= 2)
            {
                DependencyService.Get<Toast>().Show("Not enough points");
                return;
            }

            if (string.IsNullOrEmpty(txt_zonename.Text))
            {
                DependencyService.Get<Toast>().Show("Please enter the zone name.");
                return;
            }


            var result = await DisplayAlert("Question?", "Would you like to create a new zone?", "Yes", "No");
            if (result)
            {
                // Positions are flattened into lat,lng,lat,lng order, which DrawGeoFences parses
                // back in pairs.
                List<double> points = new List<double>();
                foreach (Position pos in geoFencePositions)
                {
                    points.Add(pos.Latitude);
                    points.Add(pos.Longitude);
                }

                ai.IsRunning = true;
                aiLayout.IsVisible = true;

                // "zone_in" is the default; the second radio button selects "zone_out".
                string zoneType = "zone_in";
                if (rad_z_2.IsChecked)
                {
                    zoneType = "zone_out";
                }

                WebService service = new WebService();
                // Invariant culture keeps a dot as the decimal separator, since commas separate
                // the values.
                bool isSuccess = await service.CreateZone(txt_zonename.Text, zoneType, string.Join(",", points.Select(v => v.ToString(CultureInfo.InvariantCulture))));
                if (isSuccess)
                {
                    txt_zonename.Text = "";
                    DrawGeoFences();
                }
                else
                {
                    await DisplayAlert("Warning", "There was an error to process the request. Please try again." + Constants.CONTACT_MESSAGE, "Cancel");
                }

                // Drawing mode ends after success or failure, and the tapped vertices are
                // discarded either way.
                CancelGeoFence();
                ai.IsRunning = false;
                aiLayout.IsVisible = false;
            }
        }
        private void CancelGeoFence()
        {
            ClearGeoFenceSet();
            geoFencePositions.Clear();
            IsSetGeofence = false;
            stk_geofence.IsVisible = false;
            stk_clear.IsVisible = false;
        }

        void Cancel_Clicked(object sender, EventArgs e)
        {
            CancelGeoFence();
        }

        void GeoFence_Clicked(object sender, EventArgs e)
        {
            // Pressing again while drawing leaves the mode and discards the tapped vertices.
            if (IsSetGeofence)
            {
                CancelGeoFence();
            }
            else
            {
                IsSetGeofence = true;
                stk_geofence.IsVisible = true;
                stk_clear.IsVisible = true;
            }
        }

        void MapType_Changed(object sender, EventArgs e)
        {
            // The switch compares the label's text exactly with the three case strings, and other
            // text changes nothing. The chosen option's box gets the Primary color and its label
            // turns white, while the other two are inverted.
            Label label = sender as Label;
            var parent = label.Parent;
            if (label != null)
            {
                switch (label.Text)
                {
                    case "Road":
                        map.MapType = MapType.Street;

                        box1.Color = (Color)Application.Current.Resources["Primary"];
                        box2.Color = Color.White;
                        box3.Color = Color.White;

                        lbl1.TextColor = Color.White;
                        lbl2.TextColor = (Color)Application.Current.Resources["Primary"];
                        lbl3.TextColor = (Color)Application.Current.Resources["Primary"];
                        break;

                    case "Satellite":
                        map.MapType = MapType.Satellite;

                        box2.Color = (Color)Application.Current.Resources["Primary"];
                        box1.Color = Color.White;
                        box3.Color = Color.White;

                        lbl2.TextColor = Color.White;
                        lbl1.TextColor = (Color)Application.Current.Resources["Primary"];
                        lbl3.TextColor = (Color)Application.Current.Resources["Primary"];
                        break;

                    case "Hybird":
                        map.MapType = MapType.Hybrid;

                        box3.Color = (Color)Application.Current.Resources["Primary"];
                        box1.Color = Color.White;
                        box2.Color = Color.White;

                        lbl3.TextColor = Color.White;
                        lbl2.TextColor = (Color)Application.Current.Resources["Primary"];
                        lbl1.TextColor = (Color)Application.Current.Resources["Primary"];
                        break;
                }
            }
        }
        private void pic_zone_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An index of -1 means no selection. The zones are redrawn with the chosen one
            // outlined, and the picker is not reset.
            if (pic_zone.SelectedIndex >= 0)
            {
                Zone selectedZone = CurrentZones[pic_zone.SelectedIndex];
                DrawGeoFences(false, selectedZone.ZoneName);
            }
        }
        private async void RemoveZone_Tapped(object sender, EventArgs e)
        {
            if (pic_zone.SelectedIndex >= 0)
            {
                // The zone is taken before the confirmation dialog, from the list that filled the
                // picker.
                Zone selectedZone = CurrentZones[pic_zone.SelectedIndex];
                var result = await DisplayAlert("Question", "Are you sure to remove this zone?", "Yes", "No");
                if (result) 
                {
                    WebService service = new WebService();
                    bool isSuccess = await service.DeleteZone(selectedZone.ZoneId);
                    if(isSuccess)
                    {
                        DependencyService.Get<Toast>().Show("The zone " + selectedZone.ZoneName + " was successfully removed.");
                        // After a delete, the zones and picker reload and drawing mode ends; a
                        // failed delete shows nothing.
                        DrawGeoFences();
                        CancelGeoFence();
                    }
                }
            }
        }

        private void rad_z_1_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The two radio buttons are kept opposite. Setting one fires the other's handler,
            // which assigns the value this one already holds, so the exchange stops there.
            rad_z_2.IsChecked = !rad_z_1.IsChecked;
        }

        private void rad_z_2_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            rad_z_1.IsChecked = !rad_z_2.IsChecked;
        }
    }
}
