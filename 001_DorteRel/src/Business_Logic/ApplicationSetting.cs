using Xamarin.Forms;

namespace DorteRel.Business_Logic
{
    /// <summary>
    /// The settings kept on the phone, in the application properties. Ads are on and the
    /// notifications off until set.
    /// </summary>
    public static class ApplicationSetting
    {
        public static bool PushNotify
        {
            get => Get("PushNotify", false);
            set => Set("PushNotify", value);
        }

        public static bool EmailNotify
        {
            get => Get("EmailNotify", false);
            set => Set("EmailNotify", value);
        }

        /// <summary>
        /// Stored under "ShowAds", the key Helper.IsShowAds reads.
        /// </summary>
        public static bool ShowAdvertisements
        {
            get => Get("ShowAds", true);
            set => Set("ShowAds", value);
        }

        static bool Get(string key, bool unset)
        {
            return Application.Current.Properties.TryGetValue(key, out object value) ? (bool)value : unset;
        }

        static void Set(string key, bool value)
        {
            Application.Current.Properties[key] = value;
            Application.Current.SavePropertiesAsync();
        }
    }
}
