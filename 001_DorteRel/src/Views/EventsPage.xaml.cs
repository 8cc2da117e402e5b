/*
 * Shows the events page: each time it appears, it runs the view model's load command behind a busy
 * indicator, then fills an ad carousel from Helper's shared list and opens a tapped ad's website.
 */
using DorteRel.Customs;
using DorteRel.Models;
using DorteRel.Services;
using DorteRel.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventsPage : ContentPage
    {
        EventViewModel _viewModel;
        public EventsPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new EventViewModel();
        }
        protected override async void OnAppearing()
        {
            ai.IsRunning = true;
            aiLayout.IsVisible = true;
            Thread.Sleep(10);

            await _viewModel.ExecuteLoadItemsCommand();

            // The indicator is hidden only after the awaited load finishes, and the ads are loaded
            // after that.
            ai.IsRunning = false;
            aiLayout.IsVisible = false;

            LoadAdvertisements();

            base.OnAppearing();
        }
        void LoadAdvertisements()
        {
            List<AdvertisementModel> ads = Helper.myAds;
            // The ad strip shows only when the shared list has items and IsShowAds returns true;
            // otherwise it is hidden.
            if (ads.Count > 0 && Helper.IsShowAds())
            {
                stk_ad.IsVisible = true;
                carousel_ad.ItemsSource = ads;
            }
            else
                stk_ad.IsVisible = false;
        }
        async void Ad_Tapped(object sender, EventArgs e)
        {
            AdvertisementModel model = carousel_ad.SelectedItem as AdvertisementModel;
            if (model != null)
            {
                try
                {
                    // The Uri is built inside the try, so a malformed or null WebsiteUrl also ends
                    // in the toast.
                    await Browser.OpenAsync(new Uri(model.WebsiteUrl), BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception)
                {
                    DependencyService.Get<Toast>().Show("No browser may be installed on your device.");
                }
            }
        }
    }
}
