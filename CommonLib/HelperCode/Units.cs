namespace CommonLib.HelperCode
{
  using System.Linq;

  /// <summary>
  /// This class deals with converting between the different units of measurement.
  /// </summary>
  public static class Units
  {
      /// <summary>
      /// Gets the abbreviation associated with the current unit of length measurement.
      /// </summary>
      /// <returns>Unit abbreviation</returns>
      public static string CurrentLengthUnitAbbreviation()
      {
          // A LengthType not listed below leaves the result as an empty string rather than
          // throwing.
          string abbreviation = string.Empty;

          switch (GlobalProperties.Instance.LengthType)
          {
              case LengthTypes.Meters:
                  abbreviation = "m";
                  break;
              case LengthTypes.Feet:
                  abbreviation = "ft";
                  break;
              case LengthTypes.Inches:
                  abbreviation = "in";
                  break;
              case LengthTypes.Millimeters:
                  abbreviation = "mm";
                  break;
          }

          return abbreviation;
      }

      /// <summary>
      /// Gets the abbreviation associated with the current unit of area measurement.
      /// </summary>
      /// <returns>Unit abbreviation</returns>
      public static string CurrentAreaUnitAbbreviation()
      {
          string abbreviation = string.Empty;

          // Only two area units are named, so every other AreaType yields an empty string.
          switch (GlobalProperties.Instance.AreaType)
          {
              case AreaTypes.Hectares:
                  abbreviation = "ha";
                  break;
              case AreaTypes.Acres:
                  abbreviation = "ac";
                  break;
          }

          return abbreviation;
      }

      /// <summary>
      /// Gets the abbreviation associated with the current unit of volume measurement.
      /// </summary>
      /// <returns>Unit abbreviation</returns>
      public static string CurrentVolumeUnitAbbreviation()
      {
          string abbreviation = string.Empty;

          switch (GlobalProperties.Instance.VolumeType)
          {
              case VolumeTypes.CubicMeters:
                  abbreviation = "cu.m";
                  break;
              case VolumeTypes.CubicFeet:
                  abbreviation = "cu.ft";
                  break;
              case VolumeTypes.CubicYards:
                  abbreviation = "cu.yd";
                  break;
              case VolumeTypes.MegaLiters:
                  abbreviation = "Ml";
                  break;
              case VolumeTypes.Liters:
                  abbreviation = "l";
                  break;
              case VolumeTypes.USGallons:
                  abbreviation = "gal";
                  break;
          }

          return abbreviation;
      }

      /// <summary>
      /// Gets the abbreviation associated with the current unit of water depth measurement.
      /// </summary>
      /// <returns>Unit abbreviation</returns>
      public static string CurrentWaterDepthUnitAbbreviation()
      {
          string abbreviation = string.Empty;

          // Reads WaterDepthType, a setting separate from LengthType, so depth and length labels
          // can differ, e.g. "mm" beside "m".
          switch (GlobalProperties.Instance.WaterDepthType)
          {
              case LengthTypes.Meters:
                  abbreviation = "m";
                  break;
              case LengthTypes.Feet:
                  abbreviation = "ft";
                  break;
              case LengthTypes.Inches:
                  abbreviation = "in";
                  break;
              case LengthTypes.Millimeters:
                  abbreviation = "mm";
                  break;
          }

          return abbreviation;
      }

      /// <summary>
      /// Gets the abbreviation associated with the current unit of irrigation volume measurement.
      /// </summary>
      /// <returns>Unit abbreviation</returns>
      public static string CurrentIrrigationVolumeUnitAbbreviation()
      {
          string abbreviation = string.Empty;

          // Driven by IrrigationVolumeType, which is independent of VolumeType. The case order
          // differs from the volume method, but the labels match.
          switch (GlobalProperties.Instance.IrrigationVolumeType)
          {
              case VolumeTypes.CubicMeters:
                  abbreviation = "cu.m";
                  break;
              case VolumeTypes.CubicYards:
                  abbreviation = "cu.yd";
                  break;
              case VolumeTypes.CubicFeet:
                  abbreviation = "cu.ft";
                  break;
              case VolumeTypes.MegaLiters:
                  abbreviation = "Ml";
                  break;
              case VolumeTypes.Liters:
                  abbreviation = "l";
                  break;
              case VolumeTypes.USGallons:
                  abbreviation = "gal";
                  break;
          }

          return abbreviation;
      }

      /// <summary>
      /// Converts meters into the units specified by the current length units setting.
      /// </summary>
      /// <param name="value">Measurement to be converted</param>
      /// <returns>Measurement converted</returns>
      public static double Meters2ChosenLengthUnits(double value)
      {
          // The setting is read on every call, so converting out and back only round-trips if
          // LengthType stays the same in between. An unlisted LengthType passes the value through
          // unchanged, as meters.
          double convertedValue = value;

          switch (GlobalProperties.Instance.LengthType)
          {
              case LengthTypes.Meters:
                  convertedValue = value;
                  break;
              case LengthTypes.Feet:
                  // Example: 2 m × 3.2808399 = 6.5616798 ft.
                  convertedValue = value * 3.2808399;
                  break;
              case LengthTypes.Inches:
                  convertedValue = value * 39.3700787;
                  break;
              case LengthTypes.Millimeters:
                  convertedValue = value * 1000;
                  break;
          }

          return convertedValue;
      }

      /// <summary>
      /// Converts the value from current units to meters.
      /// </summary>
      /// <param name="value">Measurement to be converted</param>
      /// <returns>Measurement converted</returns>
      public static double ChosenLengthUnits2Meters(double value)
      {
          double convertedValue = value;

          switch (GlobalProperties.Instance.LengthType)
          {
              case LengthTypes.Meters:
                  convertedValue = value;
                  break;
              case LengthTypes.Feet:
                  // Each divisor equals the matching multiplier in Meters2ChosenLengthUnits. Keep
                  // the pairs identical or round trips drift.
                  convertedValue = value / 3.2808399;
                  break;
              case LengthTypes.Inches:
                  convertedValue = value / 39.3700787;
                  break;
              case LengthTypes.Millimeters:
                  convertedValue = value / 1000;
                  break;
          }

          return convertedValue;
      }

      /// <summary>
      /// Converts feet to the chosen length units.
      /// </summary>
      /// <param name="value">Value to convert</param>
      /// <returns>Converted value</returns>
      public static double Feet2ChosenLengthUnits(double value)
      {
          // Goes via meters: 10 ft / 3.2808399 = 3.048 m, which becomes 3048 mm when Millimeters
          // is chosen.
          return Meters2ChosenLengthUnits(value / 3.2808399);
      }

      /// <summary>
      /// Converts from chosen units to feet.
      /// </summary>
      /// <param name="value">Value to convert</param>
      /// <returns>Converted value</returns>
      public static double ChosenLengthUnits2Feet(double value)
      {
          // Inverse of Feet2ChosenLengthUnits, also via meters: 3048 mm → 3.048 m → 10 ft.
          return ChosenLengthUnits2Meters(value) * 3.2808399;
      }

      /// <summary>
      /// Converts inches into the units specified by the current length units setting.
      /// </summary>
      /// <param name="value">Measurement to be converted</param>
      /// <returns>Measurement converted</returns>
      public static double Inches2ChosenLengthUnits(double value)
      {
          double convertedValue = value;

          // Uses the same 39.3700787 inches per meter as the meter conversions, so the inch and
          // meter paths agree. There are exactly 25.4 mm per inch.
          switch (GlobalProperties.Instance.LengthType)
          {
              case LengthTypes.Meters:
                  convertedValue = value / 39.3700787;
                  break;
              case LengthTypes.Feet:
                  convertedValue = value / 12.0;
                  break;
              case LengthTypes.Inches:
                  convertedValue = value;
                  break;
              case LengthTypes.Millimeters:
                  convertedValue = value * 25.4;
                  break;
          }

          return convertedValue;
      }

      /// <summary>
      /// Converts the value from current units to inches.
      /// </summary>
      /// <param name="value">Measurement to be converted</param>
      /// <returns>Measurement converted</returns>
      public static double ChosenLengthUnits2Inches(double value)
      {
          // Divides by the size of one inch in the chosen unit. With Feet, one inch is 1/12 ft, so
          // 2 ft / (1/12) = 24 in. An unlisted LengthType gives a divisor of 1, and the value
          // passes through unchanged.
          return value / Inches2ChosenLengthUnits(1);
      }

      /// <summary>
      /// Converts inches into the units specified by the current water depth units setting.
      /// </summary>
      /// <param name="value">Measurement to be converted</param>
      /// <returns>Measurement converted</returns>
      public static double Inches2ChosenWaterDepthUnits(double value)
      {
          double convertedValue = value;

          // Uses the same factors as Inches2ChosenLengthUnits but is keyed on WaterDepthType. Keep
          // both switches in step.
          switch (GlobalProperties.Instance.WaterDepthType)
          {
              case LengthTypes.Meters:
                  convertedValue = value / 39.3700787;
                  break;
              case LengthTypes.Feet:
                  convertedValue = value / 12.0;
                  break;
              case LengthTypes.Inches:
                  convertedValue = value;
                  break;
              case LengthTypes.Millimeters:
                  convertedValue = value * 25.4;
                  break;
          }

          return convertedValue;
      }

      /// <summary>
      /// Converts the value from current water depth units to inches.
      /// </summary>
      /// <param name="value">Measurement to be converted</param>
      /// <returns>Measurement converted</returns>
      public static double ChosenWaterDepthUnits2Inches(double value)
      {
          // Example with Millimeters: 50.8 mm / 25.4 = 2 in.
          return value / Inches2ChosenWaterDepthUnits(1);
      }

      /// <summary>
      /// Converts the value from square meters to current unit of area measurement.
      /// </summary>
      /// <param name="value">Measurement to be converted</param>
      /// <returns>Measurement converted</returns>
      public static double SquareMeters2ChosenAreaUnits(double value)
      {
          double convertedValue = value;

          // There is no square-meter case, so any AreaType besides Hectares and Acres returns the
          // input unchanged, in square meters. 1 ha = 10,000 m², and 0.000247104 ac per m² makes 1
          // ac ≈ 4046.86 m².
          switch (GlobalProperties.Instance.AreaType)
          {
              case AreaTypes.Hectares:
                  convertedValue = value * 0.0001;
                  break;
              case AreaTypes.Acres:
                  convertedValue = value * 0.000247104;
                  break;
          }

          return convertedValue;
      }

      /// <summary>
      /// Converts the value from the current type of area to square meters.
      /// </summary>
      /// <param name="value">Measurement to be converted</param>
      /// <returns>Measurement converted</returns>
      public static double ChosenAreaUnits2SquareMeters(double value)
      {
          double convertedValue = value;

          switch (GlobalProperties.Instance.AreaType)
          {
              // Divides by the same factors that SquareMeters2ChosenAreaUnits multiplies by, e.g.
              // 2 ha / 0.0001 = 20,000 m².
              case AreaTypes.Hectares:
                  convertedValue = value / 0.0001;
                  break;
              case AreaTypes.Acres:
                  convertedValue = value / 0.000247104;
                  break;
          }

          return convertedValue;
      }

      /// <summary>
      /// Converts the value from cubic meters to current unit of volume measurement.
      /// </summary>
      /// <param name="value">Measurement to be converted</param>
      /// <returns>Measurement converted</returns>
      public static double CubicMeters2ChosenVolumeUnits(double value)
      {
          double convertedValue = value;

          // 1 m³ is 0.001 megaliters and 1000 liters, so 5 m³ gives 0.005 Ml or 5000 l.
          switch (GlobalProperties.Instance.VolumeType)
          {
              case VolumeTypes.CubicMeters:
                  convertedValue = value;
                  break;
              case VolumeTypes.CubicYards:
                  convertedValue = value * 1.307950619;
                  break;
              case VolumeTypes.CubicFeet:
                  convertedValue = value * 35.3146667;
                  break;
              case VolumeTypes.MegaLiters:
                  convertedValue = value * 0.001;
                  break;
              case VolumeTypes.Liters:
                  convertedValue = value * 1000;
                  break;
              case VolumeTypes.USGallons:
                  convertedValue = value * 264.172052;
                  break;
          }

          return convertedValue;
      }

      /// <summary>
      /// Converts the value from current type of volume to cubic meters.
      /// </summary>
      /// <param name="value">Measurement to be converted</param>
      /// <returns>Measurement converted</returns>
      public static double ChosenVolumeUnits2CubicMeters(double value)
      {
          double convertedValue = value;

          // Dividing by 0.001 for MegaLiters multiplies by 1000, so 0.005 Ml becomes 5 m³.
          switch (GlobalProperties.Instance.VolumeType)
          {
              case VolumeTypes.CubicMeters:
                  convertedValue = value;
                  break;
              case VolumeTypes.CubicYards:
                  convertedValue = value / 1.307950619;
                  break;
              case VolumeTypes.CubicFeet:
                  convertedValue = value / 35.3146667;
                  break;
              case VolumeTypes.MegaLiters:
                  convertedValue = value / 0.001;
                  break;
              case VolumeTypes.Liters:
                  convertedValue = value / 1000;
                  break;
              case VolumeTypes.USGallons:
                  convertedValue = value / 264.172052;
                  break;
          }

          return convertedValue;
      }

      /// <summary>
      /// Converts the value from US gallons to the current unit of volume measurement.
      /// </summary>
      /// <param name="value">Measurement to be converted</param>
      /// <returns>Measurement converted</returns>
      public static double USGallons2ChosenVolumeUnits(double value)
      {
          double convertedValue = value;

          // Each gallon factor is the cubic-meter factor times 0.00378541178 m³ per gallon, e.g.
          // 0.00378541178 × 35.3146667 ≈ 0.13368 cu.ft. Megaliters divide by 264172.052, the
          // number of gallons in 1000 m³.
          switch (GlobalProperties.Instance.VolumeType)
          {
              case VolumeTypes.CubicMeters:
                  convertedValue = value * 0.00378541178;
                  break;
              case VolumeTypes.CubicYards:
                  convertedValue = value * 0.00495113168719;
                  break;
              case VolumeTypes.CubicFeet:
                  convertedValue = value * 0.133680556;
                  break;
              case VolumeTypes.MegaLiters:
                  convertedValue = value / 264172.052;
                  break;
              case VolumeTypes.Liters:
                  convertedValue = value * 3.78541178;
                  break;
              case VolumeTypes.USGallons:
                  convertedValue = value;
                  break;
          }

          return convertedValue;
      }

      /// <summary>
      /// Converts the value from the current type of volume to US gallons.
      /// </summary>
      /// <param name="value">Measurement to be converted</param>
      /// <returns>Measurement converted</returns>
      public static double ChosenVolumeUnits2USGallons(double value)
      {
          double convertedValue = value;

          // Each case inverts its counterpart in USGallons2ChosenVolumeUnits, with multiply and
          // divide swapped. Keep both tables matched.
          switch (GlobalProperties.Instance.VolumeType)
          {
              case VolumeTypes.CubicMeters:
                  convertedValue = value / 0.00378541178;
                  break;
              case VolumeTypes.CubicYards:
                  convertedValue = value / 0.00495113168719;
                  break;
              case VolumeTypes.CubicFeet:
                  convertedValue = value / 0.133680556;
                  break;
              case VolumeTypes.MegaLiters:
                  convertedValue = value * 264172.052;
                  break;
              case VolumeTypes.Liters:
                  convertedValue = value / 3.78541178;
                  break;
              case VolumeTypes.USGallons:
                  convertedValue = value;
                  break;
          }

          return convertedValue;
      }

      /// <summary>
      /// Converts the value from cubic meters to current unit of irrigation volume measurement.
      /// </summary>
      /// <param name="value">Measurement to be converted</param>
      /// <returns>Measurement converted</returns>
      public static double CubicMeters2ChosenIrrigationVolumeUnits(double value)
      {
          double convertedValue = value;

          // Keyed on IrrigationVolumeType, not VolumeType, so the same cubic-meter value can show
          // in different units in the two places. The constants mirror those in
          // CubicMeters2ChosenVolumeUnits.
          switch (GlobalProperties.Instance.IrrigationVolumeType)
          {
              case VolumeTypes.CubicMeters:
                  convertedValue = value;
                  break;
              case VolumeTypes.CubicYards:
                  convertedValue = value * 1.307950619;
                  break;
              case VolumeTypes.CubicFeet:
                  convertedValue = value * 35.3146667;
                  break;
              case VolumeTypes.MegaLiters:
                  convertedValue = value * 0.001;
                  break;
              case VolumeTypes.Liters:
                  convertedValue = value * 1000;
                  break;
              case VolumeTypes.USGallons:
                  convertedValue = value * 264.172052;
                  break;
          }

          return convertedValue;
      }

      /// <summary>
      /// Converts irrigation volume from current type of volume to cubic meters.
      /// </summary>
      /// <param name="value">Measurement to be converted</param>
      /// <returns>Measurement converted</returns>
      public static double ChosenIrrigationVolumeUnits2CubicMeters(double value)
      {
          double convertedValue = value;

          // Inverse of CubicMeters2ChosenIrrigationVolumeUnits. An unlisted IrrigationVolumeType
          // returns the value unchanged, as cubic meters.
          switch (GlobalProperties.Instance.IrrigationVolumeType)
          {
              case VolumeTypes.CubicMeters:
                  convertedValue = value;
                  break;
              case VolumeTypes.CubicYards:
                  convertedValue = value / 1.307950619;
                  break;
              case VolumeTypes.CubicFeet:
                  convertedValue = value / 35.3146667;
                  break;
              case VolumeTypes.MegaLiters:
                  convertedValue = value / 0.001;
                  break;
              case VolumeTypes.Liters:
                  convertedValue = value / 1000;
                  break;
              case VolumeTypes.USGallons:
                  convertedValue = value / 264.172052;
                  break;
          }

          return convertedValue;
      }
  }
}
