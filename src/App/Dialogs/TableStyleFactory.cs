using System.Windows.Forms;
using PrineTec.Auth.Utilities;

namespace App.Dialogs
{
    public static class TableStyleFactory
    {
        public static System.Windows.Forms.RowStyle RowAutoSize()
        {
            return new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize);
        }

        /// <summary>
        /// Percent rows share the space left after absolute and auto-size rows by their relative
        /// weights.
        /// </summary>
        public static System.Windows.Forms.RowStyle RowPercent(float percent = 100)
        {
            return new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, percent);
        }

        public static System.Windows.Forms.ColumnStyle ColumnAutoSize()
        {
            return new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize);
        }

        public static System.Windows.Forms.ColumnStyle ColumnPercent(float percent = 100)
        {
            return new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, percent);
        }
        
        /// <summary>
        /// The pixel size is passed through UiSpacing.Scale so fixed rows follow the display
        /// scaling.
        /// </summary>
        public static System.Windows.Forms.RowStyle RowAbsolute(int height)
        {
            return new System.Windows.Forms.RowStyle(SizeType.Absolute, UiSpacing.Scale(height));
        }

        /// <summary>
        /// Hides every control in the row and collapses the row to zero height. The row stays in
        /// the table, so row indexes after it do not shift. row must already have an entry in
        /// RowStyles, or the indexer throws.
        /// </summary>
        public static void HideRow(System.Windows.Forms.TableLayoutPanel table, int row)
        {
            for (int column = 0; column < table.ColumnCount; column++)
            {
                var control = table.GetControlFromPosition(column, row);
                if (control != null)
                {
                    control.Visible = false;
                }
            }
            // Setting only Visible would leave a Percent or AutoSize row still taking space.
            // Absolute with height 0 removes its space.
            table.RowStyles[row].SizeType = System.Windows.Forms.SizeType.Absolute;
            table.RowStyles[row].Height = 0;
        }

        public static System.Windows.Forms.ColumnStyle ColumnAbsolute(int width)
        {
            return new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, UiSpacing.Scale(width));
        }
    }
}
