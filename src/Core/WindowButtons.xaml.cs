using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Core
{
    public class WindowButtons : UserControl, IComponentConnector
    {
        internal Button minimizeButton;
        internal Button closeButton;
        private bool _contentLoaded;

        public WindowButtons()
        {
            InitializeComponent();
        }

        [DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            var resourceLocator = new System.Uri("/DriverHubInstaller;component/windowbuttons.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    minimizeButton = (Button)target;
                    break;
                case 2:
                    closeButton = (Button)target;
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }
}
