/*
 * Fills a grid with one row per system grade of the selected baseline, showing usage type, grade
 * value, weakest component and description under a bold header row. The selection arrives through
 * the IReportViewer Select method as a library item, and its system GUID is kept so that Refresh
 * can rebuild the same view. Each rebuild hides and empties the grid first, then shows it again
 * only when at least one grade row was added. A null selection, an expired trial, or a baseline
 * with no positive grades therefore leaves the grid hidden. Grades come from the current report's
 * SystemGrades, matched to the baseline by GUID.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Jalrerel.PluginSDK.DataModel;

namespace Jalrerel.ReportUI.XAML
{
    /// <summary>
    /// Interaction logic for SysGrade.xaml
    /// </summary>
    public partial class SysGrade : UserControl, IReportViewer
    {
        /// <summary>
        /// Holds the GUID of the selected baseline's system, or null when nothing is selected;
        /// Refresh reuses it.
        /// </summary>
        private string selectedGUID = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SysGrade()
        {
            InitializeComponent();
        }

        private void UpdateSelection(string guid)
        {
            selectedGUID = guid;

            // Hiding the grid and clearing its children and rows first means every call starts
            // from an empty grid, even when it ends up showing nothing.
            grade.Visibility = System.Windows.Visibility.Hidden;
            grade.Children.Clear();
            grade.RowDefinitions.Clear();

            if ((selectedGUID != null) &&
                (Plugin.Application.TrialExpired == false))
            {
                // The library entry's System supplies both the GUID to match grades against and
                // the results used to name components.
                Baseline toMake = Plugin.Application.Data.BaselineLibrary[selectedGUID].System;

                // Row 0 holds the four headers, and grade rows start at 1.
                grade.RowDefinitions.Add(new RowDefinition());

                TextBlock typeBlock = new TextBlock() { Text = "Usage Type", FontWeight = FontWeights.Bold, Margin = new Thickness(4) };
                typeBlock.SetValue(Grid.RowProperty, 0); typeBlock.SetValue(Grid.ColumnProperty, 0);
                TextBlock gradeBlock = new TextBlock() { Text = "Grade", FontWeight = FontWeights.Bold, Margin = new Thickness(4) };
                gradeBlock.SetValue(Grid.RowProperty, 0); gradeBlock.SetValue(Grid.ColumnProperty, 1);
                TextBlock lowestBlock = new TextBlock() { Text = "Weakest Component", FontWeight = FontWeights.Bold, Margin = new Thickness(4) };
                lowestBlock.SetValue(Grid.RowProperty, 0); lowestBlock.SetValue(Grid.ColumnProperty, 2);
                TextBlock descBlock = new TextBlock() { Text = "Description", FontWeight = FontWeights.Bold, Margin = new Thickness(4) };
                descBlock.SetValue(Grid.RowProperty, 0); descBlock.SetValue(Grid.ColumnProperty, 3);

                grade.Children.Add(typeBlock);
                grade.Children.Add(gradeBlock);
                grade.Children.Add(lowestBlock);
                grade.Children.Add(descBlock);

                int rowCounter = 1;
                foreach (SystemGradeCalculation gg in Jalrerel.ReportUI.Plugin.Application.Data.CurrentReport.SystemGrades)
                {
                    // Grades that belong to other baselines in the report are skipped.
                    if (gg.BaselineGUID.Equals(toMake.GUID))
                    {
                        double sg = gg.SystemGrade;
                        double lcg = gg.LowestComponentGrade;
                        int lcgid = gg.ComponentWithLowestGrade;
                        
                        // Only grades above double.Epsilon get a row, so a zero grade adds no row
                        // and does not advance rowCounter.
                        if (sg > double.Epsilon)
                        {
                            grade.RowDefinitions.Add(new RowDefinition());

                            TextBlock n = new TextBlock()
                            {
                                Text = gg.GradeName,
                                Margin = new Thickness(4),
                                FontWeight = FontWeights.Bold
                            };
                            n.SetValue(Grid.RowProperty, rowCounter); n.SetValue(Grid.ColumnProperty, 0);

                            TextBlock v = new TextBlock()
                            {
                                Text = sg.ToString("N1"),
                                Margin = new Thickness(4),
                                FontSize = 14,
                                FontWeight = FontWeights.Medium
                            };
                            v.SetValue(Grid.RowProperty, rowCounter); v.SetValue(Grid.ColumnProperty, 1);
                            // The color is set by the lowest threshold the grade falls under. For
                            // example, 6.5 is below 8 and 7 but not 6, so it ends up orange
                            // (224,128,0); a grade of 8 or more stays green.
                            v.Foreground = new SolidColorBrush(Color.FromRgb(0, 144, 0));
                            if (sg < 8)
                            {
                                v.Foreground = new SolidColorBrush(Color.FromRgb(128, 160, 0));
                            }
                            if (sg < 7)
                            {
                                v.Foreground = new SolidColorBrush(Color.FromRgb(224, 128, 0));
                            }
                            if (sg < 6)
                            {
                                v.Foreground = new SolidColorBrush(Color.FromRgb(224, 0, 0));
                            }
                            if (sg < 5)
                            {
                                v.Foreground = new SolidColorBrush(Color.FromRgb(224, 0, 128));
                            }

                            TextBlock l = new TextBlock()
                            {
                                Text = "None",
                                Margin = new Thickness(4),
                                FontWeight = FontWeights.Medium
                            };
                            // A component is named only when one is reported (a non-negative id)
                            // and its grade is below 8; otherwise the cell reads None. The header
                            // found in the baseline's results is used first, then ids 1, 3, 4 and
                            // 128 replace it with fixed names. For example, id 3 with grade 5.5
                            // shows "Video Card (5.5)".
                            if ((lcgid >= 0) && (lcg < 8))
                            {
                                String lowestComponentName = "Unknown";
                                if (toMake.FindResult(lcgid) != null)
                                    lowestComponentName = toMake.FindResult(lcgid).Header;
                                if ((lcgid == 3) || (lcgid == 4)) lowestComponentName = "Video Card";
                                if (lcgid == 1) lowestComponentName = "Memory Speed";
                                if (lcgid == 128) lowestComponentName = "Amount of RAM";
                                l.Text = lowestComponentName + " (" + lcg.ToString("N1") + ")";
                            }
                            l.SetValue(Grid.RowProperty, rowCounter); l.SetValue(Grid.ColumnProperty, 2);
                            // The weakest-component cell is grey unless its grade is below 7.
                            // Below that it uses the same orange, red and magenta steps as the
                            // grade, but with no yellow-green step.
                            l.Foreground = new SolidColorBrush(Color.FromRgb(128, 128, 128));
                            if (lcg < 7)
                            {
                                l.Foreground = new SolidColorBrush(Color.FromRgb(224, 128, 0));
                            }
                            if (lcg < 6)
                            {
                                l.Foreground = new SolidColorBrush(Color.FromRgb(224, 0, 0));
                            }
                            if (lcg < 5)
                            {
                                l.Foreground = new SolidColorBrush(Color.FromRgb(224, 0, 128));
                            }

                            // Long descriptions wrap, and any text that still overflows is cut
                            // with an ellipsis.
                            TextBlock d = new TextBlock()
                            {
                                Text = gg.GradeDescription,
                                Margin = new Thickness(4),
                                TextWrapping = TextWrapping.WrapWithOverflow,
                                TextTrimming = TextTrimming.CharacterEllipsis
                            };
                            d.SetValue(Grid.RowProperty, rowCounter); d.SetValue(Grid.ColumnProperty, 3);

                            grade.Children.Add(n);
                            grade.Children.Add(v);
                            grade.Children.Add(l);
                            grade.Children.Add(d);

                            rowCounter++;
                        }
                    }
                }

                // The grid is shown only when a grade row was added below the headers.
                if (rowCounter > 1)
                {
                    grade.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        #region IReportViewer Members

        public void Refresh(Report report)
        {
            // Refresh ignores the report passed in and rebuilds from the stored GUID and the
            // application's current report.
            UpdateSelection(selectedGUID);
        }

        public System.Windows.UIElement Control
        {
            get { return this; }
        }

        bool tabSelected;
        public bool IsTabSelected
        {
            get { return tabSelected; }
            set { tabSelected = value; }
        }

        public void Select(BaselineLibraryItem bli)
        {
            // A null item clears the stored GUID, so later Refresh calls keep the grid hidden.
            if (bli != null)
            {
                UpdateSelection(bli.System.GUID);
            }
            else
            {
                UpdateSelection(null);
            }
        }

        #endregion
    }
}
