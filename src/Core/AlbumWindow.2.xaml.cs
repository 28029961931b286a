using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;

namespace Core
{
    public partial class AlbumWindow : Window
    {
        public AlbumPage CurrentPage
        {
            get => content.Content as AlbumPage;
            private set => content.Content = value;
        }

        public event Action<AlbumPage> Opened;

        public AlbumWindow()
        {
            InitializeComponent();
        }

        #region Methods

        /// <summary>
        /// The old page is stopped before the new one is shown, and the Opened event fires only
        /// after the new page's OnStart.
        /// </summary>
        public void Open(AlbumPage page)
        {
            CurrentPage?.OnStop(false);

            page.Wnd = this;

            CurrentPage = page;
            page.OnStart();
            Opened?.Invoke(page);
        }
        #endregion

        #region Events

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var ap = CurrentPage;
            // With no current page the result is false, so the close is cancelled.
            bool res = ap?.OnClosed() ?? false;
            e.Cancel = !res;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            CurrentPage?.OnStop(true);
        }

        #endregion
    }
}
