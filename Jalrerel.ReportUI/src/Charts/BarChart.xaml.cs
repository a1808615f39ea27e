/*
 * Draws a horizontal bar chart into the grid cGrid, one row per entry of Results, showing each key
 * as a label and its value as a bar scaled against the largest value. InitChart does all the
 * drawing: it sets the title and axis texts, orders the results, removes rows added by earlier
 * calls and then adds a label, a coloured bar and a glossy overlay for each entry. It runs on
 * Loaded and on every SizeChanged, so bar widths follow the grid's current width. Callers that
 * change Results or the labels can call InitChart again to redraw.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using NETXPF.Library;
using System.Reflection;

namespace Jalrerel.ReportUI.Charts
{
    /// <summary>
    /// Interaction logic for BarChart.xaml
    /// </summary>
    public partial class BarChart : UserControl
    {
        #region ResultWithKey class
        [Obfuscation(Exclude=true)]
        public class ResultWithKey
        {
            public string Key { get; set; }
            public double Value { get; set; }
        }
        #endregion

        [Obfuscation(Exclude = true)]
        public string Title { get; set; }
        [Obfuscation(Exclude = true)]
        public string KeyLabel { get; set; }
        [Obfuscation(Exclude = true)]
        public string ValueLabel { get; set; }
        /// <summary>
        /// Backing field that InitChart reads directly. Replacing or editing Results does not
        /// redraw the chart on its own.
        /// </summary>
        ObservableCollection<ResultWithKey> results;
        [Obfuscation(Exclude = true)]
        public ObservableCollection<ResultWithKey> Results
        {
            get { return results; }
            set { results = value; }
        }
        public BarChart()
        {
            InitializeComponent();
            Results = new ObservableCollection<ResultWithKey>();
            // Drawing waits for Loaded, so cGrid.ActualWidth has a value when bar widths are
            // worked out.
            Loaded+=new RoutedEventHandler(BarChart_Loaded);
            SizeChanged += new SizeChangedEventHandler(BarChart_SizeChanged);
        }

        void BarChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            InitChart();
        }

        void BarChart_Loaded(object sender, RoutedEventArgs e)
        {
            InitChart();
        }
        #region Colors
        /// <summary>
        /// RGB triples used as bar colours, one per row in order, starting again at the first after
        /// the last.
        /// </summary>
        static byte[][] colors = new byte[][]
        { 
            new byte[] {0xFF,0x00,0x00},
            new byte[] {0xE0,0xE0,0x00},
            new byte[] {0x00,0x80,0xFF},
            new byte[] {0xFF,0x80,0x00},
            new byte[] {0x80,0xFF,0x00},
            new byte[] {0x00,0xFF,0xFF},
            new byte[] {0x00,0xFF,0x80},
            new byte[] {0xFF,0x00,0x80},
            new byte[] {0xFF,0x00,0xFF},
            new byte[] {0x80,0x00,0xFF},
            new byte[] {0x80,0x00,0x00},
            new byte[] {0x00,0x80,0x00},
            new byte[] {0x00,0x00,0x80},
            new byte[] {0x40,0x40,0x40}
        };
        #endregion
        public void InitChart()
        {
            cTitle.Inlines.Clear();
            cTitle.Inlines.Add(Title);
            cUnit.Text = ValueLabel;
            cHeader.Text = KeyLabel;

            // Orders the entries with a comparer on the Value property with Reversed set, so rows
            // follow that order from the top.
            ResultWithKey[] resultList = SortUtils.SortedArray(results, new SortUtils.PropertyComparer<ResultWithKey>() 
                { Reversed = true, PropertyName="Value" });
            int r = 0;
            byte[] color={0,0,0};
            // Keeps the first two row definitions and the first five children and removes the
            // rest. Data rows begin at row 2, so each call removes what the previous call added
            // before it draws again.
            if (cGrid.RowDefinitions.Count>2)
            {
                cGrid.RowDefinitions.RemoveRange(2,cGrid.RowDefinitions.Count-2);
                cGrid.Children.RemoveRange(5, cGrid.Children.Count - 5);
            }

            // max starts at 0, so it stays 0 unless some value is positive.
            double max = 0;
            foreach (ResultWithKey resultWithKey in resultList)
            {
                if (resultWithKey.Value>max)
                    max=resultWithKey.Value;
            }


            foreach(ResultWithKey resultWithKey in resultList)
            {
                cGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(24) });
                
                UIElement element = 
                    new TextBlock()
                    { 
                        Padding=new Thickness(8),
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Text = resultWithKey.Key,
                        FontFamily = new System.Windows.Media.FontFamily("Verdana"),
                        FontSize = 14
                    };
                element.SetValue(Grid.ColumnProperty, 0);
                element.SetValue(Grid.RowProperty, (2+r));

                cGrid.Children.Add(element);

                // Bars have a 50-pixel minimum, and the rest of the width is shared in proportion
                // to Value/max. The grid width is taken as at least 250. With ActualWidth 410 the
                // span is 200, so the largest value gives 250 and half of it gives 150. A narrower
                // grid gives the largest bar 90.
                double width = 50 + resultWithKey.Value / max * (Math.Max(cGrid.ActualWidth,250) -210);

                // r % colors.Length wraps the palette, so row 14 uses the same colour as row 0.
                color = colors[r % colors.Length];
                element = new Border()
                    { 
                        Margin = new Thickness(2), 
                        Width = width, 
                        HorizontalAlignment = HorizontalAlignment.Left, 
                        SnapsToDevicePixels = true, 
                        CornerRadius=new CornerRadius(5), 
                        BorderThickness = new Thickness(1), 
                        BorderBrush = new SolidColorBrush(Color.FromRgb(color[0],color[1],color[2])), 
                        Background = new SolidColorBrush(Color.FromRgb((byte)(6*color[0]/8),(byte)(5*color[1]/8),(byte)(6*color[2]/8))) 
                    };
                element.SetValue(Grid.ColumnProperty, 1);
                element.SetValue(Grid.RowProperty, (2+r));
                cGrid.Children.Add(element);

                // A second border of the same width in the same cell is added after the coloured
                // bar, so it draws on top of it. Its white gradient is partly transparent and has
                // two stops at 0.5, which give a sharp change halfway down.
                element = new Border() { 
                    Margin = new Thickness(2), 
                    Width = width, 
                    HorizontalAlignment = HorizontalAlignment.Left, 
                    SnapsToDevicePixels = true, 
                    CornerRadius=new CornerRadius(5),
                    Background = new LinearGradientBrush() 
                        { 
                          GradientStops=new GradientStopCollection() 
                            { 
                              new GradientStop(Color.FromArgb(160,255,255,255), 0), 
                              new GradientStop(Color.FromArgb( 80,255,255,255), 0.5), 
                              new GradientStop(Color.FromArgb( 20,255,255,255), 0.5), 
                              new GradientStop(Color.FromArgb( 64,255,255,255), 1) 
                            }, 
                          EndPoint = new Point(0,1) } };
                ((Border)element).Child=
                    new TextBlock() 
                        { 
                            Text = Format.FormatSigDigits(resultWithKey.Value, 3),
                            FontFamily = new System.Windows.Media.FontFamily("Verdana"),
                            FontSize = 12,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                            FontWeight = FontWeights.Medium,
                            Foreground = new SolidColorBrush(Colors.White)
                    };

                element.SetValue(Grid.ColumnProperty, 1);
                element.SetValue(Grid.RowProperty, (2+r));

                cGrid.Children.Add(element);

                r++;
            }
            // With no entries, a single message spanning both columns fills row 2 in place of the
            // bars.
            if (resultList.Length <= 0)
            {
                cGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(24) });

                UIElement element =
                    new TextBlock()
                    {
                        Padding = new Thickness(8),
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Text = "No results are available for comparison.",
                        FontFamily = new System.Windows.Media.FontFamily("Verdana"),
                        FontSize = 14
                    };
                element.SetValue(Grid.ColumnProperty, 0);
                element.SetValue(Grid.RowProperty, 2);
                element.SetValue(Grid.ColumnSpanProperty, 2);

                cGrid.Children.Add(element);
            }
        }
    }
}
