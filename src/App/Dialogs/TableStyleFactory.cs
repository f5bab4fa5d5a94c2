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
        public static System.Windows.Forms.RowStyle RowPercent(float r = 100)
        {
            return new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, r);
        }

        public static System.Windows.Forms.ColumnStyle ColumnAutoSize()
        {
            return new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize);
        }

        public static System.Windows.Forms.ColumnStyle ColumnPercent(float r = 100)
        {
            return new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, r);
        }
        
        /// <summary>
        /// The pixel size is passed through UiSpacing.S so fixed rows follow the display
        /// scaling.
        /// </summary>
        public static System.Windows.Forms.RowStyle RowAbsolute(int r)
        {
            return new System.Windows.Forms.RowStyle(SizeType.Absolute, UiSpacing.S(r));
        }

        /// <summary>
        /// Hides every control in the row and collapses the row to zero height. The row stays in
        /// the table, so row indexes after it do not shift. arow must already have an entry in
        /// RowStyles, or the indexer throws.
        /// </summary>
        public static void HideRow(System.Windows.Forms.TableLayoutPanel thetabel, int arow)
        {
            for (int p = 0; p < thetabel.ColumnCount; p++)
            {
                var ctrl = thetabel.GetControlFromPosition(p, arow);
                if (ctrl != null)
                {
                    ctrl.Visible = false;
                }
            }
            // Setting only Visible would leave a Percent or AutoSize row still taking space.
            // Absolute with height 0 removes its space.
            thetabel.RowStyles[arow].SizeType = System.Windows.Forms.SizeType.Absolute;
            thetabel.RowStyles[arow].Height = 0;
        }

        public static System.Windows.Forms.ColumnStyle ColumnAbsolute(int r)
        {
            return new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, UiSpacing.S(r));
        }
    }
}
