/*
 * Drives the sign-in screen: it clears the fields each time it appears, enables the login button
 * only while a checkbox is ticked, and sends the normalized username and password to the web
 * service. On an "OK" reply it initializes the app, registers push notifications under the
 * username and replaces the root page with the shell. Other taps push the privacy, agreement,
 * registration and password-reset pages.
 */
using DorteRel.Services;
using Plugin.AzurePushNotification;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public string Username { get; set; }
        public LoginPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
        protected override void OnAppearing()
        {
            // Clears the fields whenever the page reappears, such as after returning from a pushed
            // page.
            txt_username.Text = "";
            txt_password.Text = "";
            base.OnAppearing();
        }
        async void Login_Clicked(object sender, EventArgs e)
        {
            string username = txt_username.Text, password = txt_password.Text;
            // Normalizes only the username, so " Alice " becomes "alice"; the password is left
            // exactly as typed.
            username = username.Trim().ToLower();
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                DependencyService.Get<Customs.Toast>().Show("Invalid username and password.");
                return;
            }
            ai.IsRunning = true;
            aiLayout.IsVisible = true;
            Thread.Sleep(10);
            WebService webService = new WebService();
            string status = await webService.Login(username, password);
            // Only the exact string "OK" counts as success; any other reply is shown to the user
            // with the contact message appended.
            if (status == "OK")
            {
                // App setup and push registration finish before the root page is swapped, so the
                // shell starts with both in place.
                await Helper.InitializeApp();
                await CrossAzurePushNotification.Current.RegisterAsync(new string[] { username });
                this.Username = username;
                Application.Current.MainPage = new AppShell();
            }
            else
            {
                await DisplayAlert("Warning", status + Constants.CONTACT_MESSAGE, "Cancel");
            }
            // Reached after a failed login to hide the spinner again.
            aiLayout.IsVisible = false;
            ai.IsRunning = false;
        }
        async void TermsClicked(System.Object sender, System.EventArgs e)
        {
            // The same page serves both documents, chosen by the key string.
            await Navigation.PushAsync(new PrivacyPage("PrivacyPolicy"));
        }
        async void UserAgreementClicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new PrivacyPage("UserAgreement"));
        }
        async void Register_Tapped(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new RegisterPage());
        }
        async void ForgotPassword_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new ForgotPasswordPage());
        }
        void chk_login_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            // Login stays disabled until the checkbox is ticked.
            if (chk_login.IsChecked)
                btn_login.IsEnabled = true;
            else
                btn_login.IsEnabled = false;
        }
    }
}
