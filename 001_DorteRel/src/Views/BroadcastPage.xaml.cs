/*
 * Loads the page's BroadcastViewModel items each time the page appears, showing a loading layout
 * while the load is awaited. It then shows an advertisement carousel from Helper's shared list,
 * but only if that list has entries and Helper allows ads. Tapping an ad opens its website in the
 * system browser.
 */
using System;
using System.Collections.Generic;
using DorteRel.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteRel.Views
{
    using ViewModels;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BroadcastPage : ContentPage
    {
        BroadcastViewModel _viewModel;

        public BroadcastPage()
        {
            InitializeComponent();

            // The same instance is kept in _viewModel so that OnAppearing can call its load
            // command.
            BindingContext = _viewModel = new BroadcastViewModel();
        }

        protected override async void OnAppearing()
        {
            ai.IsRunning = true;
            aiLayout.IsVisible = true;
            System.Threading.Thread.Sleep(10);
            await _viewModel.ExecuteLoadItemsCommand();
            ai.IsRunning = false;
            aiLayout.IsVisible = false;

            LoadAdvertisements();
            base.OnAppearing();
        }

        void LoadAdvertisements()
        {
            List<Models.AdvertisementModel> ads = Helper.myAds;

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
            Models.AdvertisementModel data = carousel_ad.SelectedItem as Models.AdvertisementModel;
            // The as-cast yields null when nothing is selected, so the tap is ignored.
            if(data != null)
            {
                 try
                {
                    // The Uri is built inside the try, so a malformed WebsiteUrl is also caught
                    // and shows the same browser message.
                    await Browser.OpenAsync(new Uri(data.WebsiteUrl), BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception)
                {

                    DependencyService.Get<Customs.Toast>().Show("No browser may be installed on your device.");
                }
            }
        }
    }
}
