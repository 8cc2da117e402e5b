/*
 * A Xamarin.Forms map that adds a bindable list of CustomPin items and a bindable ZoomLevel. The
 * constructor subscribes to the map's own property changes, so ZoomLevel follows the radius of the
 * visible region whenever a region is known.
 */
using System;
using System.Collections.Generic;
using DorteRel.Models;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using DorteRel.Views;
using Xamarin.Forms.Internals;
using System.IO;

namespace DorteRel.Customs
{
    public class CustomMap : Map
    {
        /// <summary>
        /// The default list is created once for the property, so any map that never assigns
        /// CustomPins shares that single instance.
        /// </summary>
        public static readonly BindableProperty CustomPinsProperty = BindableProperty.Create("CustomPins", typeof(List<CustomPin>), typeof(CustomMap), new List<CustomPin>(), defaultBindingMode: BindingMode.OneWay);
        public List<CustomPin> CustomPins
        {
            get { return (List<CustomPin>)GetValue(CustomPinsProperty); }
            set { SetValue(CustomPinsProperty, value); }
        }

        public static readonly BindableProperty ZoomLevelProperty = BindableProperty.Create("ZoomLevel", typeof(Distance), typeof(CustomMap), default(Distance), defaultBindingMode: BindingMode.OneWay);
        public Distance ZoomLevel
        {
            get { return (Distance)GetValue(ZoomLevelProperty); }
            set { SetValue(ZoomLevelProperty, value); }
        }
        public CustomMap()
        {
            // The handler runs on every property change of this map, including changes of
            // VisibleRegion itself.
            PropertyChanged += delegate (object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                var map = sender as CustomMap;
                // The radius is copied only once a region is present, so ZoomLevel keeps its
                // default Distance until then.
                if (map.VisibleRegion != null)
                {
                    ZoomLevel = map.VisibleRegion.Radius;
                }
            };
        }
    }

    /// <summary>
    /// A pin that also carries a name, the tracked object's GPSObject and an image string.
    /// </summary>
    public class CustomPin : Pin
    {
        public String Name { get; set; }
        public GPSObject Info { get; set; }
        public String Image { get; set; }
    }

}
