/*
 * Builds a flat list of layer previews from a KML document returned by PctvRead.ReadPctvDocument
 * by walking five nested folder levels (grower, farm, field, season, layer). Each layer folder
 * that has child features becomes one PctvLayerPreviewInfo. Its VectorType comes from
 * GetPlacemarkType, and it keeps the names of its enclosing folders. Any exception during the walk
 * is shown in a message box instead of being thrown, and the caller still receives the layers
 * gathered before the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MapLib;
using SharpKml.Dom;
using SharpKml.Engine;
using System.IO;
using System.Windows;

namespace TalveTor.HelperCode
{
   public class PctvLayerList
   {
      /// <summary>
      /// Returns an empty or partial list on failure, so callers cannot tell a failed read from a
      /// file with few layers.
      /// </summary>
      public static List<ILayerPreviewInfo> GetAllLayers(string filename)
      {
         List<ILayerPreviewInfo> allLayers = new List<ILayerPreviewInfo>();

         try
         {
            KmlFile kml = PctvRead.ReadPctvDocument(filename);
            Kml kmlRoot = kml.Root as Kml;
            // The walk expects a Kml root holding a Document whose features are folders at every
            // level. Any other shape makes an "as" cast yield null, and the following member
            // access throws into the catch below.
            Document doc = kmlRoot.Feature as Document;

            foreach (Feature feature in doc.Features)
            {
               Folder growerF = feature as Folder;
               foreach (Feature growerF_Feature in growerF.Features)
               {
                  Folder farmF = growerF_Feature as Folder;
                  foreach (Feature farmF_Feature in farmF.Features)
                  {
                     Folder fieldF = farmF_Feature as Folder;
                     foreach (Feature fieldF_Feature in fieldF.Features)
                     {
                        Folder seasonF = fieldF_Feature as Folder;
                        foreach (Feature seasonF_Feature in seasonF.Features)
                        {
                           Folder layerF = seasonF_Feature as Folder;
                           // Layer folders without features are skipped, so they never appear in
                           // the result.
                           if (layerF.Features.Count() > 0)
                           {
                              string vectorType = GetPlacemarkType(layerF.Features);
                              // An absent description becomes an empty string. That makes
                              // LayerDisplayName fall back to LayerName when it is read.
                              string layerDescription = (layerF.Description != null)
                                 ? layerF.Description.Text
                                 : string.Empty;

                              // LayerIndex -1 and IsSelected false are the starting values for
                              // every layer read from a file.
                              var layerPreview = new PctvLayerPreviewInfo
                              {
                                 GrowerName = growerF.Name,
                                 FarmName = farmF.Name,
                                 FieldName = fieldF.Name,
                                 SeasonName = seasonF.Name,
                                 LayerName = layerF.Name,
                                 LayerDisplayName = layerDescription,
                                 VectorType = vectorType,
                                 LayerIndex = -1,
                                 Filename = filename,
                                 IsSelected = false
                              };

                              allLayers.Add(layerPreview);
                           }
                        }
                     }  // Fields
                  } // Farms
               } //Growers
            }
         }
         catch (Exception e)
         {
            // The message includes the file name and the exception text. Execution then continues
            // to the return with whatever was collected.
            MessageBox.Show("There was a problem reading the layers in the file: " + filename +
               Environment.NewLine + Environment.NewLine + "That error was - " + Environment.NewLine +
               Environment.NewLine + e.Message);
         }

         return allLayers;
      }

      /// <summary>
      /// Returns "Boundary", "Point", "Path", "Mixed", or an empty string when no placemark has a
      /// polygon, point or line geometry. The first recognised geometry fixes the type. A later
      /// different one returns "Mixed" at once, so for Polygon then Point the result is "Mixed"
      /// without looking further.
      /// </summary>
      public static string GetPlacemarkType(IEnumerable<Feature> featureCollection)
      {
         string placemarkType = string.Empty;
         foreach (var pm in featureCollection)
         {
            if (pm is Placemark)
            {
               var placemark = pm as Placemark;

               // Features that are not placemarks, and placemarks without geometry, leave the
               // result unchanged.
               if (placemark.Geometry == null)
                  continue;

               // Matches on the full runtime type name. Geometry types not listed here fall
               // through the switch and do not affect the result.
               switch (placemark.Geometry.GetType().ToString())
               {
                  case "SharpKml.Dom.Polygon":
                     if (placemarkType.Length > 0 && placemarkType != "Boundary")
                        return "Mixed";

                     if (placemarkType.Length <= 0)
                        placemarkType = "Boundary";

                     break;

                  case "SharpKml.Dom.Point":
                     if (placemarkType.Length > 0 && placemarkType != "Point")
                        return "Mixed";

                     if (placemarkType.Length <= 0)
                        placemarkType = "Point";

                     break;

                  case "SharpKml.Dom.LineString":
                     if (placemarkType.Length > 0 && placemarkType != "Path")
                        return "Mixed";

                     if (placemarkType.Length <= 0)
                        placemarkType = "Path";

                     break;
               }
            }
         }

         return placemarkType;

      }
   }

   class PctvGetAllAtributeNamesFromFile
   {
   }
}
