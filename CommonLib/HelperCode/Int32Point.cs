using System;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// A point on a grid (column X, row Y). Two points with the same X and Y are equal.
    /// </summary>
    public struct Int32Point : IEquatable<Int32Point>
    {
        public int X { get; set; }
        public int Y { get; set; }

        public Int32Point(int x, int y)
            : this()
        {
            X = x;
            Y = y;
        }

        public bool Equals(Int32Point other)
        {
            return X == other.X && Y == other.Y;
        }

        /// <summary>
        /// A null object or any other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Int32Point && Equals((Int32Point)obj);
        }

        public override int GetHashCode()
        {
            // Multiplying X by 397 keeps swapped points apart: (1,2) hashes to 399 and (2,1) to
            // 795. unchecked lets a large X wrap instead of throwing in a checked build.
            return unchecked((X * 397) ^ Y);
        }

        public override string ToString()
        {
            return X + "," + Y;
        }
    }
}
