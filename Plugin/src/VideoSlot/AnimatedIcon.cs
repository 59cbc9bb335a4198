/*
 * Holds a fixed array of drawable icons with a parallel visibility flag for each one, and draws
 * only the entries that are flagged visible and not null. Entries that are IconVideo can be
 * started and stopped together, and other entries are skipped there. The per-icon flags start
 * true. IsVisible is a separate flag that starts false, and Draw does not read it.
 */
using Evtero.Graphics;
using Evtero.Scene;

namespace Plugin.VideoSlot
{
	public class AnimatedIcon
	{
		private readonly IDrawableIcon[] m_videos;
		/// <summary>
		/// Same length as m_videos, and index i controls m_videos[i].
		/// </summary>
		private readonly bool[] m_visible;

		public bool IsVisible { get; set; }

		public AnimatedIcon(IDrawableIcon[] videos)
		{
			m_videos = videos;

			m_visible = new bool[m_videos.Length];

			for (var i = 0; i < m_visible.Length; i++)
			{
				m_visible[i] = true;
			}

			IsVisible = false;
		}

		public void SetAnimatedIconsVisible(bool visible)
		{
			for (var i = 0; i < m_visible.Length; i++)
			{
				m_visible[i] = visible;
			}
		}

		/// <summary>
		/// Every icon placed at (x, y) changes, so several icons in one cell all follow the same
		/// flag.
		/// </summary>
		public void SetAnimatedIconVisible(int x, int y, bool visible)
		{
			for (var i = 0; i < m_videos.Length; i++)
			{
				var video = m_videos[i];

			    // Null entries are skipped here, as they are in Draw.
			    if (video == null) continue;

			    if (video.X != x || video.Y != y) continue;

			    m_visible[i] = visible;
			}
		}

		public void StartVideo()
		{
			foreach (var drawableIcon in m_videos)
			{
			    var video = drawableIcon as IconVideo;

			    if (video == null) continue;

			    video.Start();
			}
		}

		public void StopVideo()
		{
            foreach (var drawableIcon in m_videos)
            {
                var video = drawableIcon as IconVideo;

                if (video == null) continue;

                video.Stop();
            }
		}

		public void Draw(SceneObjectModel relative, SpriteBatchManager batchManager, Effect effect)
		{
			if (m_videos.Length == 0)
			{
				return;
			}

			for (var i = 0; i < m_videos.Length; i++)
			{
				if (!m_visible[i] || m_videos[i] == null)
				{
					continue;
				}

				m_videos[i].Draw(relative, batchManager);
			}
		}
	}
}
