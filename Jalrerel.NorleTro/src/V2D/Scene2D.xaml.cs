using System.Windows;
using System.Windows.Controls;

namespace Jalrerel.NorleTro.V2D
{
    /// <summary>
    /// Interaction logic for Scene2D.xaml
    /// </summary>
    public partial class Scene2D : UserControl
    {
        /// <summary>
        /// Only loads the images and panels declared in XAML.
        /// </summary>
        public Scene2D()
        {
            InitializeComponent();
        }
    }
}
