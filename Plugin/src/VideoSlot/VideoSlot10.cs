/*
 * Drives a video slot whose reels play short per-icon video clips when they stop, with a
 * semi-transparent machine overlay during scatter picks and a twirl-video popup before the first
 * free spin. Create preloads one set of clips for each of five reels. When a reel stops, each
 * matching icon gets a new video object that borrows the preloaded decoder, is placed over the
 * icon and is queued in m_videosToClean. That queue is disposed when spin is pressed, when a bonus
 * or paying scatter stops the slot, and on Destroy. The machine sprite's colour and draw order are
 * saved when scatter processing starts and restored when the scatter finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValvoRix.Infrastructure.Sound;
using ValvoRix.Infrastructure.State;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.Plugin;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.Scene.Resource;
using System.Threading;
using Evtero.Video;

namespace Plugin.VideoSlot
{
	#region class VideoSlot10
    public class VideoSlot10 : SelectableVideoSlot
    {
        #region member variable

        /// <summary>
        /// Draw order given to the free-spin popup video.
        /// </summary>
        private const int DRAWORDER_VIDEO = 1000;

        /// <summary>
        /// Created in CreateSlot and used by OnReelStartBounce, so CreateSlot must run before any
        /// reel bounces.
        /// </summary>
        private Random m_random;
        /// <summary>
        /// Machine sprite draw order saved by OnStartScatterProcessing and put back by
        /// ScatterFinished.
        /// </summary>
        private int m_currentDrawOrder;
        /// <summary>
        /// Machine sprite colour saved alongside m_currentDrawOrder, so the full original colour,
        /// alpha included, comes back after the scatter.
        /// </summary>
        private Color m_currentColor;

        private SceneObject m_freeSpinPopupScene;
        private VideoSceneObject m_freeSpinPopupVideo;

        /// <summary>
        /// Icon ids that have short clips; OnReelStopped animates the same ids 0, 1 and 3.
        /// </summary>
        private readonly int[] m_shortVideosIds = new int[]
                                                  {
                                                      0,
                                                      1,
                                                      3
                                                  };

        #endregion

        #region member property

        /// <summary>
        /// Maps reel index 0 to 4 to that reel's preloaded clips, one per id in m_shortVideosIds.
        /// AnimationIcon skips any reel index that has no entry.
        /// </summary>
        private readonly Dictionary<int, List<ShortVideo>> m_shortVideos = new Dictionary<int, List<ShortVideo>>();
        /// <summary>
        /// Video objects created by AnimationIcon that are still alive. ClearVideosToClean disposes
        /// them and empties the list.
        /// </summary>
        readonly List<VideoSceneObject> m_videosToClean = new List<VideoSceneObject>();

        #endregion

        public VideoSlot10(Slots.Common.Plugin.GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings,
            GameSession gameSession) : base(10, gameService, userSettings, gameSession, false)
        {
        }

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            Slot10 slot = new Slot10(game, commonContentManager);

            // The random source used for the stop sounds is set up here, next to slot creation.
            m_random = new Random();

            return slot;
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);

            // Builds a separate clip list for each of five reels, so each reel has its own
            // decoders; with three ids this loads fifteen clips.
            for (var i = 0;i < 5;i++)
            {
                var list = new List<ShortVideo>();

                for (int j = 0;j < m_shortVideosIds.Length;j++)
                {
                    list.Add(GetShortVideo(m_shortVideosIds[j]));
                }

                m_shortVideos.Add(i, list);
            }

            // Leftover icon videos from the previous spin are disposed as soon as the player
            // presses spin. Destroy removes this handler again.
            SpinPressed += ClearVideosToClean;
        }

        /// <summary>
        /// Loads and initialises the clip for one icon id. The file name uses the id plus one, so
        /// id 3 loads "slot/video_04_short.bik".
        /// </summary>
        private ShortVideo GetShortVideo(int icon)
        {
            var video = new VideoSceneObject(m_game, m_contentManager)
                        {
                            VideoName = string.Format("slot/video_0{0}_short.bik", icon + 1)
                        };

            video.Initialize();

            return new ShortVideo(video, icon);
        }

        protected override int ScatterIconId
        {
            get { return 1; }
        }

        protected int FreeSpinsIconId
        {
            get { return 2; }
        }

        protected int WildIconId
        {
            get { return 4; }
        }

        protected int BonusIconId
        {
            get { return 0; }
        }

        protected override void OnSelectScatterSlot(int selected)
        {
        }

        protected override void OnChooseAnimationStarted()
        {
            if (m_scatterSoundManager != null)
            {
                m_scatterSoundManager.Play("item");
            }
        }

        protected override void OnStartScatterProcessing(IScattterAction action)
        {
            // A fresh sound manager is created for each scatter round from the scatter sounds
            // folder in the game's common package.
            m_scatterSoundManager = BaseSoundManager.Manager(m_game, StateType.MiniGame, new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", "slot/scatter/sounds"));
            m_scatterSoundManager.Play("bg_music");
            m_scatterSoundManager.Play("scatter_started");

            base.OnStartScatterProcessing(action);

            // Saves the sprite's state before changing it. ScatterFinished relies on these values,
            // so it must follow this method.
            var machineSprite = m_scene.FindById<SceneObject>("machine.sprite");

            m_currentDrawOrder = machineSprite.DrawOrder;
            m_currentColor = machineSprite.Model.Color;

            // Keeps the RGB values and sets alpha to 220, making the machine slightly see-through,
            // and moves it to draw order 900 for the pick stage.
            machineSprite.Model.Color = new Color(m_currentColor.R, m_currentColor.G, m_currentColor.B, 220);
            machineSprite.DrawOrder = 900;
        }

        protected override void ScatterFinished(object sender, ScatterFinishedEventArgs e)
        {
            // Uses the manager created in OnStartScatterProcessing, so this method needs that one
            // to have run first.
            m_scatterSoundManager.Stop("bg_music");
            m_scatterSoundManager.Play("scatter_finish");

            base.ScatterFinished(sender, e);
            var machineSprite = m_scene.FindById<SceneObject>("machine.sprite");

            machineSprite.Model.Color = m_currentColor;
            machineSprite.DrawOrder = m_currentDrawOrder;
        }

        protected override void OnWinLineAnimationStarted(int[] icons, List<int> resultWinLineIcons, List<List<int>> viewReels, bool isExpandingWild)
        {
            // If any icon in the win line is the free-spins icon (id 2), reel icon 2 is mapped to
            // the wild (id 4) for the line animation. OnSlotStopped resets this mapping.
            bool foundFreeSpins = false;

            foreach (var icon in icons)
            {
                if (icon == FreeSpinsIconId)
                {
                    foundFreeSpins = true;

                    break;
                }
            }
            if (foundFreeSpins)
            {
                m_slot.SubstituteReelsIcon(FreeSpinsIconId, WildIconId);
            }

            base.OnWinLineAnimationStarted(icons, resultWinLineIcons, viewReels, isExpandingWild);
        }

        protected override void OnSlotStopped()
        {
            // Clips from a spin that ends in a bonus or a paying scatter are disposed here, at the
            // stop, instead of waiting for the next spin press.
            if (m_spinResult.bonus || (m_spinResult.scatter && m_spinResult.scatterType == "PAYING"))
            {
                ClearVideosToClean();
            }

            m_slot.ResetIconsMapping();

            base.OnSlotStopped();
        }

        protected override void OnStartScatter(IScattterAction action)
        {
            // Shows the popup only on the first spin of a free-spin series, when the remaining
            // count still equals the total. Any other scatter goes to the base handler.
            if (IsFreeSpins(m_spinResult) && m_spinResult.freeSpins == m_spinResult.totalFreeSpins)
            {
                ShowFreeSpinPopup(action);
            }
            else
            {
                base.OnStartScatter(action);
            }
        }

        protected override string GetScatterInfoText()
        {
            return "CHOOSE A JOKER";
        }

        /// <summary>
        /// First plays the twirl video inside the slot container. When the video is done, it swaps
        /// the video for the popup scene. A delayed action with a 6000 delay, run on the game
        /// thread's synchronization context, removes the popup scene and finishes the scatter
        /// action. The objects stay in fields until DestroyFreeSpinPopupScene disposes them.
        /// </summary>
        private void ShowFreeSpinPopup(IScattterAction action)
        {
            var builder = new SceneBuilder();

            m_freeSpinPopupScene = builder.BuildScene(m_game, m_contentManager, m_contentManager.Load<SceneResource>("slot/popups/bonus_cham/scene.object"));

            m_freeSpinPopupVideo = new VideoSceneObject(m_game, m_contentManager);
            m_freeSpinPopupVideo.VideoName = "slot/popups/bonus_cham/popap_twirl.bik";
            m_freeSpinPopupVideo.Initialize();
            m_freeSpinPopupVideo.Model.HPositionAlignment = HAlignment.Left;
            m_freeSpinPopupVideo.Model.VPositionAlignment = VAlignment.Top;
            // The video is sized to its decoder's frame, with its position aligned to the top-left
            // corner.
            var size = new Size((int)m_freeSpinPopupVideo.VideoPlayer.VideoDecoder.Description.FrameWidth, (int)m_freeSpinPopupVideo.VideoPlayer.VideoDecoder.Description.FrameHeight);

            m_freeSpinPopupVideo.Model.Size = size;
            m_freeSpinPopupVideo.VideoPlayer.Finish();
            m_freeSpinPopupVideo.DrawOrder = DRAWORDER_VIDEO;

            var container = Scene.FindById<SceneObject>("container");
            container.AddChild(m_freeSpinPopupVideo);

            m_freeSpinPopupVideo.VideoPlayer.Loop = false;

            var repeateToHideAction = Utils.BuildDelayedAction(() =>
                                                               {
                                                                   Scene.RemoveChild(m_freeSpinPopupScene);
                                                                   action.Finish();
                                                               }, 
                                                               6000, m_game.Platform.GameThreadEnvironment.SynchronizationContext);

            // When playback finishes, the video leaves the container and the popup scene is added
            // to the root scene, so the two never show together.
            m_freeSpinPopupVideo.VideoPlayer.Done += () => 
                                                     {
                                                         container.RemoveChild(m_freeSpinPopupVideo);
                                                         
                                                         Scene.AddChild(m_freeSpinPopupScene);
                                                     };
            m_freeSpinPopupVideo.VideoPlayer.Start();
        }

        protected override void OnFreeSpinsStarted()
        {
            DestroyFreeSpinPopupScene();

            base.OnFreeSpinsStarted();
        }

        /// <summary>
        /// Disposes the popup video and scene and nulls the fields. The null checks let this run
        /// both when free spins start and again on Destroy.
        /// </summary>
        private void DestroyFreeSpinPopupScene()
        {
            if (m_freeSpinPopupVideo != null)
            {
                m_freeSpinPopupVideo.Dispose();
                m_freeSpinPopupVideo = null;
            }

            if (m_freeSpinPopupScene != null)
            {
                m_freeSpinPopupScene.Dispose();
                m_freeSpinPopupScene = null;
            }
        }

        protected override void OnReelStartBounce(int reelIndex)
        {
            // When no anticipation sound plays for this reel, one of stop1 to stop5 is played at
            // random; Next(1, 6) excludes 6.
            if (!PlayAnticipationSound(reelIndex))
            {
                var index = m_random.Next(1, 6);

                m_soundManager.PlaySound(string.Format("stop{0}", index));
            }
        }

        /// <summary>
        /// Walks every icon now shown on the stopped reel. Ids 0 and 1 get a clip that hides the
        /// static icon while it plays, id 3 gets a clip drawn over a still visible icon, and other
        /// ids get nothing.
        /// </summary>
        protected override void OnReelStopped(int reelIndex)
        {
            var reel = m_slot.ReelsSceneObjects[reelIndex];

            for (int i = 0; i < reel.DisplayedIcons.Count; i++)
            {
                switch (reel.DisplayedIcons[i])
                {
                    case 0:
                    case 1:
                        AnimationIcon(reel.DisplayedIcons[i], reelIndex, i);
                        break;
                    case 3:
                        AnimationIcon(reel.DisplayedIcons[i], reelIndex, i, false);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Plays one clip over the icon at row i of the reel. It creates a new video object that
        /// shares the decoder of the reel's preloaded clip for that icon, so clips for one reel are
        /// not played from separate copies.
        /// </summary>
        void AnimationIcon(int icon, int reelIndex, int i, bool hideIcon = true)
        {
            // Reel 4 gets no clip when the spin is a bonus with exactly one win line, or when it
            // is a scatter.
            if (m_spinResult.bonus && m_spinResult.winLines.Count == 1 && reelIndex == 4)
            {//-- consider that old bonus game starts with winlines, not scatter
                return;
            }

            if (m_spinResult.scatter && reelIndex == 4)
            {
                return;
            }

            List<ShortVideo> shortVideos = null;

            if (!m_shortVideos.TryGetValue(reelIndex, out shortVideos))
            {
                return;
            }

            var video = new VideoSceneObject(m_game, m_contentManager);
            
            foreach (var shortVideo in shortVideos)
            {
                if (shortVideo.IconId == icon)
                {
                    video.VideoPlayer.VideoDecoder = shortVideo.m_video.VideoPlayer.VideoDecoder;

                    break;
                }
            }

            video.VideoPlayer.Loop = false;
            video.Effect = new YUVConversion(m_game.RenderSupport);

            var iconModel = m_slot.ReelsSceneObjects[reelIndex].GetIconPlaceholder(i).Model;

            // Centre of the icon placeholder: position minus origin plus half the size. For
            // example, position (100, 200), origin (0, 0) and size 120x100 give a centre of (160,
            // 250).
            var pos = iconModel.Position - new Vector2D(iconModel.Origin) + new Vector2D(iconModel.Size.Width / 2f, iconModel.Size.Height / 2f);

            // Moves back by half the frame size so the clip is centred on the icon, then adds a
            // per-icon offset. With the centre (160, 250) and a 200x180 frame, the result is (60,
            // 160) plus the offset.
            video.Model.Position = new Vector2D((int)(pos.X - video.VideoPlayer.VideoDecoder.Description.FrameWidth * 0.5f),
                                                (int)(pos.Y - video.VideoPlayer.VideoDecoder.Description.FrameHeight * 0.5f)) + m_slot.IconsOffsets[icon];

            // Maximum draw order keeps the clip above every other object in the container.
            video.DrawOrder = int.MaxValue;

            var container = m_slot.Scene.FindById<SceneObject>("container");
            
            video.Model.CalculateWorldParams(container.Model);

            container.AddChild(video);

            // Copies the row index so the handlers below capture a fixed value.
            var index = i;
            if (hideIcon)
            {
                // The static icon is hidden only once playback has actually started.
                video.VideoPlayer.Started += () =>
                                             {
                                                 m_slot.ReelsSceneObjects[reelIndex].SetIconVisible(index, false);
                                             };
            }

            m_soundManager.PlayStreamedSound(string.Format("icon_0{0}", (icon + 1)));

            // Both Stopped and Done show the icon again, so it comes back whether the clip is
            // interrupted or finishes. Done also removes the clip from the container.
            video.VideoPlayer.Stopped += () =>
                                {
                                    m_slot.ReelsSceneObjects[reelIndex].SetIconVisible(index, true);
                                };

            video.VideoPlayer.Done += () =>
                                      {
                                          m_slot.ReelsSceneObjects[reelIndex].SetIconVisible(index, true);
                                          video.Visible = false;

                                          container.RemoveChild(video);
                                      };

            // Tracked so the object is disposed on the next spin press, on a bonus or paying
            // scatter stop, or on Destroy.
            m_videosToClean.Add(video);

            video.VideoPlayer.Start();
        }

        /// <summary>
        /// Disposes every preloaded clip and empties the map. AnimationIcon finds no reel entries
        /// after this.
        /// </summary>
        private void ClearShortVideos()
        {
            foreach (var pair in m_shortVideos)
            {
                foreach (var video in pair.Value)
                {
                    video.Dispose();
                }
            }
            m_shortVideos.Clear();
        }

        protected override SceneObject CreateScatterPopup(ScatterFinishedEventArgs e)
        {
            return base.CreateScatterPopup(e);
        }

        /// <summary>
        /// Hides each tracked clip and stops it only while its player and decoder exist, then
        /// disposes it and empties the list.
        /// </summary>
        void ClearVideosToClean()
        {
            foreach (var video in m_videosToClean)
            {
                video.Visible = false;
                if (video.VideoPlayer != null && video.VideoPlayer.VideoDecoder != null)
                {
                    video.VideoPlayer.Stop();
                }
                video.Dispose();
            }
            m_videosToClean.Clear();
        }

        /// <summary>
        /// Releases the popup, the transient clips and then the preloaded clips, and removes the
        /// spin handler before the base teardown.
        /// </summary>
        public override void Destroy()
        {
            DestroyFreeSpinPopupScene();
            ClearVideosToClean();
            ClearShortVideos();

            SpinPressed -= ClearVideosToClean;

            base.Destroy();
        }
    }

    #endregion

    #region ShortVideo

    /// <summary>
    /// Pairs a preloaded clip with the icon id it animates; AnimationIcon looks clips up by IconId.
    /// </summary>
    public class ShortVideo: IDisposable
    {
        public VideoSceneObject m_video;
        public int IconId;

        public ShortVideo(VideoSceneObject video, int icon)
        {
            m_video = video;
            IconId = icon;
        }

        public void Dispose()
        {
            // Disposing the pair disposes the wrapped video object.
            m_video.Dispose();
        }
    }

    #endregion
}
