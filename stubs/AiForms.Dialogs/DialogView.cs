// Stand-in for the AiForms.Dialogs package: the base of a dialog's view.
using Xamarin.Forms;

namespace AiForms.Dialogs.Abstractions
{
    public interface IDialogNotifier
    {
        void Complete();
        void Cancel();
    }

    public class DialogView : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(DialogView), 0.0);

        public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public LayoutAlignment VerticalLayoutAlignment { get; set; } = LayoutAlignment.Center;
        public LayoutAlignment HorizontalLayoutAlignment { get; set; } = LayoutAlignment.Center;
        public IDialogNotifier DialogNotifier { get; set; }
    }
}
