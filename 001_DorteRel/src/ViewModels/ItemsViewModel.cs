/*
 * Backs the tracker list. ExecuteLoadItemsCommand copies each tracker in Helper.myObjects into the
 * bound Items collection and fills its battery, speed and update strings from the tracker's Data.
 * A tap on an item becomes Shell navigation to the map page, keyed by that item's Imei. Items
 * without Data are still listed, but their display fields are left as they were.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DorteRel.Models;
using DorteRel.Services;
using Xamarin.Forms;

namespace DorteRel.ViewModels
{
    public class ItemsViewModel
    {
        public ObservableCollection<GPSObject> Items { get; }
        public Command<GPSObject> ItemTapped { get; }

        public ItemsViewModel()
        {
            Items = new ObservableCollection<GPSObject>();
            ItemTapped = new Command<GPSObject>(OnItemSelected);
        }

        /// <summary>
        /// Refills the list from the polled trackers, with the battery, speed and last update
        /// computed for display.
        /// </summary>
        public async Task ExecuteLoadItemsCommand()
        {
            try
            {
                // Clearing first makes a reload replace the list instead of appending to it.
                Items.Clear();
                foreach (var item in Helper.myObjects)
                {
                    if (item.Data != null)
                    {
                        // The bar is 30 wide; the battery share of it stays coloured, as on the
                        // tracker's map.
                        int batteryLength = (int)((item.Data.battery * 30) / 100);
                        item.Battery = string.Format("{0}%", (int)item.Data.battery);
                        // Below 20 percent the colour is red, and from 20 up it is green.
                        item.BatteryColor = item.Data.battery < 20 ? Color.Red : Color.FromHex("#00c000");
                        // The bar fills by shrinking its right margin. For example, battery 45
                        // gives 45 × 30 / 100 = 13.5, which truncates to 13, so the right margin
                        // is 17.
                        item.BatteryImg = new Thickness(0, 0, 30 - batteryLength, 0);
                        item.Speed = item.Data.speed.ToString();
                        item.LastUpdate = Helper.ConvertTimeZoneToDeviceTime(item.Data.dt_tracker).ToString();
                    }
                    Items.Add(item);
                }
            }
            catch (Exception)
            {
            }
        }

        async void OnItemSelected(GPSObject item)
        {
            // A command fired with no parameter is ignored instead of navigating.
            if (item == null)
                return;

            await Shell.Current.GoToAsync($"ObjectMapPage?Imei={item.Imei}");
        }
    }
}
