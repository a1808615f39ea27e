/*
 * Shows benchmark charts in a window. The constructor fills a tree with three branches of chart
 * sources, and each item carries its source object in Tag: either a CompositeResult or a
 * SystemGrade. Selecting an item builds the matching chart into the chart container, choosing the
 * factory method by the Tag's type. The save button renders that container to an image file. Once
 * the window loads, a trial check may close it at once.
 */
using System.Windows.Documents;

using Jalrerel.PluginSDK.DataModel;
using Jalrerel.ReportUI.Charts;

using static Jalrerel.SDK.Benchmark;

using WF = System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

using Jalrerel.SDK;
using System.IO;

namespace Jalrerel.ReportUI
{
  /// <summary>
  /// Interaction logic for ChartViewer.xaml
  /// </summary>
  public partial class ChartViewer : Window
  {
    public ChartViewer()
    {
      // set the icon
      this.Icon = BitmapFrame.Create(new Uri("pack://application:,,,/Resources;component/Images/Application/ApplicationMenu.png"));

      // perform default init
      InitializeComponent();

      // fill the tree
      foreach (CompositeResult result in Plugin.Application.Data.CurrentBaseline.Results)
      {
        // IDs below 10 go to the benchmark branch; higher IDs are considered for the advanced
        // branch further down.
        if (result.ID < 10)
        {
          TreeViewItem subItem;
          cBenchmark.Items.Add(subItem = new TreeViewItem() { Header = result.Header, Tag = result });
          // Only the first added result is selected, because after that the tree's SelectedItem is
          // no longer null.
          if (cTree.SelectedItem == null) subItem.IsSelected = true;
        }
      }
      foreach (SystemGrade grade in Plugin.Application.Data.SystemGrades)
      {
        cSystemGrade.Items.Add(new TreeViewItem() { Header = grade.Name, Tag = grade });
      }
      // Sorted list of IDs already added, so a result that repeats across baselines appears only
      // once.
      List<int> ids = new List<int>();
      foreach (Baseline baseline in Plugin.Application.Data.CurrentReport.Baselines)
      {
        foreach (CompositeResult result in baseline.Results)
        {
          // BinarySearch returns the complement of the insertion point when the ID is absent, so
          // pos is negative only for new IDs, and ~pos keeps the list sorted; with [12, 15], ID 13
          // gives -2, and ~(-2) = 1 inserts it between them.
          int pos = ids.BinarySearch(result.ID);
          if (result.ID >= 10 && !HasFactors(result.ID) && pos < 0)
          {
            TreeViewItem subItem;
            cAdvanced.Items.Add(subItem = new TreeViewItem() { Header = result.Header, Tag = result });
            ids.Insert(~pos, result.ID);
          }
        }
      }

      // finish up
      cBenchmark.IsExpanded = true;
      cSystemGrade.IsExpanded = true;
      Plugin.Application.WriteLog("Opened graph viewer");

      this.Loaded += new RoutedEventHandler(ChartViewer_Loaded);
    }
    /// <summary>
    /// Returns the HasFactors flag of the first test table holding the ID; an ID found in no table
    /// counts as having factors, which keeps it out of the advanced branch.
    /// </summary>
    private bool HasFactors(int id)
    {
      foreach (string type in Tests.AllTests.Keys)
      {
        if (Tests.AllTests[type].ContainsKey(id))
        {
          return Tests.AllTests[type][id].HasFactors;
        }
      }
      return true;
    }
    private void ChartViewer_Loaded(object sender, RoutedEventArgs e)
    {
      // Closes the window right after it loads whenever the trial lock reports true.
      if (Plugin.Application.TrialLock()) { Close(); return; }
    }

    /// <summary>
    /// Handle the 'save' click
    /// </summary>
    private void cSave_Click(object sender, RoutedEventArgs e)
    {
      Plugin.Application.WriteLog("Graph - save image");
      WF.SaveFileDialog dialog = new WF.SaveFileDialog()
      {
        DefaultExt = "jpg",
        Filter = "JPEG Image (*.jpg)|*.jpg|PNG Image (*.png)|*.png|GIF Image (*.gif)|*.gif|Bitmap Image (*.bmp)|*.bmp",
        AddExtension = true,
        RestoreDirectory = true,
        Title = "Where do you wish to save the graph?"
      };
      if (dialog.ShowDialog() == WF.DialogResult.OK)
      {
        // render the image
        Int32 width = (Int32)cChartContainer.ActualHeight;
        Int32 height = (Int32)cChartContainer.ActualWidth;
        // width holds the container's height and height its width, and the bitmap arguments swap
        // them back. At 144 DPI a 600-unit-wide container gives 600 * 144 / 96 = 900 pixels.
        RenderTargetBitmap bmp = new RenderTargetBitmap(height * 144 / 96, width * 144 / 96, 144, 144, PixelFormats.Pbgra32);
        // Drawn through a brush at 0,0: Render alone draws the container at its offset in the window.
        DrawingVisual visual = new DrawingVisual();
        // The rectangle is in device-independent units, so at 144 DPI it fills the whole bitmap.
        using (DrawingContext dc = visual.RenderOpen())
          dc.DrawRectangle(new VisualBrush(cChartContainer), null, new Rect(0, 0, height, width));
        bmp.Render(visual);

        // get the image format from the file name
        String fileName = dialog.FileName;
        // Lower-casing makes ".PNG" and ".png" pick the same encoder.
        String extension = Path.GetExtension(fileName).ToLower();
        Plugin.Application.WriteLog("Saving graph to file - " + fileName);

        // create the encoder
        BitmapEncoder encoder = null;
        if (extension == ".gif") { encoder = new GifBitmapEncoder(); }
        else if (extension == ".png") { encoder = new PngBitmapEncoder(); }
        else if (extension == ".bmp") { encoder = new BmpBitmapEncoder(); }
        // .jpg, and any other extension such as .jpeg, gets the dialog's default type, JPEG.
        else { encoder = new JpegBitmapEncoder() { QualityLevel = 96 }; }
        encoder.Frames.Add(BitmapFrame.Create(bmp));

        // save the file
        using (Stream stream = File.Create(fileName))
          encoder.Save(stream);
      }
    }

    /// <summary>
    /// Handle the 'close' click
    /// </summary>
    private void cClose_Click(object sender, RoutedEventArgs e)
    {
      Plugin.Application.WriteLog("Close graph viewer");
      Close();
    }

    /// <summary>
    /// Tree selection changed
    /// </summary>
    private void cTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      // Items with no Tag are ignored and leave the current chart in place.
      if (cTree.SelectedItem != null && ((TreeViewItem)cTree.SelectedItem).Tag != null)
      {
        // clear out what we have
        cChartContainer.Children.Clear();

        // if selecting the general chart
        if (((TreeViewItem)cTree.SelectedItem).Tag is SystemGrade)
        {
          SystemGrade grade = ((TreeViewItem)cTree.SelectedItem).Tag as SystemGrade;
          Plugin.Application.WriteLog("Selected graph for " + grade.Name);
          cChartContainer.Children.Add(Factory.SystemGradeChart(grade, Plugin.Application.Data.CurrentReport));
        }
        else
        {
          // Any Tag that is not a SystemGrade is taken as a CompositeResult, and its chart is
          // built from the ID across the whole current report.
          CompositeResult composite = ((TreeViewItem)cTree.SelectedItem).Tag as CompositeResult;
          Plugin.Application.WriteLog("Selected graph for " + composite.Header);
          cChartContainer.Children.Add(Factory.ResultChart(composite.ID, Plugin.Application.Data.CurrentReport));          
        }
        // Set again after each new chart, so bitmap content in the container scales in low-quality
        // mode.
        RenderOptions.SetBitmapScalingMode(cChartContainer, BitmapScalingMode.LowQuality);
      }
    }
  }
}
