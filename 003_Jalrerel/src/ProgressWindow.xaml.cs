using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NETXPF.Library;
using System.Windows.Media.Imaging;

namespace Jalrerel {
    /// <summary>
    /// Interaktionslogik für ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window {
        public ProgressWindow() {
            // This loads the icon from the pack URI itself instead of using App.AppIcon.
            Icon = BitmapFrame.Create(new Uri("pack://application:,,,/Resources;component/Images/Application/ApplicationMenu.png"));
            InitializeComponent();
        }
    }
}
