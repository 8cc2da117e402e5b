/*
 * Lets the user pick a tracked object and a time window, fetches that object's route history from
 * the web service, and opens the history tabs. The picker is filled from Helper.myObjects in list
 * order, so its selected index doubles as an index into that list. The built HistoryModel is
 * handed to HistoryTabbedPage through the shared Helper.myHistory rather than a constructor
 * argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorteRel.Models;
using DorteRel.Customs;
using DorteRel.Services;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistorySelectPage : ContentPage
    {

        public HistorySelectPage()
        {          
            InitializeComponent();
            LoadAdvertisements();
            InitializeTime();
            
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The object list is rebuilt each time the page appears, and the first entry is
            // preselected so Show works without the user touching the picker.
            pick_objects.ItemsSource = Helper.myObjects.Select(s => s.Name).ToList();
            if (Helper.myObjects.Count > 0)
            {
                pick_objects.SelectedIndex = 0;
            }
        }
        bool InitializeTime()
        {
            // Awaits Helper.GetSetting on the main thread before filling the pickers, defaulting
            // the range to the 24 hours ending now; the caller ignores the returned true.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Helper.GetSetting();

                DateTime to = DateTime.Now;
                DateTime from = DateTime.Now.AddDays(-1);

                dtp_from.Date = from.Date;
                tp_from.Time = from.TimeOfDay;
                dtp_to.Date = to.Date;
                tp_to.Time = to.TimeOfDay;
            });

            return true;
        }

        /// <summary>
        /// Expects a "sign hours" string: "- 3" gives -3, so toUTC adds 3 hours and the reverse
        /// direction subtracts 3.
        /// </summary>
        public static DateTime convUserTimeZoneOfUser(string timezone, DateTime dt, bool toUTC = false)
        {
            if (string.IsNullOrEmpty(timezone))
            {
                return dt;
            }
            // Year 1 is the default DateTime, which is passed through unshifted.
            if (dt.Year == 1)
            {
                return dt;
            }
            string[] variablesTimeZone = timezone.Split(' ');
            int user_timezone = int.Parse(variablesTimeZone[1]);
            if (variablesTimeZone[0] == "-")
                user_timezone = -user_timezone;

            if (toUTC)
            {
                return dt.AddHours(-user_timezone);
            }
            else
            {
                return dt.AddHours(user_timezone);
            }
        }
        async void Show_Clicked(object sender, EventArgs e)
        {
            int idx = pick_objects.SelectedIndex;
            if(idx == -1)
            {
                DependencyService.Get<Toast>().Show("Please select a object to show.");
                return;
            }

            var obj = Helper.myObjects[idx];

            // Date pickers give midnight, so the time picker is added as seconds; 8:30 adds 30600
            // seconds.
            DateTime from = dtp_from.Date.AddSeconds(tp_from.Time.TotalSeconds);
            DateTime to = dtp_to.Date.AddSeconds(tp_to.Time.TotalSeconds);

            // Equal endpoints are rejected as well as reversed ones.
            if (from >= to)
            {
                DependencyService.Get<Toast>().Show("Invalid time range. Please check them and try again.");
                return;
            }

            ai.IsRunning = true;
            aiLayout.IsVisible = true;

            WebService webService = new WebService();
            HistoryResponse data = await webService.GetHistoryV1(obj.Imei, from, to);
            // A null response and an empty route list both show the same no-data message.
            if (data == null || data.routes.Count == 0)
            {
                DependencyService.Get<Toast>().Show("There are no data for the period.");
            }
            else
            {

                var history = new HistoryModel
                {
                    ObjectName = obj.Name,
                    From = from,
                    To = to,
                    Histories = data.routes,
                };
                // The detail data is built before the summary.
                history.MakeHistoryDataV1(data);
                history.MakeSummaryV1(data);

                Helper.myHistory = history;
                await Shell.Current.Navigation.PushAsync(new HistoryTabbedPage());
            }

            // The spinner is hidden both after navigating and when there is no data.
            ai.IsRunning = false;
            aiLayout.IsVisible = false;
        }

        void LoadAdvertisements()
        {
            List<AdvertisementModel> listAd = Helper.myAds;
            if (listAd.Count > 0 && Helper.IsShowAds())
            {
                stk_ad.IsVisible = true;
                carousel_ad.ItemsSource = listAd;
            }
            else
            {
                stk_ad.IsVisible = false;
            }
        }

        async void Ad_Tapped(System.Object sender, System.EventArgs e)
        {
            var ad = carousel_ad.SelectedItem as AdvertisementModel;
            if (ad != null)
            {
                try
                {
                    // Constructing the Uri is inside the try, so a malformed WebsiteUrl also ends
                    // in the browser toast.
                    await Browser.OpenAsync(new Uri(ad.WebsiteUrl), BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception)
                {
                    DependencyService.Get<Toast>().Show("No browser may be installed on your device.");
                }
            }
        }
    }
}
