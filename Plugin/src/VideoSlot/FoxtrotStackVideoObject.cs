/*
 * Plays a single non-looping video, sized and centred, together with a list of icon videos drawn
 * relative to this object. CreateExpandedVideo loads the video and hooks its player's Started and
 * Done events, which show or hide this object and the main video and start or stop every icon
 * video. Pause affects only the icon videos, and Clear empties their list but leaves the main
 * video in place.
 */
namespace Plugin.VideoSlot
{
    using System.Collections.Generic;

    using Evtero;
    using Evtero.Content;
    using Evtero.Graphics;
    using Evtero.Scene;
    using Evtero.Video;

    using Slots.Common;

    public class FoxtrotStackVideoObject : SceneObject
    {
        #region Constructors

        public FoxtrotStackVideoObject(SlotsGame game, IContentManager manager)
            : base(game, manager)
        {
            AdditionalVideos = new List<IconVideo>();
        }
        #endregion Constructors

        #region Properties
        public List<IconVideo> AdditionalVideos { get; private set; }

        public VideoSceneObject MainVideo { get; private set; }
        #endregion Properties

        #region Public Methods and Operators

        public bool HasVideo
        {
            get
            {
                return MainVideo != null;
            }
        }

        public void CreateExpandedVideo(string videoFilePath, Size size)
        {
            var container = new VideoSceneObject(this.Game, this.ContentManager, null) { VideoName = videoFilePath };
            container.Initialize();
            // A null decoder means the file did not load; returning here leaves MainVideo unset,
            // so HasVideo stays false and no player events are hooked.
            if (container.VideoPlayer.VideoDecoder == null)
            {
                return;
            }

            container.VideoPlayer.Loop = false;
            container.TextureRenderer.DimensionSource = DimensionSource.Texture;
            container.Model.Size = size;
            container.Model.VPositionAlignment = VAlignment.Center;
            container.Model.HPositionAlignment = HAlignment.Center;

            // Visibility follows playback: Start shows this object and the main video when the
            // player starts, and Done hides them again when it ends.
            container.VideoPlayer.Started += Start;
            container.VideoPlayer.Done += Done;
            MainVideo = container;
        }

        public void AddAdditionalVideo(IconVideo iconVideo)
        {
            if (iconVideo == null)
            {
                return;
            }

            AdditionalVideos.Add(iconVideo);
        }

        /// <summary>
        /// Only the icon videos are stopped or restarted; the main video's player is not touched
        /// here.
        /// </summary>
        public void Pause(bool pause)
        {
            if (pause)
            {
                AdditionalVideos.ForEach(p => p.Stop());
            }
            else
            {
                AdditionalVideos.ForEach(p => p.Start());
            }
        }

        private void Start()
        {
            Visible = true;
            MainVideo.Visible = true;
            AdditionalVideos.ForEach(p => p.Start());
        }

        private void Done()
        {
            Visible = false;
            MainVideo.Visible = false;
            AdditionalVideos.ForEach(p => p.Stop());
        }

        public void Clear()
        {
            AdditionalVideos.Clear();
        }

        /// <summary>
        /// Each icon video is passed this object's model when drawn, so their placement is tied to
        /// this object.
        /// </summary>
        protected override bool DrawSelf(GameTime time, SpriteBatchManager batchManager)
        {
            if (AdditionalVideos == null)
            {
                return false;
            }

            foreach (var video in AdditionalVideos)
            {
                video.Draw(this.model, batchManager);
            }
        
            return false;
        }
        #endregion
    }
}
