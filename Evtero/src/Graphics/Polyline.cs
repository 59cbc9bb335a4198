using System;

namespace Evtero.Graphics
{
	/// <summary>
	/// A polyline of some width turned into a triangle strip: each point gives two vertices, one on
	/// either side at half the width, along the mitre of its two segments. A closed line repeats
	/// its first pair at the end.
	/// </summary>
	public class Polyline
	{
		public VertexPosition2DColorTexture[] Vertices { get; private set; }

		public float Width { get; private set; }

		public Polyline(PolylineData data, float width)
			: this(data, width, false)
		{
		}

		public Polyline(PolylineData data, float width, bool closed)
		{
			Width = width;
			int count = data.Count;
			Vertices = new VertexPosition2DColorTexture[(closed && count > 1 ? count + 1 : count) * 2];
			float half = width * 0.5f;
			for (int i = 0; i < count; i++)
			{
				Vector2D point = data[i].Point;
				Vector2D prev = (i > 0) ? data[i - 1].Point : (closed && count > 1 ? data[count - 1].Point : point);
				Vector2D next = (i < count - 1) ? data[i + 1].Point : (closed && count > 1 ? data[0].Point : point);
				float nx, ny;
				Normal(prev, point, next, out nx, out ny);
				// Along a sharp bend the offset grows so both edges stay at half the width from the
				// segments.
				float ax, ay;
				Normal(prev, point, point, out ax, out ay);
				if (ax == 0 && ay == 0)
				{
					Normal(point, point, next, out ax, out ay);
				}
				float dot = nx * ax + ny * ay;
				float length = dot > 0.1f ? half / dot : half;
				SetPair(i, point, nx * length, ny * length, data[i].Color, count);
			}
			if (closed && count > 1)
			{
				Vertices[count * 2] = Vertices[0];
				Vertices[count * 2 + 1] = Vertices[1];
			}
		}

		private void SetPair(int i, Vector2D point, float dx, float dy, Color color, int count)
		{
			float u = count > 1 ? (float)i / (count - 1) : 0f;
			Vertices[i * 2].Position = new Vector2D(point.X + dx, point.Y + dy);
			Vertices[i * 2].Color = color;
			Vertices[i * 2].TextureCoordinates = new Vector2D(u, 0f);
			Vertices[i * 2 + 1].Position = new Vector2D(point.X - dx, point.Y - dy);
			Vertices[i * 2 + 1].Color = color;
			Vertices[i * 2 + 1].TextureCoordinates = new Vector2D(u, 1f);
		}

		/// <summary>
		/// Unit normal of the direction from prev to next through point; zero when all coincide.
		/// </summary>
		private static void Normal(Vector2D prev, Vector2D point, Vector2D next, out float nx, out float ny)
		{
			float d1x = point.X - prev.X, d1y = point.Y - prev.Y;
			float d2x = next.X - point.X, d2y = next.Y - point.Y;
			float l1 = (float)Math.Sqrt(d1x * d1x + d1y * d1y);
			float l2 = (float)Math.Sqrt(d2x * d2x + d2y * d2y);
			float dx = (l1 > 0 ? d1x / l1 : 0) + (l2 > 0 ? d2x / l2 : 0);
			float dy = (l1 > 0 ? d1y / l1 : 0) + (l2 > 0 ? d2y / l2 : 0);
			float l = (float)Math.Sqrt(dx * dx + dy * dy);
			nx = l > 0 ? -dy / l : 0;
			ny = l > 0 ? dx / l : 0;
		}
	}
}
