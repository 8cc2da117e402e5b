/*
 * Holds user preferences. Unit is a comma-separated triple of distance, capacity and temperature
 * units, which GetUnit parses onto defaults of km, l and c. The speed and distance helpers read
 * the distance unit from that parse. Clone and IsChanged together let an edited copy be compared
 * against the original.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DorteRel.Models
{
    public class UserSetting
    {
        public String Unit { get; set; }
        public String Timezone { get; set; }
        public String MapStartPosition { get; set; }
        public double MapIconSize { get; set; }
        public bool EmailNotify { get; set; }
        public bool MobileNotify { get; set; }


        public UserSetting Clone()
        {
            // A JSON round trip copies every public property into a new, independent object.
            return JsonConvert.DeserializeObject<UserSetting>(JsonConvert.SerializeObject(this));
        }
        public bool IsChanged(UserSetting setting)
        {
            // All six properties are compared, with MapIconSize compared by exact double equality.
            if (setting.Unit != Unit ||
                setting.Timezone != Timezone ||
                setting.MapIconSize != MapIconSize ||
                setting.MapStartPosition != MapStartPosition ||
                setting.EmailNotify != EmailNotify ||
                setting.MobileNotify != MobileNotify)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any distance unit other than "km", including unrecognised text, yields "mph".
        /// </summary>
        public String GetSpeedUnit()
        {
            if (GetUnit()["unit_distance"] =="km")
            {
                return "kph";
            }
            return "mph";
        }
        public String GetDistanceUnit()
        {
            return GetUnit()["unit_distance"];
        }
        public Dictionary<String , String> GetUnit()
        {
            Dictionary<String, String> ret = new Dictionary<string, string>();
            ret["unit_distance"] = "km";
            ret["unit_capacity"] = "l";
            ret["unit_temperature"] = "c";

            // Missing or empty parts keep their defaults. For example, "mi,gal,f" sets all three
            // units. ",l," keeps km and c. "mi" sets the distance unit, then units[1] throws, and
            // the catch keeps the capacity and temperature defaults.
            try
            {
                if (string.IsNullOrEmpty(Unit))
                {
                    return ret;
                }
                String[] units = Unit.Split(',');
                if (units[0] != "")
                {
                    ret["unit_distance"] = units[0];
                }
                if (units[1] != "")
                {
                    ret["unit_capacity"] = units[1];
                }
                if (units[2] != "")
                {
                    ret["unit_temperature"] = units[2];
                }
            }
            catch { }
            return ret;
        }
    }
}
