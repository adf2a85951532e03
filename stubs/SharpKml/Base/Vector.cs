// Stand-in for SharpKml.Base.Vector of the SharpKml library (not served): one KML coordinate (latitude, longitude).
namespace SharpKml.Base
{
    public class Vector
    {
        public Vector(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
