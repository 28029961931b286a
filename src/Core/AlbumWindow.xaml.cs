/*
 * Shows one AlbumPage at a time in its content control and drives the page hooks in order: the old
 * page stops, the new page gets Wnd, becomes current, starts, and then Opened fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace Core
{
	/// <summary>
	/// Base class for the installer/uninstaller window
	/// </summary>
	public partial class AlbumWindow : Window
	{
		/// <summary>
		/// Current page
		/// </summary>
		public AlbumPage CurrentPage
		{
			get { return content.Content as AlbumPage; }
			private set { content.Content = value; }
		}

		/// <summary>
		/// Page opened event
		/// </summary>
		public event Action<AlbumPage> Opened;

		public AlbumWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Open page. The old page is stopped before the new one is shown, and the Opened event
		/// fires only after the new page's OnStart.
		/// </summary>
		/// <param name="page">page</param>
		public void Open(AlbumPage page)
		{
			CurrentPage?.OnStop(false);
			page.Wnd = this;
			CurrentPage = page;
			page.OnStart();
			Opened?.Invoke(page);
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The current page's OnClosed decides; false cancels the close, so Window_Closed and
			// OnStop(true) do not run. With no current page the result is false, so the close is
			// cancelled.
			bool closed = CurrentPage?.OnClosed() == true;
			e.Cancel = !closed;
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			CurrentPage?.OnStop(true);
		}
	}
}
