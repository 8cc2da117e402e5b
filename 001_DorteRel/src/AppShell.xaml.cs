/*
 * Sets up the app's Shell: the constructor registers routes for pages pushed by name, then starts
 * setup without waiting for it. If a stored user is found, setup initializes the app and binds the
 * Shell to itself so Username can be shown. The menu handler signs out: it unregisters push
 * notifications, clears app state, empties the navigation stack and shows a login page.
 */
using DorteRel.Views;
using Plugin.AzurePushNotification;
using System.Linq;
using Xamarin.Forms;

namespace DorteRel
{
    public partial class AppShell : Shell
    {
        public string Username { get; set; }

        public AppShell()
        {
            InitializeComponent();
            Routing.RegisterRoute("register", typeof(RegisterPage));
            Routing.RegisterRoute("termscondition", typeof(PrivacyPage));
            Routing.RegisterRoute("forgotpassword", typeof(ForgotPasswordPage));
            Routing.RegisterRoute("ObjectMapPage", typeof(ObjectMapPage));
            Routing.RegisterRoute("ObjectDetailPage", typeof(ObjectDetailPage));
            Routing.RegisterRoute("ObjectCommandPage", typeof(ObjectCommandPage));
            InitShell();
        }


        /// <summary>
        /// Being async void, this runs after the constructor returns. When CheckAppUser returns
        /// null, nothing is initialized or bound.
        /// </summary>
        private async void InitShell()
        {
            var user = await Services.Helper.CheckAppUser();
            if (user != null)
            {                
                await Services.Helper.InitializeApp();               
                Username = user.Username;
                BindingContext = this;                   
            }                       
        }


        private async void OnMenuItemClicked(object sender, System.EventArgs e)
        {
            await CrossAzurePushNotification.Current.UnregisterAsync();
            Services.Helper.ClearApp();

            // The stack is copied with ToList first, so removing pages does not change the
            // collection being looped over.
            var page = this.Navigation.NavigationStack.ToList();
            foreach(var p in page)
            {
                if(p!=null)
                {
                    Navigation.RemovePage(p);
                }
            }
            
            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new LoginPage());
        }


    }
}
