/*
 * Supplies the 2D scene for a WPF video test. InitScene sizes the window's canvas to 640x480
 * device pixels and inserts a Scene2D overlay. Each RenderScene call moves a factor up and down
 * between 0 and 29 and fades the scene's images with it. GetSceneCount reports 640*480 pixels per
 * frame.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jalrerel.NorleTro.V2D
{
    public class WPFTest : IWPFTest
    {
        private Scene2D scn2d = null;

        double factor = 0;
        bool reverse = false;

        Color RandomColor(int offset)
        {
            // The alpha stays between 146 and 174. For factor 7 and offset 0, this gives alpha
            // 160, red 64, green 27 and blue 17.
            byte alpha = (byte)(146 + (2 * factor) % 30);
            byte blue = (byte)(offset + 10 + factor % 10);
            byte green = (byte)(offset + 20 + factor % 10);
            byte red = (byte)(offset + 50 + ((2 * factor) % 30));

            return Color.FromArgb(alpha, red, green, blue);
        }
  
        public WPFTest()
        {
        }

        public void RenderScene(VideoWindow window)
        {
            // At 29 the direction turns before the step, so the value drops to 28; at 0 it turns
            // back up. The factor therefore cycles between 0 and 29.
            if (factor >= 29 && !reverse)
            {
                reverse = true;
            }
            if (factor <= 0)
            {
                reverse = false;
            }
            if (reverse)
            {
                factor--;
            }
            else
            {
                factor++;
            }

            // With the factor at 0 to 29, myImage's opacity goes from 0 to about 0.97 while
            // myImageReal's goes from 1 down to about 0.52.
            scn2d.myImage.Opacity = (factor % 30) / 30d;
            scn2d.myImageReal.Opacity = 1.0d - ((factor % 30) / 60d);

            foreach (UIElement elem in scn2d.wrapPanel.Children)
            {
                if (elem is Image)
                {
                    elem.Opacity = (factor % 30) / 30d;
                }
            }

        }

        public void InitScene(VideoWindow window)
        {
            // Call to the Application
            PluginSDK.IJalrerelApplication app = Plugin.Application;
            // Reads the host client area's device scale: M11 and M22 are 1.0 at 96 DPI and 1.25 at
            // 120 DPI.
            Matrix matrix = ((PresentationSource)PresentationSource.FromVisual((Visual)(object)app.Window.ClientAreaControl)).CompositionTarget.TransformToDevice;
            double dpiX = matrix.M11;
            double dpiY = matrix.M22;

            // Dividing by the scale keeps the canvas at 640x480 device pixels; at 1.25 it is
            // 512x384 units.
            window.rootCanvas.Width =   (640 / dpiX); 
            window.rootCanvas.Height =  (480 / dpiY);
          
            window.SizeToContent = SizeToContent.WidthAndHeight;

            // Image Overlay for the video.
            scn2d = new Scene2D();
            scn2d.Width = window.rootCanvas.Width;
            scn2d.Height = window.rootCanvas.Height;
            // insert at 0 index..
            window.rootCanvas.Children.Insert(0, scn2d);

            window.myFrameCounterLabel.Foreground = Brushes.Yellow;
            window.myFrameRateLabel.Foreground = Brushes.Yellow;
            window.myStopwatchLabel.Foreground = Brushes.Yellow;
            window.mylabel1.Foreground = Brushes.Yellow;
            window.mylabel2.Foreground = Brushes.Yellow;
            window.mylabel3.Foreground = Brushes.Yellow;
        }

        public double GetSceneCount()
        {
            return (double)640d * 480d;
        }
    }
}
