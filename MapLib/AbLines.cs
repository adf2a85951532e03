/*
 * Builds evenly spaced lines parallel to a base line and clips them to a rectangle. The rectangle
 * becomes four corners, and each line is handled in slope-intercept form measured at the
 * rectangle's left edge. The intercept steps across the range the corners span, and the two-point
 * pieces returned by PolygonMath are collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Shapes2DHelper;

namespace MapLib
{
	public static class AbLines
	{
		public static List<List<Point>> GetAbLinesFromAbLinesDefinition(KeyValuePair<Point[], double>	aBParameters,
																		Rect													boundingBox)
		{
			List<Point> boundaryCoords = GetBoundaryCoordsFromBoundingBox(boundingBox);

			// points 0 and 1 of the key define the base line, the value is the spacing between lines
			double baseLineSlope = (aBParameters.Key[1].Y - aBParameters.Key[0].Y) / (aBParameters.Key[1].X - aBParameters.Key[0].X);
			double offlineLineIntercept = aBParameters.Key[0].Y - baseLineSlope * aBParameters.Key[0].X;

			// Converts the perpendicular spacing into a vertical intercept step; spacing 1 with
			// slope 1 gives sqrt(2), about 1.414.
			double offlineLineDistance = Math.Sqrt(aBParameters.Value * aBParameters.Value * (baseLineSlope * baseLineSlope + 1));

			double offlineLineMin = Double.MinValue;
			double offlineLineMax = Double.MaxValue;
			// Finds each corner's intercept at x = boundingBox.X; offlineLineMin ends up holding
			// the largest and offlineLineMax the smallest.
			foreach (var boundaryCoord in boundaryCoords)
			{
				double testY = boundaryCoord.Y - baseLineSlope * (boundaryCoord.X - boundingBox.X);
				offlineLineMin = Math.Max(testY, offlineLineMin);
				offlineLineMax = Math.Min(testY, offlineLineMax);
			}

			double baseLineIntercept = baseLineSlope * boundingBox.X + offlineLineIntercept;
			// Moves from the base intercept toward each extreme in whole, rounded steps. Example:
			// a 10 by 10 box at the origin, a base through (0,0) and (1,1), spacing 1: corner
			// intercepts run from -10 to 10, so lines step from about -9.90 to 9.90.
			double firstOfflineLine = baseLineIntercept - Math.Round((baseLineIntercept - offlineLineMax) / offlineLineDistance) * offlineLineDistance;
			double lastOfflineLine = baseLineIntercept + Math.Round((offlineLineMin - baseLineIntercept) / offlineLineDistance) * offlineLineDistance;

			List<List<Point>> lineList = new List<List<Point>>();
			for (double offlineLineIntercepts = firstOfflineLine; offlineLineIntercepts <= lastOfflineLine; offlineLineIntercepts += offlineLineDistance)
			{
				// the 100 just extends the line out far enough to make sure it goes through the polygon
				double testY = offlineLineIntercepts + 100 * baseLineSlope;
				double testX = boundingBox.X + 100;
				var intersectionPoints = PolygonMath.PointsWhereLineIntersectsPolygon(new Point(boundingBox.X, offlineLineIntercepts),
																					  new Point(testX, testY),
																					  boundaryCoords);
				// Only results of exactly two points are kept.
				if (intersectionPoints.Count == 2)
				{
					lineList.Add(intersectionPoints);
				}
			}

			return lineList;
		}


		/// <summary>
		/// Corners are listed in perimeter order, so consecutive points form the rectangle's edges.
		/// </summary>
		private static List<Point> GetBoundaryCoordsFromBoundingBox(Rect boundingBox)
		{
			return new List<Point>()
					{
						new Point(boundingBox.X, boundingBox.Y),
						new Point(boundingBox.X, boundingBox.Y + boundingBox.Height),
						new Point(boundingBox.X + boundingBox.Width, boundingBox.Y + boundingBox.Height),
						new Point(boundingBox.X + boundingBox.Width, boundingBox.Y)
					};
		}
	}
}
