/*
 * Builds and draws a thick polyline as a two-row vertex grid, offsetting each point by half the
 * line width to either side. The grid is computed lazily by Calculate on the first Draw and then
 * cached. It is drawn with the first frame of the sprite, moved, rotated and scaled by the scene
 * object. The constructor always selects the acute-angle style, which joins segments at the
 * crossing of their offset edges. The colour can be changed through Color, and ResetColor restores
 * the constructor colour.
 */
namespace Plugin.VideoSlot
{
	using System;
	using System.Collections.Generic;

	using Evtero;
	using Evtero.Graphics;
	using Evtero.Scene;

	/// <summary>
	/// Class to represent line without necessary interface.
	/// </summary>
	public class Line
	{
		/// <summary>
		/// The edge style.
		/// </summary>
		private enum EdgeStyle 
		{
			/// <summary>
			/// Each segment gets its own four corners, with no join between segments.
			/// </summary>
			EdgeStyle_WithAngle,
			/// <summary>
			/// Like EdgeStyle_WithAngle, but the inner corners of each bend are trimmed to where
			/// the edges cross.
			/// </summary>
			EdgeStyle_WithAngle_2,
			/// <summary>
			/// One vertex pair per point, with interior points placed at the crossing of adjacent
			/// offset edges (a mitre).
			/// </summary>
			EdgeStyle_AcuteAngle,
			/// <summary>
			/// Calculate builds no geometry for this style.
			/// </summary>
			EdgeStyle_Rounded
		}
		
		/// <summary>
		/// List of points.
		/// </summary>
		private List<Vector2D> m_points;

		/// <summary>
		/// The color.
		/// </summary>
		private Color m_color;

		/// <summary>
		/// ARGB captured at construction so that ResetColor can undo changes made through Color.
		/// </summary>
		private readonly uint m_refColor;

		private readonly Sprite m_sprite;
		
		/// <summary>
		/// The shown constructor always sets EdgeStyle_AcuteAngle, so only that branch of Calculate
		/// runs.
		/// </summary>
		private readonly EdgeStyle m_edgeStyle;		
		
		/// <summary>
		/// Width of line.
		/// </summary>
		private float m_width;

		/// <summary>
		/// Is calculate required
		/// </summary>
		private bool m_dirty;

		/// <summary>
		/// The lines grid.
		/// </summary>
		private Vector2D[,] m_linesGrid;

		public Color Color {
			get { return m_color; }
			
			set { m_color = value; }
		}
		/// <summary>
		/// Initializes the <see cref="Line"/> class.
		/// </summary>
		/// <param name='sprite'>
		/// Sprite of line.
		/// </param>
		/// <param name='points'>
		/// List of points.
		/// </param>
		/// <param name='color'>
		/// Color.
		/// </param>
		/// <param name='lineWidth'>
		/// Line width.
		/// </param>
		public Line(Sprite sprite, List<Vector2D> points, Color color, float lineWidth) {
			m_sprite = sprite;
			// The list is stored, not copied. The grid is computed only once, because m_dirty is
			// set only here, so later edits to the list are not drawn.
			m_points = points;
			m_color = color;
			m_refColor = color.ARGB;
			m_width = lineWidth;
			m_edgeStyle = EdgeStyle.EdgeStyle_AcuteAngle;
			// Forces Calculate on the first Draw.
			m_dirty = true;
		}

		public void ResetColor() {
			m_color.ARGB = m_refColor;
		}

		private void Calculate() {
			switch (m_edgeStyle) 
			{
			case EdgeStyle.EdgeStyle_WithAngle:
				// Two columns per segment, so 3 points give 2 segments and 4 columns. Row 0 and
				// row 1 are the two sides of the line.
				m_linesGrid = new Vector2D[2, (m_points.Count - 1) << 1];
				float halfWidth = m_width * 0.5f;
				for (int i = 1; i < m_points.Count; ++i) {
					Vector2D finish = new Vector2D(m_points[i]);
					Vector2D start = new Vector2D(m_points[i - 1]);
					float angle = (float)Math.Atan2(finish.Y - start.Y, finish.X - start.X);
					// (sin, -cos) scaled by half the width is the segment's normal. For a
					// horizontal segment with width 4, the angle is 0 and cos is 2, so row 0 lies
					// at y-2 and row 1 at y+2.
					float sin = (float)Math.Sin(angle) * halfWidth;
					float cos = (float)Math.Cos(angle) * halfWidth;

					m_linesGrid[0, (i << 1) - 2] = new Vector2D(start.X + sin, start.Y - cos);
					m_linesGrid[1, (i << 1) - 2] = new Vector2D(start.X - sin, start.Y + cos);
					m_linesGrid[0, (i << 1) - 1] = new Vector2D(finish.X + sin, finish.Y - cos);
					m_linesGrid[1, (i << 1) - 1] = new Vector2D(finish.X - sin, finish.Y + cos);
				}
				break;
				
			case EdgeStyle.EdgeStyle_WithAngle_2:
				m_linesGrid = new Vector2D[2, (m_points.Count - 1) << 1];
				halfWidth = m_width * 0.5f;
				for (int i = 1; i < m_points.Count; ++i) {
					Vector2D finish = new Vector2D(m_points[i]);
					Vector2D start = new Vector2D(m_points[i - 1]);
					float angle = (float)Math.Atan2(finish.Y - start.Y, finish.X - start.X);
					float sin = (float)Math.Sin(angle) * halfWidth;
					float cos = (float)Math.Cos(angle) * halfWidth;

					int start_index = (i << 1) - 2;
					int end_index = start_index + 1;
					m_linesGrid[0, start_index] = new Vector2D(start.X + sin, start.Y - cos);
					m_linesGrid[1, start_index] = new Vector2D(start.X - sin, start.Y + cos);
					m_linesGrid[0, end_index] = new Vector2D(finish.X + sin, finish.Y - cos);
					m_linesGrid[1, end_index] = new Vector2D(finish.X - sin, finish.Y + cos);
				}
				
				// At each interior joint, the edges of the previous and next segments are
				// intersected on each side. Both corners move to the crossing only when it lies
				// closer to the previous segment's start than its own end does, which is the inner
				// side of a bend. Outer corners keep their gap.
				for(int i = 2; i < m_linesGrid.GetLength(1) - 1; i += 2) {
					Vector2D intersectP = IntersectPoint(
					    m_linesGrid[0, i - 2],
						m_linesGrid[0, i - 1],
					    m_linesGrid[0, i],
						m_linesGrid[0, i + 1]);
					
					if(Vector2D.DistanceSquared(
							m_linesGrid[0, i - 2],
							m_linesGrid[0, i - 1]) >
					   Vector2D.DistanceSquared(
						   m_linesGrid[0, i - 2],
						   intersectP)) {
						m_linesGrid[0, i - 1] = intersectP;
						m_linesGrid[0, i] = intersectP;
					}
					
					
					intersectP = IntersectPoint(
						m_linesGrid[1, i - 2],
						m_linesGrid[1, i - 1],
						m_linesGrid[1, i],
						m_linesGrid[1, i + 1]);
					
					if(Vector2D.DistanceSquared(
						m_linesGrid[1, i - 2],
						m_linesGrid[1, i - 1]) >
					   Vector2D.DistanceSquared(
						   m_linesGrid[1, i - 2],
						   intersectP)) {
						m_linesGrid[1, i - 1] = intersectP;
						m_linesGrid[1, i] = intersectP;
					}
				}
				break;
				
			case EdgeStyle.EdgeStyle_AcuteAngle:
				// One column per point.
				m_linesGrid = new Vector2D[2, m_points.Count];
				halfWidth = m_width * 0.5f;
				for (int i = 1; i < m_points.Count; ++i) {
					Vector2D finish = new Vector2D(m_points[i]);
					Vector2D start = new Vector2D(m_points[i - 1]);
					float angle = (float)Math.Atan2(finish.Y - start.Y, finish.X - start.X);
					float sin = (float)Math.Sin(angle) * halfWidth;
					float cos = (float)Math.Cos(angle) * halfWidth;
	
					// The first point just takes the perpendicular offsets of the first segment.
					if (i == 1) {
						m_linesGrid[0, 0] = new Vector2D(start.X + sin, start.Y - cos);
						m_linesGrid[1, 0] = new Vector2D(start.X - sin, start.Y + cos);
					}
	
					// The last point takes the offsets of the last segment. Each interior point is
					// the crossing of the incoming offset edge with the outgoing one. For example,
					// with points (0,0), (10,0), (10,10) and width 2, the edge y=-1 meets x=11 at
					// (11,-1), and row 1 gives (9,1).
					if (i == m_points.Count - 1) {
						m_linesGrid[0, (i)] = new Vector2D(finish.X + sin, finish.Y - cos);
						m_linesGrid[1, (i)] = new Vector2D(finish.X - sin, finish.Y + cos);
					} else {
	
						Vector2D nextPoint1 = new Vector2D(finish.X + sin, finish.Y - cos);
						Vector2D nextPoint2 = new Vector2D(finish.X - sin, finish.Y + cos);
	
						Vector2D nextnextPoint = m_points[i + 1];
	
						float nextAngle = (float)Math.Atan2(
						    nextnextPoint.Y - finish.Y, nextnextPoint.X - finish.X);
						
						float nextsin = (float)Math.Sin(nextAngle) * halfWidth;
						float nextcos = (float)Math.Cos(nextAngle) * halfWidth;
	
						Vector2D nextNextPoint1 =
							new Vector2D(finish.X + nextsin, finish.Y - nextcos);
						
						Vector2D nextNextPoint2 =
							new Vector2D(finish.X - nextsin, finish.Y + nextcos);

						Vector2D nnextNextPoint1 =
							new Vector2D(nextnextPoint.X + nextsin, nextnextPoint.Y - nextcos);
						
						Vector2D nnextNextPoint2 =
							new Vector2D(nextnextPoint.X - nextsin, nextnextPoint.Y + nextcos);
	
						m_linesGrid[0, i] =
							IntersectPoint(m_linesGrid[0, i - 1],
						        nextPoint1, nextNextPoint1, nnextNextPoint1);
						
						m_linesGrid[1, i] = IntersectPoint(m_linesGrid[1, i - 1],
						        nextPoint2, nextNextPoint2, nnextNextPoint2);
					}
				}
				break;
				
			// m_linesGrid is not assigned for this style.
			case EdgeStyle.EdgeStyle_Rounded:
				break;
			}
		}
		
		/// <summary>
		/// Returns the crossing of the infinite lines AB and CD in slope-intercept form, where k is
		/// the slope and b the y-intercept. When one line is vertical, x is taken from it and y
		/// from the other line. For A(0,-1), B(10,-1), C(11,0), D(11,10) the third branch gives
		/// k1=0, b1=-1 and the result (11,-1).
		/// </summary>
		Vector2D IntersectPoint(
				Vector2D A,
				Vector2D B,
				Vector2D C,
				Vector2D D)
		{
			Vector2D p;
			p = default(Vector2D);
			if (A.X != B.X && C.X != D.X) {
				float k1 = (A.Y - B.Y) / (A.X - B.X);
				float b1 = (B.Y * (A.X - B.X) - B.X * (A.Y - B.Y)) / (A.X - B.X);
				float k2 = (C.Y - D.Y) / (C.X - D.X);
				float b2 = (D.Y * (C.X - D.X) - D.X * (C.Y - D.Y)) / (C.X - D.X);
				p.X = (b2 - b1) / (k1 - k2);
				p.Y = p.X * k1 + b1;
			}
			else if (A.X == B.X) {
				float k2 = (C.Y - D.Y) / (C.X - D.X);
				float b2 = (D.Y * (C.X - D.X) - D.X * (C.Y - D.Y)) / (C.X - D.X);
				p.X = A.X;
				p.Y = p.X * k2 + b2;
			}
			else if (C.X == D.X) {
				float k1 = (A.Y - B.Y) / (A.X - B.X);
				float b1 = (B.Y * (A.X - B.X) - B.X * (A.Y - B.Y)) / (A.X - B.X);
				p.X = C.X;
				p.Y = p.X * k1 + b1;
			}
			
			return p;
		}

		/// <summary>
		/// Draw the specified relative and batch.
		/// </summary>
		/// <param name="relative">
		/// Relative.
		/// </param>
		/// <param name="batch">
		/// Batch.
		/// </param>
		public void Draw(SceneObjectModel relative, ISpriteBatchDrawer batch) {
			// Geometry is computed lazily here so that construction stays cheap.
			if (m_dirty) {
				Calculate();
				m_dirty = false;
			}

			var frameSheet = m_sprite.SpriteFrameSheet;

			// The rotation and scale come from the scene object. Its position and origin are
			// passed separately to batch.Draw.
			var rotationMatrix = Matrix2D.CreateRotation(relative.Angle);
			Matrix2D.Scale(ref rotationMatrix, relative.Scale.X, relative.Scale.Y);

			// Only the source rectangle of the first sprite frame is used, so the line is not
			// animated.
			batch.Draw(
				frameSheet.Texture,
				relative.WorldPosition,
				m_linesGrid,
				frameSheet.GetFrames()[0].SourceRectangle,
				relative.Origin,
				rotationMatrix,
				m_color);
		}
	}
}
