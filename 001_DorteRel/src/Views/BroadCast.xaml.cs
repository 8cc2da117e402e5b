using AiForms.Dialogs.Abstractions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BroadCast : DialogView
    {
        public BroadCast()
        {
            // Needed before use, since it builds the web view that binds its Source to the view
            // model's Source.
            InitializeComponent();
        }

        /// <summary>
        /// Closes the dialog through the AiForms dialog notifier; the Cancel button in the XAML is
        /// bound to this handler.
        /// </summary>
        void Cancel_Clicked(object sender, System.EventArgs e)
        {
            this.DialogNotifier.Complete();
        }
    }
}
