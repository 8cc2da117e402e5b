/*
 * Builds in code a control template: a transparent 100-by-30 frame holding a small circular
 * indicator in its top-right corner and a ContentPresenter for the templated control's content.
 * CreateRadioButtonTemplate gives BuildRadioButtonFrame to the ControlTemplate as a factory, so
 * each templated control gets its own new visual tree. A CheckedStates visual state group shows or
 * hides the indicator's inner dot by changing its opacity. GetBrushResource supplies the colors,
 * checking the page's resources before the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Shapes;

namespace DorteRel.Views
{
    public partial class ObjectMapPage : ContentPage
    {
        private ControlTemplate CreateRadioButtonTemplate()
        {
            return new ControlTemplate(BuildRadioButtonFrame);
        }

        private View BuildRadioButtonFrame()
        {
            // The 10-unit dot sits centred inside the 18-unit circle below, and both sit in a
            // 20-unit cell.
            var check = new Ellipse
            {
                StyleId = "Check",
                BackgroundColor = Color.Transparent,
                Fill = GetBrushResource("Primary"),
                HeightRequest = 10,
                HorizontalOptions = LayoutOptions.Center,
                Stroke = GetBrushResource("Primary"),
                StrokeThickness = 0,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 10
            };

            var circle = new Ellipse
            {
                Fill = new SolidColorBrush(Color.White),
                HeightRequest = 18,
                HorizontalOptions = LayoutOptions.Center,
                Stroke = GetBrushResource("GrayColor"),
                StrokeThickness = 1,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 18
            };

            // End/Start alignment pins the indicator to the top-right corner of the 80-wide
            // content grid.
            var indicator = new Grid
            {
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 20
            };
            // The dot is added after the circle, so it draws on top of it in the same cell.
            indicator.Children.Add(circle);
            indicator.Children.Add(check);

            var content = new Grid
            {
                Margin = new Thickness(4),
                WidthRequest = 80
            };
            content.Children.Add(indicator);
            // The presenter shares the indicator's cell and fills it, so the indicator overlays
            // the content.
            content.Children.Add(new ContentPresenter());

            var frame = new Frame
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 100,
                Content = content
            };

            // The setters below name their target "Check", which is looked up in this scope.
            // Registering the dot here is what lets the states reach it.
            var nameScope = new NameScope();
            NameScope.SetNameScope(frame, nameScope);
            ((INameScope)nameScope).RegisterName("Check", check);

            // With opacity 0 the dot is hidden but keeps its place in the layout.
            var checkedState = new VisualState { Name = "Checked" };
            checkedState.Setters.Add(new Setter
            {
                TargetName = "Check",
                Property = VisualElement.OpacityProperty,
                Value = 1d
            });

            var uncheckedState = new VisualState { Name = "Unchecked" };
            uncheckedState.Setters.Add(new Setter
            {
                TargetName = "Check",
                Property = VisualElement.OpacityProperty,
                Value = 0d
            });

            var checkedStates = new VisualStateGroup { Name = "CheckedStates" };
            checkedStates.States.Add(checkedState);
            checkedStates.States.Add(uncheckedState);

            var groups = new VisualStateGroupList();
            groups.Add(checkedStates);
            VisualStateManager.SetVisualStateGroups(frame, groups);

            return frame;
        }

        private Brush GetBrushResource(string key)
        {
            object value = null;
            // The application's resources are searched only when the page lacks the key and an
            // Application exists.
            if (!Resources.TryGetValue(key, out value) && Application.Current != null)
                Application.Current.Resources.TryGetValue(key, out value);

            // A Color resource gets wrapped in a new brush. A missing key or any value of another
            // type gives null.
            if (value is Color color)
                return new SolidColorBrush(color);
            return value as Brush;
        }
    }
}
