/*
 * Holds three settable strings for one history entry, with no logic and no change notification.
 */
using Xamarin.Forms;

namespace DorteRel.Views
{
    public class HistoryListModel
    {
        public string TypeImage { get; set; }
        public string StartTime { get; set; }
        public string Information { get; set; }
    }
}
