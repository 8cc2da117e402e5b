/*
 * Shows one tracked object, chosen by the IMEI passed in the navigation query, and lets the user
 * send it a command. Each time the page appears it shows ads, loads the command list, fills the
 * object's labels and command history from the web service, and offers only the commands whose
 * model matches the object's device. Picking a command stores it in selectedCommand and may show a
 * period picker. Submit needs both myObject and selectedCommand, fills in the period, asks for up
 * to two confirmations, sends the command, shows the result and closes the page.
 */
using System;
using System.Linq;
using DorteRel.Customs;
using DorteRel.Models;
using DorteRel.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteRel.Views
{
    [QueryProperty("MyImei", "Imei")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ObjectCommandPage : ContentPage
    {
        /// <summary>
        /// Stays null when no loaded object matches MyImei, so Submit then does nothing.
        /// </summary>
        private GPSObject myObject;
        private GPSCommand selectedCommand;
        private string myImei { get; set; }
        /// <summary>
        /// Filled from the "Imei" query parameter by the QueryProperty attribute; InitialPage uses
        /// it to find the object.
        /// </summary>
        public string MyImei
        {
            get => myImei;
            set
            {
                myImei = value;
            }
        }
        public ObjectCommandPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // InitialPage is async void and is not awaited, so base.OnAppearing runs before
            // loading finishes, and the page reloads on every appearance.
            LoadAdvertisements();
            InitialPage();
            base.OnAppearing();
        }

        private async void InitialPage()
        {
            ai.IsRunning = true;
            aiLayout.IsVisible = true;

            await Helper.LoadCommands();
            var obj = Helper.myObjects.FirstOrDefault(s => s.Imei == MyImei);

            if (obj != null)
            {
                myObject = obj;
                obj_name.Text = obj.Name;
                obj_device.Text = obj.Model;

                WebService service = new WebService();
                ObjectCommandInfo objectCmd = await service.GetCommand(obj.Imei);
                if (objectCmd != null)
                {
                    lbl_currentmode.Text = objectCmd.CurrentMode;
                    lbl_lastcommandsent.Text = objectCmd.LastCommandRevDate.ToString();
                    lbl_lastcommandstatus.Text = objectCmd.LastCommandExcutedSatus;
                    // The memo holds history entries joined by "<br>"; empty pieces are dropped,
                    // so "a<br><br>b" gives two rows.
                    command_history.ItemsSource = objectCmd.Memo.Split(new string[] { "<br>" }, StringSplitOptions.RemoveEmptyEntries);
                }

                // The picker shows labels in this list's order, and
                // pick_command_SelectedIndexChanged rebuilds the same filter to map an index back
                // to a command. Setting SelectedIndex to 0 fires that handler, which sets
                // selectedCommand; with no matching commands it stays null.
                var cmds = Helper.myCommands.Where(s => s.Model.Trim() == obj.Device).ToList();
                if (cmds.Count > 0)
                {
                    pick_command.ItemsSource = cmds.Select(s => s.ButtonLabel).ToList();
                    pick_command.SelectedIndex = 0;
                }
            }

            ai.IsRunning = false;
            aiLayout.IsVisible = false;
        }

        private async void Submit_Clicked(object sender, EventArgs e)
        {
            if (myObject == null || selectedCommand == null)
            {
                return;
            }

            var currentCmd = selectedCommand.CommandToSend;
            // A null or false NeedChoosePeriod skips the period step and sends CommandToSend
            // unchanged.
            if (selectedCommand.NeedChoosePeriod.HasValue)
            {
                if (selectedCommand.NeedChoosePeriod.Value)
                {
                    if (pick_period.SelectedIndex < 0)
                    {
                        DependencyService.Get<Toast>().Show("Please select the period.");
                        return;
                    }
                    // Every "{time}" is replaced by the chosen period text, so "SET {time}" with
                    // "30" becomes "SET 30".
                    currentCmd = currentCmd.Replace("{time}", (string)pick_period.SelectedItem);
                }
            }

            if (!string.IsNullOrEmpty(selectedCommand.ClickWarningMsg))
            {
                // Answering No to either warning cancels before anything is sent; the two warnings
                // are asked in turn.
                if (!await DisplayAlert("Warning", selectedCommand.ClickWarningMsg, "Yes", "No"))
                {
                    return;
                }
            }

            if (!string.IsNullOrEmpty(selectedCommand.ClickWarningMsgAgain))
            {
                if (!await DisplayAlert("Warning", selectedCommand.ClickWarningMsgAgain, "Yes", "No"))
                {
                    return;
                }
            }

            ai.IsRunning = true;
            aiLayout.IsVisible = true;


            WebService service = new WebService();
            var isSent = await service.SubmitCommand(myObject.Imei, myObject.Device, currentCmd);
            if (isSent)
            {
                DependencyService.Get<Toast>().Show("The command was successfully sent.");
            }
            else
            {
                DependencyService.Get<Toast>().Show("There was an error to send the command. Please try again");
            }

            ai.IsRunning = false;
            aiLayout.IsVisible = false;

            // The page closes whether or not the send succeeded.
            await Shell.Current.Navigation.PopAsync();
        }

        private void pick_command_SelectedIndexChanged(object sender, EventArgs e)
        {
            var i = pick_command.SelectedIndex;
            // A new ItemsSource clears the picker first, which leaves no command selected.
            if (i < 0)
            {
                return;
            }
            // Index i is only valid while this filter yields the same list, in the same order, as
            // the one used to fill the picker.
            var selectedCmd = Helper.myCommands.Where(s => s.Model.Trim() == myObject.Device).ToList()[i];
            selectedCommand = selectedCmd;
            lbl_commanddetail.Text = selectedCmd.Details;

            lbl_period.Text = selectedCmd.ChoosePeriodLabel;
            // A command that takes no period hides the period picker of the one picked before.
            stk_period.IsVisible = false;
            if (selectedCmd.NeedChoosePeriod.HasValue)
            {
                if (selectedCmd.NeedChoosePeriod.Value)
                {
                    // Period options are stored as one '+'-separated string, so "10+30+60" gives
                    // three choices, and the first is preselected.
                    pick_period.ItemsSource = selectedCmd.ChoosePeriod.Split('+').ToList();
                    stk_period.IsVisible = true;
                    pick_period.SelectedIndex = 0;
                }
            }


        }

        private void LoadAdvertisements()
        {
            var allAds = Helper.myAds;
            // The ad strip shows only when there are ads and Helper.IsShowAds allows them.
            if (allAds.Count > 0 && Helper.IsShowAds())
            {
                stk_ad.IsVisible = true;
                carousel_ad.ItemsSource = allAds;
            }
            else
            {
                stk_ad.IsVisible = false;
            }
        }

        private async void Ad_Tapped(object sender, EventArgs e)
        {
            var selected = carousel_ad.SelectedItem as AdvertisementModel;
            if (selected != null)
            {
                try
                {
                    // A malformed URL makes the Uri constructor throw; that exception and any
                    // failure to open the browser both end in the same toast.
                    await Browser.OpenAsync(new Uri(selected.WebsiteUrl), BrowserLaunchMode.SystemPreferred);

                }
                catch (Exception)
                {
                    DependencyService.Get<Toast>().Show("No browser may be installed on your device.");
                }
            }
        }

        private void Expand_Tapped(object sender, EventArgs e)
        {
            // Each tap toggles the history section and sets the link text to the action the next
            // tap will take.
            stk_history.IsVisible = !stk_history.IsVisible;
            if (stk_history.IsVisible)
            {
                lbl_expand.Text = "Less";
            }
            else
            {
                lbl_expand.Text = "Expand";
            }
        }
    }
}
