/*
 * Lets the user create an object from a name, an IMEI and a model chosen from a carousel, then
 * sends them to WebService.CreateObject once the user confirms. The constructor fills the model
 * carousel. Changing the selection recolors the visible carousel frames, and Scan_Clicked can fill
 * the IMEI from a barcode. Each time the page appears, the ad strip is shown or hidden based on
 * Helper.myAds, and tapping an ad opens its website.
 */
using System;
using System.Collections.Generic;
using DorteRel.Customs;
using DorteRel.Models;
using DorteRel.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing.Mobile;

namespace DorteRel.Views
{
    public partial class AddObjectPage : ContentPage
    {
        public AddObjectPage()
        {
            InitializeComponent();

            // Each name becomes a carousel item whose image path is built from it, e.g. "GT100S"
            // gives MAIN_SERVER_URL + "/Content/img/models/gt100s.png".
            string[] models = { "AB500", "AB600", "GT100", "GT100S", "GT200", "GT300", "GT300S"};

            List<ObjectModel> obj_models = new List<ObjectModel>();
            foreach(string model in models)
            {
                obj_models.Add(new ObjectModel { 
                    Name = model,
                    Image = GetModelImageUrl(model)
                });
            }

            carousel_model.ItemsSource = obj_models;
        }

        protected override void OnAppearing()
        {
            // load ads
            LoadAdvertisements();

            // call base method
            base.OnAppearing();
        }

        string GetModelImageUrl(string model)
        {
            // The name is lowercased, so the image files on the server must have lowercase names
            // to match.
            return Constants.MAIN_SERVER_URL + "/Content/img/models/" + model.ToLower() + ".png";
        }

        /// <summary>
        /// event on save button
        /// </summary>
        async void Save_Clicked(object sender, EventArgs e)
        {
            string obj_name = txt_name.Text; 
            string obj_imei = txt_imei.Text;
            // The selected carousel item supplies the model name that is sent at the CreateObject
            // call.
            ObjectModel model = (ObjectModel)carousel_model.CurrentItem;

            // An empty name or IMEI stops the save before any confirmation or request; the model
            // is not checked here.
            if (string.IsNullOrEmpty(obj_imei) || string.IsNullOrEmpty(obj_name))
            {
                await DisplayAlert("Warning", "Invalid input parameters.", "Close");
            } 
            else
            {
                // The two-button alert returns true only when "Yes" is tapped.
                bool is_save = await DisplayAlert("Question?", "Would you like to create a object?", "Yes", "No");
                if (is_save)
                {
                    // show progress layer
                    ai.IsRunning = true;
                    // The overlay stays visible while the request is awaited.
                    aiLayout.IsVisible = true;

                    // call web service for adding the object
                    WebService service = new WebService();
                    string state = await service.CreateObject(obj_name, obj_imei, model.Name);

                    // Only the exact string "OK" counts as success; any other returned text is
                    // shown to the user, followed by the contact message.
                    if (state == "OK")
                    {
                        // remove all input
                        txt_imei.Text = "";
                        // The inputs are cleared only on success, so a failed attempt keeps them
                        // for correction; the model selection is never reset.
                        txt_name.Text = "";
                        await DisplayAlert("Success", "The object was created successfully.", "Close");
                    } else
                    {
                        await DisplayAlert("Warning", state + Constants.CONTACT_MESSAGE, "Cancel");
                    }

                    // hide progress layer
                    aiLayout.IsVisible = false;
                    // Both outcomes reach this point, so the overlay is hidden after either
                    // success or failure.
                    ai.IsRunning = false;
                }
            }

        }

        async void Scan_Clicked(object sender, EventArgs e)
        {
            var scanner = new MobileBarcodeScanner();
            var result = await scanner.Scan();

            // When the scan produces no result, the IMEI field keeps its current text.
            if (result != null)
            {
                txt_imei.Text = result.Text;
            }
        }

        private void carousel_model_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // get sender and current item
            Xamarin.Forms.CarouselView carousel = sender as Xamarin.Forms.CarouselView;
            // The selected model's name is compared with the label in each visible item, which
            // assumes every item template is a StackLayout whose second child is a Frame whose
            // first child is a Label.
            ObjectModel model = e.CurrentItem as ObjectModel;

            // check the object is changed to not
            foreach (View view in carousel.VisibleViews)
            {
                // convert as view as a stackl layout
                StackLayout stk_layout = view as StackLayout;

                // get second child as a frame
                Frame frame = stk_layout.Children[1] as Frame;

                // get fist child of frame as label
                Label lbl_model = frame.Children[0] as Label;

                // set background color if this model is correct
                if (lbl_model.Text == model.Name)
                {
                    // The matching item is highlighted with ThirdColor, and every other visible
                    // frame falls back to PrimaryColor.
                    frame.BackgroundColor = (Color)Application.Current.Resources["ThirdColor"];
                } else
                {
                    frame.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                }
                
            }
        }

        /// <summary>
        /// Load Ads
        /// </summary>
        void LoadAdvertisements()
        {
            List<AdvertisementModel> ads = Helper.myAds;
            // The strip appears only when there is at least one ad and Helper.IsShowAds allows it;
            // otherwise it is hidden.
            if (ads.Count > 0 && Helper.IsShowAds())
            {
                stk_ad.IsVisible = true;
                carousel_ad.ItemsSource = ads;
            } else
            {
                stk_ad.IsVisible = false;
            }
        }

        /// <summary>
        /// event Ad is tapped
        /// </summary>
        async void Ad_Tapped(object sender, EventArgs e)
        {
            // get selected item
            AdvertisementModel ad = carousel_ad.SelectedItem as AdvertisementModel;

            if (ad != null)
            {
                try
                {
                    // An invalid WebsiteUrl makes the Uri constructor throw, and the catch below
                    // handles that case too, showing the same toast.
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
