/*
 * Registration screen that fills a time-zone picker from the web service when constructed and
 * submits a new account from the sign-up handler. Sign-up checks that a time zone, email and name
 * are present, asks for confirmation, then sends a RegisterUserModel and pops the page when the
 * service answers "OK". The same activity indicator layout covers both service calls. The
 * agreement switch decides whether the submit button can be pressed.
 */
using System;
using System.Collections.Generic;
using DorteRel.Customs;
using DorteRel.Models;
using DorteRel.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        public RegisterPage()
        {
            InitializeComponent();
            // InitPage is async void, so the constructor returns before the zones arrive and the
            // picker stays empty until the call completes.
            InitPage();
        }

        private async void InitPage()
        {
            ai.IsRunning = true;
            aiLayout.IsVisible = true;

            WebService webService = new WebService();

            List<TimezoneResponse> lstZones = await webService.GetTimezones();
            pick_timezone.ItemsSource = lstZones;

            ai.IsRunning = false;
            aiLayout.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, including the return from a PrivacyPage opened by the
            // agreement links, so typed text is cleared then too; the picker selection is kept.
            txt_email.Text = "";
            txt_name.Text  = "";
            txt_phone.Text = "";

            base.OnAppearing();
        }

        private async void SignupClicked(object sender, EventArgs e)
        {
            TimezoneResponse timezone = pick_timezone.SelectedItem as TimezoneResponse;
            string email              = txt_email.Text;
            string name               = txt_name.Text;
            string phone              = txt_phone.Text;

            // Phone is not checked and is sent as entered, possibly null or empty.
            if (timezone == null || String.IsNullOrWhiteSpace(email) || String.IsNullOrWhiteSpace(name))
            {
                DependencyService.Get<Toast>().Show("Invalid input parameters.");
                return;
            }

            if(!await DisplayAlert("Question", "By click this button \"YES\", you are agree Dalnovik User Areement and Dalnovik Privacy Policy Agreement. \nProcess to register the account?", "Yes", "No"))
                return;

            ai.IsRunning   = true;
            aiLayout.IsVisible = true;

            var strTimezone = Helper.ProcessTimeZoneString(timezone.Offset);

            RegisterUserModel registerUser = new RegisterUserModel
            {
                Username = email.Trim().ToLower(),
                Fullname = name.Trim(),
                Phonenumber = phone,
                Timezone = strTimezone,
            };

            WebService webService = new WebService();
            string result         = await webService.Register(registerUser);

            // Any other reply is taken as an error message and shown with the contact text
            // appended.
            if (result == "OK")
            {
                await DisplayAlert("Success", "Your request was successfully submitted. Please check your email.", "OK");
                await Navigation.PopAsync();
            }
            else
            {
                await DisplayAlert("Warning", result + Constants.CONTACT_MESSAGE, "Cancel");
            }

            // On success this runs after the page has been popped.
            ai.IsRunning   = false;
            aiLayout.IsVisible = false;
        }

        private async void UserAgreementClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PrivacyPage("UserAgreement"));
        }

        private async void UserPrivacyPolicyClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PrivacyPage("PrivacyPolicy"));
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            // Submit is enabled only while the switch is on.
            btn_submit.IsEnabled = chk_agreement.IsToggled;
        }
    }
}
