/*
 * Reads polygon boundaries from a KML or KMZ file and returns them as point arrays, with X holding
 * longitude and Y holding latitude, optionally projected to UTM. Every public reader loads the
 * file through KmlIo.GetKmlFromFile and flattens its features with KmlIo.ExtractPlacemarks. Each
 * polygon's linear rings are then turned into point arrays, and the UTM variants pass those arrays
 * through ConvertArrayLlToUtm. Boundaries come back in placemark order, each outer ring followed
 * by its inner rings when those are requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommonLib;
using SharpKml.Dom;
using Point = System.Windows.Point;


namespace SharpKmlHelpers
{
    public static class Boundaries
    {
        /// <summary>
        /// Only the first placemark whose geometry is a Polygon counts, and polygons inside a
        /// MultipleGeometry are skipped here. Returns null when the file can't be read or holds no
        /// such polygon.
        /// </summary>
        public static Point[] GetFirstOuterBoundaryInLl(string filename)
        {
            var kml = KmlIo.GetKmlFromFile(filename);

            Point[] array = new Point[0];

            if (kml != null)
            {
                var placemarks = KmlIo.ExtractPlacemarks(kml.Feature);

                foreach (var placemark in placemarks)
                {
                    if (placemark.Geometry != null)
                    {
                        var geometry = placemark.Geometry as Polygon;

                        if (geometry != null)
                        {
                            // linear ring coordinates
                            var coords = geometry.OuterBoundary.LinearRing.Coordinates;

                            // initialize polygon array
                            array = new Point[coords.Count];

                            // poplulate the array
                            var i = 0;
                            foreach (var coord in coords)
                            {
                                // X carries longitude and Y carries latitude, the same layout
                                // GetPointsFromLinearRing produces, so both readers return
                                // matching points.
                                array[i] = new Point(coord.Longitude, coord.Latitude);
                                i++;
                            }

                            return array;
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Unlike the single-boundary reader, this one also looks inside MultipleGeometry, and it
        /// returns an empty list rather than null when nothing is found.
        /// </summary>
        public static List<Point[]> GetAllBoundariesInLl(string filename, bool includeInnerBoundaries = true)
        {
            var kml = KmlIo.GetKmlFromFile(filename);

            List<Point[]> boundaries = new List<Point[]>();

            if (kml != null)
            {
                var placemarks = KmlIo.ExtractPlacemarks(kml.Feature);

                foreach (var placemark in placemarks)
                {
                    if (placemark.Geometry != null)
                    {
                        // The switch compares the exact runtime type name, so a geometry whose
                        // runtime type is a class derived from Polygon or MultipleGeometry matches
                        // neither case and is skipped without notice.
                        switch (placemark.Geometry.GetType().ToString())
                        {
                            case ("SharpKml.Dom.Polygon"):
                            {
                                var polygon = placemark.Geometry as Polygon;

                                if (polygon != null)
                                {
                                    boundaries.AddRange(GetBoundaryFromPolygon(polygon, includeInnerBoundaries));
                                }
                                break;
                            }
                            case ("SharpKml.Dom.MultipleGeometry"):
                            {
                                var mGeometry = (MultipleGeometry) placemark.Geometry;

                                // Members of the collection that aren't polygons, such as points
                                // or lines, are ignored.
                                foreach (var geometry in mGeometry.Geometry)
                                {
                                    var polygon = geometry as Polygon;

                                    if (polygon != null)
                                    {
                                        boundaries.AddRange(GetBoundaryFromPolygon(polygon, includeInnerBoundaries));
                                    }
                                }

                                break;
                            }
                        }
                    }
                }
            }

            return boundaries;
        }


        private static List<Point[]> GetBoundaryFromPolygon(Polygon polygon, bool includeInnerBoundaries = true)
        {
            List<Point[]> boundaries = new List<Point[]>();

            if (polygon != null)
            {
                // The outer ring is added first, so a caller can tell it apart from the holes that
                // follow by position alone.
                boundaries.Add(GetPointsFromLinearRing(polygon.OuterBoundary.LinearRing));

                // inner boundaries - will be null if not present
                if (includeInnerBoundaries && polygon.InnerBoundary != null)
                {
                    foreach (var innerBoundary in polygon.InnerBoundary)
                    {
                        if (innerBoundary.LinearRing != null)
                        {
                            boundaries.Add(GetPointsFromLinearRing(innerBoundary.LinearRing));
                        }
                    }
                }
            }

            return boundaries;
        }


        private static Point[] GetPointsFromLinearRing(LinearRing linearRing)
        {
            var coords = linearRing.Coordinates;

            var array = new Point[coords.Count];

            var i = 0;
            foreach (var coord in coords)
            {
                array[i] = new Point(coord.Longitude, coord.Latitude);
                i++;
            }

            return array;
        }


        /// <summary>
        /// A null from the lat/long reader passes through ConvertArrayLlToUtm unchanged, so this
        /// also returns null for a file without a polygon.
        /// </summary>
        public static Point[] GetFirstOuterBoundaryInUtm(string filename, int utmZone = -1)
        {
            var array = GetFirstOuterBoundaryInLl(filename);
            return ConvertArrayLlToUtm(array, utmZone);
        }

        public static List<Point[]> GetAllOuterBoundariesInUtm(string filename, int utmZone = -1)
        {
            // get all of the outer boundaries without the inner boundaries
            var all = GetAllBoundariesInLl(filename, false);

            var list = new List<Point[]>(all.Count);

            foreach (var a in all)
            {
                // utmZone is passed by value, so with the default of -1 each boundary picks its
                // own zone from its first point. Two polygons on either side of a zone line can
                // therefore come back in different zones.
                var b = ConvertArrayLlToUtm(a, utmZone);
                list.Add(b);
            }

            return list;
        }


        public static List<Point[]> GetAllInnerAndOuterBoundariesInUtm(string filename, int utmZone = -1)
        {
            // get all of the boundaries in a list
            var all = GetAllBoundariesInLl(filename, true);
            var list = new List<Point[]>(all.Count);

            foreach (var a in all)
            {
                var b = ConvertArrayLlToUtm(a, utmZone);
                list.Add(b);
            }

            return list;
        }


        /// <summary>
        /// Overwrites the given array in place and returns the same instance, so the caller's
        /// lat/long values are gone after the call.
        /// </summary>
        private static Point[] ConvertArrayLlToUtm(Point[] array, int utmZone = -1)
        {
            if (array != null && array.Length > 0)
            {
                for (var i = 0; i < array.Length; i++)
                {
                    // initialize utmZone if first time through the loop
                    if (i == 0 && utmZone == -1)
                    {
                        utmZone = CommonLib.HelperCode.CoordsConvert.GetUtmZone(new Point(array[i].X, array[i].Y));
                    }

                    array[i] = CommonLib.HelperCode.CoordsConvert.ConvertLlToUtm(new Point(array[i].X, array[i].Y), utmZone);
                }
            }

            return array;
        }
    }
}
