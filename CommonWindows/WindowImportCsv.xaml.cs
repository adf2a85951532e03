/*
 * Shows the first lines of a text file and lets the user choose the delimiter, the lines to skip,
 * whether there is a header row, which columns hold X, Y and an optional Z, and the coordinate and
 * UTM options. Whenever the layout inputs change, Layout_Changed rebuilds the column lists from
 * the first line after the skipped ones. OK turns the choices into a FileOpenDefinitions with
 * column indexes and closes the dialog with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CsvLib;

namespace CommonWindows
{
    /// <summary>
    /// Interaction logic for WindowImportCsv.xaml
    /// Shows the first lines of a CSV file and asks how to read it; FileOpenDefinition stays null if cancelled.
    /// </summary>
    public partial class WindowImportCsv : Window
    {
        /// <summary>
        /// First entry of the Z list when Z is optional; choosing it gives a Z column index of -1.
        /// </summary>
        private const string NoColumn = "(none)";

        private string[] _lines;
        private ImportSettings_PointXYZdata _importSettings;

        public WindowImportCsv(string header, ImportSettings_PointXYZdata importSettings)
        {
            InitializeComponent();
            _importSettings = importSettings;
            // Splits on both Windows and Unix line ends; "\r\n" is listed first so that a Windows
            // line end counts as one break.
            _lines = header.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            textBoxHeader.Text = header;
            comboBoxCoordinateType.ItemsSource = Enum.GetValues(typeof(ImportCoordinateType));
            comboBoxCoordinateType.SelectedIndex = 0;
            comboBoxDegreesFormat.ItemsSource = Enum.GetValues(typeof(ImportDegreesFormat));
            comboBoxDegreesFormat.SelectedIndex = 0;
            comboBoxDelimiter.ItemsSource = Enum.GetValues(typeof(ImportFileDelimiters));
            comboBoxDelimiter.SelectedItem = ImportFileDelimiters.Comma;
        }

        public FileOpenDefinitions FileOpenDefinition { get; set; }

        private char Delimiter
        {
            get
            {
                // Any delimiter not listed here, Comma included, gives a comma.
                switch ((ImportFileDelimiters)comboBoxDelimiter.SelectedItem)
                {
                    case ImportFileDelimiters.Tab:
                        return '\t';
                    case ImportFileDelimiters.Semicolon:
                        return ';';
                    case ImportFileDelimiters.Space:
                        return ' ';
                    default:
                        return ',';
                }
            }
        }

        private int LinesToIgnore
        {
            get
            {
                int linesToIgnore;
                // Empty, non-numeric or negative input counts as zero lines to skip.
                return int.TryParse(textBoxLinesToIgnore.Text, out linesToIgnore) && linesToIgnore > 0 ? linesToIgnore : 0;
            }
        }

        /// <summary>
        /// Fills the column lists from the first line read, by name if it is a header row, else by number.
        /// </summary>
        private void Layout_Changed(object sender, RoutedEventArgs e)
        {
            // Returns while the controls are not yet created or no delimiter is chosen.
            if (comboBoxDelimiter == null || comboBoxZ == null || comboBoxDelimiter.SelectedItem == null)
            {
                return;
            }

            List<string> columns = new List<string>();
            // If the skip count reaches past the last shown line, the lists stay empty and OK
            // refuses to continue.
            if (LinesToIgnore < _lines.Length)
            {
                string[] items = _lines[LinesToIgnore].Split(Delimiter);
                for (int i = 0; i < items.Length; i++)
                {
                    // A first line "East,North,Yield" gives East, North and Yield with a header
                    // row, and otherwise Column 1, Column 2 and Column 3.
                    columns.Add(checkBoxHasHeaderRow.IsChecked == true ? items[i].Trim() : "Column " + (i + 1));
                }
            }
            comboBoxX.ItemsSource = columns;
            comboBoxX.SelectedIndex = columns.Count > 0 ? 0 : -1;
            comboBoxY.ItemsSource = columns;
            // Y defaults to the second column, so a one-column line leaves Y unselected.
            comboBoxY.SelectedIndex = columns.Count > 1 ? 1 : -1;

            List<string> zColumns = new List<string>(columns);
            if (_importSettings.OptionalZValue)
            {
                zColumns.Insert(0, NoColumn);
            }
            comboBoxZ.ItemsSource = zColumns;
            // With an optional Z the default is "(none)", otherwise the first column.
            comboBoxZ.SelectedIndex = zColumns.Count > 0 ? 0 : -1;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            if (comboBoxX.SelectedIndex < 0 || comboBoxY.SelectedIndex < 0 || comboBoxZ.SelectedIndex < 0)
            {
                MessageBox.Show("Please choose the X, Y and Z columns.");
                return;
            }

            // Removes the offset of the "(none)" entry: with an optional Z, the third entry (index
            // 2) gives column 1, and "(none)" (index 0) gives -1.
            int zIndex = comboBoxZ.SelectedIndex - (_importSettings.OptionalZValue ? 1 : 0);
            int utmZone;
            // A zone that does not parse becomes 0.
            int.TryParse(textBoxUtmZone.Text, out utmZone);

            FileOpenDefinition = new FileOpenDefinitions(string.Empty, comboBoxX.SelectedIndex, comboBoxY.SelectedIndex, zIndex,
                (ImportCoordinateType)comboBoxCoordinateType.SelectedItem, (ImportDegreesFormat)comboBoxDegreesFormat.SelectedItem, ImportHemisphereIndicator.Sign,
                -1, -1, ImportUtmZoneChoice.Manual, utmZone, ((System.Windows.Controls.ComboBoxItem)comboBoxUtmHemisphere.SelectedItem).Content.ToString(), -1,
                Delimiter, checkBoxHasHeaderRow.IsChecked == true, LinesToIgnore);
            // Setting DialogResult closes the dialog; FileOpenDefinition is set only on this path.
            DialogResult = true;
        }
    }
}
