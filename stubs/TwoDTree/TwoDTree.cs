// Stand-in for TwoDTree<T> of the outside 2-D tree library "TwoDTree" (namespace TwoDTree.Double), which is not served:
// a plain 2-d tree (k-d tree with k = 2) keyed on (x, y) with the members the suite calls.
using System;
using System.Collections.Generic;

namespace TwoDTree.Double
{
    public class TwoDTree<T>
    {
        public struct D2Point
        {
            public double X { get; set; }
            public double Y { get; set; }
        }

        public class D2Node
        {
            public D2Point Point { get; internal set; }
            public T Value { get; internal set; }
            internal D2Node Left;
            internal D2Node Right;
        }

        private D2Node _root;

        /// <summary>
        /// Adds a value at (x, y); a key that is already in the tree throws.
        /// </summary>
        public void Insert(double x, double y, T value)
        {
            D2Node newNode = new D2Node() { Point = new D2Point() { X = x, Y = y }, Value = value };
            if (_root == null)
            {
                _root = newNode;
                return;
            }
            D2Node node = _root;
            int depth = 0;
            while (true)
            {
                if (node.Point.X == x && node.Point.Y == y)
                {
                    throw new ArgumentException("Duplicate key (" + x + ", " + y + ")");
                }
                if (GoLeft(node, depth, x, y))
                {
                    if (node.Left == null)
                    {
                        node.Left = newNode;
                        return;
                    }
                    node = node.Left;
                }
                else
                {
                    if (node.Right == null)
                    {
                        node.Right = newNode;
                        return;
                    }
                    node = node.Right;
                }
                depth++;
            }
        }

        /// <summary>
        /// Finds the value stored at exactly (x, y).
        /// </summary>
        public bool Search(double x, double y, out T value)
        {
            D2Node node = _root;
            int depth = 0;
            while (node != null)
            {
                if (node.Point.X == x && node.Point.Y == y)
                {
                    value = node.Value;
                    return true;
                }
                node = GoLeft(node, depth, x, y) ? node.Left : node.Right;
                depth++;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Values whose keys lie in the box [x1, x2] x [y1, y2].
        /// </summary>
        public T[] Range(double x1, double y1, double x2, double y2)
        {
            return RangeNodes(x1, y1, x2, y2).ConvertAll(node => node.Value).ToArray();
        }

        /// <summary>
        /// Values within radius of (x, y), nearest first.
        /// </summary>
        public T[] RadialSearch(double x, double y, double radius)
        {
            List<KeyValuePair<double, T>> found = new List<KeyValuePair<double, T>>();
            foreach (D2Node node in RangeNodes(x - radius, y - radius, x + radius, y + radius))
            {
                double distance = Math.Sqrt(Math.Pow(node.Point.X - x, 2) + Math.Pow(node.Point.Y - y, 2));
                if (distance <= radius)
                {
                    found.Add(new KeyValuePair<double, T>(distance, node.Value));
                }
            }
            found.Sort((a, b) => a.Key.CompareTo(b.Key));
            return found.ConvertAll(kvp => kvp.Value).ToArray();
        }

        /// <summary>
        /// The node nearest to (x, y), or null when the tree is empty.
        /// </summary>
        public D2Node NearestNode(double x, double y)
        {
            D2Node best = null;
            double bestDistance = double.MaxValue;
            Nearest(_root, 0, x, y, ref best, ref bestDistance);
            return best;
        }

        private void Nearest(D2Node node, int depth, double x, double y, ref D2Node best, ref double bestDistance)
        {
            while (node != null)
            {
                double distance = Math.Pow(node.Point.X - x, 2) + Math.Pow(node.Point.Y - y, 2);
                if (distance < bestDistance)
                {
                    best = node;
                    bestDistance = distance;
                }
                double offset = depth % 2 == 0 ? x - node.Point.X : y - node.Point.Y;
                D2Node near = offset < 0 ? node.Left : node.Right;
                D2Node far = offset < 0 ? node.Right : node.Left;
                Nearest(near, depth + 1, x, y, ref best, ref bestDistance);
                if (offset * offset >= bestDistance)
                {
                    return;
                }
                node = far;
                depth++;
            }
        }

        private List<D2Node> RangeNodes(double x1, double y1, double x2, double y2)
        {
            List<D2Node> found = new List<D2Node>();
            Stack<KeyValuePair<D2Node, int>> stack = new Stack<KeyValuePair<D2Node, int>>();
            if (_root != null)
            {
                stack.Push(new KeyValuePair<D2Node, int>(_root, 0));
            }
            while (stack.Count > 0)
            {
                D2Node node = stack.Peek().Key;
                int depth = stack.Pop().Value;
                if (node.Point.X >= x1 && node.Point.X <= x2 && node.Point.Y >= y1 && node.Point.Y <= y2)
                {
                    found.Add(node);
                }
                double split = depth % 2 == 0 ? node.Point.X : node.Point.Y;
                if (node.Left != null && (depth % 2 == 0 ? x1 : y1) < split)
                {
                    stack.Push(new KeyValuePair<D2Node, int>(node.Left, depth + 1));
                }
                if (node.Right != null && (depth % 2 == 0 ? x2 : y2) >= split)
                {
                    stack.Push(new KeyValuePair<D2Node, int>(node.Right, depth + 1));
                }
            }
            return found;
        }

        private static bool GoLeft(D2Node node, int depth, double x, double y)
        {
            return depth % 2 == 0 ? x < node.Point.X : y < node.Point.Y;
        }
    }
}
