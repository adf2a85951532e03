using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml.Serialization;
using CommonLib.HelperCode;
using Mapper.HelperCode;
using Mapper.Layers;
using MapLib;
using Shapes;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using DataFormats = System.Windows.DataFormats;
using Point = System.Windows.Point;

namespace Mapper
{
    /// <summary>
    /// A map control.
    /// </summary>
    public partial class MapControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Raising the event with no subscribers is a no-op.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Save a snapshot image of a map.
        /// </summary>
        /// <param name="filename">The filename to use in the save.</param>
        /// <param name="bmp">The image itself.</param>
        ///  <returns>True/false</returns>
        private bool SaveSnapshotImage(string filename, BitmapSource bmp)
        {
            try
            {
                // The file is opened, and any existing file truncated, before the extension is
                // checked. Only the lower-case forms of .gif, .png, .jpg, .bmp and .tif are
                // accepted, and .jpeg or .tiff are rejected.
                using (Stream stream = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var extension = Path.GetExtension(filename).ToLowerInvariant();

                    BitmapEncoder enc;

                    switch (extension)
                    {
                        case ".gif":
                            enc = new GifBitmapEncoder();
                            break;
                        case ".png":
                            enc = new PngBitmapEncoder();
                            break;
                        case ".jpg":
                            // JPEG has no alpha channel, so transparent pixels are painted white
                            // first. Otherwise they would come out in whatever colour the encoder
                            // gives them.
                            bmp = BitmapHelpers.ColorAllTransparentPixels(bmp, Colors.White);
                            enc = new JpegBitmapEncoder { QualityLevel = 100 };
                            break;
                        case ".bmp":
                            enc = new BmpBitmapEncoder();
                            break;
                        case ".tif":
                            enc = new TiffBitmapEncoder {Compression = TiffCompressOption.None};
                            break;
                        default:
                            MessageBox.Show("Sorry, that file type is not supported!");
                            return false;
                    }

                    // Every encoder is given the same Bgra32 source, whatever pixel format the
                    // snapshot arrived in.
                    FormatConvertedBitmap fcb = new FormatConvertedBitmap();
                    fcb.BeginInit();
                    fcb.Source = bmp;
                    fcb.DestinationFormat = PixelFormats.Bgra32;
                    fcb.EndInit();

                    enc.Frames.Add(BitmapFrame.Create(fcb));
                    enc.Save(stream);

                    return true;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("There was an error writing the image file." + Environment.NewLine + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Creates the world file content for the snapshot.
        /// </summary>
        /// <param name="filename">The name of the file (used to pick the extension.</param>
        /// <param name="coordinateType">The type of coordinates to use for the world file.</param>
        private void SaveSnapshotWorldfile(string filename, CoordinateType coordinateType)
        {
            // Snapshots in lat/lon coordinates get no world file at all, so an image saved that
            // way has no sidecar.
            if (coordinateType == CoordinateType.LatLon)
                return;

            StringBuilder sb = new StringBuilder();

            Size pixels = PixelSize;
            Rect rctVeiw = ViewCoordinatesReal;

            if (coordinateType == CoordinateType.UTM)
            {
                // set the size of the pixels
                sb.AppendLine(pixels.Width.ToString(CultureInfo.InvariantCulture));         // Line 1: A-value: pixel size in x-direction in map units/pixel
                sb.AppendLine("0");                             // Line 2: D-value: rotation about y-axis
                sb.AppendLine("0");                             // Line 3: B-value: rotation about x-axis
                // The northing pixel size is written negated because image rows run downward while
                // northing runs upward. For a 1000 m tall view with 1 m pixels at X 500000, Y
                // 4000000, the file holds 1, 0, 0, -1, 500000.5, 4000999.5.
                sb.AppendLine((-1*pixels.Height).ToString(CultureInfo.InvariantCulture));   // Line 4: E-value: pixel size in y-direction in map units, almost always negative[3]
                sb.AppendLine((rctVeiw.X + pixels.Width/2.0).ToString(CultureInfo.InvariantCulture));  // Line 5: C(?)-value: x-coordinate of the center of the upper left pixel
                // In a world file the sixth line is the northing of the centre of the upper-left
                // pixel. The view's top edge is Y + Height because northing grows upward.
                sb.AppendLine((rctVeiw.Y + rctVeiw.Height - pixels.Width/2.0).ToString(CultureInfo.InvariantCulture));   // Line 6: F(?)-value: y-coordinate of the center of the upper left pixel
            }
            else
            {
                if (UTMZone == -1)
                {
                    MessageBox.Show("It seems that the bozo who programmed this function neglected to supply a UTM Zone. This is not good as it means you cannot export in geographic coords :-( ");
                    return;
                }

                CoordinateConversion helper = new CoordinateConversion();

                double northing_min = 0;
                double easting_min = 0;

                double north = 0;
                double west = 0;

                double southing_max = 0;
                double eastings_max = 0;

                double east = ViewCoordinatesReal.X;
                double south = ViewCoordinatesReal.Y + ViewCoordinatesReal.Height;

                double mapsCenterEasting = ViewCoordinatesReal.X + ViewCoordinatesReal.Width / 2;
                double mapsCenterNorthing = ViewCoordinatesReal.Y + ViewCoordinatesReal.Height / 2;

                // These points are one pixel east and one pixel north of the view centre.
                // Converting both them and the centre to geographic coordinates gives the size of
                // a single pixel in geographic units near the middle of the map.
                double mapsCenterEasting_Plus_pixelwidth = mapsCenterEasting + pixels.Width;
                double mapsCenterNorthing_Plus_pixelheigth = mapsCenterNorthing + pixels.Height;

                // The zone string is the zone number followed by the hemisphere letter, and every
                // conversion below uses it. A zone of -1 has already been turned away above.
                string zone = UTMZone + UTMNS;

                // use the mid point
                helper.iUTM2LatLon(mapsCenterNorthing, mapsCenterEasting, zone, ref north, ref west);
                helper.iUTM2LatLon(mapsCenterNorthing_Plus_pixelheigth, mapsCenterEasting_Plus_pixelwidth, zone, ref southing_max, ref eastings_max);

                helper.iUTM2LatLon(south, east, zone, ref northing_min, ref easting_min);

                double length_of_pixel_y = Math.Abs(southing_max - north);
                double length_of_pixel_x = Math.Abs(eastings_max - west);

                // set the size of the pixels
                sb.AppendLine(length_of_pixel_x.ToString(CultureInfo.InvariantCulture));            // Line 1: A-value: pixel size in x-direction in map units/pixel
                sb.AppendLine("0");                                     // Line 2: D-value: rotation about y-axis
                sb.AppendLine("0");                                     // Line 3: B-value: rotation about x-axis
                sb.AppendLine((-1 * length_of_pixel_y).ToString(CultureInfo.InvariantCulture));     // Line 4: E-value: pixel size in y-direction in map units, almost always negative[3]
                sb.AppendLine((easting_min + length_of_pixel_x / 2).ToString(CultureInfo.InvariantCulture));     // Line 5: C(?)-value: x-coordinate of the center of the upper left pixel
                sb.AppendLine((northing_min - length_of_pixel_y / 2).ToString(CultureInfo.InvariantCulture));     // Line 6: F(?)-value: y-coordinate of the center of the upper left pixel
            }

            SaveSnapshotWorldfile(filename, sb.ToString());
        }
        /// <summary>
        /// Writes the world file that belongs to a snapshot image.
        /// </summary>
        /// <param name="filename">The full path and filename of the image the world file belongs to.</param>
        /// <param name="worldFileContents">THe raw contents of the world file.</param>
        private void SaveSnapshotWorldfile(string filename, string worldFileContents)
        {
            var extension = Path.GetExtension(filename).ToLowerInvariant();

            // The world file extension is built from the first and last letters of the image
            // extension plus 'w', for example .png becomes .pgw. It must stay in step with the
            // image types accepted by SaveSnapshotImage.
            switch (extension)
            {
                case ".gif":
                    filename = Path.ChangeExtension(filename, ".gfw");
                    break;
                case ".png":
                    filename = Path.ChangeExtension(filename, ".pgw");
                    break;
                case ".jpg":
                    filename = Path.ChangeExtension(filename, ".jgw");
                    break;
                case ".bmp":
                    filename = Path.ChangeExtension(filename, ".bpw");
                    break;
                case ".tif":
                    filename = Path.ChangeExtension(filename, ".tfw");
                    break;
                default:
                    MessageBox.Show("Sorry, that file type is not supported!");
                    return;
            }

            // The old world file is deleted first so that a file which cannot be removed stops the
            // write and the user is warned. An image must not be left paired with a stale world
            // file.
            if (File.Exists(filename))
            {
                try
                {
                    File.Delete(filename);
                }
                catch (Exception e)
                {
                    MessageBox.Show("Error: The file " + filename + " already exists and could not be deleted!" +
                                    Environment.NewLine + Environment.NewLine + "This may mean that this image " +
                                    "will have an incorrect world file associated with it. You should attempt to delete " +
                                    "this file manually and then re-export the image." + Environment.NewLine +
                                    Environment.NewLine + e.Message);
                    return;
                }
            }

            try
            {
                // A write failure is only reported. The image file has already been written by
                // then and is kept.
                File.WriteAllText(filename, worldFileContents);
            }
            catch (Exception e)
            {
                MessageBox.Show("There was an error writing the world file." + Environment.NewLine + e.Message);
            }
        }

        /// <summary>
        /// Is this map selected? If it is, show a highlighted border.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The brush is only touched when the value actually changes, so repeated
                // assignments of the same value do nothing.
                if (value != _isSelected)
                {
                    _isSelected = value;

                    if (_isSelected)
                    {
                        mapBorderBrush.Visibility = Visibility.Visible;
                        // A new brush is created each time, so setting its opacity to half affects
                        // only this border.
                        mapBorderBrush.BorderBrush = new SolidColorBrush(Colors.Yellow);
                        mapBorderBrush.BorderBrush.Opacity = 0.5;
                    }
                    else
                    {
                        mapBorderBrush.Visibility = Visibility.Collapsed;
                        // Deselecting restores the border colour from MapBorderBrush and collapses
                        // the border.
                        mapBorderBrush.BorderBrush = new SolidColorBrush(MapBorderBrush.Color);
                    }
                }
            }
        }
        /// <summary>
        /// The raster file to snap to.
        /// </summary>
        public string RasterToSnapTo
        {
            get { return _rasterToSnapTo; }
            set { _rasterToSnapTo = value; }
        }

        public static readonly DependencyProperty MapRotationProperty =
            DependencyProperty.Register("MapRotation", typeof(double), typeof(MapControl), new PropertyMetadata(0.0, OnMapRotationChanged));

        /// <summary>
        /// Dependancy property to rotate the map.
        /// </summary>
        public double MapRotation
        {
            get { return (double)GetValue(MapRotationProperty); }
            set { SetValue(MapRotationProperty, value); }
        }

        /// <summary>
        /// Just display the north arrow if the angle is > 0.
        /// </summary>
        /// <param name="d">The map control.</param>
        /// <param name="e">The event arguments holding the new angle.</param>
        public static void OnMapRotationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The arrow is hidden only when the angle is exactly 0 or 360. Any other value shows
            // it, including negative angles and multiples of 360 such as 720.
            if (Convert.ToDouble(e.NewValue) == 0.0 || Convert.ToDouble(e.NewValue) == 360) // Just basic error checking
            {
                // Hide the north arrow.

                ((MapControl)d).pathNorthArrow.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Show the north arrow.

                ((MapControl)d).pathNorthArrow.Visibility = Visibility.Visible;
            }
            
        }

        #region Layer Collections (PUBLIC PROPERTIES)

        /// <summary>
        /// List of raster layers.
        /// </summary>
        public ObservableCollection<LayerRaster> ListOfRasterLayers
        {
            get { return _listOfRasterLayers; }
            set
            {
                // Replacing a collection raises no PropertyChanged. Only the Add calls elsewhere
                // announce changes.
                if (!Equals(_listOfRasterLayers, value))
                {
                    _listOfRasterLayers = value;
                }
            }
        }
        /// <summary>
        /// List of drawing layers.
        /// </summary>
        public ObservableCollection<LayerImageVector> ListOfDrawingLayers
        {
            get { return _listOfDrawingLayers; }
            set
            {
                if (!Equals(_listOfDrawingLayers, value))
                {
                    _listOfDrawingLayers = value;
                }
            }
        }
        /// <summary>
        /// List of interactive vector layers.
        /// </summary>
        public ObservableCollection<InteractiveVectorLayer> ListOfInteractiveVectorLayers
        {
            get { return _listOfInteractiveVectorLayers; }
            set
            {
                if (!Equals(_listOfInteractiveVectorLayers, value))
                {
                    _listOfInteractiveVectorLayers = value;
                }
            }
        }
        /// <summary>
        /// List of vector layers.
        /// </summary>
        public ObservableCollection<VectorLayer> ListOfVectorLayers
        {
            get { return _listOfVectorLayers; }
            set
            {
                if (!Equals(_listOfVectorLayers, value))
                {
                    _listOfVectorLayers = value;
                }
            }
        }

        #endregion

        #region Set ...

        /// <summary>
        /// Adds an interactive vector layer to the map.
        /// </summary>
        /// <param name="sLayerNameKey">The name of the vecor layer.</param>
        /// <returns>The name of the vector layer if it was added, otherwise (it already exists) returns an empty string.</returns>
        private string SetNewInteractiveVectorLayer(string sLayerNameKey)
        {
            // find existing vector layers
            IEnumerable<InteractiveVectorLayer> v =
                from i in ListOfInteractiveVectorLayers where i.LayerName == sLayerNameKey select i;

            // see if we have a vector layer
            foreach (InteractiveVectorLayer r in v)
            {
                return string.Empty;
            }

            // need to set a new layer
            InteractiveVectorLayer newlayer = new InteractiveVectorLayer(sLayerNameKey);
            // Shape mouse-up events from every interactive layer are funnelled through this
            // control's own event.
            newlayer.ShapeMouseUp += vectorLayer_ShapeMouseUp;

            ListOfInteractiveVectorLayers.Add(newlayer);
            // Adding to the collection does not go through the property setter, so the change is
            // announced here by hand.
            OnPropertyChanged("ListOfInteractiveVectorLayers");
            UpdateLayout();

            return sLayerNameKey;
        }
        /// <summary>
        /// Adds a vector layer to the map.
        /// </summary>
        /// <param name="sLayerNameKey">The name of the vecor layer.</param>
        /// <returns>The name of the vector layer if it was added, otherwise (it already exists) returns an empty string.</returns>
        private string SetNewVectorLayer(string sLayerNameKey)
        {
            // find existing vector layers
            IEnumerable<VectorLayer> v =
                from i in ListOfVectorLayers where i.LayerName == sLayerNameKey select i;

            // see if we have a vector layer
            foreach (VectorLayer r in v)
            {
                return string.Empty;
            }

            // need to set a new layer
            VectorLayer newlayer = new VectorLayer(sLayerNameKey);

            ListOfVectorLayers.Add(newlayer);
            OnPropertyChanged("ListOfVectorLayers");
            UpdateLayout();

            return sLayerNameKey;
        }
        /// <summary>
        /// Pass through mouse event.
        /// </summary>
        /// <param name="sender">The layer.</param>
        /// <param name="e">The event.</param>
        private void vectorLayer_ShapeMouseUp(object sender, ShapeMouseEventArgs e)
        {
            if (_shapeMouseUp != null)
            {
                // The shape event is re-raised with this map control as sender, so subscribers
                // never see the individual layer.
                _shapeMouseUp(this, e); // Pass the event on to my sub
            }
        }

        /// <summary>
        /// Adds a drawing layer to the map.
        /// </summary>
        /// <param name="sLayerNameKey">The name of the drawing layer.</param>
        /// <returns>The name of the drawing layer if it was added, otherwise (it already exists) returns an empty string.</returns>
        private string SetNewDrawingLayer(string sLayerNameKey)
        {
            // find existing drawing layers
            IEnumerable<LayerImageVector> v =
                from i in ListOfDrawingLayers where i.LayerName == sLayerNameKey select i;

            // see if we have a drawing layer
            foreach (LayerImageVector r in v)
            {
                return string.Empty;
            }

            // need to set a new layer
            LayerImageVector newlayer = new LayerImageVector(sLayerNameKey);

            ListOfDrawingLayers.Add(newlayer);
            // Unlike the vector layer methods, this one does not call UpdateLayout on the control
            // after adding.
            OnPropertyChanged("ListOfDrawingLayers");

            return sLayerNameKey;
        }

        /// <summary>
        /// Adds a raster layer to the map.
        /// </summary>
        /// <param name="name">The name of the raster layer.</param>
        /// <param name="insertIndex">The index to insert the layer at.</param>
        /// <returns>The name of the raster layer if it was added, otherwise (it already exists) returns an empty string.</returns>
        private string SetNewRasterLayer(string name, int insertIndex)
        {
            // find existing raster layers
            IEnumerable<LayerRaster> v =
                from i in ListOfRasterLayers where i.LayerName == name select i;

            // see if we have a raster layer
            foreach (LayerRaster r in v)
            {
                MessageBox.Show("already exists");
                return string.Empty;
            }

            // need to set a new layer
            LayerRaster newLayer = new LayerRaster(name);

            SetNewRasterLayer(newLayer, insertIndex);

            return name;
        }
        /// <summary>
        /// Adds a raster layer to the map.
        /// </summary>
        /// <param name="layer">The LayerRaster to add.</param>
        /// <param name="insertIndex">The index to insert the layer at.</param>
        private void SetNewRasterLayer(LayerRaster layer, int insertIndex)
        {
            // An index at or past the end appends. A negative index still reaches Insert, which
            // throws ArgumentOutOfRangeException.
            if (ListOfRasterLayers.Count > insertIndex)
                ListOfRasterLayers.Insert(insertIndex, layer);
            else
                ListOfRasterLayers.Add(layer);

            OnPropertyChanged("ListOfRasterLayers");

            // Request the new layer to be refreshed.
            layer.UpdateLayout();
        }
        /// <summary>
        /// Adds a CrosshairsLayer to the map. Only one instance will ever exist.
        /// </summary>
        /// <returns>The name of the CrosshairsLayer if it was added, otherwise an empty string.</returns>
        private string SetNewCrosshairsLayer()
        {
            string name = "CrosshairsLayer";

            // find existing crosshair layers
            IEnumerable<CrosshairsLayer> v =
                from i in gridCrosshairsLayers.Children.OfType<CrosshairsLayer>() where i.Name == name select i;

            // see if we already have a crosshairs layer
            foreach (CrosshairsLayer r in v)
            {
                MessageBox.Show("already exists");
                return string.Empty;
            }

            // need to set a new layer
            CrosshairsLayer newLayer = new CrosshairsLayer(name)
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch
            };

            gridCrosshairsLayers.Children.Add(newLayer);

            newLayer.UpdateLayout();

            return name;
        }
        /// <summary>
        /// Adds a InspectionAreaLayer to the map. Only one instance will ever exist.
        /// </summary>
        /// <returns>The name of the InspectionAreaLayer if it was added, otherwise an empty string.</returns>
        private string SetNewInspectionAreaLayer()
        {
            string name = "InspectionAreaLayer";

            // find existing inspection area layers
            IEnumerable<InspectionAreaLayer> v =
                from i in gridInspectionAreaLayers.Children.OfType<InspectionAreaLayer>() where i.Name == name select i;

            // see if we already have a InspectionAreaLayers layer
            foreach (InspectionAreaLayer r in v)
            {
                MessageBox.Show("already exists");
                return string.Empty;
            }

            // need to set a new layer
            InspectionAreaLayer newLayer = new InspectionAreaLayer(name)
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch
            };

            gridInspectionAreaLayers.Children.Add(newLayer);

            newLayer.UpdateLayout();

            return name;
        }
        /// <summary>
        /// Adds a SelectionLayer to the map. Only one instance will ever exist.
        /// </summary>
        /// <returns>The name of the SelectionLayer if it was added, otherwise an empty string.</returns>
        private string SetNewSelectionLayer()
        {
            string name = "SelectionLayer";

            // find existing selection layers
            IEnumerable<SelectionLayer> v =
                from i in gridSelectionLayers.Children.OfType<SelectionLayer>() where i.Name == name select i;

            // see if we already have a selection layer
            foreach (SelectionLayer r in v)
            {
                return string.Empty;
            }

            // need to set a new layer
            SelectionLayer newLayer = new SelectionLayer(name)
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch
            };

            gridSelectionLayers.Children.Add(newLayer);

            newLayer.UpdateLayout();

            return name;
        }
        /// <summary>
        /// Adds a TemporaryDrawPathLayer to the map. Only one instance will ever exist. This is the layer for the measurement tool.
        /// </summary>
        /// <returns>The name of the TemporaryDrawPathLayer if it was added, otherwise an empty string.</returns>
        private string SetNewTemporaryDrawPathLayer()
        {
            string name = "TemporaryDrawPathLayer";

            // find existing temporary draw path layers
            IEnumerable<TemporaryDrawPathLayer> v =
                from i in gridTemporaryDrawPathLayers.Children.OfType<TemporaryDrawPathLayer>() where i.Name == name select i;

            // see if we already have a temporary draw path layer
            foreach (TemporaryDrawPathLayer r in v)
            {
                MessageBox.Show("already exists");
                return string.Empty;
            }

            // need to set a new layer
            TemporaryDrawPathLayer newLayer = new TemporaryDrawPathLayer(name)
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch
            };

            gridTemporaryDrawPathLayers.Children.Add(newLayer);

            newLayer.UpdateLayout();            
            
            return name;
        }
        /// <summary>
        /// Adds a DrawPathLayer to the map. Only one instance will ever exist.
        /// </summary>
        /// <returns>The name of the DrawPathLayer if it was added, otherwise an empty string.</returns>
        private string SetNewDrawPathLayer()
        {
            string name = "DrawPathLayer";

            // find existing draw path layers
            IEnumerable<DrawPathLayer> v =
                from i in gridDrawPathLayers.Children.OfType<DrawPathLayer>() where i.Name == name select i;

            // see if we already have a draw path layer
            foreach (DrawPathLayer r in v)
            {
                MessageBox.Show("already exists");
                return string.Empty;
            }

            // need to set a new layer
            DrawPathLayer newLayer = new DrawPathLayer(name)
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch
            };

            gridDrawPathLayers.Children.Add(newLayer);

            newLayer.UpdateLayout();

            return name;
        }

        /// <summary>
        /// Adds a MeasurementLayer to the map. Only one instance will ever exist.
        /// </summary>
        /// <returns>The name of the MeasurementLayer if it was added, otherwise an empty string.</returns>
        private string SetNewMeasurementLayer()
        {
            string name = "MeasurementLayer";

            // find existing measurement layers
            IEnumerable<MeasurementLayer> v =
                from i in gridMeasurementLayers.Children.OfType<MeasurementLayer>() where i.Name == name select i;

            // see if we already have a measurement layer
            foreach (MeasurementLayer r in v)
            {
                MessageBox.Show("already exists");
                return string.Empty;
            }

            // need to set a new layer
            MeasurementLayer newLayer = new MeasurementLayer(name)
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch
            };

            gridMeasurementLayers.Children.Add(newLayer);

            newLayer.UpdateLayout();

            return name;
        }
        /// <summary>
        /// Adds a GridLinesLayer to the map. Only one instance will ever exist.
        /// </summary>
        /// <param name="foreground">The foreground color for the grid.</param>
        /// <param name="background">The background color for the grid.</param>
        /// <returns>The name of the GridLinesLayer if it was added, otherwise an empty string.</returns>
        private string SetNewGridLinesLayer(Color foreground, Color background)
        {
            string name = "GridLinesLayer";

            // find existing grid lines layers
            IEnumerable<GridLinesLayer> v =
                from i in gridGridLinesLayers.Children.OfType<GridLinesLayer>() where i.Name == name select i;

            // see if we already have a grid lines layer
            foreach (GridLinesLayer r in v)
            {
                MessageBox.Show("already exists");
                return string.Empty;
            }

            // need to set a new layer
            GridLinesLayer newLayer = new GridLinesLayer(name, foreground, background);
            Rect boundingBox = BoundingCoordsOfAllRasterLayers();
            // The boundary is the bounding box of all raster layers at this moment, listed corner
            // by corner around the rectangle. It is computed once and is not recomputed when
            // raster layers change later.
            newLayer.BoundaryCoordinatesReal = new List<Point>()
                    {
                        new Point(boundingBox.X, boundingBox.Y),
                        new Point(boundingBox.X, boundingBox.Y + boundingBox.Height),
                        new Point(boundingBox.X + boundingBox.Width, boundingBox.Y + boundingBox.Height),
                        new Point(boundingBox.X + boundingBox.Width, boundingBox.Y)
                    };

            newLayer.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            newLayer.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            gridGridLinesLayers.Children.Add(newLayer);

            newLayer.UpdateLayout();

            return name;
        }

        /// <summary>
        /// Adds a ABLinesLayer to the map. Only one instance will ever exist.
        /// </summary>
        /// <returns>The name of the ABLinesLayer if it was added, otherwise an empty string.</returns>
        private string SetNewABLinesLayer()
        {
            // The parameterless form always uses the default name, so a second call finds that
            // layer and returns an empty string.
            return SetNewABLinesLayer(_abLinesDefaultLayerName);
        }
        /// <summary>
        /// Adds a ABLinesLayer to the map. Only one instance will ever exist.
        /// </summary>
        /// <param name="name">The name of the layer.</param>
        /// <returns>The name of the ABLinesLayer if it was added, otherwise an empty string.</returns>
        private string SetNewABLinesLayer(string name)
        {
            // find existing AB lines layers
            IEnumerable<ABLinesLayer> v =
                from i in gridABLinesLayers.Children.OfType<ABLinesLayer>() where i.LayerName.ToUpperInvariant() == name.ToUpperInvariant() select i;

            // see if we already have an AB lines layer
            foreach (ABLinesLayer r in v)
            {
                if (r.LayerName.ToUpperInvariant() == name.ToUpperInvariant())
                {
                    MessageBox.Show("already exists");
                    return string.Empty;
                }
            }

            // need to set a new layer
            ABLinesLayer newLayer = new ABLinesLayer(name)
            {
                AOICoordinatesReal = BoundingCoordsOfAllRasterLayers(),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch
            };

            gridABLinesLayers.Children.Add(newLayer);

            newLayer.UpdateLayout();

            return name;
        }

        /// <summary>
        /// Adds a TestStripsLayer to the map. Only one instance will ever exist.
        /// </summary>
        /// <returns>The name of the TestStripsLayer if it was added, otherwise an empty string.</returns>
        private string SetNewTestStripsLayer()
        {
            string name = "TestStripsLayer";

            // find existing test strips layers
            IEnumerable<TestStripsLayer> v =
                from i in gridTestStripsLayers.Children.OfType<TestStripsLayer>() where i.Name == name select i;

            // see if we already have a test strips layer
            foreach (TestStripsLayer r in v)
            {
                MessageBox.Show("already exists");
                return string.Empty;
            }

            // need to set a new layer
            TestStripsLayer newLayer = new TestStripsLayer(name);
            Rect boundingBox = BoundingCoordsOfAllRasterLayers();
            // The boundary is a snapshot of the raster bounding box, taken at creation time, with
            // its corners in the same order as the grid lines layer uses.
            newLayer.BoundaryCoordinatesReal = new List<Point>()
                    {
                        new Point(boundingBox.X, boundingBox.Y),
                        new Point(boundingBox.X, boundingBox.Y + boundingBox.Height),
                        new Point(boundingBox.X + boundingBox.Width, boundingBox.Y + boundingBox.Height),
                        new Point(boundingBox.X + boundingBox.Width, boundingBox.Y)
                    };

            newLayer.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            newLayer.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            gridTestStripsLayers.Children.Add(newLayer);

            newLayer.UpdateLayout();

            return name;
        }

        /// <summary>
        /// Creates a new set of draggable points.
        /// </summary>
        /// <param name="name">The name to use.</param>
        /// <returns>The name of if it worked, string.Empty if it didn't.</returns>
        private string SetNewDraggablePointsLayer(string name)
        {
            // find existing points
            IEnumerable<DraggablePointsLayer> v =
                from i in gridDraggablePointsLayers.Children.OfType<DraggablePointsLayer>() where i.LayerName == name select i;

            // see if we already have a draggable points layer by that name
            foreach (DraggablePointsLayer r in v)
            {
                MessageBox.Show("already exists");
                return string.Empty;
            }

            // need to set a new layer
            DraggablePointsLayer newLayer = new DraggablePointsLayer(name);
            Rect boundingBox = BoundingCoordsOfAllRasterLayers();
            // The boundary is taken from the raster bounding box at creation time, as for the grid
            // lines and test strips layers.
            newLayer.BoundaryCoordinatesReal = new List<Point>()
                    {
                        new Point(boundingBox.X, boundingBox.Y),
                        new Point(boundingBox.X, boundingBox.Y + boundingBox.Height),
                        new Point(boundingBox.X + boundingBox.Width, boundingBox.Y + boundingBox.Height),
                        new Point(boundingBox.X + boundingBox.Width, boundingBox.Y)
                    };

            newLayer.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            newLayer.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            // The draggable-point events are raised with the layer as sender and not this control,
            // unlike the shape mouse-up event, which is re-raised with the map as sender. Handlers
            // can cast the sender to DraggablePointsLayer.
            newLayer.PointMouseDownEvent += (sender, point) =>
            {
                var shapename = ((DraggablePointsLayer) sender).NameOfDragPoint;

                if(DraggablePointMouseDownEvent != null)
                    DraggablePointMouseDownEvent(sender, point);
            };
            newLayer.PointMouseUpEvent += (sender, point) =>
            {
                var shapename = ((DraggablePointsLayer)sender).NameOfDragPoint;

                if(DraggablePointMouseUpEvent != null)
                    DraggablePointMouseUpEvent(sender, point);
            };
            newLayer.PointMouseDoubleClickEvent += (sender, point) =>
            {
                var shapename = ((DraggablePointsLayer)sender).NameOfDragPoint;

                if (_draggablePointDoubleClick != null)
                    _draggablePointDoubleClick(sender, point);
            };
            newLayer.PointDraggedEvent += (sender, point) =>
            {
                var shapename = ((DraggablePointsLayer)sender).NameOfDragPoint;

                if (_draggablePointDragged != null)
                    _draggablePointDragged(sender, point);
            };

            gridDraggablePointsLayers.Children.Add(newLayer);

            newLayer.UpdateLayout();

            return name;
        }

        #endregion

        /// <summary>
        /// Move a raster layer to a new position.
        /// </summary>
        /// <param name="name">The name of the layer to move.</param>
        /// <param name="targetIndex">The index to move the layer to.</param>
        private void MoveRasterLayerByIndex(string name, int targetIndex)
        {
            // find existing raster layers
            LayerRaster lr = GetLayerRaster(name);
            // An unknown name leaves the list unchanged.
            if (lr != null)
            {
                // The layer is removed before it is reinserted, so targetIndex counts positions in
                // the list without it. With A, B, C, moving A to 2 leaves B, C with a count of 2,
                // so A is appended, giving B, C, A.
                ListOfRasterLayers.Remove(lr);
                SetNewRasterLayer(lr, targetIndex);
            }
        }
        /// <summary>
        /// Returns a specific InteractiveVectorLayer.
        /// </summary>
        /// <param name="name">The name of the layer to get.</param>
        /// <returns>The InteractiveVectorLayer found or Null if not found.</returns>
        private InteractiveVectorLayer GetInteractiveVectorLayer(string name)
        {
            // find existing vector layer
            IEnumerable<InteractiveVectorLayer> v =
                from i in ListOfInteractiveVectorLayers where i.LayerName == name select i;

            // This returns the first layer with the name, or null when none matches.
            foreach (InteractiveVectorLayer r in v)
            {
                if (r.LayerName == name)
                    return r;
            }

            return null;
        }

        /// <summary>
        /// Returns a list of all InteractiveVectorLayers
        /// </summary>
        /// <returns>I user friendly output such as a list </returns>
        private List<InteractiveVectorLayer> GetAllInteractiveVectorLayers()
        {
            // A new list is returned, so callers can iterate it while the underlying collection
            // changes.
            var ret = new List<InteractiveVectorLayer>();

            // find existing vector layer
            var v = from i in ListOfInteractiveVectorLayers select i;

            foreach (InteractiveVectorLayer r in v)
                ret.Add(r);

            return ret;
        }

        /// <summary>
        /// Returns a specific VectorLayer.
        /// </summary>
        /// <param name="name">The name of the layer to get.</param>
        /// <returns>The VectorLayer found or Null if not found.</returns>
        private VectorLayer GetVectorLayer(string name)
        {
            // find existing vector layer
            IEnumerable<VectorLayer> v =
                from i in ListOfVectorLayers where i.LayerName == name select i;

            // This returns the first layer with the name, or null when none matches.
            foreach (VectorLayer r in v)
            {
                if (r.LayerName == name)
                    return r;
            }

            return null;
        }
    }
}
