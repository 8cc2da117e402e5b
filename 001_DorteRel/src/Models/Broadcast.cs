/*
 * Broadcast message record read from JSON, with a Xamarin.Forms HTML source kept outside
 * serialization.
 */
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace DorteRel.Models
{
    public class Broadcast
    {
        public int Id { get; set; }
        public string msg { get; set; }
        public string memo { get; set; }
        public string type { get; set; }
        public string url { get; set; }
        public DateTime created_at { get; set; }

        /// <summary>
        /// Newtonsoft skips this property, so it stays null after deserialization until other code
        /// sets it.
        /// </summary>
        [JsonIgnore]
        public HtmlWebViewSource htmlMsg { get; set; }
    }
}
