/*
 * A Xamarin.Forms map that exposes a bindable list of HistoryRoutePin items for drawing a recorded
 * route. Each pin is tagged with the RouteType from HistoryModel and carries route text, time text
 * and an image string.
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
    public class HistoryMap : Map
    {
        /// <summary>
        /// The default list is created once for the property, so any map that never assigns
        /// HistoryPins shares that single instance.
        /// </summary>
        public static readonly BindableProperty HistoryPinsProperty = BindableProperty.Create("HistoryPins", typeof(List<HistoryRoutePin>),
                                                                                  typeof(HistoryRoutePin), new List<HistoryRoutePin>(),
                                                                                  defaultBindingMode: BindingMode.OneWay);
        public List<HistoryRoutePin> HistoryPins
        {
            get { return (List<HistoryRoutePin>)GetValue(HistoryPinsProperty); }
            set { SetValue(HistoryPinsProperty, value); }
        }

        public HistoryMap()
        {
        }
    }

    /// <summary>
    /// A map pin for one route point, tagged with its RouteType and carrying its route and time as
    /// text.
    /// </summary>
    public class HistoryRoutePin : Pin
    {
        public RouteType RType { get; set; }
        public String Route { get; set; }
        public String RouteTime { get; set; }
        public String Image { get; set; }
    }

}
