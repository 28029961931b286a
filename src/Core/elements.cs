using Utilities;
using System.Windows.Markup;
using System.Windows.Media;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.CodeDom.Compiler;

namespace Core
{
    public class NameHeader : UserControl, IComponentConnector
    {
        public static readonly System.Windows.DependencyProperty ImageSourceProperty = System.Windows.DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(NameHeader));
        public static readonly System.Windows.DependencyProperty DisplayNameProperty = System.Windows.DependencyProperty.Register("DisplayName", typeof(string), typeof(NameHeader));
        public static readonly System.Windows.DependencyProperty ThesisProperty = System.Windows.DependencyProperty.Register("Thesis", typeof(string), typeof(NameHeader));
        public static readonly System.Windows.DependencyProperty ButtonsVisibilityProperty = System.Windows.DependencyProperty.Register("ButtonsVisibility", typeof(Visibility), typeof(NameHeader), new PropertyMetadata(Visibility.Visible));
        internal NameHeader userControl;
        internal WindowButtons buttons;
        internal TextBlock name;
        internal TextBlock thesis;
        private bool _contentLoaded;

        public Window Wnd { get; set; }

        public ImageSource ImageSource
        {
            get
            {
                return (ImageSource)GetValue(NameHeader.ImageSourceProperty);
            }
            set
            {
                SetValue(NameHeader.ImageSourceProperty, value);
            }
        }

        public string DisplayName
        {
            get
            {
                return (string)GetValue(NameHeader.DisplayNameProperty);
            }
            set
            {
                SetValue(NameHeader.DisplayNameProperty, value);
            }
        }

        public string Thesis
        {
            get
            {
                return (string)GetValue(NameHeader.ThesisProperty);
            }
            set
            {
                SetValue(NameHeader.ThesisProperty, value);
            }
        }

        public Visibility ButtonsVisibility
        {
            get
            {
                return (Visibility)GetValue(NameHeader.ButtonsVisibilityProperty);
            }
            set
            {
                SetValue(NameHeader.ButtonsVisibilityProperty, value);
            }
        }

        public NameHeader()
        {
            InitializeComponent();
            buttons.minimizeButton.Click += MinimizeButton_Click;
            buttons.closeButton.Click += CloseButton_Click;
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Wnd?.DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Wnd?.Close();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (Wnd != null)
                Wnd.WindowState = System.Windows.WindowState.Minimized;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            System.Uri resourceLocator = new System.Uri("/DriverHubInstaller;component/nameheader.xaml", UriKind.Relative);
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
                    userControl = (NameHeader)target;
                    break;
                case 2:
                    ((Grid)target).MouseLeftButtonDown += Header_MouseLeftButtonDown;
                    break;
                case 3:
                    buttons = (WindowButtons)target;
                    break;
                case 4:
                    name = (TextBlock)target;
                    break;
                case 5:
                    thesis = (TextBlock)target;
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }

    public class WorkList : IWorkUnit
    {
        private readonly List<IWorkUnit> Units = new List<IWorkUnit>();

        public WorkList()
        {
        }

        public WorkList(IEnumerable<IWorkUnit> list)
        {
            foreach (var item in list)
                Units.Add(item);
        }

        public void Add(IWorkUnit unit)
        {
            Units.Add(unit);
        }

        public void AddRange(IEnumerable<IWorkUnit> list)
        {
            Units.AddRange(list);
        }

        public void Run(Configuration config)
        {
            foreach (var item in Units)
            {
                try
                {
                    item.Run(config);
                }
                catch {}
            }
        }
    }
}
