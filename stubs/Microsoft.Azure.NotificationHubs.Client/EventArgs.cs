// Stand-in for the Microsoft.Azure.NotificationHubs.Client package (push service, not served by
// any registry here): the event-argument classes App.xaml.cs names.
using System;

namespace Microsoft.Azure.NotificationHubs.Client
{
    public class NotificationMessageReceivedEventArgs : EventArgs
    {
    }

    public class InstallationSavedEventArgs : EventArgs
    {
    }

    public class InstallationSaveFailedEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
    }
}
