/*
 * Event record that WebService.GetEvents deserializes by property name: identifiers, text fields,
 * the imei, server and tracker timestamps, and position and motion values as doubles.
 */
using System;

namespace DorteRel.Models
{
    public class Event
    {
        public int event_id { get; set; }
        public int user_id { get; set; }
        public string type { get; set; }
        public string event_desc { get; set; }
        public string notify_system { get; set; }
        public string notify_arrow { get; set; }
        public string notify_arrow_color { get; set; }
        public string notify_ohc { get; set; }
        public string notify_ohc_color { get; set; }
        public string imei { get; set; }
        public DateTime dt_server { get; set; }
        public DateTime dt_tracker { get; set; }
        public double lat { get; set; }
        public double lng { get; set; }
        public double altitude { get; set; }
        public double angle { get; set; }
        public double speed { get; set; }
        /// <summary>
        /// The @ lets the keyword params be used as a property name; the JSON field it matches is
        /// plain "params".
        /// </summary>
        public string @params { get; set; }
    }
}
