/*
 * Holds one expanded stack video plus per-icon videos as children and drives their players
 * together. CreateExpandedVideo loads the main video into a wrapper container placed at the given
 * model's position, AddAdditionalVideo attaches icon videos, Start and Pause play or stop all of
 * them, and Clear detaches everything and disposes the main video. A paused flag blocks Start
 * until Pause(false) clears it. This object and the wrapper both get int.MaxValue as DrawOrder.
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

    public class StackVideoObject : SceneObject
    {
        #region Fields
        private SceneObject mainVideoContainer;
        /// <summary>
        /// Set by Pause; while true, Start does nothing, so a Start from outside during a pause
        /// cannot restart playback.
        /// </summary>
        private bool isPaused;
        #endregion Fields

        #region Constructors

        public StackVideoObject(SlotsGame game, IContentManager manager)
            : base(game, manager)
        {
            AdditionalVideos = new List<VideoSceneObject>();
            DrawOrder = int.MaxValue;
        }
        #endregion Constructors

        #region Properties
        public List<VideoSceneObject> AdditionalVideos { get; private set; }

        public VideoSceneObject MainVideo { get; private set; }

        public bool HasVideo
        {
            get
            {
                // False when the file failed to load, since CreateExpandedVideo then returns
                // before setting MainVideo.
                return MainVideo != null && MainVideo.VideoPlayer != null;
            }
        }
        #endregion Properties

        #region Public Methods and Operators

        public void CreateExpandedVideo(string videoFilePath, SceneObjectModel model, bool alignByCenter = true)
        {
            var container = new VideoSceneObject(Game, ContentManager, null) { VideoName = videoFilePath };
            container.Initialize();
            // On a failed load no wrapper is created or attached, so on a first call
            // mainVideoContainer stays null and Clear returns early.
            if (container.VideoPlayer.VideoDecoder == null)
            {
                return;
            }

            container.VideoPlayer.Loop = false;
            container.TextureRenderer.DimensionSource = DimensionSource.Texture;
            // The video takes the model's size and the wrapper takes its position, so centre
            // alignment, when asked for, applies inside the wrapper.
            container.Model.Size = model.Size;
            if (alignByCenter)
            {
                container.Model.VPositionAlignment = VAlignment.Center;
                container.Model.HPositionAlignment = HAlignment.Center;
            }

            container.BlendState = RenderSupport.BlendStatesManager.AlphaBlend;
            mainVideoContainer = new SceneObject(Game, ContentManager);
            mainVideoContainer.AddChild(container);
            mainVideoContainer.DrawOrder = int.MaxValue;
            mainVideoContainer.Model.Position = model.Position;
            MainVideo = container;
            AddChild(mainVideoContainer);
        }

        public void AddAdditionalVideo(VideoSceneObject iconVideo)
        {
            if (iconVideo == null)
            {
                return;
            }

            AdditionalVideos.Add(iconVideo);
            // Icon videos are direct children of this object, not of the wrapper.
            AddChild(iconVideo);
        }

        public void Pause(bool pause)
        {
            // Without a video the pause state is not recorded.
            if (!HasVideo)
            {
                return;
            }

            isPaused = pause;
            if (pause)
            {
                Stop();
            }
            else
            {
                Start();
            }
        }

        public void Start()
        {
            if (isPaused)
            {
                return;
            }
            MainVideo.VideoPlayer.Start();
            AdditionalVideos.ForEach(p => p.VideoPlayer.Start());
        }

        private void Stop()
        {
            MainVideo.VideoPlayer.Stop();
            AdditionalVideos.ForEach(p => p.VideoPlayer.Stop());
        }

        public void Clear()
        {
            if (mainVideoContainer == null)
            {
                return;
            }

            // Players are stopped before their objects are detached and the main video disposed.
            Stop();
            RemoveChild(mainVideoContainer);
            mainVideoContainer.RemoveAllChildren();
            AdditionalVideos.ForEach(p => RemoveChild(p));
            AdditionalVideos.Clear();
            if (HasVideo)
            {
                MainVideo.Dispose();
            }
        }
        #endregion
    }
}
