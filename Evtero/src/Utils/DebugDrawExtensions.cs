/*
 * Debug helpers that draw a solid rectangle: they request a 1×1 premultiplied texture of the
 * wanted colour from the texture manager and draw it into the target rectangle with a white tint.
 * The second overload takes the rectangle, origin and transform from a scene object's model.
 */
using Evtero.Graphics;
using Evtero.Scene;
using System.Drawing;

namespace Evtero.Src.Utils
{
	public static class DebugDrawExtensions
	{
		public static void DrawRect(this ISpriteBatchDrawer drawer, RectangleF rect, Color clr, Vector2D origin, Matrix2D transform)
		{
			Texture2D resource = drawer.RenderSupport.TextureManager.GetResource(new TextureDescription
			{
				Color = clr,
				Size = new Size(1, 1),
				PremultipliedAlpha = true
			});
			drawer.Draw(resource, rect, Rectangle.Empty, origin, transform, Color.White);
		}

		public static void DrawRect(this ISpriteBatchDrawer drawer, SceneObject so, Color clr)
		{
			RectangleF rect = new RectangleF(so.Model.Position.X, so.Model.Position.Y, so.Model.Size.Width, so.Model.Size.Height);
			drawer.DrawRect(rect, clr, so.Model.Origin, so.Model.Transform);
		}
	}
}
