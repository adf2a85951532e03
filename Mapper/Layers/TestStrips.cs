using System.Windows;

namespace Mapper.Layers
{
    /// <summary>
    /// The layout of a set of test strips (replicates of treatments) drawn by the TestStripsLayer.
    /// </summary>
    public class TestStrips
    {
        /// <summary>
        /// Full width of the layout. Boxes start half of this to the left of TreatmentsCenterUtm.
        /// </summary>
        public double TestStripsTotalWidth { get; set; }
        public double ReplicateWidth { get; set; }
        /// <summary>
        /// Unit width multiplied by every pass count below.
        /// </summary>
        public double PassWidth { get; set; }
        public double MaxTreatmentLength { get; set; }
        /// <summary>
        /// Degrees; it is converted with Deg2Rad before rotating.
        /// </summary>
        public double AlignmentAngle { get; set; }
        public int PassesBetweenReplicates { get; set; }
        public int PassesPerTreatment { get; set; }
        public int PassesBetweenTreatments { get; set; }
        public int ReplicateCount { get; set; }
        public int TreatmentCount { get; set; }
        public Point TreatmentsCenterUtm { get; set; }
    }
}
