/*
 * Shows transformation videos in place of wild icon videos when a wild icon is part of a winning
 * line. Load reads up to twenty video paths from the machine map and keeps one VideoPlayer per key
 * from 1 to 20 in a shared dictionary. FillVideos picks the first non-wild icon on the line, and
 * CreateTransformationVideo looks up that icon's player at key icon + 1. Unload clears only the
 * decoders, so a later Load reattaches them to the same players, while Dispose disposes and
 * removes the players.
 */
using System;
using System.Collections.Generic;
using Plugin.Windows.Plugins.Plugin;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Evtero;
using Evtero.Content;
using Evtero.Video;
using System.IO;

namespace Plugin.VideoSlot
{
    public class Slot10: TouchableSlot
    {
        /// <summary>
        /// The {0:d2} format pads to two digits, so j = 0 reads "transformationVideo_01".
        /// </summary>
        private const string TRANSFORMATION_VIDEOS_PATTERN = "transformationVideo_{0:d2}";
        private const int TRANSFORMATION_ICONS_COUNT = 20;
        protected int WildIcon
        {
            get
            {
                return 3;
            }
        }
		private const int FREE_SPIN_ID = 2;
		public override int FreeSpinIconId {
			get {
				return FREE_SPIN_ID;
			}
		}
		
        private IContentManager m_contentManager = null;
        private Dictionary<int, VideoPlayer> m_transformationVideos = null;

        public Slot10(SlotsGame game, IContentManager commonContentManager)
            : base(game, commonContentManager)
        {
            m_contentManager = commonContentManager;

            m_transformationVideos = new Dictionary<int, VideoPlayer>();
        }

        public override void Load()
        {
            base.Load();
            LoadTransformationVideos();
        }

         private void LoadTransformationVideos() 
        {
            if (m_transformationVideos == null)
            {
                return;
            }

            for (int j = 0; j < TRANSFORMATION_ICONS_COUNT; j++)
			{
                VideoPlayer trVideoPlayer = null;
				// A player that still has a decoder is skipped, so a repeated Load only fills in
				// the keys whose decoders are missing, such as those cleared by Unload.
				m_transformationVideos.TryGetValue(j + 1, out trVideoPlayer);
				if (trVideoPlayer != null && trVideoPlayer.VideoDecoder != null)
				{
					continue;
				}
                Stream stream = null;
                string str = Configuration.GetValue(ConfigurationSectionType.MachineMap,
                    String.Format(TRANSFORMATION_VIDEOS_PATTERN, j + 1));
				// With no configuration entry or no stream, the key is left as it was, and
				// CreateTransformationVideo later returns null for it.
				if (str != null) 
                {
					stream = m_contentManager.OpenStream(str);
				}
                if (stream != null)
				{
					// A player kept from an earlier load gets a new decoder instead of being
					// replaced, so the dictionary keeps one instance per key.
					if (m_transformationVideos.ContainsKey(j + 1))
					{
                        m_transformationVideos[j + 1].VideoDecoder = m_game.Platform.ContentProviderFactory.GetVideoDecoder(stream);
					}
					else
					{
                        var trVideoPlayer2 = new VideoPlayer(m_game.Platform, m_game);
                        trVideoPlayer2.VideoDecoder = m_game.Platform.ContentProviderFactory.GetVideoDecoder(stream);
                        m_transformationVideos.Add(j + 1, trVideoPlayer2);
					}
				}
			}
        }

		protected override void FillVideos(ref List<IDrawableIcon> videos, int icon, int pos, WinLineResult resultWinLine, List<List<int>> viewReels)
		{
			IconVideo video = CreateIconVideo(icon, pos);
			if (video == null)
			{
				return;
			}
			// The value stays -1 when every icon on the line is wild, and that falls back to the
			// plain video.
			int nonWildIcon = -1;
			foreach (int iconPos in resultWinLine.icons)
			{
				// Positions are flattened, with column = iconPos % ReelsCount and row = iconPos /
				// ReelsCount. For example, with 5 reels, 7 gives column 2 and row 1.
				int x = iconPos % Slot.ReelsCount;
				int y = iconPos / Slot.ReelsCount;
				List<int> list = viewReels[y];
				if (list[x] != this.WildIcon)
				{
					nonWildIcon = list[x];
					break;
				}
			}
            // The free spin icon's video plays once.
            if (icon == FREE_SPIN_ID)
            {
                video.VideoPlayer.Loop = false;
            }
			// A nonWildIcon of 0 or less also falls back to the plain video, so icon 0 never gets a
			// transformation.
			if (icon != this.WildIcon || nonWildIcon <= 0)
			{
				videos.Add(video);
			}
			else
			{
				// When no player exists for this icon, nothing is added for this position, not
				// even the plain video.
				IconVideo item = this.CreateTransformationVideo(nonWildIcon, pos);
				if (item == null)
				{
					return;
				}
				videos.Add(item);
			}
		}

        protected IconVideo CreateTransformationVideo(int icon, int pos)
        {
            VideoPlayer trVideoPlayer = null; 
            // Icon n maps to key n + 1, so icon 4 uses the player loaded from
            // "transformationVideo_05".
            m_transformationVideos.TryGetValue(icon + 1, out trVideoPlayer);
            if (trVideoPlayer == null)
            {
                return null;
            }
            int x = pos % Slot.ReelsCount;
            int y = pos / Slot.ReelsCount;
            // The video plays where the wild icon stands, so it takes the wild icon's offset
            // rather than the offset of the icon it shows.
            Vector2D position = base.ReelsSceneObjects[x].GetIconWorldPosition(y) + this.IconsOffsets[this.WildIcon];
            return new IconVideo(trVideoPlayer, m_game, icon, x, y, position);
        }

        public override void Dispose()
        {
            // The plugin that made this slot owns the content manager and disposes it.
            m_contentManager = null;
           
            // Each player is disposed before the dictionary is cleared, so no player is dropped
            // without being released.
            foreach (var i in m_transformationVideos)
            {
                i.Value.Dispose();
            }
            m_transformationVideos.Clear();

            base.Dispose();
        }

        public override void Unload()
		{
			// The players stay in the dictionary with null decoders, and Load sets new decoders on
			// them.
			foreach (KeyValuePair<int, VideoPlayer> current in this.m_transformationVideos)
			{
				if (current.Value != null && current.Value.VideoDecoder != null)
				{
					current.Value.VideoDecoder = null;
				}
			}
			base.Unload();
		}
		
		/// <summary>
		/// Both the initial video and the final video are requested for this slot.
		/// </summary>
		protected override bool IsNeedInitialVideo(){return true;}
		protected override bool IsNeedFinalVideo(){return true;}
    } 
}
