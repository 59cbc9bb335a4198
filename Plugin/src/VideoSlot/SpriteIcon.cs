namespace Plugin.VideoSlot {
	using Slots.Common;
	using Evtero;
	using Evtero.Graphics;
	using Evtero.Scene;
	using Evtero.Video;

	/// <summary>
	/// Sprite icon element.
	/// </summary>
	public class SpriteIcon : IDrawableIcon {
		/// <summary>
		/// Sprite bank.
		/// </summary>
		private readonly Sprite[] m_icons;

		/// <summary>
		/// Icon index.
		/// </summary>
		private readonly int m_iconIndex;

		/// <summary>
		/// The position.
		/// </summary>
		private readonly Vector2D m_position;

		/// <summary>
		/// The x.
		/// </summary>
		private readonly int m_x;

		/// <summary>
		/// The y.
		/// </summary>
		private readonly int m_y;

		/// <summary>
		/// Gets the X.
		/// </summary>
		public int X {
			get {
				return m_x;
			}
		}

		/// <summary>
		/// Gets the Y.
		/// </summary>
		public int Y {
			get {
				return m_y;
			}
		}
		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="Plugin.VideoSlot.SpriteIcon"/> class.
		/// </summary>
		/// <param name="icons">
		/// Icons bank.
		/// </param>
		/// <param name="iconIndex">
		/// Icon index.
		/// </param>
		/// <param name="position">
		/// Position.
		/// </param>
		/// <param name="x">
		/// The x coordinate.
		/// </param>
		/// <param name="y">
		/// The y coordinate.
		/// </param>
		public SpriteIcon(
				Sprite[] icons,
				int iconIndex,
				Vector2D position,
				int x,
				int y) {
			m_icons = icons;
			m_iconIndex = iconIndex;
			m_position = position;
			m_x = x;
			m_y = y;
		}

		/// <summary>
		/// Draw the specified relative and spriteBatchManager.
		/// </summary>
		/// <param name="relative">
		/// Relative.
		/// </param>
		/// <param name="spriteBatchManager">
		/// sprite batch manager.
		/// </param>
		public void Draw(
				SceneObjectModel relative,
				SpriteBatchManager spriteBatchManager) {
			var sprite = m_icons[m_iconIndex];
			var spriteframeSheet = sprite.SpriteFrameSheet;

			// A sprite without a frame sheet is skipped rather than drawn.
			if (spriteframeSheet == null)  return;


			// The origin uses the first frame's size, so all frames of the sheet are assumed to
			// share one size.
			var frameWidth = spriteframeSheet.GetFrames()[0].Dimension.Width;
			var frameHeight = spriteframeSheet.GetFrames()[0].Dimension.Height;

			// Centers the sprite on m_position; e.g. a 101x60 frame gives origin (50, 30).
			var origin = new Vector2D((int)(frameWidth / 2f), (int)(frameHeight / 2f));

			sprite.Draw(
				m_position,
				origin,
				0,
				Vector2D.One,
				Color.White,
				Size.Empty,
				spriteBatchManager);
		}
	}
}
