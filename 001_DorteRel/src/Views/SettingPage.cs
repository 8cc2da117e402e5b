/*
 * Loads the user's stored settings into the page's radio buttons and check boxes when the page
 * appears, and writes the selections back when it disappears. OnAppearing maps each stored value
 * to one radio button, falling back to the first option. OnDisappearing reverses that mapping and
 * builds a comma-separated unit string. It sends the setting through the web service only if it
 * differs from a clone taken before the controls are read. The ads check box saves its state in
 * application properties and refreshes the advertisement carousel.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using DorteRel.Services;
using DorteRel.Models;
using DorteRel.Customs;

namespace DorteRel.Views
{
	public partial class SettingPage : ContentPage
	{
		protected override async void OnAppearing()
		{
			LoadAdvertisements();

			UserSetting setting = await Helper.GetSetting();

			// Map start position
			string pos = setting.MapStartPosition;
			// Any value other than "fit" or "last" checks the first option, so an unknown stored
			// value is shown as the default.
			switch (pos)
			{
				case "fit":
					rad_mp_2.IsChecked = true;
					break;

				case "last":
					rad_mp_3.IsChecked = true;
					break;

				default:
					rad_mp_1.IsChecked = true;
					break;
			}

			// Map icon size
			double size = setting.MapIconSize;
			// Exact equality against 1.5 and 2.0; any other size, 1.0 included, checks the first
			// option.
			if (size == 1.5)
				rad_iconsize_2.IsChecked = true;
			else if (size == 2.0)
				rad_iconsize_3.IsChecked = true;
			else
				rad_iconsize_1.IsChecked = true;

			// Unit of measurement
			var units = setting.GetUnit();

			if (units["unit_distance"] == "km")
				rad_ud_1.IsChecked = true;
			else
				rad_ud_2.IsChecked = true;

			if (units["unit_capacity"] == "l")
				rad_uc_1.IsChecked = true;
			else
				rad_uc_2.IsChecked = true;

			if (units["unit_temperature"] == "c")
				rad_ut_1.IsChecked = true;
			else
				rad_ut_2.IsChecked = true;

			// Email notification
			chk_emailnotify.IsChecked = setting.EmailNotify;

			// Mobile notification
			chk_pushnotify.IsChecked = setting.MobileNotify;

			chk_ads.IsChecked = Helper.IsShowAds();

			base.OnAppearing();
		}

		protected override async void OnDisappearing()
		{
			UserSetting setting = await Helper.GetSetting();
			// The clone holds the stored values before the controls overwrite them, so IsChanged
			// can tell whether anything was edited.
			UserSetting oldsetting = setting.Clone();

			// Map start position
			if (rad_mp_1.IsChecked)
				setting.MapStartPosition = "default";
			else if (rad_mp_2.IsChecked)
				setting.MapStartPosition = "fit";
			else if (rad_mp_3.IsChecked)
				setting.MapStartPosition = "last";

			// Map icon size
			if (rad_iconsize_1.IsChecked)
				setting.MapIconSize = 1.0;
			else if (rad_iconsize_2.IsChecked)
				setting.MapIconSize = 1.5;
			else if (rad_iconsize_3.IsChecked)
				setting.MapIconSize = 2.0;

			// Unit of measurement
			string units = "";
			if (rad_ud_1.IsChecked)
				units += "km";
			else if (rad_ud_2.IsChecked)
				units += "mi";

			// Separators are added unconditionally, so the string always has three fields, e.g.
			// "km,l,c"; a group with no checked button leaves its field empty, e.g. ",l,c".
			units += ",";

			if (rad_uc_1.IsChecked)
				units += "l";
			else if (rad_uc_2.IsChecked)
				units += "g";

			units += ",";

			if (rad_ut_1.IsChecked)
				units += "c";
			else if (rad_ut_2.IsChecked)
				units += "f";

			setting.Unit = units;

			// Mobile notification
			setting.MobileNotify = chk_pushnotify.IsChecked;

			// Email notification
			setting.EmailNotify = chk_emailnotify.IsChecked;

			if (setting.IsChanged(oldsetting))
			{
				WebService ws = new WebService();

				// The toast appears only when the update returns true; a false result gives no
				// message.
				if (await ws.UpdateUserSetting(setting))
				{
					DependencyService.Get<Toast>().Show("The settings was successfully updated.");
				}
			}

			base.OnDisappearing();
		}

		void LoadAdvertisements()
		{
			List<AdvertisementModel> advertisements = Helper.myAds;

			// The carousel is shown only when ads exist and IsShowAds returns true.
			if (advertisements.Count > 0 && Helper.IsShowAds())
			{
				stk_ad.IsVisible = true;
				carousel_ad.ItemsSource = advertisements;
			}
			else
			{
				stk_ad.IsVisible = false;
			}
		}

		async void chk_ads_CheckedChanged(object sender, EventArgs e)
		{
			// The new value is stored before the carousel is refreshed, then persisted with
			// SavePropertiesAsync.
			Application.Current.Properties["ShowAds"] = chk_ads.IsChecked;

			LoadAdvertisements();

			await Application.Current.SavePropertiesAsync();

		}

		void chk_emailnotify_CheckedChanged(object sender, EventArgs e)
		{

		}

		void chk_pushnotify_CheckedChanged(object sender, EventArgs e)
		{

		}

		async void Ad_Tapped(object sender, EventArgs e)
		{
			var ad = carousel_ad.SelectedItem as AdvertisementModel;
			if (ad != null)
			{
				try
				{
					// A malformed WebsiteUrl makes the Uri constructor throw inside this try, so
					// it shows the same toast as a browser failure.
					await Browser.OpenAsync(new Uri(ad.WebsiteUrl), BrowserLaunchMode.SystemPreferred);
				}
				catch (Exception)
				{
					DependencyService.Get<Toast>().Show("No browser may be installed on your device.");
				}
			}
		}
	}
}
