/*
 * Shows one tracked device, chosen by the Imei query value, on a map and polls its data on a timer
 * while the page is visible. Each poll updates the name, status, timestamp and battery bar, adds
 * the newest fix to a short trail in Helper.ObjectPositions, then clears and redraws trail lines
 * and arrow pins for every entry there. Zones are fetched from WebService and drawn as polygons.
 * While drawing mode is on, map taps collect points for a new zone, which Save_Clicked sends as a
 * flat lat,lng list before the zones are redrawn. Trails, pins, zone polygons and the draft zone
 * each live in their own list, so each group can be removed without touching the others.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DorteRel.Customs;
using DorteRel.Models;
using DorteRel.Services;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace DorteRel.Views
{
    [QueryProperty(nameof(MyImei), "Imei")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ObjectMapPage : ContentPage
    {
        /// <summary>
        /// IsSetGeofence makes map taps add zone points. IsMapDisplay is true from OnAppearing
        /// until OnDisappearing and gates the poll loop.
        /// </summary>
        bool IsSetGeofence, IsMapDisplay;
        /// <summary>
        /// Incremented on each appearance. Each poll loop keeps the value it started with and stops
        /// once a newer one exists, so only the latest loop keeps polling.
        /// </summary>
        int refreshLoop;
        private string myImei { get; set; }
        /// <summary>
        /// Filled by Shell from the "Imei" query parameter. Used to find this page's device and to
        /// build the routes to the detail and command pages.
        /// </summary>
        public string MyImei
        {
            get
            {
                return myImei;
            }
            set
            {
                myImei = value;
            }
        }
        /// <summary>
        /// Trail polylines added by the last refresh. ClearMapElements removes exactly these, so
        /// zone polygons and the draft zone stay on the map.
        /// </summary>
        private List<MapElement> removeElements = new List<MapElement>();
        /// <summary>
        /// Zone polygons drawn by DrawGeoFences, which removes them from the map before drawing the
        /// current zones.
        /// </summary>
        private List<MapElement> removeZones = new List<MapElement>();
        /// <summary>
        /// Pins added by the last refresh. They are removed from both CustomPins and Pins.
        /// </summary>
        private List<Pin> removePins = new List<Pin>();
        /// <summary>
        /// Points tapped in drawing mode, in tap order. They become the new zone's vertices.
        /// </summary>
        private List<Position> geoFencePositions = new List<Position>();
        /// <summary>
        /// The draft line or polygon currently showing geoFencePositions.
        /// </summary>
        private List<MapElement> TempGeoFence = new List<MapElement>();
        /// <summary>
        /// Zones from the last successful fetch. The picker's selected index is used directly as an
        /// index into this list.
        /// </summary>
        private List<Zone> CurrentZones = new List<Zone>();
        /// <summary>
        /// Width for trail lines only, chosen per platform. Zone outlines use a fixed 4.
        /// </summary>
        private int StrokeWidth = 4;
        public ObjectMapPage()
        {
            InitializeComponent();
            // The battery bar grows as its right margin shrinks from 30. Starting at 30 shows an
            // empty bar until the first data arrives.
            obj_batteryimg.Margin = new Thickness(0, 0, 30, 0);
            if (Device.RuntimePlatform == "iOS")
            {
                StrokeWidth = Constants.IOS_STROKE_WIDTH;
            }
            else if (Device.RuntimePlatform == "Android")
            {
                StrokeWidth = Constants.ANDROID_STROKE_WIDTH;
            }
        }
        /// <summary>
        /// The last object a refresh handled. Its timestamp lets RefreshObjects skip unchanged
        /// polls. It is reset on disappearing, so the next appearance draws at once.
        /// </summary>
        GPSObject prevObject = null;
        protected override void OnAppearing()
        {
            var currentObj = Helper.myObjects.FirstOrDefault(s => s.Imei == MyImei);
            if (currentObj != null)
            {
                obj_name.Text = currentObj.Name;
                // Only the ABLTE and GTLTE device types show the command panel.
                if (currentObj.Device == "ABLTE" || currentObj.Device == "GTLTE")
                {
                    stk_command.IsVisible = true;
                }
                else
                {
                    stk_command.IsVisible = false;
                }
            }
            // Both the map and the shared trail dictionary are emptied, so trails from an earlier
            // visit start over for every device.
            this.map.MapElements.Clear();
            Helper.ObjectPositions.Clear();
            IsMapDisplay = true;
            // Captured by the loop below. A later OnAppearing raises refreshLoop, which ends this
            // loop.
            int loop = ++refreshLoop;
            Task.Run(() =>
            {
                // Map elements and labels are touched, so the loop is marshalled back onto the UI
                // thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Not awaited, because the method is async void. Zones appear when their fetch
                    // completes, and the first poll can run before that.
                    DrawGeoFences();
                    // Runs on the UI thread, so each await yields between refreshes instead of
                    // blocking. The loop stops once OnDisappearing clears IsMapDisplay, a later
                    // appearance starts its own loop or the "User" property becomes null.
                    // Exceptions from a refresh are swallowed so a single failed poll does not end
                    // polling.
                    while (IsMapDisplay && loop == refreshLoop && Application.Current.Properties["User"] != null)
                    {
                        try
                        {
                            await RefreshObjects();
                        }
                        catch {};
                        await Task.Delay(Constants.MAP_INTERVAL);
                    }
                });
            });
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            // The poll loop sees this at its next condition check, so a refresh that is already
            // awaiting can still finish.
            IsMapDisplay = false;
            ClearMapElements();
            prevObject = null;
            base.OnDisappearing();
        }
        /// <summary>
        /// Returns false when the poll is skipped as unchanged and true after a redraw. The loop
        /// ignores the result.
        /// </summary>
        private async Task<bool> RefreshObjects()
        {
            // The setting is read on every poll because it supplies the speed unit for pin labels.
            var userSetting = await Helper.GetSetting();
            var obj = Helper.myObjects.FirstOrDefault(s => s.Imei == myImei);
            // Skips the redraw when the tracker timestamp has not changed since the last drawn
            // object. The object may be missing from Helper.myObjects, so obj may be null here.
            if(prevObject != null 
                && obj?.Data?.dt_tracker == prevObject.Data?.dt_tracker)
            {
                return false;
            }
            // Set even when obj is null or has no fix. If obj is null, the next poll cannot skip
            // because prevObject is null.
            prevObject = obj;
            // A latitude or longitude of exactly 0 counts as no fix. The header and trail are then
            // left as they are, but the redraw below still runs from the existing trails.
            if (obj != null && obj.Data != null 
                && obj.Data.lat != 0 && obj.Data.lng != 0 )
            {
                obj_update.Text = "Last updated: " + Helper.ConvertTimeZoneToDeviceTime(obj.Data.dt_tracker).ToString();
                obj_status.Text = "Status: " + obj.StatusString;
                try
                {
                    // The level is scaled onto the 30-unit bar. For example, battery 50 gives 15,
                    // so the margin becomes 15 and half the bar shows. At 100 the margin is 0. Any
                    // exception here is swallowed so the trail update still runs.
                    int batteryLength = (int)((obj.Data.battery * 30) / 100);
                    obj_batteryimg.Margin = new Thickness(0, 0, 30 - batteryLength, 0);
                    obj_battery.Text = string.Format("{0}%", (int)obj.Data.battery);
                    if (obj.Data.battery < 20)
                    {
                        obj_batteryimg.Color = Color.Red;
                    }
                    else
                    {
                        obj_batteryimg.Color = Color.FromHex("#00c000");
                    }
                }
                catch { };
                
                //------------ Update Object positions --------------------

                if (Helper.ObjectPositions.ContainsKey(obj.Imei))
                {
                    var pos = Helper.ObjectPositions[obj.Imei];
                    // A fix is appended only when its timestamp differs from the last stored one.
                    // The trail is capped at four points: after the fifth distinct fix it holds
                    // fixes 2 to 5.
                    if ((pos.Last().dt_tracker - obj.Data.dt_tracker).TotalSeconds != 0)
                    {
                        pos.Add(obj.Data);
                        if (pos.Count > 4)
                        {
                            pos.RemoveAt(0);
                        }
                    }
                    
                }
                else
                {
                    // The first fix for a device starts its trail with a single point.
                    Helper.ObjectPositions.Add(obj.Imei, new List<GPSObjectInfo> { obj.Data });
                }
            }
            // Everything from the previous refresh is removed and redrawn from scratch.
            ClearMapElements();
            foreach (var objPos in Helper.ObjectPositions)
            {
                var myObj = Helper.myObjects.FirstOrDefault(s => s.Imei == objPos.Key);
                // A tracker that the polled list no longer holds is not drawn.
                if (myObj == null) continue;
                // Status "m" gives a green arrow and "i" a blue one. "s" and any other status give
                // red.
                Color color = Color.Red;
                string imgUrl = "DorteRel.arrow_red.png";
                if (myObj.Status == "m")
                {
                    color = Color.Green;
                    imgUrl = "DorteRel.arrow_green.png";
                }
                else if (myObj.Status == "s")
                {
                    color = Color.Red;
                }
                else if (myObj.Status == "i")
                {
                    color = Color.Blue;
                    imgUrl = "DorteRel.arrow_blue.png";
                }
                // The arrow image is read from the assembly's embedded resources under the chosen
                // name.
                using (var stream = this.GetType().GetTypeInfo().Assembly.GetManifestResourceStream(imgUrl))
                {
                    // A trail line needs more than two points, so it first appears on the third
                    // distinct fix and never spans more than four.
                    if (objPos.Value.Count > 2)
                    {
                        var polyLine = new Polyline
                        {
                            StrokeColor = Color.LawnGreen,
                            StrokeWidth = StrokeWidth,
                        };
                        foreach (var pol in objPos.Value)
                        {
                            polyLine.Geopath.Add(new Position(pol.lat, pol.lng));
                        }
                        map.MapElements.Add(polyLine);
                        removeElements.Add(polyLine);
                    }
                    // The pin sits at the newest trail point and its label uses that point's
                    // speed. The arrow's rotation comes from the device's current polled angle.
                    var geoObjInfo = objPos.Value.Last();
                    var lbl_text = myObj.Name + "(" + geoObjInfo.speed.ToString() +" "+ userSetting.GetSpeedUnit()+ ")";
                    var obj_img = Helper.GetImageWithString(stream, (int)myObj.Data.angle, lbl_text);
                    var pin = new CustomPin()
                    {
                        Label = lbl_text,
                        Name = myObj.Name,
                        Address = "",
                        Type = PinType.Place,
                        Info = myObj,
                        Image = obj_img,
                        Position = new Position(geoObjInfo.lat, geoObjInfo.lng),
                    };
                    // Centers the map on each pin. When several entries exist, the last pin drawn
                    // decides the view.
                    SetPosition(pin.Position);
                    // CustomPins is created the first time it is needed. Each pin is added to both
                    // lists and removed from both by ClearMapElements.
                    if (map.CustomPins == null)
                    {
                        map.CustomPins = new List<CustomPin>();
                    }
                    
                    map.CustomPins.Add(pin);
                    map.Pins.Add(pin);
                    removePins.Add(pin);
                }
            }
            return true;

        }
        /// <summary>
        /// Removes only what the refreshes added, then forgets those elements. Called before every
        /// redraw and when the page disappears.
        /// </summary>
        public void ClearMapElements()
        {
            foreach(var ele in removeElements)
            {
                map.MapElements.Remove(ele);
            }
            foreach(var pin in removePins)
            {
                // The cast holds because removePins is only filled with CustomPin objects.
                map.CustomPins.Remove((CustomPin)pin);
                map.Pins.Remove(pin);
            }
            removeElements.Clear();
            removePins.Clear();
        }
        /// <summary>
        /// Redraws all zones, outlining the one named selected in DodgerBlue. With IsRefresh false
        /// the picker's items are kept, so its selection survives. If GetZones returns null, the
        /// old polygons are already removed, none are drawn, and CurrentZones keeps its previous
        /// list.
        /// </summary>
        public async void DrawGeoFences(bool IsRefresh = true, string selected="")
        {
            foreach(var m in removeZones)
            {
                map.MapElements.Remove(m);
            }
            var ws = new WebService();
            var zones = await ws.GetZones();
            if (zones != null)
            {
                CurrentZones = zones;
                foreach(var zone in zones)
                {
                    IList<Position> geofencePositions = new List<Position>();
                    // Vertices is a flat comma list of lat,lng pairs, e.g. "1.5,2.5,3.5,4.5" gives
                    // two positions. Parsing uses the invariant culture, so a decimal point is
                    // expected whatever the device's locale.
                    var vertices = zone.Vertices.Split(',');
                    // Steps two values at a time. An odd number of values, or a value that is not
                    // a number, makes this loop throw.
                    for (int i = 0; i < vertices.Length; i += 2)
                    {
                        var lat = double.Parse(vertices[i], CultureInfo.InvariantCulture);
                        var lng = double.Parse(vertices[i + 1], CultureInfo.InvariantCulture);
                        geofencePositions.Add(new Position(lat, lng));
                    }
                    Color color = Color.Red;
                    // Zones are matched by name, so zones that share a name are all highlighted.
                    if(zone.ZoneName == selected)
                    {
                        color= Color.DodgerBlue;
                    }
                    var polygon = new Polygon
                    {
                        StrokeColor = color,
                        StrokeWidth = 4f,
                        FillColor = Color.FromHex("#77FF0000")
                    };

                    foreach (var position in geofencePositions)
                    {
                        polygon.Geopath.Add(position);
                    }
                    Helper.GetCenterPosition(geofencePositions.ToList());
                    removeZones.Add(polygon);
                    map.MapElements.Add(polygon);
                }
                if (IsRefresh)
                {
                    pic_zone.ItemsSource = zones.Select(s => s.ZoneName).ToList();
                }
            }
        }
        /// <summary>
        /// Keeps the current zoom radius when a visible region exists. Before the map has one, a
        /// fixed span of 0.04 degrees each way is used.
        /// </summary>
        public async void SetPosition(Position pos)
        {
            if (map.VisibleRegion != null)
            {
                var mapSpan = MapSpan.FromCenterAndRadius(pos, map.VisibleRegion.Radius);
                map.MoveToRegion(mapSpan);
            }
            else
            {
                var mapSpan = new MapSpan(pos, 0.04, 0.04);
                map.MoveToRegion(mapSpan);
            }
        }
        private async void map_MapClicked(object sender, MapClickedEventArgs e)
        {
            // Taps are ignored unless drawing mode is on.
            if (IsSetGeofence)
            {
                geoFencePositions.Add(e.Position);
                DrawGeoFenceTemp();
            }
        }
        /// <summary>
        /// Rebuilds the draft from scratch on each tap. One point shows nothing, two show a line,
        /// and three or more show a filled polygon.
        /// </summary>
        private void DrawGeoFenceTemp()
        {
            ClearGeoFenceSet();
            if (geoFencePositions.Count == 1)
            {
            }
            else if (geoFencePositions.Count == 2)
            {
                var polyLine = new Polyline
                {
                    StrokeWidth = 4f,
                    StrokeColor = Color.DodgerBlue
                };
                foreach (var pol in geoFencePositions)
                {
                    polyLine.Geopath.Add(pol);
                }
                TempGeoFence.Add(polyLine);
                map.MapElements.Add(polyLine);
            }
            else 
            {
                var polygon = new Polygon
                {
                    StrokeColor = Color.DodgerBlue,
                    StrokeWidth = 4f,
                    FillColor = Color.FromHex("#771E90FF")
                };
                foreach (var pol in geoFencePositions)
                {
                    polygon.Geopath.Add(pol);
                }
                TempGeoFence.Add(polygon);
                map.MapElements.Add(polygon);
            }
        }
        /// <summary>
        /// Discards the points but stays in drawing mode.
        /// </summary>
        private void Clear_Clicked(object sender, EventArgs e)
        {
            ClearGeoFenceSet();
            geoFencePositions.Clear();
        }
        private void ClearGeoFenceSet()
        {
            if(TempGeoFence!=null)
            {
                foreach (var pol in TempGeoFence)
                {
                    map.MapElements.Remove(pol);
                }
                TempGeoFence.Clear();
            }
        }
        
        private async void Save_Clicked(object sender, EventArgs e)
        {
            // At least three points are required, the same count at which the draft becomes a
            // polygon.
            if (geoFencePositions.Count > 2)
            {
                if (string.IsNullOrEmpty(txt_zonename.Text))
                {
                    DependencyService.Get<Toast>().Show("Please enter the zone name.");
                    return;
                }

                var isOkay = await DisplayAlert("Question?", "Would you like to create a new zone?", "Yes", "No");
                if (isOkay)
                {
                    // Flattens the points into the same lat,lng,lat,lng order that DrawGeoFences
                    // parses, with decimal points whatever the device's locale.
                    var strPosVertices = new List<double>();
                    foreach (var pos in geoFencePositions)
                    {
                        strPosVertices.Add(pos.Latitude);
                        strPosVertices.Add(pos.Longitude);
                    }
                    string vertices = string.Join(",",strPosVertices.Select(v => v.ToString(CultureInfo.InvariantCulture)));
                    ai.IsRunning = true;
                    aiLayout.IsVisible = true;
                    string zoneType = "zone_in";
                    // The second radio button selects "zone_out". Otherwise the zone is "zone_in".
                    if (rad_z_2.IsChecked)
                    {
                        zoneType = "zone_out";
                    }
                    var ws = new WebService();
                    var isSuccess = await ws.CreateZone(txt_zonename.Text, zoneType,vertices);
                    if (isSuccess)
                    {
                        txt_zonename.Text = "";
                        DrawGeoFences();
                    }
                    else
                    {
                        // Even on failure, drawing mode is cancelled below and the tapped points
                        // are lost.
                        await DisplayAlert("Warning", "There was an error to process the request. Please try again."+Constants.CONTACT_MESSAGE, "Cancel");
                    }
                    // Drawing mode ends whatever the outcome, and the spinner is hidden
                    // afterwards.
                    CancelGeoFence();
                    ai.IsRunning = false;
                    aiLayout.IsVisible = false;
                }
            }
            else
            {
                DependencyService.Get<Toast>().Show("Not enough points");
            }
        }
        /// <summary>
        /// Removes the draft, forgets its points, leaves drawing mode and hides both panels.
        /// </summary>
        private void CancelGeoFence()
        {
            ClearGeoFenceSet();
            geoFencePositions.Clear();
            IsSetGeofence = false;
            stk_geofence.IsVisible = false;
            stk_clear.IsVisible = false;
        }
        private void Cancel_Clicked(object sender, EventArgs e)
        {
            CancelGeoFence();
        }
        /// <summary>
        /// Toggles drawing mode. A second tap discards any points already tapped.
        /// </summary>
        private void GeoFence_Clicked(object sender, EventArgs e)
        {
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
        private void MapType_Changed(object sender, EventArgs e)
        {
            var label = sender as Label;
            // label is dereferenced here before the null check below, so a sender that is not a
            // Label throws at this line.
            var layout = label.Parent;
            if (label != null)
            {
                // The mode is chosen by the tapped label's text. The matching box is filled with
                // the Primary color and its label turned white, while the other two are reset.
                var type = label.Text;
                switch (type)
                {
                    case "Road":
                        {
                            map.MapType = MapType.Street;
                            box1.Color = (Color)Application.Current.Resources["Primary"];
                            box2.Color = Color.White;
                            box3.Color = Color.White;
                            lbl1.TextColor = Color.White;
                            lbl2.TextColor = (Color)Application.Current.Resources["Primary"];
                            lbl3.TextColor = (Color)Application.Current.Resources["Primary"];

                        }
                        break;
                    case "Satellite":
                        {
                            map.MapType = MapType.Satellite;
                            box2.Color = (Color)Application.Current.Resources["Primary"];
                            box1.Color = Color.White;
                            box3.Color = Color.White;
                            lbl2.TextColor = Color.White;
                            lbl1.TextColor = (Color)Application.Current.Resources["Primary"];
                            lbl3.TextColor = (Color)Application.Current.Resources["Primary"];
                        }
                        break;
                    case "Hybird":
                        {
                            map.MapType = MapType.Hybrid;
                            box3.Color = (Color)Application.Current.Resources["Primary"];
                            box1.Color = Color.White;
                            box2.Color = Color.White;
                            lbl3.TextColor = Color.White;
                            lbl2.TextColor = (Color)Application.Current.Resources["Primary"];
                            lbl1.TextColor = (Color)Application.Current.Resources["Primary"];
                        }
                        break;
                    // Any other label text changes nothing.
                    default:
                        break;
                }
            }
        }

        private void pic_zone_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(pic_zone.SelectedIndex>=0)
            {
                // Relies on the picker items and CurrentZones sharing one order.
                var selectedZone = CurrentZones[pic_zone.SelectedIndex];
                // IsRefresh false keeps the picker's items so that its current selection stays in
                // place.
                DrawGeoFences(IsRefresh: false, selected: selectedZone.ZoneName);
            }
        }

        private async void RemoveZone_Tapped(object sender, EventArgs e)
        {
            if(pic_zone.SelectedIndex >=0)
            {
                var selectedZone = CurrentZones[pic_zone.SelectedIndex];
                var isOk = await DisplayAlert("Question", "Are you sure to remove this zone?", "Yes", "No");
                if(isOk)
                {
                    var ws = new WebService();
                    // Deletes by ZoneId, not by name.
                    var isSuccess = await ws.DeleteZone(zoneId: selectedZone.ZoneId);
                    if(isSuccess)
                    {
                        DependencyService.Get<Toast>().Show("The zone "+selectedZone.ZoneName+" was successfully removed.");
                        // Redraws with IsRefresh true so the removed zone leaves the picker. A
                        // failed delete shows nothing.
                        DrawGeoFences(IsRefresh: true);
                        CancelGeoFence();
                    }
                }
            }
        }

        private async void Info_Clicked(object sender, EventArgs e)
        {
            // Passes this page's Imei in the route so the target page can read it as a query
            // value.
            await Shell.Current.GoToAsync("ObjectDetailPage?Imei=" + myImei);
        }

        private async void Command_Clicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("ObjectCommandPage?Imei=" + myImei);
        }
    }
}
