/*
 * Collects the longitude and latitude of every point placemark under a KML feature, recursing
 * through containers. Placemarks with other geometry, and features that are neither kind, add
 * nothing.
 */
namespace KmzLib
{
  using com.aldatia.spacetime.KML;

  #region Using Directives

  using System.Collections.Generic;
  using Point = System.Windows.Point;

  #endregion

  public partial class KmlRelated
  {
    public static List<Point> GetAllPointLocations(Feature feature)
    {
      var ptList = new List<Point>();

      var placemark = feature as Placemark;
      var container = feature as Container;

      if (placemark != null)
      {
        // X is the longitude, Y the latitude
        var point = placemark.Geometry as com.aldatia.spacetime.KML.Point;
        if (point != null)
        {
          ptList.Add(new Point(point.Coordinate.Longitude, point.Coordinate.Latitude));
        }
      }
      else if (container != null)
      {
        // Walks an array copy of the child list, and each child's points are appended in order.
        foreach (Feature f in container.Features.ToArray())
        {
          ptList.AddRange(GetAllPointLocations(f));
        }
      }
      return ptList;
    }
  }

}
