using System;
using System.Collections.Generic;
using System.Windows;
using SharpKml.Base;
using SharpKml.Dom;
using Point = System.Windows.Point;
using Vector = SharpKml.Base.Vector;

namespace SharpKmlHelpers
{
    /// <summary>
    /// Builds SharpKml placemarks from Points whose X is longitude and Y is latitude.
    /// </summary>
    public class CreateKml
    {
        public static Placemark CreatePointPlacemark(Point location, string name,
            string styleUrl, List<Tuple<string, string>> extendedData)
        {
            Placemark placemark = new Placemark();
            placemark.Name = name;
            // A relative "#id" URL refers to a style defined in the same KML document.
            placemark.StyleUrl = new Uri("#" + styleUrl, UriKind.Relative);

            SharpKml.Dom.Point point = new SharpKml.Dom.Point();
            // SharpKml's Vector takes latitude first, so Y goes before X.
            point.Coordinate = new Vector(location.Y, location.X);

            // delegate the point
            placemark.Geometry = point;

            // With null extended data the placemark gets no ExtendedData element at all.
            if (extendedData != null)
            {
                // this is a dom object class
                ExtendedData extData = new ExtendedData();

                // iterate through tuple, create data name/value pairs
                foreach (var tuple in extendedData)
                {
                    Data data = new Data();
                    data.Name = tuple.Item1;
                    data.Value = tuple.Item2;

                    // add the data to extended data
                    extData.AddData(data);
                }

                // delegate the extended data
                placemark.ExtendedData = extData;
            }

            return placemark;
        }

        /// <summary>
        /// Closes the ring by appending the first point to the caller's list, so the list passed in
        /// is changed: A,B,C,D becomes A,B,C,D,A. A list already ending in its first point is left
        /// alone. An empty list throws on the first index.
        /// </summary>
        public static Placemark CreatePolygonPlacemark(List<Point> boundary, string name)
        {
            Placemark placemark = new Placemark();
            placemark.Name = name;

            // the polygon stuff
            var polyGeometry = new SharpKml.Dom.Polygon();
            // Clamped and tessellated so the outline is drawn along the ground.
            polyGeometry.AltitudeMode = AltitudeMode.ClampToGround;
            polyGeometry.Tessellate = true;
            polyGeometry.OuterBoundary = new OuterBoundary();
            polyGeometry.OuterBoundary.LinearRing = new LinearRing();
            polyGeometry.OuterBoundary.LinearRing.Coordinates = new CoordinateCollection();

            // make sure boundary list is closed
            if (boundary[0].X != boundary[boundary.Count - 1].X ||
                boundary[0].Y != boundary[boundary.Count - 1].Y)
            {
                // add the first one to the end to close it
                boundary.Add(boundary[0]);
            }


            // add the points to the polygon object
            foreach (var point in boundary)
            {
                // create vector for polygon
                var vector = new Vector(point.Y, point.X);

                // add vector to polygon
                polyGeometry.OuterBoundary.LinearRing.Coordinates.Add(vector);
            }

            // assign polygon coordinants
            placemark.Geometry = polyGeometry;
            
            return placemark;
        }

        /// <summary>
        /// The first list is the outer ring and every later list an inner ring. Each list is closed
        /// in place as in the single-ring overload, so the caller's lists are changed, and an empty
        /// outer list or empty ring throws.
        /// </summary>
        public static Placemark CreatePolygonPlacemark(List<List<Point>> boundaries, string name, string styleUrl)
        {
            Placemark placemark = new Placemark();
            placemark.Name = name;
            placemark.StyleUrl = new Uri("#" + styleUrl, UriKind.Relative);

            // the polygon stuff
            var polyGeometry = new SharpKml.Dom.Polygon();
            polyGeometry.AltitudeMode = AltitudeMode.ClampToGround;
            polyGeometry.Tessellate = true;
            polyGeometry.OuterBoundary = new OuterBoundary();
            polyGeometry.OuterBoundary.LinearRing = new LinearRing();
            polyGeometry.OuterBoundary.LinearRing.Coordinates = new CoordinateCollection();

            // make sure boundary list is closed
            foreach (var boundary in boundaries)
            {
                if (boundary[0].X != boundary[boundary.Count - 1].X ||
                    boundary[0].Y != boundary[boundary.Count - 1].Y)
                {
                    // add the first one to the end to close it
                    boundary.Add(boundary[0]);
                }
            }

            // outer boundary points
            // add the points to the polygon object
            foreach (var point in boundaries[0])
            {
                // create vector for polygon
                var vector = new Vector(point.Y, point.X);

                // add vector to polygon
                polyGeometry.OuterBoundary.LinearRing.Coordinates.Add(vector);
            }

            // check for at least one inner boundary
            if (boundaries.Count > 1)
            {
                // go through the rest of the boundaries
                for (var i = 1; i < boundaries.Count; i++)
                {
                    // get the next boundary
                    var innerBoundary = boundaries[i];

                    // create inner boundary
                    var iBoundary = new InnerBoundary();

                    // create inner linear ring
                    var iMRing = new LinearRing();

                    // create inner coordinates collection
                    var iMCoordinates = new CoordinateCollection();

                    // create the boundaries one point at a time
                    foreach (var point in innerBoundary)
                    {
                        // create vector for polygon
                        var vector = new Vector(point.Y, point.X);

                        // Inner rings use the same latitude-first order as the outer ring.
                        iMCoordinates.Add(vector);
                    }

                    // set linering coordinates
                    iMRing.Coordinates = iMCoordinates;

                    // set inner boundary
                    iBoundary.LinearRing = iMRing;

                    // add another boundary to the polygon geometry
                    polyGeometry.AddInnerBoundary(iBoundary);
                }
            }

            // assign polygon coordinants
            placemark.Geometry = polyGeometry;

            return placemark;
        }

        /// <summary>
        /// Unlike the polygon builders, the points are written as given with no closing point
        /// added, and the caller's list is not modified.
        /// </summary>
        public static Placemark CreatePolylinePlacemark(List<Point> polyline, string name, string styleUrl)
        {
            Placemark placemark = new Placemark();
            placemark.Name = name;
            placemark.StyleUrl = new Uri("#" + styleUrl, UriKind.Relative);

            // the polyline stuff
            var polyLineGeometry = new LineString();
            polyLineGeometry.AltitudeMode = AltitudeMode.ClampToGround;
            polyLineGeometry.Tessellate = true;
            polyLineGeometry.Coordinates = new CoordinateCollection();

            // add the points to the polyline object
            foreach (var point in polyline)
            {
                // create vector for polyline
                var vector = new Vector(point.Y, point.X);

                // add vector to polyline
                polyLineGeometry.Coordinates.Add(vector);
            }

            // assign polyline coordinants
            placemark.Geometry = polyLineGeometry;

            return placemark;
        }
    }
}
