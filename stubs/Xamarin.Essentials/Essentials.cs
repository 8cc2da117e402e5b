// Stand-in for the parts of Xamarin.Essentials the app uses. The served package throws off a
// phone for each of them, so the device's part stands in: the phone stand-in calls Platform.Init
// with its data folder, as the Android head calls Platform.Init, and turns the network on or off.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { None, Internet }

    public enum BrowserLaunchMode { SystemPreferred }

    public static class Platform
    {
        internal static string AppDataDirectory { get; private set; } = ".";

        public static void Init(string appDataDirectory)
        {
            AppDataDirectory = appDataDirectory;
        }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    /// <summary>
    /// Remembers in the data folder that the app was launched, so only the first launch ever
    /// counts as first.
    /// </summary>
    public static class VersionTracking
    {
        public static bool IsFirstLaunchEver { get; private set; }

        public static void Track()
        {
            string file = Path.Combine(Platform.AppDataDirectory, "versions");
            IsFirstLaunchEver = !File.Exists(file);
            File.WriteAllText(file, "1.0");
        }
    }

    /// <summary>
    /// Hands the address to the phone, which opens it in its browser.
    /// </summary>
    public static class Browser
    {
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Device.OpenUri(uri);
            return Task.CompletedTask;
        }
    }
}
