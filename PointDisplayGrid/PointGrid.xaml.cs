/*
 * Backs a WPF user control that shows a DataTable of points in a data grid and offers menu
 * commands to export that table, import points from files, copy it to the clipboard, clear it and
 * summarize one column. Exports read PointsDataTable directly and write CSV, KML, GPX or shapefile
 * output. Their save dialogs start in a folder built from Settings. Imports read CSV, shapefile,
 * KML or GPX into XYZPoint lists and hand them to PointsImportedEvent subscribers instead of
 * adding rows themselves. Row deletions and Id edits are forwarded through DataRowChangingEvent,
 * DataRowChangedEvent and IdChangedEvent, so the host applies the real data changes. Settings must
 * be assigned before any export or import, because OutputFolder and the default file names read
 * it.
 */
namespace PointDisplayGrid
{
    using CommonLib.HelperCode;
    using CommonLib.HelperCode.Extensions;
    using CommonLib.HelperCode.IO;
    using CommonWindows;
    using CsvLib;
    using GpxLib;
    using KmzLib;
    using Mapper;
    using Mapper.HelperCode;
    using Microsoft.Win32;
    using com.aldatia.spacetime.KML;
    using ShapefileLib;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Xml;
    using System.Xml.Serialization;

    public partial class PointGrid : UserControl
    {
        /// <summary>
        /// Signature for IdChangedEvent: the tuple carries the row's "Point #" value as an int and
        /// the newly committed "Id" text.
        /// </summary>
        public delegate void IdChangedEventHandler(object sender, System.Tuple<int, string> pointNumberAndId);

        /// <summary>
        /// Raised only from pointsDataGrid_CellEditEnding, after an edit in the Id column has been
        /// committed to the underlying row.
        /// </summary>
        public event IdChangedEventHandler IdChangedEvent;

        /// <summary>
        /// Signature for PointsImportedEvent: the list holds the points read from an imported file,
        /// in the coordinates each loader produced.
        /// </summary>
        public delegate void PointsImportedEventHandler(object sender, List<XYZPoint<double>> listOfPoints);

        /// <summary>
        /// Raised by each import menu handler once a file has been read, even when the list is
        /// empty, for example when the CSV import dialog was cancelled or the file held no points.
        /// </summary>
        public event PointsImportedEventHandler PointsImportedEvent;

        /// <summary>
        /// Defaults to null; OutputFolder and every export dialog's default file name dereference
        /// it, so a host must set it before those menus are used.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
          "Settings",
          typeof(GlobalProperties),
          typeof(PointGrid),
          new UIPropertyMetadata(null));

        public GlobalProperties Settings
        {
            get { return (GlobalProperties)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        //helpers
        private string _outputFolder = string.Empty;
        /// <summary>
        /// Rebuilt on every read as VADataPath\LastGrower\LastFarm\Saved Points, so a value stored
        /// through the setter is replaced on the next get. For example, VADataPath "D:\Data",
        /// grower "G" and farm "F" give "D:\Data\G\F\Saved Points".
        /// </summary>
        public string OutputFolder
        {
            get
            {
                _outputFolder = Path.Combine(Settings.VADataPath, Settings.LastGrower);
                _outputFolder = Path.Combine(_outputFolder, Settings.LastFarm);
                _outputFolder = Path.Combine(_outputFolder, @"Saved Points");
                // Creating the folder here guarantees that every dialog that uses OutputFolder as
                // its InitialDirectory points at a folder that exists.
                if (!Directory.Exists(_outputFolder)) Directory.CreateDirectory(_outputFolder);
                return _outputFolder;
            }
            set
            {
                _outputFolder = value;
            }
        }

        /// <summary>
        /// The table the grid shows and every export reads; because DataContext is the control
        /// itself, XAML bindings reach it by name.
        /// </summary>
        public DataTable PointsDataTable
        {
            get { return (DataTable)GetValue(PointsDataTableProperty); }
            set { SetValue(PointsDataTableProperty, value); }
        } 
        
        /// <summary>
        /// The default value is a single DataTable instance created once in the metadata; the
        /// change callback hooks deletion forwarding onto any table assigned later.
        /// </summary>
        public static readonly DependencyProperty PointsDataTableProperty = DependencyProperty.Register(
          "PointsDataTable",
          typeof(DataTable), 
          typeof(PointGrid),
          new FrameworkPropertyMetadata(new DataTable(), 
              new PropertyChangedCallback(OnPointsDataTablePropertyChanged)));


        /// <summary>
        /// Hooks the control's forwarding handlers onto the newly assigned table so that its row
        /// deletions reach DataRowChangingEvent and DataRowChangedEvent; assigning null hooks
        /// nothing.
        /// </summary>
        public static void OnPointsDataTablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                ((PointGrid)d).PointsDataTable.RowDeleted += new DataRowChangeEventHandler(((PointGrid)d).PointsDataTable_RowDeleted);
                ((PointGrid)d).PointsDataTable.RowDeleting += new DataRowChangeEventHandler(((PointGrid)d).PointsDataTable_RowDeleting);
            }
        }

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public bool ShowMenu
        {
            get { return (bool)GetValue(ShowMenuProperty); }
            set { SetValue(ShowMenuProperty, value); }
        }
        
        public static readonly DependencyProperty ShowMenuProperty = DependencyProperty.Register(
          "ShowMenu",
          typeof(bool),
          typeof(PointGrid),
          new UIPropertyMetadata(true));

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public bool DataGridIsVisible
        {
            get { return (bool)GetValue(DataGridIsVisibleProperty); }
            set { SetValue(DataGridIsVisibleProperty, value); }
        }
        
        public static readonly DependencyProperty DataGridIsVisibleProperty = DependencyProperty.Register(
          "DataGridIsVisible",
          typeof(bool),
          typeof(PointGrid),
          new UIPropertyMetadata(true));

        /// <summary>
        /// Must be set before the Edit Points menu is used, because menuEditPoints_Click writes to
        /// its TypeOfCursor without a null check.
        /// </summary>
        public MapControl MapControl
        {
            get { return (MapControl)GetValue(MapControlProperty); }
            set { SetValue(MapControlProperty, value); }
        }

        public static readonly DependencyProperty MapControlProperty = DependencyProperty.Register(
          "MapControl",
          typeof(Mapper.MapControl),
          typeof(PointGrid),
          new UIPropertyMetadata(null));

        /// <summary>
        /// Column headers listed here become editable when the grid auto-generates columns. The
        /// match is exact and case-sensitive, while the Id column is editable whether or not it is
        /// listed.
        /// </summary>
        public List<string> HeadersOfEditableColumns
        {
            get { return (List<string>)GetValue(HeadersOfEditableColumnsProperty); }
            set { SetValue(HeadersOfEditableColumnsProperty, value); }
        }

        public static readonly DependencyProperty HeadersOfEditableColumnsProperty = DependencyProperty.Register(
          "HeadersOfEditableColumns",
          typeof(List<string>),
          typeof(PointGrid),
          new UIPropertyMetadata(new System.Collections.Generic.List<string>()));

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public bool AllowGinPreferredExport
        {
            get { return (bool)GetValue(AllowGinPreferredExportProperty); }
            set { SetValue(AllowGinPreferredExportProperty, value); }
        }

        public static readonly DependencyProperty AllowGinPreferredExportProperty = DependencyProperty.Register(
          "AllowGinPreferredExport",
          typeof(bool),
          typeof(PointGrid),
          new UIPropertyMetadata(false));

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public bool AllowImportOfPoints
        {
            get { return (bool)GetValue(AllowImportOfPointsProperty); }
            set { SetValue(AllowImportOfPointsProperty, value); }
        }

        public static readonly DependencyProperty AllowImportOfPointsProperty = DependencyProperty.Register(
          "AllowImportOfPoints",
          typeof(bool),
          typeof(PointGrid),
          new UIPropertyMetadata(false));

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public bool AllowPointDeletion
        {
            get { return (bool)GetValue(AllowPointDeletionProperty); }
            set { SetValue(AllowPointDeletionProperty, value); }
        }

        public static readonly DependencyProperty AllowPointDeletionProperty = DependencyProperty.Register(
          "AllowPointDeletion",
          typeof(bool),
          typeof(PointGrid),
          new UIPropertyMetadata(true));


        // constructor stuff
        private bool isManualEditCommit = false;

        /// <summary>
        /// Both events relay the table's own RowDeleted and RowDeleting notifications, passing the
        /// DataTable as sender and the original row arguments.
        /// </summary>
        public event DataRowChangeEventHandler DataRowChangedEvent;
        public event DataRowChangeEventHandler DataRowChangingEvent;

        /// <summary>
        /// Setting DataContext to this lets XAML bind to the control's own dependency properties.
        /// The default table is hooked here by hand because the change callback does not run for a
        /// metadata default.
        /// </summary>
        public PointGrid()
        {
            this.InitializeComponent();
            this.DataContext = this;
            PointsDataTable.RowDeleted += new DataRowChangeEventHandler(PointsDataTable_RowDeleted);
            PointsDataTable.RowDeleting += new DataRowChangeEventHandler(PointsDataTable_RowDeleting);
        }

        /// <summary>
        /// Relays a row deletion before the row is removed, while its values can still be read.
        /// </summary>
        private void PointsDataTable_RowDeleting(object sender, System.Data.DataRowChangeEventArgs e)
        {
            if (DataRowChangingEvent != null)
            {
                DataRowChangingEvent(sender, e);
            }
        }

        /// <summary>
        /// Relays a row deletion after the row has been marked deleted.
        /// </summary>
        private void PointsDataTable_RowDeleted(object sender, System.Data.DataRowChangeEventArgs e)
        {
            if (DataRowChangedEvent != null)
            {
                DataRowChangedEvent(sender, e);
            }
        }

        /// <summary>
        /// Builds a new table with eight typed columns and returns it without touching
        /// PointsDataTable; a caller must assign it. The "Point #" and "Id" names match the columns
        /// that the exports and the Id edit handler read by name.
        /// </summary>
        public DataTable CreateEmptyPointsDataTable()
        {
            DataColumn idColumn = new DataColumn("Point #", typeof(int));
            DataColumn custIdColumn = new DataColumn("Id", typeof(string));
            DataColumn xcosColumn = new DataColumn("Lon", typeof(double));
            DataColumn ysinColumn = new DataColumn("Lat", typeof(double));
            DataColumn utmEastingColumn = new DataColumn("UTM X", typeof(double));
            DataColumn utmNorthingColumn = new DataColumn("UTM Y", typeof(double));
            DataColumn zoneColumn = new DataColumn("Zone", typeof(string));
            DataColumn valueColumn = new DataColumn("Value", typeof(double));

            DataTable tbl = new DataTable()
            {
                Columns = { idColumn, custIdColumn, xcosColumn, ysinColumn, utmEastingColumn, utmNorthingColumn, zoneColumn, valueColumn }
            };
            return tbl;
        }

        /// <summary>
        /// An index at or beyond the grid's column count is ignored silently; otherwise the column
        /// at that position is shown or collapsed, which also removes its space.
        /// </summary>
        public void ShowColumn(int index, bool yes)
        {
            if (pointsDataGrid.Columns.Count > index)
            {
                if (yes)
                {
                    this.pointsDataGrid.Columns[index].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.pointsDataGrid.Columns[index].Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Writes one KML placemark per table row into a single folder, with the point taken from
        /// the latitude and longitude columns and an HTML description listing every column. Errors
        /// end up in a message box, and no file is written when the coordinate columns cannot be
        /// found.
        /// </summary>
        private void SaveKML(string filename)
        {
            com.aldatia.spacetime.KML.Folder folder = new com.aldatia.spacetime.KML.Folder("Exported Points");
            var headers = this.PointsDataTable.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToList();
            // The helper locates the coordinate columns by header name; -1 from either call means
            // not found and sends control to the final else branch.
            int latIndex = SphericalCoordCalcs.IndexOfLatitudeString(headers);
            int lonIndex = SphericalCoordCalcs.IndexOfLongitudeString(headers);

            if ((latIndex > -1) && (lonIndex > -1))
            {
                try
                {
                    int cntr = 1;
                    foreach (DataRow row in this.PointsDataTable.Rows)
                    {
                        // The placemark is named from the row's "Point #" value when that column
                        // exists, otherwise from a running counter starting at 1; the third row of
                        // a table without that column is named "Point 3".
                        com.aldatia.spacetime.KML.Placemark placemark = this.PointsDataTable.Columns.Contains("Point #") ? new com.aldatia.spacetime.KML.Placemark(row["Point #"].ToString()) : new com.aldatia.spacetime.KML.Placemark("Point " + cntr.ToString());
                        cntr++;

                        com.aldatia.spacetime.KML.Geometry g = new com.aldatia.spacetime.KML.Point(new Coordinate(Convert.ToDouble(row[lonIndex]), Convert.ToDouble(row[latIndex])));

                        placemark.Geometry = g;

                        StringBuilder sb = new StringBuilder();
                        foreach (DataColumn column in PointsDataTable.Columns)
                        {
                            // Each column adds one line such as "<b>Value</b> 12.5<br/>", so the
                            // description shows every field of the row.
                            sb.AppendLine("<b>" + column.ColumnName + "</b> " + row[column].ToString() + "<br/>");
                        }
                        placemark.Description = sb.ToString();

                        folder.Features.Add(placemark);
                    }

                    KMLDocument myDoc = new KMLDocument(folder);
                    myDoc.WriteToFile(filename);
                    // The browse offer comes only after WriteToFile returns; answering Yes opens
                    // the containing folder through the shell.
                    if (System.Windows.MessageBox.Show("Would you like to browse the folder containing " + filename + "?", "Kml saved!", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    {
                        Process.Start(new ProcessStartInfo(System.IO.Path.GetDirectoryName(filename)) { UseShellExecute = true });
                    }
                }
                catch (Exception e)
                {
                    System.Windows.MessageBox.Show("I screwed up: " + e.Message, "hmmmm. :-(");
                }
            }
            else
            {
                System.Windows.MessageBox.Show("It appears my brain is not smart enough to figure out where the geographic coordinates are in this data. Without those I can't create a KML file. Sorry!");
            }
        }

        /// <summary>
        /// Writes a header line of column names, then one line per row. Commas inside values become
        /// underscores because fields are not quoted, so "1,5" is written as "1_5". Header names
        /// are written unchanged.
        /// </summary>
        private void SaveCSV(string filename)
        {
            try
            {
                StringBuilder headers = new StringBuilder();
                // The array first holds the header names and is then reused as the per-row buffer,
                // since each row has exactly one value per column.
                string[] columnNames = new string[this.PointsDataTable.Columns.Count];
                for (int j = 0; j < this.PointsDataTable.Columns.Count; j++)
                {
                    columnNames[j] = this.PointsDataTable.Columns[j].ColumnName;
                }
                headers.AppendLine(string.Join(",", columnNames));

                foreach (DataRow row in this.PointsDataTable.Rows)
                {
                    for (int j = 0; j < this.PointsDataTable.Columns.Count; j++)
                    {
                        columnNames[j] = row[j].ToString().Replace(',', '_');
                    }
                    headers.AppendLine(string.Join(",", columnNames));
                }
                // The whole text is built in memory first and written in one go, so the file is
                // only created once every row has been formatted.
                StreamWriter writer = new StreamWriter(filename);
                writer.Write(headers.ToString());
                writer.Close();
                if (System.Windows.MessageBox.Show("Would you like to browse the folder containing " + filename + "?", "CSV saved!", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    Process.Start(new ProcessStartInfo(System.IO.Path.GetDirectoryName(filename)) { UseShellExecute = true });
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("I had a problem when exporting the CSV file: " + e.Message, "hmmmm. :-(");
            }
        }

        /// <summary>
        /// Works like SaveCSV but drops any column named exactly "UCC SN" or "DateTime". For
        /// columns "Point #", "UCC SN", "Lon", the skip list holds index 1 and the header line is
        /// "Point #,Lon".
        /// </summary>
        private void SaveGinPreferredCSV(string filename)
        {
            try
            {
                StringBuilder csv = new StringBuilder();
                var headers = new List<string>() { "UCC SN", "DateTime" };

                // Column positions are recorded in the header pass so that every data row leaves
                // out the same positions, keeping values aligned under their headers.
                List<int> indiciesToSkip = new List<int>();

                var columnNames = new List<string>(this.PointsDataTable.Columns.Count);
                for (int i = 0; i < this.PointsDataTable.Columns.Count; i++)
                {
                    if (headers.Contains(this.PointsDataTable.Columns[i].ColumnName))
                    {
                        indiciesToSkip.Add(i);
                    }
                    else
                    {
                        columnNames.Add(this.PointsDataTable.Columns[i].ColumnName);
                    }
                }
                csv.AppendLine(string.Join(",", columnNames));

                foreach (DataRow row in this.PointsDataTable.Rows)
                {
                    // The header list is cleared and refilled for each row, holding only that
                    // row's kept values.
                    columnNames.Clear();
                    for (int j = 0; j < this.PointsDataTable.Columns.Count; j++)
                    {
                        if (!indiciesToSkip.Contains(j))
                        {
                            columnNames.Add(row[j].ToString().Replace(',', '_'));
                        }
                    }
                    csv.AppendLine(string.Join(",", columnNames));
                }
                System.IO.StreamWriter writer = new System.IO.StreamWriter(filename);
                writer.Write(csv.ToString());
                writer.Close();
                if (System.Windows.MessageBox.Show("Would you like to browse the folder containing " + filename + "?", "File saved!", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    Process.Start(new ProcessStartInfo(System.IO.Path.GetDirectoryName(filename)) { UseShellExecute = true });
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("I had a problem when exporting the file: " + e.Message, "hmmmm. :-(");
            }
        }

        /// <summary>
        /// An empty string means GetDataAsGpxString has already reported why it failed, so nothing
        /// is written and no second message appears.
        /// </summary>
        private void SaveGPX(string filename)
        {
            string gpxString = this.GetDataAsGpxString();
            if (!string.IsNullOrEmpty(gpxString))
            {
                try
                {
                    System.IO.File.WriteAllText(filename, this.GetDataAsGpxString());
                    if (System.Windows.MessageBox.Show("Would you like to browse the folder containing " + filename + "?", "GPX saved!", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    {
                        Process.Start(new ProcessStartInfo(System.IO.Path.GetDirectoryName(filename)) { UseShellExecute = true });
                    }
                }
                catch (Exception e)
                {
                    System.Windows.MessageBox.Show("I had a problem with the GPX file: " + e.Message, "hmmmm. :-(");
                }
            }
        }

        /// <summary>
        /// Builds a GPX document with one waypoint per row and returns it as indented XML text.
        /// When the coordinate columns are missing or any step throws, it shows a message and
        /// returns string.Empty, which is the signal SaveGPX checks for.
        /// </summary>
        private string GetDataAsGpxString()
        {
            var headers = this.PointsDataTable.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToList();
            int latIndex = SphericalCoordCalcs.IndexOfLatitudeString(headers);
            int lonIndex = SphericalCoordCalcs.IndexOfLongitudeString(headers);

            if ((latIndex > -1) && (lonIndex > -1))
            {
                try
                {
                    Gpx gpx = new Gpx("VA Gateway");
                    gpx.Wpts = new List<GpxWaypoint>();
                    int cntr = 1;
                    foreach (DataRow row in this.PointsDataTable.Rows)
                    {
                        // The waypoint constructor takes latitude first, the reverse of the KML
                        // Coordinate above; values go through decimal, and a DBNull cell throws
                        // into the catch.
                        GpxWaypoint gpxWaypoint = new GpxWaypoint(
                            Convert.ToDecimal(row[latIndex]),
                            Convert.ToDecimal(row[lonIndex]));
                        // Waypoint names follow the same rule as KML placemarks: "Point #" when
                        // present, otherwise "Point 1", "Point 2", and so on.
                        gpxWaypoint.Name = this.PointsDataTable.Columns.Contains("Point #") ? row["Point #"].ToString() : "Point " + cntr.ToString();
                        cntr++;
                        gpx.Wpts.Add(gpxWaypoint);
                    }

                    XmlDocument gpxXml = gpx.GetGpxXml();
                    StringWriter swGpx;
                    XmlTextWriter xmlTextWriter;
                    string sGpxText;

                    // The XmlDocument is written through an XmlTextWriter with indented formatting
                    // onto a StringWriter, whose text becomes the return value.
                    swGpx = new StringWriter();
                    xmlTextWriter = new System.Xml.XmlTextWriter(swGpx);
                    xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
                    gpxXml.WriteTo(xmlTextWriter);
                    sGpxText = swGpx.ToString();
                    return sGpxText;
                }
                catch (Exception e)
                {
                    System.Windows.MessageBox.Show("I couldn't export the GPX file for the following reason: " + e.Message, "hmmmm. :-(");
                    return string.Empty;
                }
            }
            else
            {
                System.Windows.MessageBox.Show("It appears my brain is not smart enough to figure out where the geographic coordinates are in this data. Without those I can't create a GPX file. Sorry!");
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads up to the first 100 lines so the import dialog can show a preview, then lets the
        /// user describe the layout. An empty returnResult means the preview was read; any other
        /// text is the error shown. A missing file or a cancelled dialog returns an empty list.
        /// </summary>
        private List<XYZPoint<double>> LoadPointsFromCSV(string filename)
        {
            List<XYZPoint<double>> points = new List<XYZPoint<double>>();
            if (File.Exists(filename))
            {
                string fileHeader = string.Empty;
                string returnResult = FileIoHelpers.ReadFirstNLinesFromTextFile(filename, 100, ref fileHeader);
                if (returnResult.Length == 0)
                {
                    ImportSettings_PointXYZdata data = new ImportSettings_PointXYZdata();
                    // Marks the Z column as optional, so a file with only X and Y columns can
                    // still be imported.
                    data.OptionalZValue = true;
                    WindowImportCsv wdw = new WindowImportCsv(fileHeader, data);
                    wdw.ShowDialog();
                    if (wdw.FileOpenDefinition != null)
                    {
                        // The dialog only saw the preview text, so the file name is put into its
                        // definition before the second overload opens the file.
                        wdw.FileOpenDefinition.Filename = filename;
                        points = this.LoadPointsFromCSV(wdw.FileOpenDefinition);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("There was a problem reading the file " + filename + System.Environment.NewLine + "Error message: " + System.Environment.NewLine + returnResult);
                }
            }
            return points;
        }

        /// <summary>
        /// Parses each data line with the layout chosen in the dialog and returns one point per
        /// valid line. WGS84 input is converted to UTM, while UTM input keeps its values. A missing
        /// file shows a message and returns an empty list.
        /// </summary>
        private List<XYZPoint<double>> LoadPointsFromCSV(FileOpenDefinitions fileOpenDefinitions)
        {
            List<XYZPoint<double>> pts = new List<XYZPoint<double>>();

            if (File.Exists(fileOpenDefinitions.Filename))
            {
                //we are going to need to convert things, so we need a helper object
                CommonLib.HelperCode.CoordinateConversion conv = new CommonLib.HelperCode.CoordinateConversion();

                // northing and easting receive iLatLon2UTM's output through ref; a utmZone of -1
                // means no zone has been fixed yet.
                double northing = double.MinValue;
                double easting = double.MinValue;
                int utmZone = -1;
                string dummyZone = string.Empty;

                using (StreamReader sr = File.OpenText(fileOpenDefinitions.Filename))
                {
                    int cntr = 0;
                    int firstDataLine = fileOpenDefinitions.NumberOfLinesToIgnore + (fileOpenDefinitions.HasHeaderRow ? 1 : 0);
                    string s = null;
                    while ((s = sr.ReadLine()) != null)
                    {
                        // skip header lines
                        if (cntr >= firstDataLine)
                        {
                            string[] items = s.Split(fileOpenDefinitions.FieldDelimiter);
                            // A line is used only if it has enough fields for X and Y, and for
                            // both hemisphere columns when those come from columns, and if X and Y
                            // are not blank. Any other line is dropped without a message.
                            if ((items.Length > Math.Max(fileOpenDefinitions.XIndex, fileOpenDefinitions.YIndex)) && (fileOpenDefinitions.HemisphereIndicator != ImportHemisphereIndicator.FromColumn || items.Length > Math.Max(fileOpenDefinitions.LatitudeHemisphereIndex, fileOpenDefinitions.LongitudeHemisphereIndex)) && (!string.IsNullOrWhiteSpace(items[fileOpenDefinitions.XIndex])) && (!string.IsNullOrWhiteSpace(items[fileOpenDefinitions.YIndex])))
                            {
                                string latHemisphere = string.Empty;
                                string lonHemisphere = string.Empty;
                                if (fileOpenDefinitions.HemisphereIndicator == ImportHemisphereIndicator.FromColumn)
                                {
                                    latHemisphere = items[fileOpenDefinitions.LatitudeHemisphereIndex].Trim();
                                    lonHemisphere = items[fileOpenDefinitions.LongitudeHemisphereIndex].Trim();
                                }
                                // X is parsed with the longitude hemisphere and Y with the
                                // latitude hemisphere; both hemisphere strings stay empty unless
                                // HemisphereIndicator is FromColumn.
                                double x = CsvLib.CsvHelpers.GetXorY(items[fileOpenDefinitions.XIndex], fileOpenDefinitions.CoordinateType, fileOpenDefinitions.DegreesFormat, fileOpenDefinitions.HemisphereIndicator, lonHemisphere);
                                double y = CsvLib.CsvHelpers.GetXorY(items[fileOpenDefinitions.YIndex], fileOpenDefinitions.CoordinateType, fileOpenDefinitions.DegreesFormat, fileOpenDefinitions.HemisphereIndicator, latHemisphere);

                                switch (fileOpenDefinitions.CoordinateType)
                                {
                                    case ImportCoordinateType.WGS84:
                                        // The zone is taken from the first valid line and then
                                        // kept for every later line, so all points of the file are
                                        // projected into that one zone.
                                        if (utmZone == -1)
                                        {
                                            // get utm zone from the initial values
                                            utmZone = conv.iGetUtmZone(y, x);
                                        }
                                        conv.UTMZone = utmZone;
                                        // now convert these values to utm values
                                        switch (fileOpenDefinitions.DegreesFormat)
                                        {
                                            case ImportDegreesFormat.DD:
                                                break;
                                            case ImportDegreesFormat.DM:
                                                break;
                                            case ImportDegreesFormat.DMS:
                                                break;
                                        }
                                        // The zone string returned through dummyZone is not used.
                                        // x and y are replaced by easting and northing, so WGS84
                                        // points leave this method in UTM metres.
                                        conv.iLatLon2UTM(y, x, ref northing, ref easting, ref dummyZone);
                                        y = northing;
                                        x = easting;
                                        break;
                                    case ImportCoordinateType.UTM:
                                        // need to get the utmZone
                                        if (utmZone == -1)
                                        {
                                            // The zone comes from the manual setting or from the
                                            // first valid line's zone column. Convert.ToInt32
                                            // throws on non-numeric text, and nothing in this
                                            // method catches it. In this branch x and y keep the
                                            // values read from the file.
                                            if (fileOpenDefinitions.UtmZoneChoice == ImportUtmZoneChoice.Manual)
                                            {
                                                utmZone = fileOpenDefinitions.ManualUtmZone;
                                            }
                                            else
                                            {
                                                utmZone = Convert.ToInt32(items[fileOpenDefinitions.UtmZoneIndex]);
                                            }
                                        }
                                        conv.UTMZone = utmZone;
                                        break;
                                }
                                XYZPoint<double> pt = new XYZPoint<double>(x, y);
                                // A negative or out-of-range ZIndex leaves the point without a
                                // tag; otherwise the raw text of that field is stored in Tag, not
                                // parsed into a number.
                                if (fileOpenDefinitions.ZIndex >= 0 && fileOpenDefinitions.ZIndex < items.Length)
                                {
                                    pt.Tag = items[fileOpenDefinitions.ZIndex];
                                }
                                pts.Add(pt);
                            }
                        }
                        cntr++;
                    }
                }
            }
            else
            {
                System.Windows.MessageBox.Show("File does not exist" + Environment.NewLine + fileOpenDefinitions.Filename);
            }
            return pts;
        }

        /// <summary>
        /// Reads shapefile points. If every X lies in -180..180 and every Y in -90..90, the set is
        /// treated as longitude/latitude and converted to UTM in the first point's zone. Otherwise
        /// it is kept as read; typical UTM eastings near 500000 fail the range test and stay
        /// unchanged.
        /// </summary>
        private List<XYZPoint<double>> LoadPointsFromSHP(string filename)
        {
            List<System.Windows.Point> pts = new List<System.Windows.Point>();
            if (File.Exists(filename))
            {
                pts = ShapefileHelpers.ReadPoints(filename);
                if (pts.Count > 0)
                {
                    // check points and make sure these are in UTM ... else convert them
                    double minX = pts.Min(p => p.X);
                    double maxX = pts.Max(p => p.X);
                    double minY = pts.Min(p => p.Y);
                    double maxY = pts.Max(p => p.Y);
                    if ((minX >= -180) && (maxX <= 180) && (minY >= -90) && (maxY <= 90))
                    {
                        //convert
                        int utmZone = CoordsConvert.GetUtmZone(pts[0]);
                        for (int i = 0; i < pts.Count; i++)
                        {
                            pts[i] = CoordsConvert.ConvertLlToUtm(pts[i], utmZone);
                        }
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("There were no points found in the file:" + Environment.NewLine + filename);
                }
            }
            // Only X and Y are carried into the result; a missing file yields an empty list
            // without a message.
            return pts.Select(p => new XYZPoint<double>(p.X, p.Y)).ToList();
        }

        /// <summary>
        /// Collects every point location in the KML and always converts it from longitude/latitude
        /// to UTM, using the zone of the first point for all of them. An empty result is reported
        /// in a message box.
        /// </summary>
        private List<XYZPoint<double>> LoadPointsFromKML(string filename)
        {
            List<System.Windows.Point> pts = new List<System.Windows.Point>();
            if (File.Exists(filename))
            {
                pts = KmlRelated.GetAllPointLocations(filename);
                if (pts.Count > 0)
                {
                    //convert
                    int utmZone = CoordsConvert.GetUtmZone(pts[0]);
                    for (int i = 0; i < pts.Count; i++)
                    {
                        pts[i] = CoordsConvert.ConvertLlToUtm(pts[i], utmZone);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("There were no points found in the file:" + Environment.NewLine + filename);
                }
            }
            return pts.Select(p => new XYZPoint<double>(p.X, p.Y)).ToList();
        }

        /// <summary>
        /// Reads only the GPX waypoints, building points with X as longitude and Y as latitude,
        /// then converts them to UTM in the first point's zone. A missing file returns an empty
        /// list without a message.
        /// </summary>
        private List<XYZPoint<double>> LoadPointsFromGPX(string filename)
        {
            List<System.Windows.Point> pts = new List<System.Windows.Point>();

            if (File.Exists(filename))
            {
                using (FileStream fs = File.OpenRead(filename))
                {
                    Gpx gpx = new Gpx(fs);
                    var waypoints = gpx.Wpts;
                    foreach (var wpt in waypoints)
                    {
                        // The GPX coordinates are decimals, so they are cast to double to build
                        // WPF points.
                        pts.Add(new System.Windows.Point((double)wpt.Lon, (double)wpt.Lat));
                    }

                    if (pts.Count > 0)
                    {
                        int utmZone = CoordsConvert.GetUtmZone(pts[0]);
                        for (int i = 0; i < pts.Count; i++)
                        {
                            pts[i] = CoordsConvert.ConvertLlToUtm(pts[i], utmZone);
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("There were no points found in the file:" + Environment.NewLine + filename);
                    }
                }
            }
            return pts.Select(p => new XYZPoint<double>(p.X, p.Y)).ToList();
        }

        // event handlers
        private void menuExportCSV_Click(object sender, RoutedEventArgs e)
        {
            // Each export handler first refuses an empty table, then offers a save dialog in
            // OutputFolder with a default name built from the last farm and field. Farm "North"
            // and field "F1" give "North - F1 - Points Export.csv".
            if (this.PointsDataTable.Rows.Count > 0)
            {
                SaveFileDialog dlgProbeResults = new SaveFileDialog();

                dlgProbeResults.FileName = Settings.LastFarm + " - " + Settings.LastField + " - Points Export.csv";
                dlgProbeResults.Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*";
                dlgProbeResults.AddExtension = true;
                dlgProbeResults.FilterIndex = 1;
                dlgProbeResults.RestoreDirectory = true;
                dlgProbeResults.OverwritePrompt = true;
                dlgProbeResults.InitialDirectory = this.OutputFolder;
                if (dlgProbeResults.ShowDialog() == true)
                {
                    string filename = dlgProbeResults.FileName;
                    SaveCSV(filename);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("There are no points!");
            }
        }

        /// <summary>
        /// Uses the same table as the CSV export but proposes a .TXT name; the content is still
        /// comma-separated, written by SaveGinPreferredCSV.
        /// </summary>
        private void menuExportGinPreferredCSV_Click(object sender, RoutedEventArgs e)
        {
            if (this.PointsDataTable.Rows.Count > 0)
            {
                SaveFileDialog dlgSaveCsv = new SaveFileDialog();

                dlgSaveCsv.FileName = Settings.LastFarm + " - " + Settings.LastField + " - Module Locations Export.TXT";
                dlgSaveCsv.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
                dlgSaveCsv.AddExtension = true;
                dlgSaveCsv.FilterIndex = 1;
                dlgSaveCsv.RestoreDirectory = true;
                dlgSaveCsv.OverwritePrompt = true;
                dlgSaveCsv.InitialDirectory = this.OutputFolder;
                if (dlgSaveCsv.ShowDialog() == true)
                {
                    string filename = dlgSaveCsv.FileName;
                    SaveGinPreferredCSV(filename);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("There are no points!");
            }
        }

        /// <summary>
        /// Hands the whole table to the shapefile helper; unlike the other exports, no
        /// browse-folder prompt follows.
        /// </summary>
        private void menuExportShapefile_Click(object sender, RoutedEventArgs e)
        {
            if (this.PointsDataTable.Rows.Count > 0)
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.FileName = Settings.LastFarm + " - " + Settings.LastField + " - Points Export.shp";
                dlg.DefaultExt = ".shp";
                dlg.Filter = "Shapefiles (*.shp)|*.shp|All files (*.*)|*.*";
                dlg.AddExtension = true;
                dlg.InitialDirectory = this.OutputFolder;
                dlg.OverwritePrompt = true;
                if (dlg.ShowDialog() == true)
                {
                    ShapefileHelpers.ExportDataTableToShapefile(dlg.FileName, this.PointsDataTable);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("There are no points!");
            }
        }

        /// <summary>
        /// Same dialog flow as the CSV export, ending in SaveKML.
        /// </summary>
        private void menuExportKML_Click(object sender, RoutedEventArgs e)
        {
            if (this.PointsDataTable.Rows.Count > 0)
            {
                SaveFileDialog dlgProbeResults = new SaveFileDialog();

                dlgProbeResults.FileName = Settings.LastFarm + " - " + Settings.LastField + " - Points Export.kml";
                dlgProbeResults.Filter = "kml files (*.kml)|*.kml|All files (*.*)|*.*";
                dlgProbeResults.AddExtension = true;
                dlgProbeResults.FilterIndex = 1;
                dlgProbeResults.RestoreDirectory = true;
                dlgProbeResults.OverwritePrompt = true;
                dlgProbeResults.InitialDirectory = this.OutputFolder;
                if (dlgProbeResults.ShowDialog() == true)
                {
                    string filename = dlgProbeResults.FileName;
                    SaveKML(filename);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("There are no points!");
            }
        }

        /// <summary>
        /// Same dialog flow as the CSV export, ending in SaveGPX.
        /// </summary>
        private void menuExportGPX_Click(object sender, RoutedEventArgs e)
        {
            if (this.PointsDataTable.Rows.Count > 0)
            {
                SaveFileDialog dlgProbeResults = new SaveFileDialog();

                dlgProbeResults.FileName = Settings.LastFarm + " - " + Settings.LastField + " - Points Export.gpx";
                dlgProbeResults.Filter = "gpx files (*.gpx)|*.gpx|All files (*.*)|*.*";
                dlgProbeResults.AddExtension = true;
                dlgProbeResults.FilterIndex = 1;
                dlgProbeResults.RestoreDirectory = true;
                dlgProbeResults.OverwritePrompt = true;
                dlgProbeResults.InitialDirectory = this.OutputFolder;
                if (dlgProbeResults.ShowDialog() == true)
                {
                    string filename = dlgProbeResults.FileName;
                    SaveGPX(filename);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("There are no points!");
            }
        }

        // Import data
        private void menuImportCSV_Click(object sender, RoutedEventArgs e)
        {
            // Proceeds only for a non-empty name of a file that exists, starting the picker in
            // OutputFolder.
            string filename = FileIoHelpers.GetFilenameToOpen("", "csv", "CSV Files (*.csv)|*.CSV", this.OutputFolder);
            if ((filename.Length > 0) && (File.Exists(filename)))
            {
                // The list goes to subscribers whatever its size; with no subscribers the imported
                // points are discarded.
                List<XYZPoint<double>> pts = this.LoadPointsFromCSV(filename);
                {
                    if (this.PointsImportedEvent != null)
                    {
                        this.PointsImportedEvent(this, pts);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the CSV import, reading points through LoadPointsFromSHP.
        /// </summary>
        private void menuImportShapefile_Click(object sender, RoutedEventArgs e)
        {
            string filename = FileIoHelpers.GetFilenameToOpen("", "shp", "Shapefiles (*.shp)|*.SHP", this.OutputFolder);
            if ((filename.Length > 0) && (File.Exists(filename)))
            {
                List<XYZPoint<double>> pts = this.LoadPointsFromSHP(filename);
                {
                    if (this.PointsImportedEvent != null)
                    {
                        this.PointsImportedEvent(this, pts);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the CSV import, reading points through LoadPointsFromKML.
        /// </summary>
        private void menuImportKML_Click(object sender, RoutedEventArgs e)
        {
            string filename = FileIoHelpers.GetFilenameToOpen("", "kml", "KML Files (*.kml)|*.KML", this.OutputFolder);
            if ((filename.Length > 0) && (File.Exists(filename)))
            {

                List<XYZPoint<double>> pts = this.LoadPointsFromKML(filename);
                {
                    if (this.PointsImportedEvent != null)
                    {
                        this.PointsImportedEvent(this, pts);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the CSV import, reading points through LoadPointsFromGPX.
        /// </summary>
        private void menuImportGPX_Click(object sender, RoutedEventArgs e)
        {
            string filename = FileIoHelpers.GetFilenameToOpen("", "gpx", "GPs eXchange files (*.gpx)|*.GPX", this.OutputFolder);
            if ((filename.Length > 0) && (File.Exists(filename)))
            {
                List<XYZPoint<double>> pts = this.LoadPointsFromGPX(filename);
                {
                    if (this.PointsImportedEvent != null)
                    {
                        this.PointsImportedEvent(this, pts);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the whole grid with headers by selecting every row and running the Copy command,
        /// then clears the selection. SelectionMode stays Extended afterwards.
        /// </summary>
        private void menuCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            if (this.PointsDataTable.Rows.Count > 0)
            {
                this.pointsDataGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
                this.pointsDataGrid.SelectionMode = DataGridSelectionMode.Extended;
                this.pointsDataGrid.SelectAll();
                ApplicationCommands.Copy.Execute(null, this.pointsDataGrid);
                this.pointsDataGrid.SelectedIndex = -1;
            }
            else
            {
                System.Windows.MessageBox.Show("There are no points!");
            }
        }

        /// <summary>
        /// Switches the map's cursor mode so points can be edited on the map; MapControl must
        /// already be set.
        /// </summary>
        private void menuEditPoints_Click(object sender, RoutedEventArgs e)
        {
            this.MapControl.TypeOfCursor = MappingCursorType.editPoint;
        }

        /// <summary>
        /// Empties the table in one call.
        /// </summary>
        private void menuDeleteAllPoints_Click(object sender, RoutedEventArgs e)
        {
            this.PointsDataTable.Rows.Clear();
        }

        /// <summary>
        /// Lets the user pick a column, then summarizes its non-blank values. If all are numeric,
        /// it shows statistics to 3 decimals; otherwise it shows each distinct value with its
        /// count, most frequent first. Values "A", "B", "A" list "A: 2 occurrence(s)" before "B: 1
        /// occurrence(s)".
        /// </summary>
        private void menuChooseStatsColumn_Click(object sender, RoutedEventArgs e)
        {
            if (this.PointsDataTable.Rows.Count > 0)
            {
                var columnOptions = this.PointsDataTable.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToList();
                WindowSelectSingleItemFromList window = new WindowSelectSingleItemFromList(columnOptions);
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.ShowDialog();
                if (!window.IsCancelled)
                {
                    string columnName = window.ListSelection;
                    // Checked again because the chosen text is matched against the current columns
                    // before any row is read by name.
                    if (this.PointsDataTable.Columns.Contains(columnName))
                    {
                        string result = "Sorry, couldn't get a result!";
                        // Every value is taken as text and blank entries are dropped, so empty
                        // cells count neither in the statistics nor in the frequency list.
                        var vals = this.PointsDataTable.AsEnumerable().Select(s => s[columnName].ToString()).Where(a => !string.IsNullOrWhiteSpace(a)).ToList();
                        if (vals.EntriesAreAllNumeric())
                        {
                            var values = vals.Select(x => double.Parse(x)).ToList();
                            var stats = StatsHelpers.GetStatisticsFromList(values);
                            result = "Results for " + columnName + Environment.NewLine + StatsHelpers.FormatDataStatisticsAsString(stats, 3);
                        }
                        else
                        {
                            var questionOrder = vals.Select(x => x).GroupBy(s => s).Select(g => new { Name = g.Key, Count = g.Count() }).OrderByDescending(g => g.Count);
                            StringBuilder sb = new StringBuilder();
                            foreach (var item in questionOrder)
                            {
                                sb.AppendLine(item.Name + ": \t\t" + item.Count + " occurrence(s)");
                            }
                            result = "Results for " + columnName + Environment.NewLine + sb.ToString();
                        }

                        WindowDisplayText wdt = new WindowDisplayText(result, "Results for " + columnName);
                        // Owning the dialog by the window that contains this control keeps it
                        // above that window, and ShowInTaskbar false keeps it off the taskbar.
                        wdt.Owner = UIHelper.TryFindParent<Window>(this);
                        wdt.ShowInTaskbar = false;
                        wdt.ShowDialog();
                    }
                }
            }
            else
            {
                System.Windows.MessageBox.Show("There are no points!");
            }
        }

        /// <summary>
        /// setting up columns as editable
        /// </summary>
        private void pointsDataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // if the column header is not "Id" nor defined in HeadersOfEditableColumns
            // then this is not an editable column
            if (e.Column.Header.ToString().ToUpperInvariant() != "ID" && !HeadersOfEditableColumns.Contains(e.Column.Header.ToString()))
            {
                e.Column.IsReadOnly = true;
            }
            else
            {
                e.Column.IsReadOnly = false;
            }
        }

        /// <summary>
        /// For an edit in the Id column with at least one IdChangedEvent subscriber, commits the
        /// row and reports the row's "Point #" with its new Id. The isManualEditCommit flag stops
        /// the nested CellEditEnding that CommitEdit raises from committing and reporting a second
        /// time.
        /// </summary>
        private void pointsDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.Column.Header.ToString().ToUpperInvariant() == "ID")
            {
                if (IdChangedEvent != null)
                {
                    // this is a id column ... manage the update of the id
                    if (!isManualEditCommit)
                    {
                        isManualEditCommit = true;

                        //Commit edit 
                        DataGrid grid = (DataGrid)sender;
                        // The row is committed before it is read so that row["Id"] holds the newly
                        // typed text rather than the value from before the edit.
                        grid.CommitEdit(DataGridEditingUnit.Row, true);

                        DataGridRow dgRow = e.Row;
                        var data = dgRow.DataContext as System.Data.DataRowView;
                        var row = data.Row;

                        //update the cust id
                        IdChangedEvent(this, new Tuple<int, string>(Convert.ToInt32(row["Point #"]), row["Id"].ToString()));

                        // Clearing the flag lets the next Id edit be committed and reported in the
                        // same way.
                        isManualEditCommit = false;
                    }
                }
            }
        }
    }
}
