namespace Evtero.Graphics
{
	/// <summary>
	/// Draws textured quads and vertex lists under the current render states.
	/// </summary>
	public interface ISpriteBatchDrawer
	{
		RenderSupport RenderSupport { get; }

		bool Draw(Texture2D texture, VertexPosition2DColorTexture[] vertices, int count);

		void Draw(Texture2D texture, RectangleF destination, Rectangle source, Color color);

		void Draw(Texture2D texture, RectangleF destination, Rectangle source, Vector2D origin, Matrix2D transform, Color color);

		void Draw(Texture2D texture, Vector2D position, Vector2D[,] grid, Rectangle source, Vector2D origin, Matrix2D transform, Color color);
	}
}
