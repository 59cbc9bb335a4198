namespace Plugin.VideoSlot {
	using Slots.Common;
	using Evtero;
	using Evtero.Graphics;
	using Evtero.Scene;
	using Evtero.Video;
	using Evtero.AudioPlayers;

	/// <summary>
	/// Icon video.
	/// </summary>
	public class IconVideo : IDrawableIcon {
		/// <summary>
		/// Movie Player.
		/// </summary>
		private readonly VideoPlayer m_player;

		/// <summary>
		/// Texture renderer.
		/// </summary>
		private readonly TextureRenderer m_renderer;

		/// <summary>
		/// Icon position.
		/// </summary>
		private readonly Vector2D m_position;

		/// <summary>
		/// The icon id.
		/// </summary>
		private readonly int m_iconId;

		/// <summary>
		/// The x.
		/// </summary>
		private readonly int m_x;

		/// <summary>
		/// The y.
		/// </summary>
		private readonly int m_y;

		/// <summary>
		/// The conversion effect.
		/// </summary>
		private readonly Effect m_conversionEffect;

		private IVideoFrameEffectBinder m_binder;

		/// <summary>
		/// Gets the movie player.
		/// </summary>
		public VideoPlayer VideoPlayer {
			get {
				return m_player;
			}
		}
		
		/// <summary>
		/// Gets the Duration.
		/// </summary>
		/// <value>
		/// The duration.
		/// </value>
		public float Duration {
			get {
				// Length in milliseconds: e.g. 75 frames at 25 fps gives 75 / 25 * 1000 = 3000.
				return m_player.VideoDecoder.Description.
						TotalFrames / 
						m_player.VideoDecoder.
						Description.FrameRate * 1000;
			}
		}

		/// <summary>
		/// Gets the icon id.
		/// </summary>
		public int IconId {
			get {
				return m_iconId;
			}
		}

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
		/// <see cref="Plugin.VideoSlot.IconVideo"/> class.
		/// </summary>
		/// <param name="player">
		/// Video player.
		/// </param>
		/// <param name="game">
		/// Game.
		/// </param>
		/// <param name="iconId">
		/// Icon id.
		/// </param>
		/// <param name="x">
		/// The x coordinate.
		/// </param>
		/// <param name="y">
		/// The y coordinate.
		/// </param>
		/// <param name="position">
		/// Position.
		/// </param>
		public IconVideo(
				VideoPlayer player,
				Game game,
				int iconId,
				int x,
				int y,
				Vector2D position) {

			// The binder picks the effect that turns the decoder's frame format into drawable
			// color; it is chosen once from the player's description.
			m_binder = VideoFrameEffectBinder.DefaultBinder;

			var conversionEffectType = m_binder.
					Description2EffectType(
					player.VideoDecoder.Description);

			m_player = player;
			m_conversionEffect = game.EffectRegistrator.
					CreateEffect(conversionEffectType);

			m_iconId = iconId;
			m_x = x;
			m_y = y;

			m_renderer = new TextureRenderer();
			m_position = position;
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		public void Start() {
			// Start does not restart a video that is already playing; otherwise playback begins at
			// frame 0.
			if (m_player.PlayerState != PlayerState.Playing) {
				m_player.Start(0);
			}
		}

		/// <summary>
		/// Stop this instance.
		/// </summary>
		public void Stop() {
			m_player.Stop();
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
			// Nothing is drawn until the player has decoded a first frame.
			if (m_player.CurrentFrame == null)
				return;

			m_renderer.Texture = m_player.CurrentFrame.FrameTexture;

			var frameWidth = (int)m_player.VideoDecoder.Description.FrameWidth;
			var frameHeight = (int)m_player.VideoDecoder.Description.FrameHeight;

			m_renderer.SourceFrame = new Rectangle(0, 0,
						frameWidth, frameHeight);

			// Centers the video on m_position; e.g. 128x96 gives origin (64, 48).
			var origin = new Vector2D((int)(frameWidth / 2f),
						(int)(frameHeight / 2f));

			m_binder.SetupEffect(
					m_conversionEffect,
					m_player.CurrentFrame);

			// The conversion effect applies only between this push and the matching PopStates; the
			// pop must follow every push.
			spriteBatchManager.PushStates(
					m_conversionEffect,
					spriteBatchManager.RenderSupport.BlendStatesManager.AlphaBlend);

			m_renderer.Draw(
					m_position,
					origin,
					0,
					Vector2D.One,
					Color.White,
					Size.Empty,
					spriteBatchManager);

			spriteBatchManager.PopStates();
		}
	}
}
