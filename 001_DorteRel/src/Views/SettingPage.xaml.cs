/*
 * Builds a settings screen in code: radio groups for map and unit choices, three check boxes for
 * ads and notifications, and an ad carousel pinned at the bottom. The constructor builds the
 * controls, hooks Disappearing, then loads the stored check box values. The ad box and the two
 * notification boxes are coupled: checking ads checks and locks both notifications, unchecking ads
 * unlocks and clears them, and checking either notification clears ads. Only the three check box
 * values are written back to ApplicationSetting, when the page disappears.
 */
using System;
using System.Runtime.Versioning;
using DorteRel.Business_Logic;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingPage : ContentPage
    {
        Label obj_name;
        RadioButton rad_mp_1, rad_mp_2, rad_mp_3, rad_iconsize_1, rad_iconsize_2, rad_iconsize_3;
        RadioButton rad_ud_1, rad_ud_2, rad_uc_1, rad_uc_2, rad_ut_1, rad_ut_2;
        CheckBox chk_ads, chk_emailnotify, chk_pushnotify;
        StackLayout stk_ad;
        CarouselViewControl carousel_ad;

        public SettingPage()
        {

            #region XAML
            InitializeComponent();

            #endregion

            #region Events
            this.Disappearing += SettingPage_Disappearing;
            #endregion
            LoadSettings();
        }

        /// <summary>
        /// The ResourceDictionary entries are added first because CreateThemeRadioButton looks up
        /// "ThemeRadioTemplate" through FindStaticResource while the controls below are built.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("LightRadioButtonColor", Color.FromHex("#F3F2F1"));
            Resources.Add("DarkRadioButtonColor", Color.FromHex("#9B9A99"));
            Resources.Add("ThemeRadioTemplate", CreateRadioButtonTemplate());

            Shell.SetNavBarHasShadow(this, true);
            BackgroundColor = Color.White;
            Title = "SETTINGS";

            var insideBoxText = (Color)FindStaticResource("InsideBoxText");

            #region Title view
            var titleLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 50, 0),
                VerticalOptions = LayoutOptions.Fill
            };

            obj_name = new Label
            {
                Style = (Style)FindStaticResource("title_label"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = "SETTINGS",
                TextColor = insideBoxText,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            titleLayout.Children.Add(obj_name);
            Shell.SetTitleView(this, titleLayout);
            #endregion

            #region Settings
            var settingsLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(20, 30, 20, 30)
            };

            rad_mp_1 = CreateThemeRadioButton("Defalt", insideBoxText, true);
            rad_mp_2 = CreateThemeRadioButton("Fit", insideBoxText);
            rad_mp_3 = CreateThemeRadioButton("Last", insideBoxText);
            settingsLayout.Children.Add(CreateSettingSection("Map startup position", insideBoxText,
                CreateRadioGroup("MapStartupPosition", rad_mp_1, rad_mp_2, rad_mp_3)));

            rad_iconsize_1 = CreateThemeRadioButton("100%", insideBoxText);
            rad_iconsize_2 = CreateThemeRadioButton("150%", insideBoxText);
            rad_iconsize_3 = CreateThemeRadioButton("200%", insideBoxText);
            settingsLayout.Children.Add(CreateSettingSection("Map icon size", insideBoxText,
                CreateRadioGroup("MapIconSize", rad_iconsize_1, rad_iconsize_2, rad_iconsize_3)));

            rad_ud_1 = CreateThemeRadioButton("Kilometer", insideBoxText);
            rad_ud_2 = CreateThemeRadioButton("Mile", insideBoxText);
            settingsLayout.Children.Add(CreateSettingSection("Unit of distance", insideBoxText,
                CreateRadioGroup("UnitDistance", rad_ud_1, rad_ud_2)));

            rad_uc_1 = CreateThemeRadioButton("Liter", insideBoxText, true);
            rad_uc_2 = CreateThemeRadioButton("Gallon", insideBoxText);
            settingsLayout.Children.Add(CreateSettingSection("Unit of capacity", insideBoxText,
                CreateRadioGroup("UnitCapacity", rad_uc_1, rad_uc_2)));

            rad_ut_1 = CreateThemeRadioButton("Celcius", insideBoxText, true);
            rad_ut_2 = CreateThemeRadioButton("Fahrenheit", insideBoxText);
            rad_ut_2.WidthRequest = 120;
            settingsLayout.Children.Add(CreateSettingSection("Unit of temperature", insideBoxText,
                CreateRadioGroup("UnitTemperature", rad_ut_1, rad_ut_2)));

            chk_ads = new CheckBox();
            chk_ads.CheckedChanged += chk_ads_CheckedChanged;
            chk_ads.HorizontalOptions = LayoutOptions.Center;
            chk_ads.BackgroundColor = Color.White;
            settingsLayout.Children.Add(CreateCheckBoxRow("Show advertisements", insideBoxText, chk_ads));

            chk_emailnotify = new CheckBox();
            chk_emailnotify.CheckedChanged += chk_emailnotify_CheckedChanged;
            chk_emailnotify.BackgroundColor = Color.White;
            chk_emailnotify.HorizontalOptions = LayoutOptions.Center;
            settingsLayout.Children.Add(CreateCheckBoxRow("Email notification", insideBoxText, chk_emailnotify));

            chk_pushnotify = new CheckBox();
            chk_pushnotify.CheckedChanged += chk_pushnotify_CheckedChanged;
            chk_pushnotify.BackgroundColor = Color.White;
            chk_pushnotify.HorizontalOptions = LayoutOptions.Center;
            settingsLayout.Children.Add(CreateCheckBoxRow("Mobile notification", insideBoxText, chk_pushnotify));
            #endregion

            #region Advertisements
            stk_ad = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 50,
                BackgroundColor = Color.LightGray,
                Margin = new Thickness(0),
                Padding = new Thickness(1)
            };

            carousel_ad = new CarouselViewControl
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0)
            };
            carousel_ad.SetValue(CarouselViewControl.InfiniteScrollingProperty, true);
            carousel_ad.SetValue(CarouselViewControl.AutoplayIntervalProperty, 3);
            carousel_ad.SetValue(CarouselViewControl.ItemTemplateProperty, AdItemTemplate());
            stk_ad.Children.Add(carousel_ad);
            #endregion

            var pageLayout = new StackLayout();
            pageLayout.Children.Add(settingsLayout);
            pageLayout.Children.Add(stk_ad);

            Content = pageLayout;
        }

        /// <summary>
        /// Looks in the page's resources, then the application's, and returns null when neither has
        /// the key. A caller that casts the result to a value type such as Color relies on the key
        /// being present.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }

        private Label CreateSettingLabel(string text, Color textColor)
        {
            return new Label
            {
                Text = text,
                TextColor = textColor,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
        }

        private RadioButton CreateThemeRadioButton(string content, Color textColor, bool isChecked = false)
        {
            var radioButton = new RadioButton
            {
                ControlTemplate = (ControlTemplate)FindStaticResource("ThemeRadioTemplate"),
                TextColor = textColor,
                Content = content,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(RadioButton))
            };

            if (isChecked)
                radioButton.IsChecked = true;

            radioButton.BackgroundColor = Color.White;
            return radioButton;
        }

        /// <summary>
        /// The group name is set on the container, so the radio buttons added to it are mutually
        /// exclusive only among themselves, one group per setting.
        /// </summary>
        private StackLayout CreateRadioGroup(string groupName, params RadioButton[] radioButtons)
        {
            var group = new StackLayout();
            RadioButtonGroup.SetGroupName(group, groupName);
            group.Orientation = StackOrientation.Horizontal;
            group.Spacing = 30;
            group.HorizontalOptions = LayoutOptions.Start;

            foreach (var radioButton in radioButtons)
                group.Children.Add(radioButton);

            return group;
        }

        private StackLayout CreateSettingSection(string title, Color textColor, StackLayout group)
        {
            var section = new StackLayout();
            section.Children.Add(CreateSettingLabel(title, textColor));
            section.Children.Add(group);
            return section;
        }

        private StackLayout CreateCheckBoxRow(string text, Color textColor, CheckBox checkBox)
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal };

            var label = CreateSettingLabel(text, textColor);
            label.VerticalOptions = LayoutOptions.Center;
            row.Children.Add(label);

            row.Children.Add(checkBox);
            return row;
        }

        /// <summary>
        /// The notification handlers are detached while their boxes change, so they cannot clear
        /// ads again and re-enter this handler. For example, when ads is checked, both notification
        /// boxes become checked and disabled without ads being turned back off.
        /// </summary>
        private void chk_ads_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            chk_emailnotify.CheckedChanged -= chk_emailnotify_CheckedChanged;
            chk_pushnotify.CheckedChanged -= chk_pushnotify_CheckedChanged;

            if (chk_ads.IsChecked)
            {
                chk_pushnotify.IsChecked = true;
                chk_pushnotify.IsEnabled = false;

                chk_emailnotify.IsChecked = true;
                chk_emailnotify.IsEnabled = false;
            }
            else
            {

                chk_pushnotify.IsEnabled = true;
                chk_pushnotify.IsChecked = false;

                chk_emailnotify.IsEnabled = true;
                chk_emailnotify.IsChecked = false;
            }

            chk_emailnotify.CheckedChanged += chk_emailnotify_CheckedChanged;
            chk_pushnotify.CheckedChanged += chk_pushnotify_CheckedChanged;

        }

        /// <summary>
        /// Ads is cleared with its own handler detached. Otherwise its unchecked branch would also
        /// clear this box and the push box, undoing the check that triggered this.
        /// </summary>
        private void chk_emailnotify_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (chk_emailnotify.IsChecked)
            {
                chk_ads.CheckedChanged -= chk_ads_CheckedChanged;

                chk_ads.IsChecked = false;

                chk_ads.CheckedChanged += chk_ads_CheckedChanged;

            }
        }

        /// <summary>
        /// This mirrors the email handler. Clearing ads without its handler leaves the email box as
        /// it was.
        /// </summary>
        private void chk_pushnotify_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (chk_pushnotify.IsChecked)
            {
                chk_ads.CheckedChanged -= chk_ads_CheckedChanged;

                chk_ads.IsChecked = false;

                chk_ads.CheckedChanged += chk_ads_CheckedChanged;

            }
        }

        /// <summary>
        /// Persists the check box state each time the page is left, including any state forced by
        /// the ads coupling.
        /// </summary>
        private void SettingPage_Disappearing(object sender, EventArgs e)
        {
            ApplicationSetting.PushNotify = chk_pushnotify.IsChecked;
            ApplicationSetting.EmailNotify = chk_emailnotify.IsChecked;
            ApplicationSetting.ShowAdvertisements = chk_ads.IsChecked;
        }

        private void LoadSettings()
        {
            try
            {
                // Ads is loaded first, so its handler's forced values are then overwritten by the
                // stored push and email values. For example, with ads true and push false stored,
                // push ends unchecked but stays disabled.
                chk_ads.IsChecked = ApplicationSetting.ShowAdvertisements;

                chk_pushnotify.IsChecked = ApplicationSetting.PushNotify;

                chk_emailnotify.IsChecked = ApplicationSetting.EmailNotify;

            }
            catch { throw; }
        }
    }
}
