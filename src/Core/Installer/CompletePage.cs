using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.ComponentModel;
using System.CodeDom.Compiler;

namespace Core.Installer
{
    public class CompletePage : AlbumPage, IComponentConnector
    {
        private bool Finished = false;
        internal EmptyHeader header;
        internal Button completeButton;
        internal TextBlock completeButtonTitle;
        internal TextBlock completeButtonDesc;
        internal TextBlock name;
        internal TextBlock info;
        private bool _contentLoaded;
        private readonly ICompletion Completion = InstallApp.Completion;

        public CompletePage()
        {
            InitializeComponent();
        }

        public override void OnStart()
        {
            Completion.Initialize(InstallApp.Config);

            header.Wnd = Wnd;
            name.Text = AppText.Text["display-name"];
            info.Text = AppText.Text["complete-info"];

            completeButtonTitle.Text = AppText.Text["but.complete"];
            completeButtonDesc.Text = AppText.Text["but.complete2"];
            completeButtonDesc.Visibility = Completion.IsActive? System.Windows.Visibility.Visible: System.Windows.Visibility.Collapsed;
        }

        public override void OnStop(bool closing)
        {
            if(closing)
                GlobalParams.PostProcess.Add(new StartInstallAppWork());
        }

        public override bool OnClosed()
        {
            if (Finished || !Completion.IsActive) return true;

            return Dialog.Warning(Wnd, AppText.Text["msg.quit"]);
        }

        private void CompleteButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            InstallApp.Config["pos"] = string.Format("{0:0},{1:0}", Wnd.Left, Wnd.Top);
            GlobalParams.PostProcess.Add(Completion.Work);
            Finished = true;

            var page = Completion.Page;
            if (page == null)
                Wnd.Close();
            else
                Wnd.Open(page);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            System.Uri resourceLocator = new System.Uri("/DriverHubInstaller;component/completepage.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
          switch (connectionId)
          {
            case 1:
              this.header = (EmptyHeader) target;
              break;
            case 2:
              this.completeButton = (Button) target;
              this.completeButton.Click += new RoutedEventHandler(this.CompleteButton_Click);
              break;
            case 3:
              this.completeButtonTitle = (TextBlock) target;
              break;
            case 4:
              this.completeButtonDesc = (TextBlock) target;
              break;
            case 5:
              this.name = (TextBlock) target;
              break;
            case 6:
              this.info = (TextBlock) target;
              break;
            default:
              this._contentLoaded = true;
              break;
          }
        }
    }
}
