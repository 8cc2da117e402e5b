/*
 * Builds the radio button template for the settings page: a fixed-size transparent frame holding a
 * small ring-and-dot marker, pinned top and end, plus the button's own content. The dot is
 * registered as "Check" in a name scope on the frame, so setters in the "CheckedStates" group show
 * it (opacity 1) when checked and hide it (opacity 0) when unchecked. Colors come from FindBrush,
 * which checks page resources before application resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using DorteRel.ViewModels;
using Xamarin.Essentials;

namespace DorteRel.Views
{
    /// <summary>
    /// The settings page.
    /// </summary>
    public partial class SettingPage : ContentPage
    {
        /// <summary>
        /// The template of the radio buttons.
        /// </summary>
        private ControlTemplate CreateRadioButtonTemplate()
        {
            // The factory runs each time the template is applied, so every radio button gets its
            // own element tree and name scope.
            return new ControlTemplate(() =>
            {
                var frame = new Frame
                {
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                    HasShadow = false,
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 100
                };

                var outer = new Grid
                {
                    Margin = new Thickness(4),
                    WidthRequest = 80
                };

                var marker = new Grid
                {
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 20
                };

                // The 18-unit ring is centered in the 20-unit marker grid, leaving one unit on
                // each side.
                var ring = new Ellipse
                {
                    Fill = new SolidColorBrush(Color.White),
                    HeightRequest = 18,
                    HorizontalOptions = LayoutOptions.Center,
                    Stroke = FindBrush("GrayColor"),
                    StrokeThickness = 1,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 18
                };
                marker.Children.Add(ring);

                // Added after the ring, the 10-unit dot draws on top of it.
                var check = new Ellipse
                {
                    StyleId = "Check",
                    BackgroundColor = Color.Transparent,
                    Fill = FindBrush("Primary"),
                    HeightRequest = 10,
                    HorizontalOptions = LayoutOptions.Center,
                    Stroke = FindBrush("Primary"),
                    StrokeThickness = 0,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 10
                };
                marker.Children.Add(check);

                outer.Children.Add(marker);
                // The outer grid has no rows or columns, so the content shares the marker's cell;
                // the marker's End/Start options keep it in the top end corner.
                outer.Children.Add(new ContentPresenter());

                // The name scope on the root frame lets the state setters resolve TargetName
                // "Check" to the dot.
                Xamarin.Forms.Internals.INameScope scope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(frame, scope);
                scope.RegisterName("Check", check);

                var checkedStates = new VisualStateGroup { Name = "CheckedStates" };

                var checkedState = new VisualState { Name = "Checked" };
                // The state names match the states the radio button moves between.
                checkedState.Setters.Add(new Setter { TargetName = "Check", Property = VisualElement.OpacityProperty, Value = 1d });
                checkedStates.States.Add(checkedState);

                var uncheckedState = new VisualState { Name = "Unchecked" };
                uncheckedState.Setters.Add(new Setter { TargetName = "Check", Property = VisualElement.OpacityProperty, Value = 0d });
                checkedStates.States.Add(uncheckedState);

                var groups = new VisualStateGroupList();
                groups.Add(checkedStates);
                VisualStateManager.SetVisualStateGroups(frame, groups);

                frame.Content = outer;
                return frame;
            });
        }

        /// <summary>
        /// A brush from the resources.
        /// </summary>
        private Brush FindBrush(string key)
        {
            object value;
            if (!Resources.TryGetValue(key, out value))
            {
                // When Application.Current is null, value keeps the null set by the failed page
                // lookup.
                Application.Current?.Resources.TryGetValue(key, out value);
            }

            // A Color resource becomes a solid brush, a Brush is returned as is, and a missing key
            // or any other type yields null.
            if (value is Color color)
            {
                return new SolidColorBrush(color);
            }
            return value as Brush;
        }
    }
}
