/*
 * Builds a row template for clickable ads: a horizontal stack with a 45-unit square image bound to
 * ImageUrl beside a small black label bound to Title, and a tap anywhere on the row goes to
 * Ad_Tapped.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Sockets;
using System.Net.Http.Headers;
namespace DorteRel.Views
{
    public partial class SettingPage : ContentPage
    {
        #region Clickable Ad
        DataTemplate AdItemTemplate()
        {
            // The factory runs once for each row created, so each row gets its own layout, image,
            // label and tap recognizer.
            return new DataTemplate(() =>
            {
                var adLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(3)
                };
                // The recognizer sits on the whole stack, so tapping either the image or the title
                // reaches Ad_Tapped.
                var adTap = new TapGestureRecognizer();
                adTap.Tapped += Ad_Tapped;
                adLayout.GestureRecognizers.Add(adTap);

                var adImage = new Xamarin.Forms.Image
                {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 45,
                    WidthRequest = 45,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.Start
                };
                // Bindings go by property name, so each bound item needs ImageUrl and Title
                // properties.
                adImage.SetBinding(Xamarin.Forms.Image.SourceProperty, "ImageUrl");
                adLayout.Children.Add(adImage);

                var adTitle = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                adTitle.SetBinding(Label.TextProperty, "Title");
                adLayout.Children.Add(adTitle);

                return adLayout;
            });
        }
        #endregion

    }

}
