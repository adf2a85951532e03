using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

namespace CommonLib.HelperCode
{
    public static class DataTableHelpers
    {
        /// <summary>
        /// Puts the table on the clipboard as tab separated text with a header row, as Excel pastes it.
        /// Returns false when the clipboard could not be set.
        /// </summary>
        public static bool CopyDataTableToExcelCompatibleFormatOnClipboard(DataTable dataTable)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine(string.Join("\t", dataTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            foreach (DataRow row in dataTable.Rows)
            {
                // DBNull and null become empty cells, and values are formatted in the current
                // culture.
                text.AppendLine(string.Join("\t", row.ItemArray.Select(item => Convert.ToString(item))));
            }

            // Clipboard.SetText throws when the clipboard is busy or the thread is not STA; either
            // case is reported as false.
            try
            {
                Clipboard.SetText(text.ToString());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
