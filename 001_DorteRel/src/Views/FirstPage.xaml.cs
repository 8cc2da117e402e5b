/*
 * Start page whose two tap handlers replace the app's main page with a new navigation stack,
 * rooted at either the tutorial page or the login page.
 */
using DorteRel.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstPage : ContentPage
    {
        public FirstPage()
        {
            InitializeComponent();
        }
        void Tutorial_Tapped(object sender, EventArgs e)
        {
            // Replacing MainPage rather than pushing a page leaves no back navigation to this
            // page.
            Application.Current.MainPage = new NavigationPage(new TutorialPage(true));
        }
        void Login_Tapped(object sender, EventArgs e)
        {
            Application.Current.MainPage = new NavigationPage(new LoginPage());
        }
    }
}
