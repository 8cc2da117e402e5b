// Stand-in for the AiForms.Dialogs package (not served by any registry here): a dialog shows its
// view, bound to the view model it was created with, as a modal page, and its ShowAsync ends when
// the view calls DialogNotifier.Complete() (true) or Cancel() (false).
using System.Linq;
using System.Threading.Tasks;
using AiForms.Dialogs.Abstractions;
using Xamarin.Forms;

namespace AiForms.Dialogs
{
    public class Dialog
    {
        public static Dialog Instance { get; } = new Dialog();

        public IReusableDialog Create<TView>(object viewModel = null) where TView : DialogView, new()
        {
            return new ReusableDialog(new TView { BindingContext = viewModel });
        }
    }

    public interface IReusableDialog
    {
        Task<bool> ShowAsync();
    }

    class ReusableDialog : IReusableDialog, IDialogNotifier
    {
        readonly DialogView view;
        TaskCompletionSource<bool> shown;

        public ReusableDialog(DialogView view)
        {
            this.view = view;
            view.DialogNotifier = this;
        }

        public async Task<bool> ShowAsync()
        {
            shown = new TaskCompletionSource<bool>();
            var page = new ContentPage { Content = view, BackgroundColor = Color.Transparent };
            INavigation navigation = Application.Current.MainPage.Navigation;
            await navigation.PushModalAsync(page, false);
            bool result = await shown.Task;
            if (navigation.ModalStack.Contains(page))
            {
                await navigation.PopModalAsync(false);
            }
            return result;
        }

        public void Complete() => shown?.TrySetResult(true);

        public void Cancel() => shown?.TrySetResult(false);
    }
}
