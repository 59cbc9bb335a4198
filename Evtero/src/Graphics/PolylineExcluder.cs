using System.Collections.Generic;
using Evtero;
using Evtero.Graphics;

namespace Evtero.Graphics
{
    /// <summary>
    /// Cuts out of a win line the part that runs over a symbol, so the line does not cross the
    /// symbol's frame. The cut part stays in the polyline with transparent points.
    /// </summary>
    public class PolylineExcluder
    {
        /// <summary>
        /// The bound is taken as the rectangle around its points.
        /// </summary>
        public PolylineData Exclude(PolylineData line, PolylineData bound)
        {
            if (line == null || line.Count == 0 || bound == null || bound.Count == 0)
                return line;

            float left = bound[0].Point.X, right = left, top = bound[0].Point.Y, bottom = top;
            for (int i = 1; i < bound.Count; i++)
            {
                var point = bound[i].Point;
                left = System.Math.Min(left, point.X);
                right = System.Math.Max(right, point.X);
                top = System.Math.Min(top, point.Y);
                bottom = System.Math.Max(bottom, point.Y);
            }

            var items = new List<PolylineDataItem> { line[0] };
            for (int i = 0; i + 1 < line.Count; i++)
            {
                var from = line[i];
                var to = line[i + 1];
                float enter, exit;
                if (!Clip(from.Point, to.Point, left, top, right, bottom, out enter, out exit))
                {
                    items.Add(to);
                    continue;
                }

                if (enter > 0f)
                    items.Add(At(from, to, enter));
                items.Add(Hidden(At(from, to, enter)));
                items.Add(Hidden(At(from, to, exit)));
                if (exit < 1f)
                {
                    items.Add(At(from, to, exit));
                    items.Add(to);
                }
                else
                {
                    items.Add(Hidden(to));
                }
            }
            return new PolylineData(items);
        }

        /// <summary>
        /// Liang-Barsky: the part of the segment inside the rectangle, as fractions of its length.
        /// False when the segment only touches the rectangle or misses it.
        /// </summary>
        private static bool Clip(Vector2D from, Vector2D to, float left, float top, float right, float bottom, out float enter, out float exit)
        {
            enter = 0f;
            exit = 1f;
            float dx = to.X - from.X;
            float dy = to.Y - from.Y;
            float[] p = { -dx, dx, -dy, dy };
            float[] q = { from.X - left, right - from.X, from.Y - top, bottom - from.Y };
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0f)
                {
                    if (q[i] < 0f)
                        return false;
                    continue;
                }
                float t = q[i] / p[i];
                if (p[i] < 0f)
                    enter = System.Math.Max(enter, t);
                else
                    exit = System.Math.Min(exit, t);
            }
            return enter < exit;
        }

        private static PolylineDataItem At(PolylineDataItem from, PolylineDataItem to, float amount)
        {
            var point = new Vector2D(from.Point.X + (to.Point.X - from.Point.X) * amount, from.Point.Y + (to.Point.Y - from.Point.Y) * amount);
            return new PolylineDataItem(point, Color.LinearInterpolation(from.Color, to.Color, amount));
        }

        private static PolylineDataItem Hidden(PolylineDataItem item)
        {
            return new PolylineDataItem(item.Point, Color.Transparent);
        }
    }
}
