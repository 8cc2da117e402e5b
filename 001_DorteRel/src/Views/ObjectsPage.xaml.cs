/*
 * Shows a list of objects bound to an items view model and reloads it from the view model's load
 * command every few seconds while the page is visible and the application's "User" property is
 * non-null. The list is emptied when the page goes away. Each appearance also fills an
 * advertisement carousel from a shared helper list, and tapping the carousel opens the selected
 * ad's site in a browser. Swipe deletion asks for confirmation, calls a web service with the
 * object's imei, and removes the matching item locally only when the service reports success,
 * showing a busy indicator meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorteRel.Models;
using DorteRel.ViewModels;
using DorteRel.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.Forms.Shapes;
using DorteRel.Services;
using DorteRel.Customs;

namespace DorteRel.Views
{
    public partial class ObjectsPage : ContentPage
    {
        ItemsViewModel _viewModel;
        bool IsObjectDisplay = false;
        /// <summary>
        /// Generation counter: each appearance increments it and its loop keeps a copy, so a loop
        /// from an earlier appearance sees a mismatch on its next check and exits.
        /// </summary>
        int refreshLoop;
        public ObjectsPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new ItemsViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadAdvertisements();
            IsObjectDisplay = true;
            int loop = ++refreshLoop;
            // Polls on a background thread every 3 seconds while the page is shown. OnDisappearing
            // clears IsObjectDisplay, so the loop ends after its current delay; a later appearance
            // ends it too, as that starts its own loop.
            Task.Run(async () => {
                while (IsObjectDisplay && loop == refreshLoop && Application.Current.Properties["User"] != null)
                {
                    // The load is marshalled to the main thread because it updates the bound Items
                    // collection; the loop does not wait for it to finish before starting its
                    // delay.
                    Device.BeginInvokeOnMainThread(async () => {
                        try{
                            await _viewModel.ExecuteLoadItemsCommand();
                        }catch(Exception ex){
                        }
                    });
                    await Task.Delay(3000);
                }
            });
            
        }

        protected override void OnDisappearing()
        {
            IsObjectDisplay = false;
            // Emptying Items here means the next appearance refills the list through the polling
            // load.
            _viewModel.Items.Clear();
            base.OnDisappearing();         
        }
        void LoadAdvertisements()
        {
            List<AdvertisementModel> ads = Helper.myAds;
            // The carousel is shown only when the helper list has entries and ads are enabled;
            // otherwise the whole ad area is hidden.
            if (ads.Count > 0 && Helper.IsShowAds())
            {
                stk_ad.IsVisible = true;
                carousel_ad.ItemsSource = ads;
            }
            else
            {
                stk_ad.IsVisible = false;
            }
        }
        async void Ad_Tapped(object sender, EventArgs e)
        {
            AdvertisementModel ad = carousel_ad.SelectedItem as AdvertisementModel;
            if (ad != null)
            {
                try
                {
                    // A malformed WebsiteUrl makes the Uri constructor throw, which also ends in
                    // this catch and shows the browser toast.
                    await Browser.OpenAsync(new Uri(ad.WebsiteUrl), BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception ex)
                {
                    DependencyService.Get<Toast>().Show("No browser may be installed on your device.");
                }
            }
        }

        async void Object_Delete(object sender, EventArgs e)
        {
            var menuitem = (SwipeItem)sender;
            // The swipe item's CommandParameter carries the object's imei; a null or empty value
            // makes the tap do nothing.
            string imei = (string)menuitem.CommandParameter;
            if (!String.IsNullOrEmpty(imei))
            {
                bool answer = await DisplayAlert("Question", "Are you sure to delete the \"" + imei + "\"?", "Yes", "No");
                if (answer)
                {
                    ai.IsRunning = true;
                    aiLayout.IsVisible = true;
                    WebService service = new WebService();
                    if (await service.DeleteObject(imei))
                    {
                        // If no list item has this imei any more, the deletion still stands but no
                        // success toast is shown.
                        var item = _viewModel.Items.FirstOrDefault(s => s.Imei == imei);
                        if (item != null)
                        {
                            _viewModel.Items.Remove(item);
                            DependencyService.Get<Toast>().Show("The "+ item.Name +"("+imei+")"+" was successfully deleted.");
                        }
                    }
                    else
                    {
                        // Any false result from the service produces this same message, whatever
                        // the cause.
                        DependencyService.Get<Toast>().Show("Invalid input parameters.");
                    }
                    ai.IsRunning = false;
                    aiLayout.IsVisible = false;
                }
            }
        }
    }
}
