/*
 * Builds a trip-history screen from the shared `Services.Helper.myHistory` object. Each history
 * detail becomes a list row with an icon, a start time and, for parking and moving segments, a
 * duration. Summary labels show route length, move and stop durations, and top and average speed.
 * The constructor reads the history, waits on the settings task for the distance unit, and formats
 * every value through the three helper methods. Distances and speeds are treated as
 * kilometre-based and converted only when the unit is "mi".
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryListPage : ContentPage
    {
        public HistoryListPage()
        {
            InitializeComponent();
            var history = Services.Helper.myHistory;
            List<HistoryListModel> itemList = new List<HistoryListModel>();
            foreach (var detail in history.HistoryDetails)
            {
                // Segment length in seconds; only parking and moving rows display it.
                double seconds = (detail.To - detail.From).TotalSeconds;
                HistoryListModel item = new HistoryListModel();
                string information = "";
                switch (detail.Route)
                {
                    case Models.RouteType.Start:
                        information = "";
                        item.TypeImage = "route_start.png";
                        break;
                    case Models.RouteType.Parking:
                        information = GetTimeString(seconds);
                        item.TypeImage = "route_stop.png";
                        break;
                    case Models.RouteType.Moving:
                        information = GetTimeString(seconds);
                        item.TypeImage = "route_drive.png";
                        break;
                    case Models.RouteType.End:
                        information = "";
                        item.TypeImage = "route_end.png";
                        break;
                    // Other route types still add a row, with no image and empty information.
                    default:
                        break;
                }
                item.StartTime = detail.From.ToString("yyyy-MM-dd HH:mm:ss");
                item.Information = information;
                itemList.Add(item);
            }
            history_list.ItemsSource = itemList;

            // Blocks on the settings task with `.Result` until the unit is available, so the
            // labels below can be formatted.
            var unit = Services.Helper.GetSetting().Result.GetDistanceUnit();
            lbl_routelen.Text = GetDistanceString(unit, history.Summary.RouteLength);
            lbl_moveduration.Text = GetTimeString(history.Summary.MoveDuration);
            lbl_stopduration.Text = GetTimeString(history.Summary.StopDuration);
            lbl_topspeed.Text = GetSpeedUnitString(unit, history.Summary.TopSpeed);
            lbl_avgspeed.Text = GetSpeedUnitString(unit, history.Summary.AverageSpeed);
        }
        public string GetDistanceString(string unit, double distance)
        {
            // Any unit other than exactly "mi" falls through to kilometres.
            if (unit == "mi")
                return (distance * 0.621371).ToString("0.00") + " mi"; //mi
            else
                return distance.ToString("0.00") + " km"; //km
        }

        public string GetSpeedUnitString(string unit, double speed)
        {
            if (unit == "mi")
                return (speed * 0.621371).ToString("0.00") + " mph"; //mph
            else
                return speed.ToString("0.00") + " kph"; //kph
        }

        public static string GetTimeString(double seconds)
        {
            TimeSpan t = TimeSpan.FromSeconds(seconds);

            string answer = "";
            // Uses `TotalHours` so spans over a day show as, say, 26h instead of wrapping. Hours
            // and minutes are left out when zero, but seconds never are. For example, 3725 gives
            // "1h 2m 5s", 3605 gives "1h 5s" and 45 gives "45s".
            if ((int)t.TotalHours != 0)
                answer += ((int)t.TotalHours).ToString() + "h ";
            if (t.Minutes != 0)
                answer += t.Minutes.ToString() + "m ";
            answer += t.Seconds.ToString() + "s";
            return answer;
        }
    }
}
