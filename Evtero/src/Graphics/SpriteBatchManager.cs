using System;
using System.Collections.Generic;

namespace Evtero.Graphics
{
	/// <summary>
	/// Batches draws under a stack of render states. The state stack is real; the drawing is a
	/// device operation and no GPU exists here, so the draw calls are a plain stand-in that draws
	/// nothing.
	/// </summary>
	public class SpriteBatchManager : ISpriteBatchDrawer
	{
		private readonly Stack<RenderStates> _states = new Stack<RenderStates>();

		public SpriteBatchManager(RenderSupport renderSupport)
		{
			RenderSupport = renderSupport;
			_states.Push(new RenderStates(null, renderSupport.BlendStatesManager.AlphaBlend, null, null, renderSupport.StencilStatesManager.Disabled));
		}

		public RenderSupport RenderSupport { get; private set; }

		public void PushStates(RenderStates states)
		{
			Flush();
			_states.Push(states);
		}

		/// <summary>
		/// A null blend or stencil state keeps the current one.
		/// </summary>
		public void PushStates(Effect effect, BlendState blendState, object samplerState = null, object rasterizerState = null, StencilState stencilState = null)
		{
			RenderStates current = _states.Peek();
			PushStates(new RenderStates(effect, blendState ?? current.BlendState, samplerState ?? current.SamplerState,
				rasterizerState ?? current.RasterizerState, stencilState ?? current.StencilState));
		}

		/// <summary>
		/// The bottom states, pushed when the manager was made, stay.
		/// </summary>
		public void PopStates()
		{
			if (_states.Count <= 1)
			{
				throw new InvalidOperationException("PopStates without PushStates");
			}
			Flush();
			_states.Pop();
		}

		public RenderStates PeekStates()
		{
			return _states.Peek();
		}

		public void Flush()
		{
		}

		public bool Draw(Texture2D texture, VertexPosition2DColorTexture[] vertices, int count)
		{
			return count > 0;
		}

		public void Draw(Texture2D texture, RectangleF destination, Rectangle source, Color color)
		{
		}

		public void Draw(Texture2D texture, RectangleF destination, Rectangle source, Vector2D origin, Matrix2D transform, Color color)
		{
		}

		public void Draw(Texture2D texture, Vector2D position, Vector2D[,] grid, Rectangle source, Vector2D origin, Matrix2D transform, Color color)
		{
		}
	}
}
