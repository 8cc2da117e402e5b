/*
 * Chooses the app's first page and manages polling of GPS objects across the app lifecycle. On the
 * very first launch FirstPage is shown; on later launches InitialApp shows the shell if
 * Helper.CheckAppUser returns a user, or a login page if not. OnStart may swap in a no-internet
 * page, then fetches a broadcast and shows its HTML in a dialog. UpdateGPSRealtime polls objects
 * once a second into Helper.myObjects; OnSleep clears IsRealtime to end polling, and OnResume sets
 * it again and starts a new timer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorteRel.Services;
using DorteRel.Models;
using DorteRel.Views;
using Xamarin.Essentials;
using System.Diagnostics;
using Plugin.AzurePushNotification;
using Microsoft.Azure.NotificationHubs.Client;
using AiForms.Dialogs;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
namespace DorteRel
{
    public partial class App : Application
    {
        public static bool IsRealtime = true;
        /// <summary>
        /// Generation number, raised by each UpdateGPSRealtime call; each timer keeps its own copy
        /// and compares it with this on every tick.
        /// </summary>
        static int realtimeTimer;
        public App()
        {
            InitializeComponent();
            // Track has to run before IsFirstLaunchEver is read, since that flag comes from the
            // versions Track records.
            VersionTracking.Track();
            if (VersionTracking.IsFirstLaunchEver)
            {
                Application.Current.MainPage = new FirstPage();
            }
            else
            {
                InitialApp();
            }
        }

        /// <summary>
        /// Being async void, the constructor can return before MainPage is set; MainPage is
        /// assigned only after CheckAppUser completes.
        /// </summary>
        public async void InitialApp()
        {
            if (await Helper.CheckAppUser() != null)
            {
                Current.MainPage = new AppShell();
            }
            else
            {
                Current.MainPage = new NavigationPage(new LoginPage());
            }

        }

        public static void UpdateGPSRealtime()
        {
            WebService service = new WebService();
            // Only the newest timer goes on; an older one stops at its next tick.
            int timer = ++realtimeTimer;
            // The timer callback runs on the main thread, so the network fetch goes to a
            // background task to keep each tick short.
            Device.StartTimer(new TimeSpan(0, 0, 1), () => {

                Task.Run(async () =>
                {
                    try
                    {
                        // A null result keeps the previous Helper.myObjects; an exception is
                        // swallowed, so that tick changes nothing and the next tick tries again.
                        List<GPSObject> result = await service.GetObjects();
                        if (result != null)
                        {
                            Helper.myObjects = result;
                        }
                        // Runs on every successful tick, including when the fetch returned null.
                        Helper.CheckObjectsImages();
                    }
                    catch { }
                });
                // Returning false stops the timer, so polling ends once IsRealtime is cleared
                // (OnSleep), a newer timer has started or the "User" property is gone. The fetch
                // runs on a background task, so this check does not wait for it to finish.
                return IsRealtime && timer == realtimeTimer && Current.Properties.ContainsKey("User");
            });
        }
        protected override void OnStart()
        {
            AppCenter.Start("ios=<ios-app-secret>;" +
                  "android=<android-app-secret>;",
                  typeof(Analytics), typeof(Crashes));
            // Lets a timer that is still running keep going after OnStart.
            IsRealtime = true;

            //App Broadcast
            if (Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // OnStart does not return here, so the broadcast lookup below still runs.
                Application.Current.MainPage = new NoInternetConnectionPage();
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                Broadcast broadcast = await Helper.GetNewBroadCast();
                if (broadcast != null)
                {
                    HtmlWebViewSource broadcastSource = new HtmlWebViewSource
                    {
                        Html = broadcast.msg
                    };

                    var reusableDialog = Dialog.Instance.Create<BroadCast>(new
                    {
                        Source = broadcastSource
                    });

                    // The broadcast Id is written and saved before the dialog is shown, so it is
                    // stored even if the dialog is never shown.
                    Current.Properties["LatestBroadcast"] = broadcast.Id;
                    await Current.SavePropertiesAsync();
                    await reusableDialog.ShowAsync();

                }
            });


            CrossAzurePushNotification.Current.OnTokenRefresh += (s, p) =>
            {
            };

            CrossAzurePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
                try
                {
                }
                catch (Exception e)
                {
                    Debug.WriteLine("ex in azure notif location1");
                }
            };

        }
        void OnNotificationMessageReceived(object sender, NotificationMessageReceivedEventArgs e)
        {

        }

        void OnInstallationSaved(object sender, InstallationSavedEventArgs e)
        {

        }

        void OnInstallationSaveFailed(object sender, InstallationSaveFailedEventArgs e)
        {
            Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {

                });
            });

            Console.WriteLine("Failed to save installation: " + e.Exception.Message);
        }
        protected override void OnSleep()
        {
            // Clearing IsRealtime does not stop a timer at once; a running timer stops at its next
            // tick.
            Helper.ObjectPositions.Clear();
            IsRealtime = false;
        }

        protected override void OnResume()
        {
            IsRealtime = true;
            // OnResume starts a new timer each time; one still waiting for its tick stops there.
            UpdateGPSRealtime();
        }

    }
}
