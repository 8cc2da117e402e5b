/*
 * Gives the page's ad carousel a template that draws each item as a tappable horizontal row
 * holding a 45 by 45 image and a small black title.
 */
using Xamarin.Forms;

namespace DorteRel.Views
{
    public partial class ObjectDetailPage : ContentPage
    {
        public ObjectDetailPage()
        {
            InitializeComponent();

            // The factory runs once for each item view it creates, so every row gets its own
            // gesture recognizer, image and label instead of sharing them.
            carousel_ad.ItemTemplate = new DataTemplate(() =>
            {
                StackLayout stk_add = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(3)
                };
                var gesture = new TapGestureRecognizer();
                // All rows send their taps to the same Ad_Tapped handler.
                gesture.Tapped += Ad_Tapped;
                stk_add.GestureRecognizers.Add(gesture);

                Image img_ad = new Image
                {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 45,
                    WidthRequest = 45,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.Start
                };
                // Bindings resolve against each item's binding context, so an item without
                // ImageUrl or Title shows an empty image or label instead of failing.
                img_ad.SetBinding(Image.SourceProperty, new Binding("ImageUrl"));
                stk_add.Children.Add(img_ad);

                Label lbl = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                lbl.SetBinding(Label.TextProperty, new Binding("Title"));
                stk_add.Children.Add(lbl);

                return stk_add;
            });
        }
    }
}
