/*
 * Defines the row and cell objects that the system comparison list binds to, plus the arrow drawn
 * on the sorted column header. Each SystemItem carries one Baseline and an array of ResultItem
 * cells. Its indexer exposes those cells so the header comparers built in Refresh, which name the
 * property Item with a column index, can sort rows by a single result column. ResultItem ordering
 * comes from the integer bar width stored as text, so rows sort by their share of the column
 * maximum rather than by the formatted text.
 */
namespace Jalrerel.ReportUI.XAML {
    using System;
    using System.ComponentModel;

    using static NETXPF.Library.SortUtils;

    using Jalrerel.PluginSDK.DataModel;

    public partial class Overview {

        /// <summary>
        /// Handles sorting of columns in the system comparison list via data binding
        /// </summary>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        public class SortAdorner : System.Windows.Documents.Adorner {
            private System.ComponentModel.ListSortDirection _Direction;
            public System.ComponentModel.ListSortDirection Direction {
                get { return this._Direction; }
                private set { this._Direction = value; }
            }
            public SortAdorner(System.Windows.UIElement element, System.ComponentModel.ListSortDirection dir)
                : base(element) {
                this.Direction = dir;
            }
            protected override void OnRender(System.Windows.Media.DrawingContext drawingContext) {
                base.OnRender(drawingContext);

                // Headers narrower than 20 units get no arrow; the glyph sits 15 units in from the
                // right edge, so on a narrower header it would start less than 5 units from the
                // left.
                if (this.AdornedElement.RenderSize.Width < 20)
                    return;

                // Moves the origin so the 10-by-5 triangle ends 5 units before the right edge and
                // is centred vertically; for a 120 by 24 header it spans x 105 to 115 and y 9.5 to
                // 14.5.
                drawingContext.PushTransform(
                    new System.Windows.Media.TranslateTransform(
                        this.AdornedElement.RenderSize.Width - 15f,
                        (this.AdornedElement.RenderSize.Height - 5f) / 2f));

                // Fills with black at alpha 0x7F, about half opacity, and draws no outline pen;
                // the pushed transform is popped afterwards so later drawing in this context is
                // not shifted.
                drawingContext.DrawGeometry(
                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x7F, 0x00, 0x00, 0x00)), null,
                    (this.Direction == System.ComponentModel.ListSortDirection.Ascending) ?
                    Overview.SortAdorner.ascGeometry : Overview.SortAdorner.descGeometry);

                drawingContext.Pop();
            }
            #region Static Members

            private static readonly System.Windows.Media.Geometry ascGeometry;
            private static readonly System.Windows.Media.Geometry descGeometry;

            /// <summary>
            /// Both triangles are parsed once for the type: the ascending one has a flat top edge
            /// with its point at the bottom, and the descending one is the reverse.
            /// </summary>
            static SortAdorner() {
                Overview.SortAdorner.ascGeometry = System.Windows.Media.Geometry.Parse("M 0,0 L 10,0 L 5,5 Z");
                Overview.SortAdorner.descGeometry = System.Windows.Media.Geometry.Parse("M 0,5 L 10,5 L 5,0 Z");
            }

            #endregion
        }

        /// <summary>
        /// A single result item as displayed in the listview
        /// </summary>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        public class ResultItem : IComparable {
            private string _ResultText;
            private string _GraphWidth;
            public string ResultText {
                get { return this._ResultText; }
                set { this._ResultText = value; }
            }
            public string GraphWidth {
                get { return this._GraphWidth; }
                set { this._GraphWidth = value; }
            }
            /// <summary>
            /// Only another ResultItem is accepted, and anything else raises ArgumentException.
            /// Both widths must parse as integers, which BuildData provides by writing whole
            /// percentages; two values that truncate to the same percentage compare as equal.
            /// </summary>
            public int CompareTo(Object obj) {
                if (!(obj is Overview.ResultItem)) {
                    throw new System.ArgumentException("Cannot compare ResultItem with object of type " + obj.GetType());
                }
                int thisVal = int.Parse(this.GraphWidth);
                int compareVal = int.Parse((obj as ResultItem).GraphWidth);
                return thisVal.CompareTo(compareVal);
            }
        }


        /// <summary>
        /// A single system as displayed in the listview
        /// </summary>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        public class SystemItem {
            private string _SystemName;
            private Overview.ResultItem[] _Results;
            private Baseline _Baseline;
            public string SystemName {
                get { return this._SystemName; }
                set { this._SystemName = value; }
            }
            public Overview.ResultItem[] Results {
                get { return this._Results; }
                set { this._Results = value; }
            }
            public Baseline Baseline {
                get { return this._Baseline; }
                set { this._Baseline = value; }
            }
            /// <summary>
            /// C# exposes this indexer under the property name Item, which is what the
            /// result-column comparers in Refresh target with their index. It reads and writes the
            /// Results array directly, so an index past the array's length throws.
            /// </summary>
            public ResultItem this[int index] {
                get {
                    return this.Results[index];
                }
                set {
                    this.Results[index] = value;
                }
            }
        }
    }
}
