/*
 * Shows the details of one tracked object, chosen by the IMEI passed in the navigation query,
 * along with an optional ad carousel. Each time the page appears, it refreshes the ad strip and
 * then fills the labels from the matching object in the shared helper list. Tapping an ad opens
 * its website in a browser.
 */
using DorteRel.Customs;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteRel.Views {
    [QueryProperty("MyImei", "Imei")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ObjectDetailPage : ContentPage {
        string myImei { get; set; }
        /// <summary>
        /// Shell fills this from the "Imei" query parameter, as declared by the QueryProperty
        /// attribute.
        /// </summary>
        public string MyImei {
            get {
                return myImei;
            }
            set {
                myImei = value;
            }
        }
        /// <summary>
        /// InitialPage is async void and is not awaited, so base.OnAppearing runs before the labels
        /// are filled.
        /// </summary>
        protected override void OnAppearing() {
            LoadAdvertisements();
            InitialPage();
            base.OnAppearing();
        }

        private async void InitialPage() {
            var setting = await Services.Helper.GetSetting();
            // If no object has this IMEI, every label keeps its previous text.
            var obj = Services.Helper.myObjects.FirstOrDefault(s => s.Imei == MyImei);
            if (obj != null) {
                lbl_name.Text = obj.Name;
                lbl_status.Text = obj.StatusString;
                lbl_odometer.Text = obj.Odometer.ToString() + " m";
                // Without Data, only the name, status and odometer are updated.
                if (obj.Data != null) {
                    lbl_address.Text = obj.Data.address;
                    lbl_altitude.Text = $"{obj.Data.altitude} m";
                    lbl_angle.Text = $"{obj.Data.angle}°";
                    lbl_position.Text = $"{obj.Data.lat}°, {obj.Data.lng}°";
                    lbl_speed.Text = $"{obj.Data.speed}" + setting.GetSpeedUnit();
                    lbl_dttracker.Text = Services.Helper.ConvertTimeZoneToDeviceTime(obj.Data.dt_tracker).ToString();
                    lbl_dtserver.Text = Services.Helper.ConvertTimeZoneToDeviceTime(obj.Data.dt_server).ToString();
                    lbl_battery.Text = $"{obj.Data.battery}%";
                }
            }
        }

        private void LoadAdvertisements() {
            var ads = Services.Helper.myAds;
            // The carousel is shown only when there is at least one ad and the helper allows ads.
            if (ads.Count > 0 && Services.Helper.IsShowAds()) {
                stk_ad.IsVisible = true;
                carousel_ad.ItemsSource = ads;
            } else {
                stk_ad.IsVisible = false;
            }
        }

        async void Ad_Tapped(object sender, EventArgs e) {
            var ad = carousel_ad.SelectedItem as Models.AdvertisementModel;
            if (ad != null) {
                try {
                    // A malformed URL makes the Uri constructor throw, and this handler catches
                    // that too.
                    await Browser.OpenAsync(new Uri(ad.WebsiteUrl), BrowserLaunchMode.SystemPreferred);
                } catch (Exception) {
                    DependencyService.Get<Toast>().Show("No browser may be installed on your device.");
                }
            }
        }
    }
}
