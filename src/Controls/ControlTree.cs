/*
 * Configures a tree grid for embedding in layouts, with no header, border, grid lines, multiple
 * selection or column reordering.
 */
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Controls
{
    /// <summary>
    /// Represents a tree that can be used on <see cref="Layouts.TableLayout"/>s.
    /// </summary>
    class ControlTree : BaseTreeGridView
    {
        public Padding RowPadding
        {
            get => _padding;
            set
            {
                // RowHeight changes by the difference in vertical padding: going from the default
                // 3 per side to 5 adds 4.
                RowHeight += value.Vertical - _padding.Vertical;
                _padding = value;
            }
        }

        Padding _padding = new Padding(0, 3);

        public ControlTree()
        {
            ShowHeader = false;
            Border = BorderType.None;
            GridLines = GridLines.None;
            AllowMultipleSelection = false;
            AllowColumnReordering = false;
        }
    }
}
