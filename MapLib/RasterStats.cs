/*
 * Plain serializable holder for raster summary numbers: minimum, mean, maximum, sum, standard
 * deviation, area and count. It has no logic of its own.
 */
namespace MapLib {
    using System;


    [Serializable]
    public class RasterStats {
        public double Min { get; set; }
        public double Mean { get; set; }
        public double Max { get; set; }
        public double Sum { get; set; }
        public double StdDev { get; set; }
        public double Area { get; set; }
        public int Count { get; set; }
    }
}
