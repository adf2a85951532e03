namespace CommonLib.HelperCode
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;

  /// <summary>
  /// This class handles area and distance unit conversions.
  /// </summary>
  public class UnitConversions
  {
      /// <summary>
      /// The lists run in parallel. areaFactor[i] is the number of square meters in one
      /// areaType[i], so 20000 m² / 10000 gives 2 ha. Replacing one list needs the other replaced
      /// in the same order and length.
      /// </summary>
      private List<string> areaType;      // list of area types
      private List<double> areaFactor;    // list of factors to convert from square meters to types
      private List<string> distType;      // list of distances types
      private List<double> distFactor;    // list of factors to convert from meters to types
      /// <summary>
      /// -1 means not chosen yet. The getters then pick a default by name.
      /// </summary>
      private int currentAreaIndex = -1;  // index into list of area types
      private int currentDistIndex = -1;  // index into list of distance types

      /// <summary>
      /// List of area types
      /// </summary>
      public List<string> AreaType
      {
          get
          {
              // The defaults are built on first read. After a setter runs, that list is used as
              // given.
              if (areaType == null)
              {
                  this.areaType = new List<string> {
                            "Square meter (m2)", 
                            "Acre (ac)", 
                            "Are (a)", 
                            "Hectare (ha)", 
                            "Rood (rd)", 
                            "Square kilometer (km2)", 
                            "Square foot (ft2)", 
                            "Square mile (mi2)", 
                            "Square yard (yd2)" };
              }

              return this.areaType;
          }

          set
          {
              this.areaType = value;
          }
      }

      /// <summary>
      /// List of area conversion factors
      /// </summary>
      public List<double> AreaFactor
      {
          get
          {
              if (areaFactor == null)
              {
                  // The order must match AreaType entry for entry.
                  this.areaFactor = new List<double> {
                            1,                          // 1 conversion is to square meters (base calculations are in square meters)
                            4046.856,                   // 1 acre = 4046.856 square meters
                            100,                        // 1 are = 100 square meters
                            10000,                      // 1 hectare = 10000 square meters
                            1011.71413184285,           // 1 rood = 1011.71413184285 square meters
                            1000000,                    // 1 (SI) square kilometer = 1,000,000 square meters
                            0.09290304,                 // 1 square foot = 0.09290304 square meters exact
                            2589988,                    // 1 square mile = 2589988 square meters
                            0.8361274 };	            // 1 square yard = 0.8361274 square meters
              }

              return this.areaFactor;
          }

          set
          {
              this.areaFactor = value;
          }
      }

      /// <summary>
      /// List of distance types
      /// </summary>
      public List<string> DistType
      {
          get
          {
              if (distType == null)
              {
                  this.distType = new List<string> {
                            "Meter (m)", 
                            "Foot (ft)", 
                            "Kilometer (km)", 
                            "Mile (mi)", 
                            "Nautical Mile (nm)", 
                            "Yard (yd)", 
                            "Rod (rd)" };
              }

              return this.distType;
          }

          set
          {
              this.distType = value;
          }
      }

      /// <summary>
      /// List of distance conversion factors
      /// </summary>
      public List<double> DistFactor
      {
          get
          {
              if (distFactor == null)
              {
                  // The order must match DistType. A value in meters divided by the factor gives
                  // units: 1609.344 m / 1609.344 gives 1 mi.
                  this.distFactor = new List<double> {
                            1,  // 1 conversion is to meters (base calculations are in meters)
                            0.3048,     // 1 foot = 0.3048 m
                            1000,       // 1 kilometer = 1000 meters
                            1609.344,   // 1 mile = 1609.344 meters
                            1852,       // 1 nautical mile = 1852 meters
                            0.9144,     // 1 yard = 0.9144 meters
                            5.0292 };   // 1 rod = 5.0292 meters; note: many rods just truncate (drop the decimal) this value
              }

              return this.distFactor;
          }

          set
          {
              this.distFactor = value;
          }
      }

      /// <summary>
      /// Index to AreaType
      /// </summary>
      public int CurrentAreaIndex
      {
          get
          {
              if (this.currentAreaIndex == -1)
              {
                  // If the list has no "Hectare (ha)", IndexOf gives -1 and every read repeats the
                  // lookup and returns -1. Setting -1 restores the default choice.
                  this.currentAreaIndex = this.AreaType.IndexOf("Hectare (ha)");
              }

              return this.currentAreaIndex;
          }

          set
          {
              this.currentAreaIndex = value;
          }
      }

      /// <summary>
      /// Index to DistType
      /// </summary>
      public int CurrentDistIndex
      {
          get
          {
              if (this.currentDistIndex == -1)
              {
                  // Same rule as CurrentAreaIndex, keyed on the exact text "Meter (m)".
                  this.currentDistIndex = this.DistType.IndexOf("Meter (m)");
              }

              return this.currentDistIndex;
          }

          set
          {
              this.currentDistIndex = value;
          }
      }

      /// <summary>
      /// Returns the distance between two points.
      /// </summary>
      /// <param name="point1">first 2D point</param>
      /// <param name="point2">second 2D point</param>
      /// <returns>distance value</returns>
      public static double Distance(Point point1, Point point2)
      {
          // This is the plane Euclidean distance in the points' own units.
          return Math.Sqrt(UnitConversions.DistanceSquared(point1, point2));
      }

      /// <summary>
      /// Accumulates all the distances between a cluster of 2D points.
      /// </summary>
      /// <param name="pointList">Cluster of 2D points</param>
      /// <returns>distance value</returns>
      public static double Distance(IList<Point> pointList)
      {
          double distance = 0;
          // The result is the polyline length, and fewer than two points give 0. For example,
          // (0,0), (3,4), (3,10) gives 5 + 6 = 11.
          for (int i = 0; i < pointList.Count - 1; i++)
          {
              distance += Distance(pointList[i], pointList[i + 1]);
          }

          return distance;
      }

      /// <summary>
      /// Returns the distance squared of two points.
      /// </summary>
      /// <param name="point1">specified point 1</param>
      /// <param name="point2">specified point 2</param>
      /// <returns>distance squared value</returns>
      public static double DistanceSquared(Point point1, Point point2)
      {
          return (point1.X - point2.X) * (point1.X - point2.X) + (point1.Y - point2.Y) * (point1.Y - point2.Y);
      }

      /// <summary>
      /// Given a cluster of points, this function returns the index of the
      /// line segment that contains a certain distance.
      /// </summary>
      /// <param name="points">List of points to search</param>
      /// <param name="distance">part-way along line</param>
      /// <returns>index for the line segment</returns>
      public static int GetLineSegmentIndexFromDistance(IList<Point> points, double distance)
      {
          int ind = 0;
          double tmpDist = 0;

          // Segment i runs from points[i] to points[i + 1]. The end of each segment is inclusive.
          // With lengths 5 and 6, distance 5 gives 0 and distance 7 gives 1. A distance beyond the
          // end gives Count - 1, and fewer than two points give 0.
          for (int j = 0; j < points.Count - 1; j++)
          {
              tmpDist += Distance(points[j], points[j + 1]);

              if (tmpDist >= distance)
              {
                  return ind;
              }
              else
              {
                  ind++;
              }
          }

          return ind;
      }

      /// <summary>
      /// Given a cluster of points, this function returns the distance along the
      /// lines for the index given.
      /// </summary>
      /// <param name="points">List of points to search</param>
      /// <param name="segmentIndex">Segment index</param>
      /// <returns>distance along the line</returns>
      public static double DistanceToLineSegment(IList<Point> points, int segmentIndex)
      {
          // The result is the length of the segments before segmentIndex. With lengths 5 and 6,
          // index 1 gives 5 and index 2 gives 11. An index past the end gives the whole length.
          if (segmentIndex == 0)
          {
              return 0;
          }

          int ind = 0;
          double tmpDist = 0;

          for (int j = 0; j < points.Count - 1; j++)
          {
              tmpDist += Distance(points[j], points[j + 1]);
              ind++;
              if (segmentIndex == ind)
              {
                  break;
              }
          }

          return tmpDist;
      }

      /// <summary>
      /// Given a cluster of points, this function returns the coordinate value of the point a
      /// certain distance along the cluster of points.
      /// </summary>
      /// <param name="line">list of points</param>
      /// <param name="distance">part-way along line</param>
      /// <returns>coordinate value of that point</returns>
      /// <remarks>
      /// Taken from: http://www.codeproject.com/KB/GDI-plus/CXPGeo_GeodeticForMFCDoc2.aspx
      /// </remarks>
      public static Point GetPointAtDistanceAlongLine(IList<Point> line, double distance)
      {
          // check for some usual conditions
          if (line == null || line.Count == 0)
          {
              // A null or empty line gives the origin and does not throw.
              return new Point(0, 0);
          }

          // Distances at or below zero clamp to the first point.
          if (line.Count == 1 || distance <= 0)
          {
              return line[0];
          }

          Point pointStart;
          Point pointEnd;
          double x, y, deltaX, deltaY, seglen;
          double cumDist = 0;

          //Loop through each segment and update our cumulative distance along the route.
          for (int j = 0; j < line.Count - 1; j++)
          {
              pointStart = line[j];
              pointEnd = line[j + 1];

              deltaX = pointEnd.X - pointStart.X;
              deltaY = pointEnd.Y - pointStart.Y;
              seglen = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
              // Both ends are inclusive, so a distance exactly at a vertex resolves on the earlier
              // segment. For example, (0,0), (3,4), (3,10) at distance 8 lies on the second
              // segment at (8 - 5) / 6 = 0.5, which gives (3,7).
              double newCumDist = cumDist + seglen;

              //If our target distance is between the current cumulative distance and the next point's cumulative, we have found the anchor segment
              if (distance >= cumDist && distance <= newCumDist)
              {
                  //Handle the (admittedly rare) condition of a zero length segment.
                  if (seglen == 0)
                  {
                      return pointStart;
                  }

                  double percentAlong = ((distance - cumDist) / seglen);
                  x = pointStart.X + deltaX * percentAlong;
                  y = pointStart.Y + deltaY * percentAlong;
                  return new Point(x, y);
              }

              //Update our cumulative distance before moving on to the next point.
              cumDist += seglen;
          }

          // if exceded the length return last point
          return line[line.Count - 1];
      }

      /// <summary>
      /// Given two points, return a proportional amount along the segment.
      /// </summary>
      /// <param name="point1">Start</param>
      /// <param name="point2">End</param>
      /// <param name="proportion">Amount to change between the two</param>
      /// <returns>New coordinate point value</returns>
      public static Point GetPointPartWayBetweenPoints(Point point1, Point point2, double proportion)
      {
          // proportion is not clamped. 0 gives point1, 1 gives point2, and values outside 0–1
          // extrapolate along the line.
          return new Point(point1.X + (proportion * (point2.X - point1.X)), point1.Y + (proportion * (point2.Y - point1.Y)));
      }

      /// <summary>
      /// Computes a bearing between two points given north at 0 degrees.
      /// </summary>
      /// <param name="start">starting position</param>
      /// <param name="end">ending position</param>
      /// <returns>bearing</returns>
      public static double Points2Bearing(Point start, Point end)
      {
          double bearing;

          // North is +Y and bearings run clockwise in [0, 360). (0,0) to (1,1) gives 90 - 45 = 45,
          // and (0,0) to (-1,1) gives 270 - (-45) = 315. Identical points give 0.
          if (end.X > start.X)
          {
              double rise = (end.Y - start.Y) / (end.X - start.X);
              bearing = 90 - Rad2Deg(Math.Atan(rise));
          }
          else if (end.X < start.X)
          {
              double rise = (end.Y - start.Y) / (end.X - start.X);
              bearing = 270 - Rad2Deg(Math.Atan(rise));
          }
          else if (end.Y > start.Y)
          {
              bearing = 0;
          }
          else if (end.Y < start.Y)
          {
              bearing = 180;
          }
          else
          {
              bearing = 0;
          }

          return bearing;
      }

      /// <summary>
      /// Computes the angle halfway between two angles.
      /// </summary>
      /// <param name="startAngle">start angle</param>
      /// <param name="stopAngle">end angle</param>
      /// <returns>bisecting angle; like 270 and 10 would be 320.</returns>
      public double AngleBisection(double startAngle, double stopAngle)
      {
          // get them between 0 and 360
          while (startAngle > 360)
          {
              startAngle -= 360;
          }

          while (stopAngle > 360)
          {
              stopAngle -= 360;
          }

          // Only values above 360 are reduced. Negative angles pass through unchanged.
          double startAngleCalc;

          // The bisector goes clockwise from start to stop. 270 and 10 give 270 + (10 + 360 - 270)
          // / 2 = 320, but 10 and 270 give 140.
          if (startAngle > stopAngle)
          {
              startAngleCalc = startAngle + ((stopAngle + 360 - startAngle) / 2);
          }
          else
          {
              startAngleCalc = startAngle + ((stopAngle - startAngle) / 2);
          }

          return startAngleCalc > 360 ? startAngleCalc - 360 : startAngleCalc;
      }

      /// <summary>
      /// Computes the difference between two angles keeping them in the proper range.
      /// </summary>
      /// <param name="firstAngle">Starting angle</param>
      /// <param name="secondAngle">Ending angle</param>
      /// <returns>difference in angle</returns>
      public static double DifferenceBetweenAngles(double firstAngle, double secondAngle)
      {
          // The result is the signed shortest turn in [-180, 180]. 350 to 10 gives -340 + 360 =
          // 20, and 10 to 350 gives -20.
          double difference = secondAngle - firstAngle;
          while (difference < -180)
          {
              difference += 360;
          }

          while (difference > 180)
          {
              difference -= 360;
          }

          return difference;
      }

      /// <summary>
      /// Take an angle and normalize it into 0 - 360 range.
      /// </summary>
      /// <param name="angle">Angle to normalize</param>
      /// <returns>Normalized angle value</returns>
      public static double NormalizeAngle0To360(double angle)
      {
          // The range is inclusive, so 360 stays 360 and 0 stays 0. For example, -30 gives 330 and
          // 725 gives 5. Each pass moves 360, so huge inputs loop many times.
          while (angle < 0 || angle > 360)
          {
              if (angle < 0)
              {
                  angle += 360;
              }

              if (angle > 360)
              {
                  angle -= 360;
              }
          }

          return angle;
      }

      /// <summary>
      /// Computes difference between two angles keeping them in the proper range in the clockwise direction.
      /// </summary>
      /// <param name="firstAngle">Starting angle</param>
      /// <param name="secondAngle">Ending angle</param>
      /// <returns>difference in angle</returns>
      /// <example>
      /// 350 to 10 = 20
      /// </example>
      /// <remarks>
      /// Taken from: http://stackoverflow.com/questions/6270785/how-to-find-angle-of-rotation-between-two-vectors-clockwise-sensitive
      /// </remarks>
      public static double DifferenceBetweenAnglesInClockwiseDirection(double firstAngle, double secondAngle)
      {
          firstAngle = NormalizeAngle0To360(firstAngle);
          secondAngle = NormalizeAngle0To360(secondAngle);

          // 350 to 10 gives 360 - 350 + 10 = 20, and 10 to 350 gives 340.
          if (firstAngle > secondAngle)
          {
              return 360 - firstAngle + secondAngle;
          }
          else
          {
              return secondAngle - firstAngle;
          }
      }

      /// <summary>
      /// Determines if an angle is between two others.
      /// </summary>
      /// <param name="startAngle">first angle</param>
      /// <param name="stopAngle">second angle</param>
      /// <param name="angle">angle to test for being within the range of the other two</param>
      /// <returns>true if the angle is in between the two others else falses</returns>
      /// <remarks>
      /// Valid angles from 180 to 40 - 220 270 30
      /// Valid angles from 40 to 180 - 50 100 200
      /// </remarks>
      public bool AngleIsWithin(double startAngle, double stopAngle, double angle)
      {
          bool inBetween = false;

          // The endpoints count as inside. The angles are compared as given, with no
          // normalization.
          if (startAngle == angle || stopAngle == angle)
          {
              return true;
          }

          // When start > stop, the range wraps through 0: 180 to 40 accepts 220, 270 and 30. When
          // start equals stop, the wrap branch runs and every angle in 0–360 passes.
          if (startAngle < stopAngle)
          {
              if (angle >= startAngle && angle <= stopAngle)
              {
                  inBetween = true;
              }
          }
          else
          {
              if (angle <= stopAngle && angle >= 0)
              {
                  inBetween = true;
              }
              else if (angle <= 360 && angle >= startAngle)
              {
                  inBetween = true;
              }
          }

          return inBetween;
      }

      /// <summary>
      /// Keeps starting angle and angle to add within the correct range.
      /// </summary>
      /// <param name="startAngle">Starting angle</param>
      /// <param name="angleToAdd">Angle to add may be negative</param>
      /// <returns></returns>
      public static double AngleAdd(double startAngle, double angleToAdd)
      {
          // The result lies in [0, 360), so 360 becomes 0, unlike NormalizeAngle0To360. For
          // example, 350 + 20 gives 10 and 10 - 30 gives 340.
          double angleToReturn = startAngle + angleToAdd;
          while (angleToReturn >= 360)
          {
              angleToReturn -= 360;
          }

          while (angleToReturn < 0)
          {
              angleToReturn += 360;
          }

          return angleToReturn;
      }

      /// <summary>
      /// This function returns the cartesian slope of the line based on the
      /// bearing provided.
      /// </summary>
      /// <param name="bearing">line angle from beginning point</param>
      /// <returns>cartesian slope value</returns>
      public static double BearingToCartesianSlope(double bearing)
      {
          // The slope is dy/dx with north as +Y. 45 gives 1, 90 gives 0 and 135 gives -1. Opposite
          // bearings such as 45 and 225 share a slope. Bearings outside 0–360 fall through every
          // branch and stay 0.
          double slope = 0;

          if (bearing > 0 && bearing <= 90)
          {
              slope = Math.Tan(Deg2Rad(90 - bearing));
          }
          else if (bearing > 90 && bearing < 180)
          {
              slope = -1 * Math.Tan(Deg2Rad(bearing - 90));
          }
          else if (bearing > 180 && bearing <= 270)
          {
              slope = Math.Tan(Deg2Rad(270 - bearing));
          }
          else if (bearing > 270 && bearing < 360)
          {
              slope = -1 * Math.Tan(Deg2Rad(bearing - 270));
          }
          else if (bearing == 0 || bearing == 360)
          {
              slope = double.PositiveInfinity;
          }
          else if (bearing == 180)
          {
              slope = double.NegativeInfinity;
          }

          return slope;
      }

      /// <summary>
      /// Returns the cardinal mark (N, NbE, NNE, etc.) to associate with a bearing.
      /// </summary>
      /// <param name="bearing">Direction in which to head</param>
      /// <returns>Cardinal mark</returns>
      public static string GetCardinalMark(double bearing)
      {
          // There are 32 points of 11.25° each. North is split across 0 and 360, and the bounds
          // are rounded to two decimals. The ends are inclusive, so a boundary such as 5.62 lies
          // in two entries, and FirstOrDefault takes whichever one enumerates first.
          Dictionary<Tuple<double, double>, string> cardinalMarks = new Dictionary<Tuple<double, double>, string>();

          cardinalMarks.Add(new Tuple<double, double>(0, 5.62), "North");    // = 5.62
          cardinalMarks.Add(new Tuple<double, double>(5.62, 16.87), "North by east");   // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(16.87, 28.12), "North-northeast"); // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(28.12, 39.37), "Northeast by north");  // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(39.37, 50.62), "Northeast");   // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(50.62, 61.87), "Northeast by east");   // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(61.87, 73.12), "East-northeast");  // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(73.12, 84.37), "East by north");   // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(84.37, 95.62), "East");   // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(95.62, 106.87), "East by south"); // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(106.87, 118.12), "East-southeast");  // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(118.12, 129.37), "Southeast by east");   // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(129.37, 140.62), "Southeast");    // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(140.62, 151.87), "Southeast by south");   // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(151.87, 163.12), "South-southeast");   // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(163.12, 174.37), "South by east");   // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(174.37, 185.62), "South"); // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(185.62, 196.87), "South by west"); // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(196.87, 208.12), "South-southwest");  // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(208.12, 219.37), "Southwest by south");   // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(219.37, 230.62), "Southwest");    // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(230.62, 241.87), "Southwest by west");   // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(241.87, 253.12), "West-southwest"); // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(253.12, 264.37), "West by south"); // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(264.37, 275.62), "West"); // 11.25
          cardinalMarks.Add(new Tuple<double, double>(275.62, 286.87), "West by north"); // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(286.87, 298.12), "West-northwest"); // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(298.12, 309.37), "Northwest by west");  // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(309.37, 320.62), "Northwest");    // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(320.62, 331.87), "Northwest by north");  // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(331.87, 343.12), "North-northwest");  // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(343.12, 354.37), "North by west");   // = 11.25
          cardinalMarks.Add(new Tuple<double, double>(354.37, 360), "North");    // = 5.63

          // The bearing is reduced to [0, 360) so the table covers it. For example, -10 gives 350,
          // which is "North by west", and 370 gives 10, which is "North by east".
          while (bearing < 0)
          {
              bearing += 360;
          }

          while (bearing >= 360)
          {
              bearing -= 360;
          }

          var kvp = cardinalMarks.Where(
              pair => bearing >= pair.Key.Item1 && bearing <= pair.Key.Item2).FirstOrDefault();

          // When nothing matches, kvp is the default pair with a null Key. NaN is one such case.
          if (kvp.Key == null)
          {
              return string.Empty;
          }

          return kvp.Value;
      }

      /// <summary>
      /// This function takes in a list of Points/coordinates and returns a list of
      /// Points/coordinates that represents the rotation of those coordinates around
      /// the specified point by the specified angle.
      /// </summary>
      /// <param name="listOfPoints">The list of Point/coordinates to rotate</param>
      /// <param name="rotationPoint">The Point/coordinate that the listofPoints are to rotate around</param>
      /// <param name="rotationAngle">The angle that the listofPoints are to be rotated (clockwise is +, counterclockwise is -)</param>
      /// <param name="rotateInClockwiseDirection">Rotate in the clockwise direction instead of the counterclockwise one</param>
      /// <returns>New point(s)</returns>
      public static List<Point> RotatePointsAroundPoint(List<Point> listOfPoints, Point rotationPoint, double rotationAngle, bool rotateInClockwiseDirection = false)
      {
          // A zero angle returns the same list instance, not a copy.
          if (rotationAngle == 0)
          {
              return listOfPoints;
          }

          List<Point> rotatedPoints = new List<Point>(listOfPoints.Count);
          // The flag negates the angle. About the origin by 90, (1,0) goes to (0,1) without the
          // flag and to (0,-1) with it.
          double theta = rotateInClockwiseDirection ? -1 * Deg2Rad(rotationAngle) : Deg2Rad(rotationAngle);
          // Cos and sin are computed once and reused for every point.
          double cosTheta = Math.Cos(theta);
          double sinTheta = Math.Sin(theta);

          foreach (Point lcv in listOfPoints)
          {
              Vector tempPoint = new Vector(lcv.X - rotationPoint.X, lcv.Y - rotationPoint.Y);
              Vector rotatedPoint = new Vector((tempPoint.X * cosTheta) - (tempPoint.Y * sinTheta), (tempPoint.X * sinTheta) + (tempPoint.Y * cosTheta));
              rotatedPoints.Add(new Point(rotationPoint.X + rotatedPoint.X, rotationPoint.Y + rotatedPoint.Y));
          }

          return rotatedPoints;
      }

      /// <summary>
      /// This function takes in a point and returns a list point that represents the
      /// rotation of the point around the specified point by the specified angle.
      /// </summary>
      /// <param name="point">The Point/coordinate to rotate</param>
      /// <param name="rotationPoint">The Point/coordinate that the listofPoints are to rotate around</param>
      /// <param name="rotationAngle">The angle that the listofPoints are to be rotated (clockwise is +, counterclockwise is -)</param>
      /// <param name="rotateInClockwiseDirection">Rotate in the clockwise direction instead of the counterclockwise one</param>
      /// <returns>New point(s)</returns>
      public static Point RotatePointAroundPoint(Point point, Point rotationPoint, double rotationAngle, bool rotateInClockwiseDirection = false)
      {
          // This uses the same rotation as the list version, for a single point.
          if (rotationAngle == 0)
          {
              return point;
          }

          double theta = rotateInClockwiseDirection ? -1 * Deg2Rad(rotationAngle) : Deg2Rad(rotationAngle);

          Vector tempPoint = new Vector(point.X - rotationPoint.X, point.Y - rotationPoint.Y);
          Vector rotatedPoint = new Vector((tempPoint.X * Math.Cos(theta)) - (tempPoint.Y * Math.Sin(theta)), (tempPoint.X * Math.Sin(theta)) + (tempPoint.Y * Math.Cos(theta)));
          return new Point(rotationPoint.X + rotatedPoint.X, rotationPoint.Y + rotatedPoint.Y);
      }

      /// <summary>
      /// This function "rotates" a point around the origin back to "x" axis.
      /// </summary>
      /// <param name="angle">Angle to rotate back to the "x" axis</param>
      /// <param name="pointToRotate">Coordinate to be rotated</param>
      /// <returns>New coordinate point value</returns>
      public static Point RotatePointAroundOrigin(double angle, Point pointToRotate)
      {
          // http://www.gamedev.net/community/forums/topic.asp?topic_id=212574
          double a = Deg2Rad(angle);
          // This turns the opposite way to RotatePointAroundPoint without the flag. By 90, (0,1)
          // goes to (1,0).
          return new Point((pointToRotate.X * Math.Cos(a)) + (pointToRotate.Y * Math.Sin(a)), -1 * pointToRotate.X * Math.Sin(a) + (pointToRotate.Y * Math.Cos(a)));
      }

      /// <summary>
      /// Returns true if the list of points are collinear.
      /// </summary>
      /// <param name="points">List of points to check</param>
      /// <returns>true if the list is collinear or false</returns>
      public static bool PointsAreCollinear(List<Int32Point> points)
      {
          // Each point's slope from points[0] must equal the slope to points[1], with vertical
          // lines as +∞. Two or fewer points count as collinear. Integer differences are exact and
          // division is correctly rounded, so equal ratios such as 1/3 and 2/6 give equal slopes.
          if (points.Count > 2)
          {
              double i = points[0].X == points[1].X ? double.PositiveInfinity : (double)(points[0].Y - points[1].Y) / (double)(points[0].X - points[1].X);
              for (int j = points.Count - 1; j >= 2; j--)
              {
                  double k = points[0].X == points[j].X ? double.PositiveInfinity : (double)(points[0].Y - points[j].Y) / (double)(points[0].X - points[j].X);
                  if (k != i)
                  {
                      return false;
                  }
              }
          }

          return true;
      }

      /// <summary>
      /// Returns true if the list of points are collinear.
      /// </summary>
      /// <param name="points">List of points to check</param>
      /// <returns>true if the list is collinear or false</returns>
      /// <remarks>
      /// http://stackoverflow.com/questions/1803739/fastest-way-for-this-test-if-three-pixels-are-on-a-line
      /// </remarks>
      public static bool PointsAreCollinear(List<Point> points)
      {
          if (points.Count > 2)
          {
              // Slopes are compared with exact equality and no tolerance, so any rounding in the
              // coordinates changes the result.
              double i = points[0].X == points[1].X ? double.PositiveInfinity : (points[0].Y - points[1].Y) / (points[0].X - points[1].X);
              for (int j = points.Count - 1; j >= 2; j--)
              {
                  double k = points[0].X == points[j].X ? double.PositiveInfinity : (points[0].Y - points[j].Y) / (points[0].X - points[j].X);
                  if (k != i)
                  {
                      return false;
                  }
              }
          }

          return true;
      }

      /// <summary>
      /// Projects a line to find the resulting intersection point.
      /// </summary>
      /// <param name="startPoint">Start coordinate</param>
      /// <param name="angle">Bearing to travel (north 0 degrees) using distance units</param>
      /// <param name="distance">Distance to travel using distance units</param>
      /// <returns>New coordinate point value</returns>
      public static Point GetEndPoint(Point startPoint, double angle, double distance)
      {
          // The bearing is clockwise from north: sin drives X and cos drives Y. (0,0) at 90 for 10
          // gives about (10, 6e-16), because cos(90°) is not exactly 0 in floating point.
          return new Point
          {
              X = startPoint.X + (distance * Math.Sin(Deg2Rad(angle))),
              Y = startPoint.Y + (distance * Math.Cos(Deg2Rad(angle)))
          };
      }

      /// <summary>
      /// Convert radians to degrees.
      /// </summary>
      /// <param name="radians">angle value in radians</param>
      /// <returns>angle value in degrees</returns>
      public static double Rad2Deg(double radians)
      {
          return radians * (180 / Math.PI);
      }

      /// <summary>
      /// Convert degrees to radians.
      /// </summary>
      /// <param name="degrees">angle value in degrees</param>
      /// <returns>angle value in radians</returns>
      public static double Deg2Rad(double degrees)
      {
          return degrees * (Math.PI / 180.0);
      }

      /// <summary>
      /// Perform the dot product to return the distance along the line at which the projection is made.
      /// </summary>
      /// <param name="lineSegmentStart">Start of the line segment</param>
      /// <param name="lineSegmentEnd">End of the line segment</param>
      /// <param name="point">Point from which to project</param>
      /// <returns>Distance</returns>
      public static double DotProduct(Point lineSegmentStart, Point lineSegmentEnd, Point point)
      {
          // The result is the projection parameter, not a length: 0 at the start, 1 at the end,
          // and outside 0–1 beyond the segment. For example, segment (0,0)-(10,0) with point (5,3)
          // gives 50 / 100 = 0.5.
          return (((point.X - lineSegmentStart.X) * (lineSegmentEnd.X - lineSegmentStart.X)) + ((point.Y - lineSegmentStart.Y) * (lineSegmentEnd.Y - lineSegmentStart.Y))) / Math.Pow(Distance(lineSegmentStart, lineSegmentEnd), 2);
      }

      /// <summary>
      /// Returns decimal degrees given degrees and minutes.
      /// </summary>
      /// <param name="currentCoordinateValue">Coordinate value</param>
      /// <param name="sDirection">Coordinate direction</param>
      /// <returns>Coordinate value</returns>
      public static double DM2DD(double currentCoordinateValue, string sDirection)
      {
          // The input packs degrees and minutes as DDDMM.mmm. The sign comes only from the
          // direction, because Abs drops the input's own sign. A zero input returns 0 before the
          // direction is checked.
          if (currentCoordinateValue != 0)
          {
              double transLatLongDir = 0;
              // The direction must be exactly "N", "S", "E" or "W" in upper case. Anything else
              // logs and returns 0.
              switch (sDirection)
              {
                  case "N":
                      transLatLongDir = 1;
                      break;
                  case "W":
                      transLatLongDir = -1;
                      break;
                  case "S":
                      transLatLongDir = -1;
                      break;
                  case "E":
                      transLatLongDir = 1;
                      break;
                  default:
                      System.Console.WriteLine(" Whoaaa. Something majorly screwed with the current coordinates direction. It is " + sDirection + " and it should be either N, E, S, or W");
                      return 0;
              }

              // For example, 4530.5 gives 45 and then (4530.5 - 4500) / 60 = 0.508333, so the
              // result is 45.508333.
              double intMinuteLatLongValue = Math.Floor(Math.Abs(currentCoordinateValue) / 100);
              double decMinuteLatLongValue = (Math.Abs(currentCoordinateValue) - (intMinuteLatLongValue * 100)) / 60;

              return transLatLongDir * (intMinuteLatLongValue + decMinuteLatLongValue);
          }

          return 0;
      }

      /// <summary>
      /// Returns decimal degree given degrees, minutes and seconds.
      /// </summary>
      /// <param name="input">3 degree values</param>
      /// <returns>Decimal degrees</returns>
      public static double DMS2DD(string input)
      {
          // The last character sets the sign: S or W in any case negates. At least three numeric
          // parts are needed. For example, 45°30'36"S gives 45 + 0.5 + 0.01 = -45.51.
          double secs = 0;
          double mins = 0;
          double ddec = 0;
          double deg = 0;

          // check for negative value
          string value = input.Substring(input.Length - 1, 1);
          string negstr = string.Empty;

          if (value.ToUpper() == "S" || value.ToUpper() == "W")
          {
              negstr = "-";
          }

          // The letters d, m and s are split out as separators. A trailing N, E or W becomes an
          // extra part, which is ignored.
          string[] latlongdeg = input.Split(new char[] { ' ', '\'', '"', '°', 'd', 'm', 's' }, StringSplitOptions.RemoveEmptyEntries);

          secs = Convert.ToDouble(latlongdeg[2]);
          mins = Convert.ToDouble(latlongdeg[1]);
          deg = Convert.ToDouble(latlongdeg[0]);
          mins /= 60;
          secs /= 3600;
          ddec = deg + mins + secs;

          // check for negative value
          if (!string.IsNullOrEmpty(negstr))
          {
              ddec = ddec * -1;
          }

          return ddec;
      }

      /// <summary>
      /// Returns degree and minutes given decimal degrees.
      /// </summary>
      /// <param name="currentCoordinateValue">Decimal degree</param>
      /// <returns>Degree minutes</returns>
      public static double DD2DM(double currentCoordinateValue)
      {
          // This inverts the DM2DD packing and drops the sign: 45.508333 gives 4500 + 30.5 =
          // 4530.5.
          currentCoordinateValue = Math.Abs(currentCoordinateValue);
          double hold = Math.Floor(currentCoordinateValue);
          double remainder = 60 * (currentCoordinateValue - hold);
          return (hold * 100) + remainder;
      }

      /// <summary>
      /// Returns the proper EPSG SRID (spatial reference identifier of format 326zz, 327zz) from utm Easting and Northings.
      /// </summary>
      /// <param name="zone">UTM zone</param>
      /// <param name="hemisphere">Northern or Southern</param>
      /// <returns>SRID</returns>
      public static int GetWGS84UtmSRID(int zone, string hemisphere)
      {
          // For example, zone 33 with "N" gives 32633. Only "N" or "S" are accepted, and anything
          // else throws. The zone is not range-checked.
          int srid = -1;

          if (hemisphere.CompareTo("N") == 0)
          {
              srid = 32600 + zone;
          }
          else if (hemisphere.CompareTo("S") == 0)
          {
              srid = 32700 + zone;
          }
          else
          {
              throw new Exception("The hemisphere: '" + hemisphere + "' is not recognized.");
          }

          return srid;
      }

      /// <summary>
      /// Accepts an EPSG SRID of the following format: 326zz or 327zz, where zz is the UTM Zone number.
      /// </summary>
      /// <param name="srid">Spatial identifier</param>
      /// <returns>UTM zone</returns>
      public static int GetUtmZoneFromSRID(int srid)
      {
          // The zone is the last two digits: 32633 gives 33 and 32760 gives 60.
          if (srid > 32600 && srid <= 32760)
          {
              return srid - 100 * (int)Math.Floor(srid / (double)100);
          }

          return -1;
      }

      /// <summary>
      /// Accepts an EPSG SRID of the following format: 326zz or 327zz, where zz is the UTM Zone number.
      /// </summary>
      /// <param name="srid">Spatial identifier</param>
      /// <returns>N or S</returns>
      public static string GetUtmNSFromSRID(int srid)
      {
          if (srid > 32600 && srid <= 32760)
          {
              // Outside the range, a message string is returned in place of "N" or "S".
              return srid >= 32700 ? "S" : "N";
          }
          else
          {
              return "The srid: '" + srid + "' is not valid.";
          }
      }
  }
}
