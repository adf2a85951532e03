/*
 * Packs a raster as a KMZ archive: the data is regridded from UTM to latitude and longitude,
 * rendered to a PNG, and paired with a GroundOverlay KML that stretches the image over the grid's
 * bounds. Two entry points exist, one for a RasterStore and one for an already coloured bitmap.
 * Both follow the same order: build the PNG stream and its bounds, rewind the stream, build the
 * KML, then zip both entries together.
 */
namespace KmzLib
{
  using System;

  using MapLib;

  using System.Globalization;
  using System.IO;
  using System.Text;
  using System.Net.Cache;
  using System.Windows;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;
  using Ionic.Zip;

  public static class KmzRelated
  {
    public static void SaveRasterStoreAsKmz(string filename, string layerName, RasterStore rasterStore)
    {
      double north, south, west, east;

      MemoryStream png1Stream = GetKmzPNGFromRasterStore(rasterStore, out north, out south, out west, out east);
      // The encoder leaves the stream at its end, so it is rewound so the zip entry reads the PNG
      // from its start.
      png1Stream.Position = 0;
      // The href passed here must equal the zip entry name used just below, or the overlay will
      // not find its image.
      string kml1str = CreateKmlForLayer(layerName, "layer.png", north, south, west, east);

      using (ZipFile zip = new ZipFile())
      {
        zip.AddEntry("layer.png", png1Stream);
        zip.AddEntry("layer.kml", kml1str);
        zip.Save(filename);
      }
    }

    /// <summary>
    /// Same flow as the RasterStore version, but pixels of nullColor are treated as empty and the
    /// envelope with the UTM zone places the image.
    /// </summary>
    public static void SaveImageAsKmz(string filename, string layerName, BitmapSource bitmapSource, System.Windows.Media.Color nullColor, Rect envelope, string utmZone)
    {
      double north, south, west, east;

      MemoryStream png1Stream = GetKmzPNGFromBitmapSource(bitmapSource, nullColor, envelope, utmZone, out north, out south, out west, out east);
      png1Stream.Position = 0;
      string kml1str = CreateKmlForLayer(layerName, "layer.png", north, south, west, east);

      using (ZipFile zip = new ZipFile())
      {
        zip.AddEntry("layer.png", png1Stream);
        zip.AddEntry("layer.kml", kml1str);
        zip.Save(filename);
      }
    }

    /// <summary>
    /// The first parameter becomes the overlay's name and the second its image href; the four
    /// bounds fill the LatLonBox.
    /// </summary>
    public static string CreateKmlForLayer(string imageName, string filename, double north, double south, double west, double east)
    {
      var sb = new StringBuilder();
      sb.AppendLine(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
      sb.AppendLine(@"<kml xmlns=""http://www.opengis.net/kml/2.2"" xmlns:gx=""http://www.google.com/kml/ext/2.2"" xmlns:kml=""http://www.opengis.net/kml/2.2"" xmlns:atom=""http://www.w3.org/2005/Atom"">");
      sb.AppendLine("<GroundOverlay>");
      sb.AppendLine("	<name>" + imageName + "</name>");
      sb.AppendLine("	<visibility>1</visibility>");
      sb.AppendLine(@"	<description><![CDATA[Powered by Acme. http://www.acme.example]]></description>");
      sb.AppendLine("	<drawOrder>1</drawOrder>");
      sb.AppendLine("	<Icon>");
      sb.AppendLine("		<href>" + filename + "</href>");
      sb.AppendLine("		<refreshMode>onInterval</refreshMode>");
      sb.AppendLine("		<refreshInterval>86400</refreshInterval>");
      sb.AppendLine("		<viewBoundScale>0.75</viewBoundScale>");
      sb.AppendLine("	</Icon>");
      sb.AppendLine("	<LatLonBox>");
      // Invariant culture keeps a period as the decimal separator in every locale, so 45.5 never
      // becomes "45,5" and the KML stays parseable.
      sb.AppendLine("		<north>" + north.ToString(CultureInfo.InvariantCulture) + "</north>");
      sb.AppendLine("		<south>" + south.ToString(CultureInfo.InvariantCulture) + "</south>");
      sb.AppendLine("		<east>" + east.ToString(CultureInfo.InvariantCulture) + "</east>");
      sb.AppendLine("		<west>" + west.ToString(CultureInfo.InvariantCulture) + "</west>");
      sb.AppendLine("	</LatLonBox>");
      sb.AppendLine("</GroundOverlay>");
      sb.AppendLine("</kml>");

      return sb.ToString();
    }
    
    /// <summary>
    /// The output bounds are the min and max latitude and longitude of the regridded data.
    /// </summary>
    public static MemoryStream GetKmzPNGFromRasterStore(RasterStore rasterStore, out double north, out double south, out double west, out double east)
    {
      var latLonGrid = new UtmGrid2LlGridNew();
      latLonGrid.CreateGrid(rasterStore, true);
      north = latLonGrid.MaxLat;
      south = latLonGrid.MinLat;
      west = latLonGrid.MinLon;
      east = latLonGrid.MaxLon;

      WriteableBitmap bitmap;
      // Thematic colour tables are used when the discrete tables are valid; otherwise the
      // continuous colour table is used.
      if (ColorTablesLib.DiscreteColorTablesAreValid(rasterStore) )
        bitmap = BitmapHelpers.CreateBitmapUsingThematicColorsConvertedToContinuousColors(latLonGrid.LlGrid, rasterStore.NullValue, rasterStore.ZStatistics, rasterStore.ColorTableList, rasterStore.RasterDataType);
      else
        bitmap = BitmapHelpers.CreateBitmapUsingContinuousColors(latLonGrid.LlGrid, rasterStore.NullValue, rasterStore.ZStatistics, rasterStore.ContinuousColorTable, rasterStore.RasterDataType);

      var ms1 = new MemoryStream();
      KmzRelated.PngEncoder(bitmap).Save(ms1);

      return ms1;
    }

    public static MemoryStream GetKmzPNGFromBitmapSource(BitmapSource bitmapSource, System.Windows.Media.Color nullColor, Rect envelope, string utmZone, out double north, out double south, out double west, out double east)
    {
      // Packing B, G, R, A into an int matches how a Bgra32 pixel reads through BitConverter on a
      // little-endian machine, so the null colour compares equal to pixel values. For example,
      // opaque black gives bytes {0,0,0,255}, which becomes -16777216.
      double nullValue = Convert.ToDouble(BitConverter.ToInt32(new byte[] { nullColor.B, nullColor.G, nullColor.R, nullColor.A }, 0));
      // The ground size of one pixel, e.g. an envelope 1000 units wide over 500 pixels gives 2.
      double cellSize = envelope.Width / bitmapSource.PixelWidth;
      // Formats below 32 bits are converted so that each pixel occupies the 4 bytes that ToInt32
      // reads below.
      if (bitmapSource.Format.BitsPerPixel < 32)
        bitmapSource = new FormatConvertedBitmap(bitmapSource, PixelFormats.Bgra32, null, 0);
      int bytesPerPixel = bitmapSource.Format.BitsPerPixel / 8;
      // The stride is exactly width times bytes per pixel, with no row padding.
      int stride = bitmapSource.PixelWidth * bytesPerPixel;
      byte[] pixels = new byte[stride * bitmapSource.PixelHeight];

      // Copies the pixel to a buffer at position 0.
      bitmapSource.CopyPixels(pixels, stride, 0);

      // The grid is indexed as [column, row].
      var srcGrid = new Double[bitmapSource.PixelWidth, bitmapSource.PixelHeight];

      for (int row = 0; row < bitmapSource.PixelHeight; row++)
      {
        int yPartialOffset = row * stride;
        for (int col = 0; col < bitmapSource.PixelWidth; col++)
        {
          // Each pixel's 4 bytes become one integer value, so colours are carried through the
          // regridding as numbers.
          srcGrid[col, row] = BitConverter.ToInt32(pixels, yPartialOffset + col * bytesPerPixel);
        }
      }

      UtmGrid2LlGridNew latLonGrid = new UtmGrid2LlGridNew();
      latLonGrid.CreateGrid(srcGrid, nullValue, cellSize, envelope, utmZone, true);
      north = latLonGrid.MaxLat;
      south = latLonGrid.MinLat;
      west = latLonGrid.MinLon;
      east = latLonGrid.MaxLon;
      // Only the null value is passed when colouring, so no colour table or statistics from a
      // RasterStore apply here.
      WriteableBitmap bitmap = BitmapHelpers.CreateBitmapUsingContinuousColors(latLonGrid.LlGrid, nullValue);

      var ms1 = new MemoryStream();
      KmzRelated.PngEncoder(bitmap).Save(ms1);

      return ms1;
    }

    /// <summary>
    /// The pixels are copied into a new bitmap labelled Pbgra32 using the source stride, so the
    /// source must be 32 bits per pixel for the buffer to match. The returned encoder holds one
    /// frame and is saved by the caller.
    /// </summary>
    public static PngBitmapEncoder PngEncoder(BitmapSource wb)
    {
      int byteParPixel = wb.Format.BitsPerPixel / 8;
      int stride = byteParPixel * (wb.PixelWidth);
      byte[] px = new byte[stride * wb.PixelHeight];
      wb.CopyPixels(px, stride, 0);
      var pngEncoder = new PngBitmapEncoder();
      var tmpWb = BitmapSource.Create(wb.PixelWidth, wb.PixelHeight, wb.DpiX, wb.DpiY, PixelFormats.Pbgra32, wb.Palette, px, stride);
      pngEncoder.Frames.Add(BitmapFrame.Create(tmpWb));
      return pngEncoder;
    }
  }
}
