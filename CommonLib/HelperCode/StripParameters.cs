namespace CommonLib.HelperCode
{
  using System.Collections;
  using CommonLib.HelperCode;

  /// <summary>
  /// This class is affiliated with the TopoCalculator.CalculateStrip: it reports back to it a
  /// collection of points within the bit array...
  /// </summary>
  public class StripParameters
  {
      /// <summary>
      /// Gets or sets the binary array containing the points we want to calculate...
      /// </summary>
      public BitArray SelectionBitArray
      {
          // Only carries data: no member is validated or cross-checked. Callers must keep
          // SectionLength within the bit array's column count themselves.
          get;
          set;
      }

      /// <summary>
      /// Gets or sets the slope direction for which we want to produce a topo strip for...
      /// </summary>
      public double SlopeDirection
      {
          get;
          set;
      }

      /// <summary>
      /// Gets or sets the width of the plane we are calculating...
      /// </summary>
      public double PlaneStripWidth
      {
          get;
          set;
      }

      /// <summary>
      /// Sets the best fit method: linear, quadratic or cubic...
      /// </summary>
      public DirectionalBestFitMethods DirectionalBestFitMethod
      {
          // When never set, this holds the enum member whose underlying value is 0.
          get;
          set;
      }

      /// <summary>
      /// Gets or sets the minimum slope: will be used with the TargetCutFillRatio to switch the 
      /// DirectionalBestFitMethod...
      /// </summary>
      public double SlopeMinimum
      {
          // Nothing here keeps SlopeMinimum at or below SlopeMaximum.
          get;
          set;
      }

      /// <summary>
      /// Gets or sets the maximum slope: not currently used...
      /// </summary>
      public double SlopeMaximum
      {
          get;
          set;
      }

      /// <summary>
      /// Gets or sets the length of the section of data we want to produce: it must be smaller than
      /// or equal to the number of columns in the bit array.
      /// </summary>
      public double SectionLength
      {
          get;
          set;
      }

      /// <summary>
      /// Gets or sets a value indicating whether the calculations are being performed for a minimum/maximum slope.
      /// </summary>
      /// <remarks>
      /// This causes the slopes within the array to be set to zero so they are not used and only the cut is of interest.
      /// </remarks>
      public bool CalculateOnlyCutsForMinMaxSlope
      {
          get;
          set;
      }

      /// <summary>
      /// Gets or sets the cut to fill ratio to control the switching of directional plane methods 
      /// within the numerical range of the slope minimum to maximum...
      /// </summary>
      public double CutFillRatio
      {
          // CutFillRatio and TargetCutFillRatio are independent values, and setting one leaves the
          // other unchanged.
          get;
          set;
      }

      /// <summary>
      /// Gets or sets the the target cut/fill ratio.
      /// </summary>
      public double TargetCutFillRatio
      {
          get;
          set;
      }
  }
}
