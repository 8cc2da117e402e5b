/*
 * Fetches events from the web service into a bindable collection; LoadItemsCommand runs the load,
 * which clears, refetches and refills Items while IsBusy is set.
 */
using System;

using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DorteRel.Models;
using DorteRel.Services;
using Xamarin.Forms;

namespace DorteRel.ViewModels
{
    public class EventViewModel
    {
        public bool IsBusy { get; set; }
        public string Title { get; set; }

        public ObservableCollection<Event> Items { get; }
        public Command LoadItemsCommand { get; }

        Event _selectedItem = null;

        public EventViewModel()
        {
            Title = "Events";
            Items = new ObservableCollection<Event>();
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
                var items = await service.GetEvents();

                foreach (var item in items)
                {
                    Items.Add(item);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Reset in finally so IsBusy returns to false whether the fetch succeeds or
                // throws.
                IsBusy = false;
            }
        }

        public void OnAppearing()
        {
        }
    }
}
