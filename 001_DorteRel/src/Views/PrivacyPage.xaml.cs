/*
 * Shows one of two web pages, chosen by a string given to the constructor or the "page" query
 * value, and hides a loading indicator once loading ends.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteRel.Views
{
    [QueryProperty(nameof(MyPage), "page")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPage : ContentPage
    {
        public string MyPage { get; set; }
        public PrivacyPage(string myPage)
        {
            MyPage = myPage;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Matching is exact and case-sensitive, and any other value, including null, sets no
            // source here.
            if (MyPage == "UserAgreement")
            {
                webpage.Source = "https://www.vendor.example/pages/end-user-agreement";
            }
            else if (MyPage == "PrivacyPolicy")
            {
                webpage.Source = "https://www.vendor.example/pages/privacy-policy";
            }
            base.OnAppearing();
           
        }

        /// <summary>
        /// webview activityindicator
        /// </summary>

        private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {

            // Runs for every navigation result, so the indicator also stops after a failed load.
            aiLayout.IsVisible = false;
            ai.IsRunning = false;
        }
    }
}
