/*
 * Builds bar charts that compare the baselines of a report side by side, either on one test result
 * or on one system grade. Both methods give the chart's grid the same white-to-light-blue gradient
 * and set the title and axis labels. Each then adds one bar for every baseline whose value is
 * positive, keyed by the baseline name, and returns the chart unattached to any window.
 */
using Jalrerel.PluginSDK.DataModel;

namespace Jalrerel.ReportUI.Charts
{
    public class Factory
    {
        /// <summary>
        /// The private constructor limits the class to its static methods.
        /// </summary>
        private Factory()
        {
        }

        public static BarChart ResultChart(int resultID, Report report)
        {
            BarChart b = new BarChart();

            System.Windows.Controls.Grid g = b.cGrid;
            // The second stop sits at offset 2, past the brush's end at 1, so at the far edge the
            // fill only reaches the color halfway between white and light blue.
            System.Windows.Media.LinearGradientBrush lgb = new System.Windows.Media.LinearGradientBrush();
            lgb.GradientStops = new System.Windows.Media.GradientStopCollection(
                new System.Windows.Media.GradientStop[] {
                    new System.Windows.Media.GradientStop(System.Windows.Media.Colors.White, 0),
                    new System.Windows.Media.GradientStop(System.Windows.Media.Colors.LightBlue, 2)
                }
            );
            g.Background = lgb;

            // The title and unit come from the current baseline, so resultID must be present
            // there; a null lookup makes cr.Root throw.
            CompositeResult cr = Plugin.Application.Data.CurrentBaseline.FindResult(resultID);
            Result r = cr.Root;
            string friendlyName = cr.Header;
            string unit = r.Unit;
            b.Title = friendlyName + " Test Results";
            b.ValueLabel = "Result (" + unit + ")";
            b.KeyLabel = "System Name";
            foreach (Baseline bl in report.Baselines)
            {
                if (bl.FindResult(resultID) != null)
                {
                    Result measurement = bl.FindRootResult(resultID);
                    // Zero or negative measurements get no bar, and neither do baselines that lack
                    // the result.
                    if (measurement.Value > 0)
                    {
                        b.Results.Add(new BarChart.ResultWithKey()
                        {
                            Key = bl.Name,
                            Value = measurement.Value
                        });
                    }
                }
            }

            return b;
        }

        public static BarChart SystemGradeChart(SystemGrade gr, Report report)
        {
            BarChart b = new BarChart();

            System.Windows.Controls.Grid g = b.cGrid;
            System.Windows.Media.LinearGradientBrush lgb = new System.Windows.Media.LinearGradientBrush();
            lgb.GradientStops = new System.Windows.Media.GradientStopCollection(
                new System.Windows.Media.GradientStop[] {
                    new System.Windows.Media.GradientStop(System.Windows.Media.Colors.White, 0),
                    new System.Windows.Media.GradientStop(System.Windows.Media.Colors.LightBlue, 2)
                }
            );
            g.Background = lgb;

            b.Title = gr.Name + " Grade";
            b.ValueLabel = "System Grade";
            b.KeyLabel = "System Name";
            foreach (Baseline bl in report.Baselines)
            {
                // The same positive-only rule as ResultChart applies: a baseline grading 0 is left
                // off the chart.
                double gradeval = gr.ComputeGrade(bl);
                if (gradeval > 0)
                {
                    b.Results.Add(new BarChart.ResultWithKey()
                    {
                        Key = bl.Name,
                        Value = gradeval
                    });
                }
            }

            return b;
        }
    }
}
