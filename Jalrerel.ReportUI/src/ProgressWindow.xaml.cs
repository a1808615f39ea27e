using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

namespace Jalrerel.ReportUI
{
    /// <summary>
    ///   Window to show during execution of potentially time-consuming tasks, such as saving</summary>
    public partial class ProgressWindow : Window
    {

        #region Constructor

        /// <summary>
        ///   Constructor</summary>
        public ProgressWindow()
        {
            // The icon is set before InitializeComponent, so a Window Icon set in XAML would
            // replace it; the pack URI must resolve to an image in the Resources assembly or
            // construction throws.
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,,/Resources;component/Images/Application/ApplicationMenu.png"));
            InitializeComponent();
        }

        #endregion

    }
}
