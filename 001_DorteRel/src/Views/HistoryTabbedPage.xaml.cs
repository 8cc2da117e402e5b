/*
 * Builds a tabbed page with a route tab and a list tab, and fills its header with the object name
 * and time range from the shared Helper.myHistory.
 */
using DorteRel.Models;
using DorteRel.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryTabbedPage : TabbedPage
    {

        public HistoryTabbedPage()
        {
            InitializeComponent();
            this.Children.Add(new HistoryRoutePage());
            this.Children.Add(new HistoryListPage());

            // The header is set once here, so Helper.myHistory must be filled before this page is
            // created.
            obj_name.Text = Helper.myHistory.ObjectName;
            // Shows 12-hour times, such as "3/5 02:30 PM - 3/5 04:00 PM".
            obj_status.Text = Helper.myHistory.From.ToString("M/d hh:mm tt") + " - " + Helper.myHistory.To.ToString("M/d hh:mm tt");

        }



    }
}
