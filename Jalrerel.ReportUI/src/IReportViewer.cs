using System.Windows;
using Jalrerel.PluginSDK.DataModel;

namespace Jalrerel.ReportUI
{
    /// <summary>
    /// A tab of the quick report: it shows the report and the system selected in it.
    /// </summary>
    public interface IReportViewer
    {
        /// <summary>Shows the report anew.</summary>
        void Refresh(Report report);

        /// <summary>The element that the tab holds.</summary>
        UIElement Control { get; }

        /// <summary>Whether the tab is the one shown.</summary>
        bool IsTabSelected { get; set; }

        /// <summary>Shows that system, or none when null.</summary>
        void Select(BaselineLibraryItem bli);
    }
}
