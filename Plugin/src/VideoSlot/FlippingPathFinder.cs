/*
 * Turns an ordered list of wild cells into a walk over the reel grid for the flipping-wild
 * animation. CalculateFlippingPath chains GetPathBetweenNodes segments between consecutive wilds.
 * BuildAdditionalPoints then extends the start and then the end of that walk off the grid, using
 * isBorderPoint to detect edge cells and AddBorderPoint to step one cell past the edge. Grid
 * bounds come from Slot.ReelsCount for X and Slot.IconsCount for Y.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.MiniGame;

namespace Plugin.VideoSlot
{
    internal class FlippingPathFinder
    {
        public List<Node> CalculateFlippingPath(List<Node> wilds)
        {
            var path = new List<Node>();

            // Check for zeros or one wild symbol
            if (wilds.Count == 0)
                return path;
            // With several wilds, each segment runs from one wild to the next, both ends included,
            // so each inner wild ends one segment and starts the next.
            if (wilds.Count > 1)
            {
                // Combine an entry paths for all wild symbols
                for (var i = 0; i < wilds.Count - 1; i++)
                    path.AddRange(GetPathBetweenNodes(wilds[i], wilds[i + 1]));
            }
            else
            {
                path.Add(wilds[0]);
            }

            // Both calls edit and return the same list. The start extension only prepends, so
            // path.Last() on the next line still names the last wild-side node.
            path = BuildAdditionalPoints(path, path.First());
            path = BuildAdditionalPoints(path, path.Last(), true);

            return path;
        }

        /// <summary>
        /// Extends one end of path off the grid: the start when outPoints is false (nodes inserted
        /// at index 0), the end when it is true (nodes appended). An end already on the border gets
        /// just one outside node. Otherwise it builds a horizontal run (toward the right edge when
        /// X &gt; 2, else toward column 0) and a vertical run (toward the last row when Y &gt; 1,
        /// else toward row 0). It keeps the shorter run and caps it with an outside node.
        /// </summary>
        private List<Node> BuildAdditionalPoints(List<Node> path, Node entryPoint, bool outPoints = false)
        {
            // check if we are standing on the border
            if (isBorderPoint(path[outPoints ? path.Count - 1 : 0]))
            {
                path.Insert(outPoints ? path.Count : 0,
                    AddBorderPoint(path[outPoints ? path.Count - 1 : 0]));
                return path;
            }

            List<Node> pathX = new List<Node>();
            List<Node> pathY = new List<Node>();

            //create first stage of 3-staged curve
            if (entryPoint.X > 2)
                for (var i = Slot.ReelsCount - 1; i > entryPoint.X; i--)
                    pathX.Insert(outPoints ? pathX.Count : 0,
                        new Node(i, entryPoint.Y));
            else
                for (var i = entryPoint.X - 1; i >= 0; i--)
                    pathX.Insert(outPoints ? pathX.Count : 0,
                        new Node(i, entryPoint.Y));

            //create second stage of 3-staged curve
            if (entryPoint.Y > 1)
                for (var i = Slot.IconsCount - 1; i > entryPoint.Y; i--)
                    pathY.Insert(outPoints ? pathY.Count : 0,
                        new Node(entryPoint.X, i));
            else
                for (var i = entryPoint.Y - 1; i >= 0; i--)
                    pathY.Insert(outPoints ? pathY.Count : 0,
                        new Node(entryPoint.X, i));

            // The shorter run wins. With 5 reels and 3 rows, entry (3,1) gives pathX [(4,1)] and
            // pathY [(3,0)], a tie, so a coin flip decides.
            bool needSwap = pathX.Count < pathY.Count;
            // NOTE: Used insecure random to generate data for visual display.
            if (pathX.Count == pathY.Count)
                needSwap = StaticRandom.Instance.Next() % 2 == 0;

            // A true needSwap means the horizontal run is used. Its outside node gets a curve
            // state picked by the entry's column parity (odd X right, even X left), while a
            // vertical exit gets Wild.
            if (needSwap)
            {
                path.InsertRange(outPoints ? path.Count : 0, pathX);
                path.Insert(outPoints ? path.Count : 0,
                    AddBorderPoint(path[outPoints ? path.Count - 1 : 0]));
                path[outPoints ? path.Count - 1 : 0].InitState =
                    entryPoint.X % 2 > 0
                        ? AnimationState.CurveBottomRight
                        : AnimationState.CurveBottomLeft;
            }
            else
            {
                path.InsertRange(outPoints ? path.Count : 0, pathY);
                path.Insert(outPoints ? path.Count : 0,
                    AddBorderPoint(path[outPoints ? path.Count - 1 : 0]));
                path[outPoints ? path.Count - 1 : 0].InitState = AnimationState.Wild;
            }

            return path;
        }

        /// <summary>
        /// True for any cell in the first or last column or row.
        /// </summary>
        private bool isBorderPoint(Node node)
        {
            if (node.X == 0 || node.Y == 0)
                return true;
            if (node.X + 1 == Slot.ReelsCount || node.Y + 1 == Slot.IconsCount)
                return true;

            return false;
        }

        /// <summary>
        /// Steps one cell past the grid from a border cell, checking right, then left, then bottom,
        /// then top. With more than one reel, corner (0,0) exits sideways to (-1,0). An interior
        /// cell comes back unchanged.
        /// </summary>
        private Node AddBorderPoint(Node entryPoint)
        {
            if (entryPoint.X + 1 >= Slot.ReelsCount)
                entryPoint = new Node(entryPoint.X + 1, entryPoint.Y);
            else
            if (entryPoint.X - 1 < 0)
                entryPoint = new Node(entryPoint.X - 1, entryPoint.Y);
            else
                if (entryPoint.Y + 1 >= Slot.IconsCount)
                entryPoint = new Node(entryPoint.X, entryPoint.Y + 1);
            else
                if (entryPoint.Y - 1 < 0)
                entryPoint = new Node(entryPoint.X, entryPoint.Y - 1);

            return entryPoint;
        }

        /// <summary>
        /// Walks one cell per step along the axis with the larger remaining distance, choosing Y on
        /// a tie. From (0,0) to (2,1) this gives (0,0),(1,0),(1,1),(2,1). Equal start and end give
        /// only the start node.
        /// </summary>
        private IEnumerable<Node> GetPathBetweenNodes(Node startPos, Node endPos)
        {
            var flipping = new List<Node> {startPos};

            var x = startPos.X;
            var y = startPos.Y;

            var dx = endPos.X - x;
            var dy = endPos.Y - y;

            while (Math.Abs(dx) + Math.Abs(dy) > 0)
            {
                if (Math.Abs(dx) > Math.Abs(dy))
                    x += dx > 0 ? 1 : -1;
                else
                    y += dy > 0 ? 1 : -1;

                flipping.Add(new Node(x, y));
                dx = endPos.X - x;
                dy = endPos.Y - y;
            }

            // The final node, the target wild, is flagged with HasStamp. For equal endpoints that
            // is the start node itself.
            flipping[flipping.Count - 1].HasStamp = true;

            return flipping;
        }
    }
}
