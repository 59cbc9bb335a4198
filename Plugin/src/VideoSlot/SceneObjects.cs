/*
 * Two scene objects that keep lists of drawables and draw them each frame in DrawSelf, handing
 * each item the object's own model. Callers fill the lists with the Add methods and empty them all
 * at once with ClearLines, since nothing removes a single entry. Both DrawSelf overrides return
 * false.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Scene;
using Evtero.Graphics;
using Evtero.Content;
using Evtero.Input;
using Evtero.Events;
using Evtero.States;
using Evtero.SceneV2.Widgets;
using Slots;
using Slots.Common;

namespace Plugin.VideoSlot {
	/// <summary>
	/// Plain lines are drawn first and visible win lines after them, so win lines end up on top.
	/// </summary>
	public class LinesSceneObject : SceneObject {
	    private List<Line> m_lines = new List<Line>();
		private List<WinLine> m_winLines = new List<WinLine>();

		public LinesSceneObject(Game game, IContentManager manager) : base(game, manager) { }

		public void AddLine(Line line) {
			m_lines.Add(line);
		}

		public void AddWinLine(WinLine line) {
			m_winLines.Add(line);
		}

		/// <summary>
		/// Empties both plain and win lines.
		/// </summary>
		public void ClearLines() {
			m_lines.Clear();
			m_winLines.Clear();
		}

		protected override bool DrawSelf(GameTime time, SpriteBatchManager batchManager)
		{
			if (m_lines != null) {
				foreach (Line line in m_lines) {
					// Plain lines have no visibility check, so every stored line is drawn.
					line.Draw(this.model, batchManager);
				}
			}
			if (m_winLines != null) {
				foreach (WinLine line in m_winLines) {
					if (line.IsVisible) {
						// A hidden win line is skipped but stays in the list, so it shows again
						// once it becomes visible.
						line.Draw(this.model, batchManager, null);
					}
				}
			}
			return false;
		}
	}

	public class AnimatedIconSceneObject : SceneObject {
        private List<AnimatedIcon> m_animatedIcons = new List<AnimatedIcon>();

		public AnimatedIconSceneObject(Game game, IContentManager manager) : base(game, manager) { }

		public void AddAnimatedIcon(AnimatedIcon icon) {
			m_animatedIcons.Add(icon);
		}

		/// <summary>
		/// Removes all animated icons.
		/// </summary>
		public void ClearLines() {
			m_animatedIcons.Clear();
		}

		protected override bool DrawSelf(GameTime time, SpriteBatchManager batchManager)
		{
			if (m_animatedIcons != null) {
				foreach (var icon in m_animatedIcons) {
					if (icon.IsVisible) {
						// A hidden icon is skipped here but is only removed by ClearLines.
						icon.Draw(this.model, batchManager, null);
					}
				}
			}
			return false;
		}
	}
}
