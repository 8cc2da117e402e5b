/*
 * Fetches broadcasts from the web service into a bindable collection; LoadItemsCommand runs the
 * load, which clears, refetches and refills Items while IsBusy is set.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using DorteRel.Models;
using DorteRel.Services;
using System.Threading.Tasks;

namespace DorteRel.ViewModels
{
    public class BroadcastViewModel
    {
        public bool IsBusy { get; set; }
        public string Title { get; set; }

        public ObservableCollection<Broadcast> Items { get; }
        public Command LoadItemsCommand { get; }

        public BroadcastViewModel()
        {
            Title = "Broadcasts";
            Items = new ObservableCollection<Broadcast>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        public async Task ExecuteLoadItemsCommand()
        {

            IsBusy = true;

            try
            {
                // Clearing first means a failed fetch leaves the list empty instead of showing
                // stale entries.
                Items.Clear();
                var service = new WebService();
                var items = await service.GetBroadcasts();

                foreach (var i in items)
                {
                    // The raw msg text becomes the Html of a web view source on each item, so it
                    // displays as rendered markup.
                    i.htmlMsg = new HtmlWebViewSource() { Html = i.msg };
                    Items.Add(i);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
