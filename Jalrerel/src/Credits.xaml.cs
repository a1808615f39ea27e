/*
 * Window for the credits; it uses the icon App.Application_Startup stores before loading markup.
 */
using System.Windows;
using System.Windows.Controls;

using Cylerio.Support;

namespace Jalrerel {
    /// <summary>
    /// Interaktionslogik für Credits.xaml
    /// </summary>
    public partial class Credits : Window {
        public Credits() {
            Icon = App.AppIcon;
            InitializeComponent();
        }
    }
}
