// Plain stand-in for Microsoft.Research.DynamicDataDisplay, the outside WPF charting library that
// the Advanced Testing window uses, which no package registry serves. It is no charting library:
// only the members the window calls, enough to draw its line graph scaled into the plotter.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Research.DynamicDataDisplay.DataSources;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>Something shown in a plotter.</summary>
    public interface IPlotterElement
    {
    }

    /// <summary>A line through the points of a data source.</summary>
    public class LineGraph : IPlotterElement
    {
        public CompositeDataSource DataSource { get; set; }
        public Color Color { get; set; }
        public double Thickness { get; set; }
        public string Description { get; set; }
    }

    /// <summary>Draws its line graphs, each scaled to fill the plotter.</summary>
    public class ChartPlotter : Decorator
    {
        private readonly Canvas canvas = new Canvas { ClipToBounds = true };

        public ChartPlotter()
        {
            Child = canvas;
            Children = new ObservableCollection<IPlotterElement>();
            Children.CollectionChanged += (s, e) => Draw();
            SizeChanged += (s, e) => Draw();
        }

        public ObservableCollection<IPlotterElement> Children { get; private set; }

        public LineGraph AddLineGraph(CompositeDataSource source, Color color, double thickness, string description)
        {
            LineGraph graph = new LineGraph { DataSource = source, Color = color, Thickness = thickness, Description = description };
            Children.Add(graph);
            return graph;
        }

        private void Draw()
        {
            canvas.Children.Clear();
            foreach (LineGraph graph in Children.OfType<LineGraph>())
            {
                List<Point> points = graph.DataSource.GetPoints().ToList();
                if (points.Count == 0)
                    continue;
                double minX = points.Min(p => p.X), maxX = points.Max(p => p.X);
                double minY = Math.Min(0, points.Min(p => p.Y)), maxY = points.Max(p => p.Y);
                double w = ActualWidth, h = ActualHeight;
                Polyline line = new Polyline { Stroke = new SolidColorBrush(graph.Color), StrokeThickness = graph.Thickness, ToolTip = graph.Description };
                foreach (Point p in points)
                    line.Points.Add(new Point(
                        maxX > minX ? (p.X - minX) / (maxX - minX) * w : w / 2,
                        maxY > minY ? h - (p.Y - minY) / (maxY - minY) * h : h / 2));
                canvas.Children.Add(line);
                canvas.Children.Add(new TextBlock { Text = graph.Description, Foreground = line.Stroke, Margin = new Thickness(4) });
            }
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    /// <summary>Values that give one coordinate of the points.</summary>
    public class EnumerableDataSource<T>
    {
        internal readonly IEnumerable<T> Values;
        internal readonly bool IsX;

        internal EnumerableDataSource(IEnumerable<T> values, bool isX)
        {
            Values = values;
            IsX = isX;
        }
    }

    /// <summary>Points made of an x source and a y source, pair by pair.</summary>
    public class CompositeDataSource
    {
        private readonly EnumerableDataSource<double> x, y;

        internal CompositeDataSource(EnumerableDataSource<double> x, EnumerableDataSource<double> y)
        {
            this.x = x;
            this.y = y;
        }

        public IEnumerable<Point> GetPoints()
        {
            return x.Values.Zip(y.Values, (a, b) => new Point(a, b));
        }
    }

    public static class DataSourceExtensions
    {
        public static EnumerableDataSource<double> AsXDataSource(this IEnumerable<double> values)
        {
            return new EnumerableDataSource<double>(values, true);
        }

        public static EnumerableDataSource<double> AsYDataSource(this IEnumerable<double> values)
        {
            return new EnumerableDataSource<double>(values, false);
        }

        /// <summary>Joins an x source and a y source into points.</summary>
        public static CompositeDataSource Join(this EnumerableDataSource<double> first, EnumerableDataSource<double> second)
        {
            return first.IsX ? new CompositeDataSource(first, second) : new CompositeDataSource(second, first);
        }
    }
}
