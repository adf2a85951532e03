using System;
using System.Data;
using System.Globalization;

namespace CommonLib.HelperCode.Extensions
{
    public static class DataTableExtensions
    {
        /// <summary>
        /// Returns a copy of the table in which each column has the narrowest type all its values fit:
        /// Int32, then Double, else String. Empty values become DBNull.
        /// </summary>
        public static DataTable InferBestTypeColumns(this DataTable table)
        {
            // The columns are rebuilt because a DataColumn's type cannot be changed once the table
            // holds rows.
            DataTable result = new DataTable(table.TableName);
            foreach (DataColumn column in table.Columns)
            {
                result.Columns.Add(column.ColumnName, InferColumnType(table, column));
            }

            foreach (DataRow row in table.Rows)
            {
                DataRow newRow = result.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    // Each cell goes back to text in the current culture, the same way
                    // InferColumnType read it, so a value that passed inference parses here.
                    string text = row[column] == DBNull.Value ? string.Empty : Convert.ToString(row[column], CultureInfo.CurrentCulture);
                    Type type = result.Columns[column.ColumnName].DataType;
                    // String columns keep blanks as empty text, while typed columns store DBNull.
                    if (string.IsNullOrWhiteSpace(text) && type != typeof(string))
                    {
                        newRow[column.ColumnName] = DBNull.Value;
                    }
                    else if (type == typeof(int))
                    {
                        // int.Parse and double.Parse default to the same styles that the TryParse
                        // calls in InferColumnType use.
                        newRow[column.ColumnName] = int.Parse(text, CultureInfo.CurrentCulture);
                    }
                    else if (type == typeof(double))
                    {
                        newRow[column.ColumnName] = double.Parse(text, CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        newRow[column.ColumnName] = text;
                    }
                }
                result.Rows.Add(newRow);
            }
            return result;
        }

        private static Type InferColumnType(DataTable table, DataColumn column)
        {
            bool allInt = true;
            bool allDouble = true;
            bool anyValue = false;
            foreach (DataRow row in table.Rows)
            {
                if (row[column] == DBNull.Value)
                {
                    continue;
                }
                string text = Convert.ToString(row[column], CultureInfo.CurrentCulture);
                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }
                anyValue = true;
                int intValue;
                double doubleValue;
                // Once a value fails, && skips further parsing for that type in the rest of the
                // rows.
                allInt = allInt && int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out intValue);
                allDouble = allDouble && double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out doubleValue);
            }

            // A column holding only nulls or blanks stays String.
            if (!anyValue)
            {
                return typeof(string);
            }
            // Int32 is tried first: "1","2" gives Int32, and "1","2.5" gives Double. Any value
            // that is not a number makes the column String.
            return allInt ? typeof(int) : allDouble ? typeof(double) : typeof(string);
        }
    }
}
