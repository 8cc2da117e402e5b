/*
 * Lets the user retry once the network is back: with internet access it shows a busy indicator,
 * initializes the app if a user is found, then replaces the root page with the shell.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoInternetConnectionPage : ContentPage
    {
        public NoInternetConnectionPage()
        {
            InitializeComponent();
        }

        private async void Reload_Clicked(object sender, System.EventArgs e)
        {
            // Without internet access the tap does nothing and this page stays.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                ai.IsRunning = true;
                aiLayout.IsVisible = true;
                if (await Services.Helper.CheckAppUser() != null)
                {
                    Services.Helper.InitializeApp();
                }

                // This runs whether or not a user was found.
                Application.Current.MainPage = new AppShell();
                ai.IsRunning = false;
                aiLayout.IsVisible = false;
            }
        }
    }
}
