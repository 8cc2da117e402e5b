/*
 * Holds shared static settings for server access, map behavior, the notification hub connection,
 * support text and per-platform line widths, which other code reads by name.
 */
using Xamarin.Forms.Maps;

namespace DorteRel
{
    public static class Constants
    {
        public static string SERVER_API_KEY = "YOUR_SERVER_API_KEY";
        public static string MAIN_SERVER_URL = "https://platform.trackvendor.example";
        public static int MAP_INTERVAL = 2000;
        public static int SERVER_TIMEOUT = 30000;
        /// <summary>
        /// Position is the Xamarin.Forms.Maps type, which needs the using directive above.
        /// </summary>
        public static Position DEFAULT_POSITION = new Position(34.0522, -118.2437);
        public static string ListenConnectionString = "Endpoint=sb://your-namespace.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY";
        public static string NotificationHubName = "YOUR_NOTIFICATION_HUB_NAME";
        /// <summary>
        /// The leading space lets this text be appended straight after another message.
        /// </summary>
        public static string CONTACT_MESSAGE = " Please contact our technical support at www.trackvendor.example";
        /// <summary>
        /// Android and iOS keep separate stroke widths, with Android's set to twice iOS's.
        /// </summary>
        public static int ANDROID_STROKE_WIDTH = 8;
        public static int IOS_STROKE_WIDTH = 4;
    }
}
