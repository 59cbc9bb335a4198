namespace Evtero.Graphics
{
	/// <summary>
	/// A vertex of the sprite batch: position, colour and texture coordinates.
	/// </summary>
	public struct VertexPosition2DColorTexture
	{
		public Vector2D Position;

		public Color Color;

		public Vector2D TextureCoordinates;
	}
}
