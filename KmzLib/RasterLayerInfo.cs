namespace KmzLib
{
  #region Using Directives

  using Point = System.Windows.Point;

  #endregion

  /// <summary>
  /// A raster layer as a pin in the exported KML: its grower, farm, field and season, where it is (lon/lat) and how big.
  /// Area is in pixels; times PixelWidth and PixelHeight it gives square metres.
  /// </summary>
  public class RasterLayerInfo
  {
    public string Grower { get; set; }
    public string Farm { get; set; }
    public string Field { get; set; }
    public string LayerName { get; set; }
    public string Season { get; set; }
    public string Filename { get; set; }
    /// <summary>
    /// X holds the longitude and Y the latitude.
    /// </summary>
    public Point Location { get; set; }
    /// <summary>
    /// For example, an Area of 400 with PixelWidth and PixelHeight of 2 gives 1600 square metres.
    /// </summary>
    public double Area { get; set; }
    public double PixelWidth { get; set; }
    public double PixelHeight { get; set; }
  }
}
