// Stand-in for the Plugin.AzurePushNotification package (push service, not served by any
// registry here): it keeps the tags the app registers; no notification hub is reached.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.AzurePushNotification
{
    public static class CrossAzurePushNotification
    {
        public static IAzurePushNotification Current { get; } = new AzurePushNotification();
    }

    public interface IAzurePushNotification
    {
        event EventHandler OnTokenRefresh;
        event EventHandler OnNotificationReceived;
        string[] Tags { get; }
        Task RegisterAsync(string[] tags);
        Task UnregisterAsync();
    }

    class AzurePushNotification : IAzurePushNotification
    {
        public event EventHandler OnTokenRefresh;
        public event EventHandler OnNotificationReceived;

        public string[] Tags { get; private set; } = new string[0];

        public Task RegisterAsync(string[] tags)
        {
            Tags = tags;
            return Task.CompletedTask;
        }

        public Task UnregisterAsync()
        {
            Tags = new string[0];
            return Task.CompletedTask;
        }
    }
}
