/*
 * Builds the tracker map page in code. It lays out a full-screen map, an info bar with a battery
 * gauge, a road/satellite/hybrid switch, a hidden geofence panel, side buttons and a hidden busy
 * overlay, all wired to the page's handlers. Children of the root AbsoluteLayout stack in the
 * order they are added, so the overlay, added last, covers everything.
 */
using DorteRel.Customs;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DorteRel.Views
{
    public partial class ObjectMapPage
    {
        Label obj_name, obj_status, obj_update, obj_battery, lbl1, lbl2, lbl3;
        CustomMap map;
        BoxView obj_batteryimg, box1, box2, box3;
        StackLayout stk_geofence, stk_clear, stk_command, aiLayout;
        RadioButton rad_z_1, rad_z_2;
        FrameEntry txt_zonename;
        Picker pic_zone;
        Image geo_fence, obj_info;
        ActivityIndicator ai;

        /// <summary>
        /// The page resources must be filled first, because the radio buttons look up
        /// ThemeRadioTemplate and LookupResource throws on a missing key.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("LightRadioButtonColor", Color.FromHex("#F3F2F1"));
            Resources.Add("DarkRadioButtonColor", Color.FromHex("#9B9A99"));
            Resources.Add("ThemeRadioTemplate", CreateRadioButtonTemplate());

            Shell.SetNavBarHasShadow(this, true);
            BackgroundColor = Color.White;
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior
            {
                IconOverride = ImageSource.FromFile("back.png")
            });

            // Title view
            StackLayout titleView = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 50, 0)
            };
            obj_name = new Label
            {
                Style = (Style)LookupResource("title_label"),
                Text = "DEMO",
                TextColor = (Color)LookupResource("ThirdColor"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            titleView.Children.Add(obj_name);
            obj_status = new Label
            {
                Style = (Style)LookupResource("title_label"),
                Text = "Status : active",
                TextColor = (Color)LookupResource("GrayColor"),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            titleView.Children.Add(obj_status);
            Shell.SetTitleView(this, titleView);

            AbsoluteLayout root = new AbsoluteLayout();

            // Map
            StackLayout mapHolder = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(0)
            };
            AbsoluteLayout.SetLayoutBounds(mapHolder, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mapHolder, AbsoluteLayoutFlags.All);
            map = new CustomMap
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            map.MapClicked += map_MapClicked;
            mapHolder.Children.Add(map);
            root.Children.Add(mapHolder);

            // Info bar
            StackLayout infoBar = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal,
                Opacity = 0.7,
                Spacing = 5,
                Padding = new Thickness(10, 0, 10, 0)
            };
            AbsoluteLayout.SetLayoutBounds(infoBar, new Rectangle(0, 0, 1, 25));
            AbsoluteLayout.SetLayoutFlags(infoBar, AbsoluteLayoutFlags.WidthProportional);
            obj_update = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)LookupResource("GrayColor"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            infoBar.Children.Add(obj_update);
            obj_battery = new Label
            {
                Text = "0%",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)LookupResource("GrayColor"),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            infoBar.Children.Add(obj_battery);

            StackLayout batteryLayout = new StackLayout
            {
                WidthRequest = 32,
                HeightRequest = 15,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(0),
                Spacing = 0
            };
            obj_batteryimg = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                Color = Color.FromHex("#00C000"),
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetColumn(obj_batteryimg, 0);
            Frame batteryFrame = new Frame
            {
                BorderColor = (Color)LookupResource("GrayColor"),
                BackgroundColor = Color.White,
                CornerRadius = 2,
                WidthRequest = 30,
                HasShadow = false,
                Padding = new Thickness(2),
                Content = obj_batteryimg
            };
            batteryLayout.Children.Add(batteryFrame);
            BoxView batteryTip = new BoxView
            {
                Margin = new Thickness(0),
                WidthRequest = 2,
                HeightRequest = 5,
                Color = (Color)LookupResource("GrayColor"),
                VerticalOptions = LayoutOptions.Center
            };
            batteryLayout.Children.Add(batteryTip);
            infoBar.Children.Add(batteryLayout);
            root.Children.Add(infoBar);

            // Map type switch
            Frame mapTypeFrame = new Frame
            {
                BackgroundColor = Color.White,
                CornerRadius = 5,
                HasShadow = false,
                Margin = new Thickness(1),
                Padding = new Thickness(0),
                BorderColor = (Color)LookupResource("Primary"),
                WidthRequest = 150
            };
            AbsoluteLayout.SetLayoutBounds(mapTypeFrame, new Rectangle(0.5, 0.95, 200, 35));
            AbsoluteLayout.SetLayoutFlags(mapTypeFrame, AbsoluteLayoutFlags.PositionProportional);
            Grid mapTypeGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                ColumnSpacing = 1,
                BackgroundColor = (Color)LookupResource("Primary"),
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(1) : new Thickness(0)
            };
            mapTypeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mapTypeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mapTypeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            box1 = new BoxView
            {
                Color = (Color)LookupResource("Primary")
            };
            mapTypeGrid.Children.Add(box1);
            lbl1 = new Label
            {
                Text = "Road",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            TapGestureRecognizer roadTap = new TapGestureRecognizer();
            roadTap.Tapped += MapType_Changed;
            lbl1.GestureRecognizers.Add(roadTap);
            mapTypeGrid.Children.Add(lbl1);

            box2 = new BoxView
            {
                Color = Color.White
            };
            Grid.SetColumn(box2, 1);
            mapTypeGrid.Children.Add(box2);
            lbl2 = new Label
            {
                Text = "Satellite",
                TextColor = (Color)LookupResource("Primary"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(lbl2, 1);
            TapGestureRecognizer satelliteTap = new TapGestureRecognizer();
            satelliteTap.Tapped += MapType_Changed;
            lbl2.GestureRecognizers.Add(satelliteTap);
            mapTypeGrid.Children.Add(lbl2);

            box3 = new BoxView
            {
                Color = Color.White
            };
            Grid.SetColumn(box3, 2);
            mapTypeGrid.Children.Add(box3);
            lbl3 = new Label
            {
                Text = "Hybird",
                TextColor = (Color)LookupResource("Primary"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(lbl3, 2);
            TapGestureRecognizer hybridTap = new TapGestureRecognizer();
            hybridTap.Tapped += MapType_Changed;
            lbl3.GestureRecognizers.Add(hybridTap);
            mapTypeGrid.Children.Add(lbl3);

            mapTypeFrame.Content = mapTypeGrid;
            root.Children.Add(mapTypeFrame);

            // Geofence panel
            stk_geofence = new StackLayout
            {
                IsVisible = false,
                Padding = new Thickness(0),
                BackgroundColor = (Color)LookupResource("SpliterColor")
            };
            AbsoluteLayout.SetLayoutBounds(stk_geofence, new Rectangle(0, 1, 1, 0.3));
            AbsoluteLayout.SetLayoutFlags(stk_geofence, AbsoluteLayoutFlags.All);

            StackLayout hintLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            Label hintLabel = new Label
            {
                Text = "Please touch the screen and pick at least 3 points one-by-one to make a new geofence",
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 0, 0),
                TextColor = Color.Red,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            hintLayout.Children.Add(hintLabel);
            Image closeImage = new Image
            {
                HeightRequest = 25,
                WidthRequest = 25,
                Source = ImageSource.FromFile("close.png"),
                VerticalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.LightGray
            };
            TapGestureRecognizer closeTap = new TapGestureRecognizer();
            closeTap.Tapped += Cancel_Clicked;
            closeImage.GestureRecognizers.Add(closeTap);
            hintLayout.Children.Add(closeImage);
            stk_geofence.Children.Add(hintLayout);

            StackLayout zoneLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20, 0, 20, 0)
            };
            StackLayout zoneInputLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 5, 10, 5)
            };
            StackLayout zoneTypeLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Spacing = 30,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            RadioButtonGroup.SetGroupName(zoneTypeLayout, "ZoneType");
            rad_z_1 = new RadioButton
            {
                Content = "Zone in",
                ControlTemplate = (ControlTemplate)LookupResource("ThemeRadioTemplate"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(RadioButton)),
                TextColor = (Color)LookupResource("InsideBoxText"),
                IsChecked = true
            };
            zoneTypeLayout.Children.Add(rad_z_1);
            rad_z_2 = new RadioButton
            {
                Content = "Zone out",
                ControlTemplate = (ControlTemplate)LookupResource("ThemeRadioTemplate"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(RadioButton)),
                TextColor = (Color)LookupResource("InsideBoxText")
            };
            zoneTypeLayout.Children.Add(rad_z_2);
            zoneInputLayout.Children.Add(zoneTypeLayout);

            StackLayout zoneNameLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 5, 0, 0)
            };
            txt_zonename = new FrameEntry
            {
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                TextColor = (Color)LookupResource("InsideBoxText"),
                PlaceholderColor = Color.DarkGray,
                FontAttributes = FontAttributes.Bold,
                Placeholder = "Input zone name"
            };
            zoneNameLayout.Children.Add(txt_zonename);
            zoneInputLayout.Children.Add(zoneNameLayout);
            BoxView zoneNameLine = new BoxView
            {
                BackgroundColor = Color.LightGray,
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            zoneInputLayout.Children.Add(zoneNameLine);
            zoneLayout.Children.Add(zoneInputLayout);

            Button submitButton = new Button
            {
                Text = "Submit",
                BackgroundColor = (Color)LookupResource("Primary"),
                HeightRequest = 35,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(3),
                Style = (Style)LookupResource("color_button_1")
            };
            submitButton.Clicked += Save_Clicked;
            zoneLayout.Children.Add(submitButton);
            stk_geofence.Children.Add(zoneLayout);

            StackLayout removeZoneLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(20, 0, 20, 10)
            };
            pic_zone = new Picker
            {
                Title = "Please choose the zone name to delete",
                TitleColor = (Color)LookupResource("InsideBoxHeaderText"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Picker)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = (Color)LookupResource("InsideBoxText"),
                BackgroundColor = Color.AliceBlue,
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Center
            };
            pic_zone.SelectedIndexChanged += pic_zone_SelectedIndexChanged;
            removeZoneLayout.Children.Add(pic_zone);
            Image removeImage = new Image
            {
                WidthRequest = 25,
                HeightRequest = 25,
                Source = (ImageSource)new ImageResourceExtension { Source = "DorteRel.remove.png" }.ProvideValue(null),
                HorizontalOptions = LayoutOptions.End
            };
            TapGestureRecognizer removeTap = new TapGestureRecognizer();
            removeTap.Tapped += RemoveZone_Tapped;
            removeImage.GestureRecognizers.Add(removeTap);
            removeZoneLayout.Children.Add(removeImage);
            stk_geofence.Children.Add(removeZoneLayout);
            root.Children.Add(stk_geofence);

            // Side buttons
            StackLayout geoFenceLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Opacity = 0.8
            };
            AbsoluteLayout.SetLayoutBounds(geoFenceLayout, new Rectangle(12, 50, 36, 36));
            AbsoluteLayout.SetLayoutFlags(geoFenceLayout, AbsoluteLayoutFlags.None);
            TapGestureRecognizer geoFenceTap = new TapGestureRecognizer();
            geoFenceTap.Tapped += GeoFence_Clicked;
            geoFenceLayout.GestureRecognizers.Add(geoFenceTap);
            geo_fence = new Image
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Source = ImageSource.FromFile("zone_add.png"),
                HeightRequest = 22,
                WidthRequest = 22
            };
            geoFenceLayout.Children.Add(geo_fence);
            root.Children.Add(geoFenceLayout);

            StackLayout infoLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Opacity = 0.8
            };
            AbsoluteLayout.SetLayoutBounds(infoLayout, new Rectangle(12, 87, 36, 36));
            AbsoluteLayout.SetLayoutFlags(infoLayout, AbsoluteLayoutFlags.None);
            TapGestureRecognizer infoTap = new TapGestureRecognizer();
            infoTap.Tapped += Info_Clicked;
            infoLayout.GestureRecognizers.Add(infoTap);
            obj_info = new Image
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Source = ImageSource.FromFile("info.png"),
                HeightRequest = 22,
                WidthRequest = 22
            };
            infoLayout.Children.Add(obj_info);
            root.Children.Add(infoLayout);

            stk_clear = new StackLayout
            {
                IsVisible = false,
                Background = new SolidColorBrush(Color.White),
                Opacity = 0.8
            };
            AbsoluteLayout.SetLayoutBounds(stk_clear, new Rectangle(12, 167, 36, 36));
            AbsoluteLayout.SetLayoutFlags(stk_clear, AbsoluteLayoutFlags.None);
            TapGestureRecognizer clearTap = new TapGestureRecognizer();
            clearTap.Tapped += Clear_Clicked;
            stk_clear.GestureRecognizers.Add(clearTap);
            Image clearImage = new Image
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Source = ImageSource.FromFile("clear.png"),
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 22,
                WidthRequest = 22
            };
            stk_clear.Children.Add(clearImage);
            root.Children.Add(stk_clear);

            stk_command = new StackLayout
            {
                Background = new SolidColorBrush(Color.White),
                Opacity = 0.8
            };
            AbsoluteLayout.SetLayoutBounds(stk_command, new Rectangle(12, 127, 36, 36));
            AbsoluteLayout.SetLayoutFlags(stk_command, AbsoluteLayoutFlags.None);
            TapGestureRecognizer commandTap = new TapGestureRecognizer();
            commandTap.Tapped += Command_Clicked;
            stk_command.GestureRecognizers.Add(commandTap);
            Image commandImage = new Image
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Source = ImageSource.FromFile("command.png"),
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 22,
                WidthRequest = 22
            };
            stk_command.Children.Add(commandImage);
            root.Children.Add(stk_command);

            // Busy overlay
            aiLayout = new StackLayout
            {
                IsVisible = false,
                BackgroundColor = Color.Gray,
                Opacity = 0.5
            };
            AbsoluteLayout.SetLayoutBounds(aiLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(aiLayout, AbsoluteLayoutFlags.All);
            ai = new ActivityIndicator
            {
                IsRunning = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.Black
            };
            aiLayout.Children.Add(ai);
            root.Children.Add(aiLayout);

            Content = root;
        }

        private object LookupResource(string key)
        {
            // Page resources are checked before application resources, so a page key overrides an
            // app-wide key of the same name; missing keys throw instead of returning null.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"Resource '{key}' not found");
        }
    }
}
