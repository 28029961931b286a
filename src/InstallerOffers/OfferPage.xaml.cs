using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace InstallerOffers
{
	public partial class OfferPage: Core.AlbumPage
	{
		private readonly Utilities.Configuration Config;
		private readonly Session Session;
		private bool IsComplete = false;
		private bool IsLoading = true;

		public OfferPage(Utilities.Configuration config, Uri uri): base()
		{
			this.Config = config;
			this.Session = new Session(uri);
			this.InitializeComponent();
		}

		public override async void OnStart()
		{
			this.header.Wnd = this.Wnd;
			this.header.DisplayName = Core.AppText.Text["display-name"];
			this.header.Thesis = Core.AppText.Text["thesis"];
			this.skipButText.Text = Core.AppText.Text["but.skip-all"];
			this.acceptButton.Content = Core.AppText.Text["but.accept"];
			this.declineButton.Content = Core.AppText.Text["but.decline"];
			await this.Initialize(this.Config);
		}

		public override void OnStop(bool closing)
		{
			this.Session.Finish();
		}

		public override bool OnClosed()
		{
			// Leaving before every offer is answered asks the user to confirm; once the page has
			// completed, closing goes ahead without a prompt.
			return this.IsComplete || Core.Dialog.Warning(this.Wnd, Core.AppText.Text["msg.quit"]);
		}

		private async Task Initialize(Utilities.Configuration config)
		{
			await this.Session.Initialize(config);
			// With fewer than three queued offers the skip-all link stays hidden. Offers dropped
			// later by tag or view lookup do not change this count.
			if (this.Session.Count < 3)
				this.skipAllButton.Visibility = Visibility.Hidden;
			await this.ShowNextOffer();
		}

		private void DeclineButton_Click(object sender, RoutedEventArgs e)
		{
			this.SetChoice(false);
		}
		
		private void AcceptButton_Click(object sender, RoutedEventArgs e)
		{
			this.SetChoice(true);
		}

		private void SkipAllButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void Close()
		{
			// Set before closing the window so OnClosed lets the close through without the quit
			// warning.
			this.IsComplete = true;
			this.Wnd.Close();
		}

		private async Task ShowNextOffer()
		{
			var control = await this.Session.Next();
			this.IsLoading = false;
			// A null control means the queue is exhausted, so the page closes itself.
			if (control != null)
				this.content.Content = control;
			else
				this.Close();
		}

		/// <summary>
		/// The choice is recorded before the next offer is fetched; clicks while an offer loads
		/// are ignored, as Session.SetChoice throws if no offer is current.
		/// </summary>
		private async void SetChoice(bool accepted)
		{
			if (this.IsLoading)
				return;
			this.IsLoading = true;
			this.Session.SetChoice(accepted);
			await this.ShowNextOffer();
		}
	}
}
