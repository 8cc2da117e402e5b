/*
 * Shows a carousel of fourteen tutorial images, loaded by URL from the main server. Both
 * constructors call InitPage after InitializeComponent, which creates the carousel that InitPage
 * fills. Each time the page appears, the carousel is moved back to its first image on the main
 * thread. When the page was opened as a first run and the user reaches the last image, the app
 * replaces its main page with a login page inside a navigation page.
 */
using CarouselView.FormsPlugin.Abstractions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

namespace DorteRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TutorialPage : ContentPage
	{
        /// <summary>
        /// Only the constructor with a parameter sets this. The parameterless constructor leaves it
        /// false, so the login hand-off never happens from that path.
        /// </summary>
        bool IsFirstRun;
		public TutorialPage()
		{
			InitializeComponent ();
            InitPage();
        }

        public TutorialPage(bool firstRun = false)
        {
            InitializeComponent();
            IsFirstRun = firstRun;
            InitPage();
        }

        private void InitPage()
        {


            // The images are numbered 1 to 14 under the server's tutorial path, which gives
            // carousel positions 0 to 13.
            var tutorialImages = new List<ImageSource>
            {
                ImageSource.FromUri(new Uri(Constants.MAIN_SERVER_URL + "/Content/img/app_tutorials/app-1.jpg")),
                ImageSource.FromUri(new Uri(Constants.MAIN_SERVER_URL + "/Content/img/app_tutorials/app-2.jpg")),
                ImageSource.FromUri(new Uri(Constants.MAIN_SERVER_URL + "/Content/img/app_tutorials/app-3.jpg")),
                ImageSource.FromUri(new Uri(Constants.MAIN_SERVER_URL + "/Content/img/app_tutorials/app-4.jpg")),
                ImageSource.FromUri(new Uri(Constants.MAIN_SERVER_URL + "/Content/img/app_tutorials/app-5.jpg")),
                ImageSource.FromUri(new Uri(Constants.MAIN_SERVER_URL + "/Content/img/app_tutorials/app-6.jpg")),
                ImageSource.FromUri(new Uri(Constants.MAIN_SERVER_URL + "/Content/img/app_tutorials/app-7.jpg")),
                ImageSource.FromUri(new Uri(Constants.MAIN_SERVER_URL + "/Content/img/app_tutorials/app-8.jpg")),
                ImageSource.FromUri(new Uri(Constants.MAIN_SERVER_URL + "/Content/img/app_tutorials/app-9.jpg")),
                ImageSource.FromUri(new Uri(Constants.MAIN_SERVER_URL + "/Content/img/app_tutorials/app-10.jpg")),
                ImageSource.FromUri(new Uri(Constants.MAIN_SERVER_URL + "/Content/img/app_tutorials/app-11.jpg")),
                ImageSource.FromUri(new Uri(Constants.MAIN_SERVER_URL + "/Content/img/app_tutorials/app-12.jpg")),
                ImageSource.FromUri(new Uri(Constants.MAIN_SERVER_URL + "/Content/img/app_tutorials/app-13.jpg")),
                ImageSource.FromUri(new Uri(Constants.MAIN_SERVER_URL + "/Content/img/app_tutorials/app-14.jpg"))


            };


            carousel_tutorial.ItemsSource = tutorialImages;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            //weird hack for invalid default position of carousel
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    carousel_tutorial.Position = 0;
                });
        }

        private async void carousel_tutorial_PositionSelected(object sender, PositionSelectedEventArgs e)
        {
            
             
            // Positions are zero-based, so 13 is the last of the fourteen images. This fires only
            // when the user reaches the end of a first-run tutorial.
            if (e.NewValue == 13 && IsFirstRun) {
                // Waits half a second before the swap, without blocking the thread, so the last
                // image stays in view briefly.
                await System.Threading.Tasks.Task.Delay(500);
                Device.BeginInvokeOnMainThread(
               () =>
               {
                   // Replacing MainPage swaps out the whole navigation root, so back navigation
                   // cannot return to the tutorial.
                   Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new LoginPage());
               });
            }
        }
    }
}
