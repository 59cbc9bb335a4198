/*
 * A scene object that draws a looping reel strip. The strip is an array of icon ids, and Offset, a
 * fraction of the whole strip, selects which ids are visible. Five rows are drawn, one of them
 * above the first placeholder. Injected icons replace strip ids at given positions, normally set
 * by SetSpinResult followed by InjectIcons. Every id passes through the mapping array to pick a
 * sprite and a draw offset. Icon spacing comes from the gap between the first two placeholders.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Scene;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.Events;
using Evtero.Scene.Widgets;

namespace Plugin.VideoSlot {
	public class ReelSceneObject : SceneObject {
		private const int IconsOffset = 1;
		private const int IconsDrawCount = 5;

		private readonly SceneObject[] m_placeholders;
		private readonly Sprite[] m_icons;
		private readonly Vector2D[] m_iconsOffsets;

		private Sprite[] m_extraSprites;
		private Sprite[] m_replacedSprites;

		public float Offset { get; set; }

		private readonly Vector2D m_vReusable = new Vector2D(0, 0);
		private int[] m_config;
		/// <summary>
		/// Overrides per strip position; -1 means the strip's own id is drawn.
		/// </summary>
		private int[] m_injectedIcons;
		private readonly int[] m_iconsMapping;
		private readonly bool[] m_drawMask;

		/// <summary>
		/// The centre of the first placeholder, lifted by one icon step, which is the hidden row
		/// drawn above the visible ones.
		/// </summary>
		private readonly Vector2D m_first;
		private readonly int m_distance;

		private readonly Vector2D m_originReusable;

		public float Length {
			get { return m_distance * m_config.Length; }
		}

		public float ThresholdSquared {
			get { return m_distance * m_distance; }
		}

		public void SetIconVisible(int index, bool visible) {
			m_drawMask[GetInjectedIconIndex(index)] = visible;
		}

		private int m_injectionIndex;

		/// <summary>
		/// Turns a displayed row into a strip position counted back from the injection point: with
		/// 20 positions, injection index 3 and row 5 give (3 - 5 + 20) % 20 = 18.
		/// </summary>
		private int GetInjectedIconIndex(int index) {
			return (m_injectionIndex - index + m_config.Length) % m_config.Length;
		}

		public ReelSceneObject(Game game, IContentManager manager, SceneObject[] placeholders, Sprite[] icons,
			int[] mapping, Vector2D[] iconsOffsets, int[] reelConfig) : base(game, manager) {
			m_placeholders = placeholders;
			m_icons = icons;
			m_iconsMapping = mapping;
			m_iconsOffsets = iconsOffsets;
			m_config = reelConfig;
			m_injectedIcons = new int[m_config.Length];
			SceneObject first = placeholders[0];
			SceneObject second = placeholders[1];
			m_distance = (int) (second.Model.Position.Y - first.Model.Position.Y);
			m_first = new Vector2D((int) (first.Model.Size.Width / 2f),
				(int) (first.Model.Size.Height / 2f - m_distance * IconsOffset));
			m_drawMask = new bool[reelConfig.Length];
			for (int i = 0; i < reelConfig.Length; i++) {
				m_drawMask[i] = true;
				m_injectedIcons[i] = -1;
			}
		}

		/// <summary>
		/// Floors the fraction into a strip position; offset 0.525 on a 20-icon strip gives 10.
		/// </summary>
		public int GetIconIndex(float offset) {
			return (int)(offset * m_config.Length) % m_config.Length;
		}

		public SceneObject GetIconPlaceholder(int index) {
			return m_placeholders[index];
		}

		public List<int> DisplayedIcons { get; private set; }

		public void SetSpinResult(int[] icons) {
			this.DisplayedIcons = new List<int>(icons);
		}

		/// <summary>
		/// Needs SetSpinResult first; result i is written i positions before iconOffset, wrapping
		/// around the strip.
		/// </summary>
		public void InjectIcons(int iconOffset) {
			m_injectionIndex = iconOffset;
			for (int i = 0; i < DisplayedIcons.Count; i++) {
				int index = (iconOffset - i + m_config.Length) % m_config.Length;
				m_injectedIcons[index] = DisplayedIcons[i];
			}
		}

		public void ReplaceInjectionsIcons(int newIndex) {
			for (int i = 0; i < m_injectedIcons.Length; i++) {
				if (m_injectedIcons[i] != -1) m_injectedIcons[i] = newIndex;
			}
		}

		/// <summary>
		/// Clears the positions InjectIcons filled, so it needs the same offset and the same
		/// DisplayedIcons.
		/// </summary>
		public void ResetInjection(int iconOffset) {
			for (int i = 0; i < DisplayedIcons.Count; i++) {
				int index = (iconOffset - i + m_config.Length) % m_config.Length;
				m_injectedIcons[index] = -1;
			}
		}

		/// <summary>
		/// A strip of a different length is ignored, which keeps it the same size as the injection
		/// and draw-mask arrays.
		/// </summary>
		public void SetConfig(int[] config) {
			if (m_injectedIcons.Length == config.Length) {
				m_config = config;
			}
		}

		public void ReplaceIcon(int iconIndex, int iconId) {
			iconIndex = GetInjectedIconIndex(iconIndex);
			if (iconIndex < m_injectedIcons.Length) {
				m_injectedIcons[iconIndex] = iconId;
			}
		}

		public void SetExtraSprites(Sprite[] extras) {
			m_extraSprites = extras;
		}

		public void SetReplacedSprites(Sprite[] sprites) {
			m_replacedSprites = sprites;
		}

		/// <summary>
		/// The i + 1 cancels the one-step lift in m_first, so i = 0 gives the first placeholder's
		/// centre.
		/// </summary>
		public Vector2D GetIconWorldPosition(int i) {
			return Model.WorldPosition + m_first + new Vector2D(0, m_distance * (i + 1));
		}

		protected override void OnTouch(AbstractTouchEvent e) {
			if (e is TouchEvent) DoTouch(e.Touch);
		}

		protected override bool DrawSelf(GameTime time, SpriteBatchManager manager) {
			int[] config = m_config;
			int[] injected = m_injectedIcons;
			int[] mapping = m_iconsMapping;
			float distance = m_distance;
			Sprite[] sprites = m_icons;
			Sprite[] extras = m_extraSprites;
			bool[] drawMask = m_drawMask;
			Vector2D[] iconsOffsets = m_iconsOffsets;

			Vector2D vReusable = m_vReusable;
			Vector2D first = m_first;
			Vector2D originReusable = m_originReusable;

			int startIconIndex = GetIconIndex(Offset);
			// The pixel remainder within one icon: with distance 100, 20 icons and Offset 0.525,
			// 1050 - 1000 = 50, so every row moves down by 50.
			float offsetY = Offset * distance * config.Length - distance * startIconIndex;
			for (int y = 0; y < IconsDrawCount; y++) {
				// Row y shows the strip position one step after the start minus y, wrapped: a
				// start of 10 gives positions 11, 10, 9, 8, 7 for rows 0 to 4.
				int index = (startIconIndex - y + config.Length + IconsOffset) % config.Length;
				if (!drawMask[index]) continue;
				int icon = config[index];
				int inject = injected[index];
				if (inject != -1) icon = inject;
				icon = mapping[icon];
				Sprite sprite = sprites[icon];
				vReusable.Y = offsetY + distance * y;
				Vector2D pos = first + this.model.WorldPosition + vReusable;
				// Extra sprites are chosen by row and drawn beneath the icon, centred by the
				// icon's current frame size.
				if (extras != null && y < extras.Length) {
					Sprite extra = extras[y];
					if (extra.SpriteFrameSheet != null) {
						Size dimension = extra.SpriteFrameSheet.GetFrames()[sprite.Frame].Dimension;
						originReusable.X = (int) (dimension.Width / 2f);
						originReusable.Y = (int) (dimension.Height / 2f);
						extra.Draw(pos, originReusable, 0f,
							Vector2D.One, Color.White, Size.Empty, manager);
					}
				}
				// The per-icon offset moves only the icon or its replacement, not the extra sprite
				// already drawn.
				pos += iconsOffsets[icon];
				if (m_replacedSprites != null && y < m_replacedSprites.Length) {
					Sprite replaced = m_replacedSprites[icon];
					if (replaced.SpriteFrameSheet != null) {
						Size dimension = replaced.SpriteFrameSheet.GetFrames()[sprite.Frame].Dimension;
						originReusable.X = (int) (dimension.Width / 2f);
						originReusable.Y = (int) (dimension.Height / 2f);
						replaced.Draw(pos, originReusable, 0f,
							Vector2D.One, Color.White, Size.Empty, manager);
					}
				} else {
					if (sprite.SpriteFrameSheet != null) {
						Size dimension = sprite.SpriteFrameSheet.GetFrames()[sprite.Frame].Dimension;
						originReusable.X = (int) (dimension.Width / 2f);
						originReusable.Y = (int) (dimension.Height / 2f);
						sprite.Draw(pos, originReusable, 0f,
							Vector2D.One, Color.White, Size.Empty, manager);
					}
				}
			}

			return true;
		}
	}
}
