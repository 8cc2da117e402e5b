/*
 * A timezone option that displays as its DisplayName. GetTimeString formats its offset as UTC plus
 * hours and two-digit minutes.
 */
using System;

namespace DorteRel.Models
{
    public class TimezoneResponse
    {
        public TimeSpan Offset { get; set; }
        public String DisplayName { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }

        public String GetTimeString()
        {
            var total = Offset.TotalHours;
            String display = "";
            if (total >= 0)
            {
                display = $"UTC +{Offset.Hours}:{Offset.Minutes:00}";
            }
            else
            {
                // For a negative offset, Hours already carries the minus sign and Minutes is
                // negated to print positive. For example, -5:30 gives "UTC -5:30".
                display = $"UTC {Offset.Hours}:{-Offset.Minutes:00}";
            }
            return display;
        }
    }
}
