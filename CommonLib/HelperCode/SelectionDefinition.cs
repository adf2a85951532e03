namespace CommonLib.HelperCode
{
  using System;
  using System.Collections.Generic;
  using System.Windows;

  /// <summary>
  /// This class contains the metadata for filtering data.
  /// </summary>
  [Serializable]
  public class SelectionDefinition
  {
      /// <summary>
      /// Gets or sets grower associated with selection
      /// </summary>
      public string Grower
      {
          // Every member is a plain auto-property with no validation. The strings and
          // SelectionBoundaries stay null until assigned.
          get;
          set;
      }
      /// <summary>
      /// Gets or sets farm associated with selection
      /// </summary>
      public string Farm
      {
          get;
          set;
      }
      /// <summary>
      /// Gets or sets field associated with selection
      /// </summary>
      public string Field
      {
          get;
          set;
      }

   /// <summary>
      /// Gets or sets utm zone
      /// </summary>
      public int UtmZone
      {
          // Defaults to 0 when never set, and nothing here checks the zone range.
          get;
          set;
      }
      /// <summary>
      /// Gets or sets North or South
      /// </summary>
      public string UtmNS
      {
          get;
          set;
      }

      /// <summary>
      /// Gets or sets pixel size of DEM
      /// </summary>
      public double PixelSize
      {
          get;
          set;
      }

      /// <summary>
      /// Gets or sets stair step flag
      /// </summary>
      public bool IsStairStep
      {
          get;
          set;
      }

      /// <summary>
      /// Gets or sets polygon selection boundaries
      /// </summary>
      public List<List<Point>> SelectionBoundaries
      {
          // The outer list holds one entry per polygon, and each inner list holds that polygon's
          // vertices.
          get;
          set;
      }
  }
}
