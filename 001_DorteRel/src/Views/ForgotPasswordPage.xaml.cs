/*
 * Requests a password reset for an entered email: the handler rejects blank input, asks for
 * confirmation, shows a busy indicator during the web service call, then reports success or the
 * service's reply.
 */
using System;
using DorteRel.Customs;
using DorteRel.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : ContentPage
    {
        public ForgotPasswordPage()
        {
            InitializeComponent();
        }

        async void Done_Clicked(System.Object sender, System.EventArgs e)
        {
            string email = txt_email.Text;

            // Only empty or whitespace text is rejected; the address format is not checked.
            if (string.IsNullOrWhiteSpace(email))
            {
                DependencyService.Get<Toast>().Show("Invalid email address.");
                return;
            }
                
            if (await DisplayAlert("Question", "Are you sure to recover the password for this user?", "Yes", "No"))
            {

                ai.IsRunning = true;
                aiLayout.IsVisible = true;

                WebService service = new WebService();

                string result = await service.ForgotPassword(email);

                // Any reply other than exactly "OK" is shown as the warning text.
                if (result == "OK")
                {
                    await DisplayAlert("Success", "Your request was successfully submitted. Please check your email.", "Cancel");
                }
                else
                {
                    await DisplayAlert("Warning", result + Constants.CONTACT_MESSAGE, "Cancel");
                }

                // Runs after either alert is dismissed, so the indicator stays up until the user
                // closes it.
                ai.IsRunning = false;
                aiLayout.IsVisible = false;
            }
        }
    }
}
