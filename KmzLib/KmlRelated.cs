/*
 * Builds KML text from a list of raster layers, nesting folders by grower, then farm, then field,
 * with one placemark per layer. It also reads a KML file or document and returns point locations.
 * The file and document overloads of GetAllPointLocations both pass the work down to the overload
 * that takes the document's root feature.
 */
namespace KmzLib
{
  using com.aldatia.spacetime.KML;

  #region Using Directives

  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text;
  using System.Windows;
  using CommonLib.HelperCode;
  using MapLib;
  using Point = System.Windows.Point;

  #endregion

  public partial class KmlRelated
  {
    /// <summary>
    /// Returns the whole hierarchy as one KML string under a single root folder; an empty list
    /// yields just that root folder.
    /// </summary>
    public static string GetKML(List<RasterLayerInfo> listOfLayers)
    {
      var kmlRoot = new Folder("Exported Points");

      // GroupBy followed by taking each key gives the distinct grower names, sorted so folders
      // appear in alphabetical order.
      List<string> growerList = listOfLayers.GroupBy(rli => rli.Grower).OrderBy(g => g.Key).Select(g => g.Key).ToList();
      foreach (var str in growerList)
      {
        Console.WriteLine(str);
      }
      foreach (string grower in growerList)
      {
        var growerFolder = new Folder(grower);
        kmlRoot.Features.Add(growerFolder);

        // This is the same list, not a filtered copy; the Where clause on the next line does the
        // filtering, and farm names are distinct only within this grower.
        var listOfLayersForGrower = listOfLayers;
        List<string> farmList = listOfLayersForGrower.Where(rli => rli.Grower == grower).GroupBy(rli => rli.Farm).OrderBy(g => g.Key).Select(g => g.Key).ToList();
        foreach (string farm in farmList)
        {
          var farmFolder = new Folder(farm);
          growerFolder.Features.Add(farmFolder);

          var listOfLayersForFarm = listOfLayers;
          List<string> fieldList = listOfLayersForFarm.Where(rli => rli.Grower == grower && rli.Farm == farm).GroupBy(rli => rli.Field).OrderBy(g => g.Key).Select(g => g.Key).ToList();
          foreach (string field in fieldList)
          {
            var fieldFolder = new Folder(field);
            farmFolder.Features.Add(fieldFolder);

            var listOfLayersForField = listOfLayers;
            // A layer lands in a field folder only when grower, farm and field all match exactly.
            List<RasterLayerInfo> tmpList = listOfLayersForField.Where(rli => rli.Grower == grower && rli.Farm == farm && rli.Field == field).ToList();
            foreach (RasterLayerInfo rli in tmpList)
            {
              var placemark = new Placemark();
              Point ptSatPos = rli.Location;
              placemark.Geometry = new com.aldatia.spacetime.KML.Point(new Coordinate(ptSatPos.X, ptSatPos.Y));

              var sb = new StringBuilder();
              sb.AppendLine("<b>Layer:</b> " + rli.LayerName + "</b><br/>");
              sb.AppendLine("<b>" + rli.Grower + "</b> / <b>" + rli.Farm + "</b> / <b>" + rli.Field + "</b><br/>");
              // The area in square meters is Area times PixelWidth times PixelHeight before unit
              // conversion, e.g. 100 × 2 × 2 = 400 square meters.
              sb.AppendLine("<b>Area:</b> " + Units.SquareMeters2ChosenAreaUnits(rli.Area * rli.PixelWidth * rli.PixelHeight).ToString() + " (" + Units.CurrentAreaUnitAbbreviation() + ")<br/>");
              sb.AppendLine("<b>Season:</b> " + rli.Season + "<br/>");
              sb.AppendLine("<br/>");
              sb.AppendLine(rli.Filename + "<br/>");

              // add the pin to the KML object, and add the KML object to the overall Placemark object
              placemark.Description = sb.ToString();
              fieldFolder.Features.Add(placemark);
            }
          }
        }
      }
      // Wrapping the root folder in a document is what allows the tree to be serialized to text.
      var doc = new KMLDocument(kmlRoot);
      return doc.WriteToString();
    }

    public static List<Point> GetAllPointLocations(string filename)
    {
      var ptList = new List<Point>();
      // A missing file returns an empty list instead of throwing.
      if (File.Exists(filename))
      {
        var doc = KMLDocument.ReadFromFile(filename);

        ptList = GetAllPointLocations(doc);
      }
      return ptList;
    }

    public static List<Point> GetAllPointLocations(KMLDocument kDoc)
    {
      var ptList = new List<Point>();
      ptList = GetAllPointLocations(kDoc.Feature);
      return ptList;
    }
  }

}
