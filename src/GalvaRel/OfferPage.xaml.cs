/*
 * Shows offers one at a time inside a host control, passing each accept or decline to OfferSystem.
 * When no offer is left, it closes the window.
 */
using CydeTor;
using Utilities;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using InstallerCore;
using Core;

namespace GalvaRel {
	public partial class OfferPage: AlbumPage {
		private readonly Configuration Config;
		private readonly OfferSystem Sys;
		private bool IsComplete;
		/// <summary>
		/// Starts true so that clicks made before the first offer arrives are ignored. MakeChoice
		/// sets it again to block repeated clicks while the next offer loads.
		/// </summary>
		private bool IsLoading = true;

		internal OfferPage(Configuration config, OfferSystem system) {
			Config = config;
			Sys = system;
			// Lang must be set before OnStart calls Sys.Initialize, which uses it to build the
			// offers request.
			Sys.Lang = AppText.CurrentLang;
			InitializeComponent();
		}

		public override async void OnStart() {
			header.Wnd = Wnd;
			header.DisplayName = AppText.Text["display-name"];
			header.Thesis = AppText.Text["thesis"];
			skipButText.Text = AppText.Text["but.skip-all"];
			acceptButton.Content = AppText.Text["but.accept"];
			declineButton.Content = AppText.Text["but.decline"];
			await Initialize(Config);
		}

		public override void OnStop(bool closing) {
			// Leaving the page writes the report and the choice file, whether or not every offer
			// was answered.
			Sys.Finish();
		}

		public override bool OnClosed() {
			// Closing without finishing asks for confirmation. Close sets IsComplete first, so its
			// own Wnd.Close is not prompted.
			return IsComplete || Dialog.Warning(Wnd, AppText.Text["msg.quit"]);
		}

		private async Task Initialize(Configuration config) {
			await Sys.Initialize(config);
			// Count holds only items that passed their Check.
			if (Sys.Count < 3) {
				// hide skip all button if too few offerings
				skipAllButton.Visibility = Visibility.Hidden;
			}
			await ShowNextOffer();
		}

		private void DeclineButton_Click(object sender, RoutedEventArgs e) {
			MakeChoice(false);
		}

		private void AcceptButton_Click(object sender, RoutedEventArgs e) {
			MakeChoice(true);
		}

		private void SkipAllButton_Click(object sender, RoutedEventArgs e) {
			Close();
		}

		private void Close() {
			IsComplete = true;
			Wnd.Close();
		}

		private async Task ShowNextOffer() {
			UserControl nextPage = await Sys.Next();
			IsLoading = false;
			if (nextPage != null) {
				object inner = nextPage.Content;
				// The content is detached from the returned control first, because a WPF element
				// can have only one logical parent.
				nextPage.Content = null;
				content.Content = inner;
			}
			else {
				Close();
			}
		}

		private async void MakeChoice(bool accept) {
			if (IsLoading) {
				return;
			}
			IsLoading = true;
			Sys.AcceptCurrent(accept);
			await ShowNextOffer();
		}
	}
}
