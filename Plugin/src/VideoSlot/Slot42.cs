/*
 * Slot that asks a SuperStackDetector for a stack of at least 3 by 3 positions and plays one
 * expanded video over it. FillVideos records the icon at each position into m_iconMap,
 * GetSuperStack pads that map for the detector, and GetAdditionalVideoAction turns a valid result
 * into a StackVideoObject driven by a VideoAction. The action's Beginning and Done handlers hide
 * and restore the covered reel icons, raise AdditionalVideoStarted and AdditionalVideoFinished,
 * and remove the video, which ClearLines and Dispose also do. It also swaps in stack-aware
 * anticipation items.
 */
namespace Plugin.VideoSlot
{
    using System;
    using System.Collections.Generic;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Content;
    using Evtero.Scene;
    using Slots.Common;
    using Slots.Common.Plugin.Model;

    internal class Slot42 : Slot
    {
        #region Fields
        /// <summary>
        /// Smallest stack width and height handed to the detector: 3 by 3.
        /// </summary>
        private const int MinStackSize = 3;
        private const int ToocanId = 5;
        private const int ButterflyId = 8;
        #endregion Fields

        #region Methods
        public Slot42(SlotsGame game, IContentManager commonContentManager)
            : base(game, commonContentManager)
        {
            slotContentManager = commonContentManager;
        }

        /// <summary>
        /// Only the first icon reported for a position is kept; later calls for the same position
        /// leave the map unchanged.
        /// </summary>
        protected override void FillVideos(ref List<IDrawableIcon> videos, int icon, int pos, WinLineResult resultWinLine, List<List<int>> viewReels)
        {
            if (!m_iconMap.ContainsKey(pos))
            {
                m_iconMap.Add(pos, icon);
            }

            base.FillVideos(ref videos, icon, pos, resultWinLine, viewReels);
        }

        /// <summary>
        /// The scatter amount ignores scatterAmount and is one more than wildAmount, e.g. 2 wilds
        /// give 3.
        /// </summary>
        protected override int GetScatterAmount(int wildAmount, int scatterAmount)
        {
            return wildAmount + 1;
        }

        protected override Dictionary<int, AnticipationItem> InitAnticipator(SceneObject scene, IContentManager cm)
        {
            var result = new Dictionary<int, AnticipationItem>();
            foreach (var index in AnticipationIndexes)
            {
                // Every anticipation index gets a StackAnticipationItem built for 5 reels.
                result.Add(index, new StackAnticipationItem(Configuration, m_game, cm, scene, index, 5));
            }

            return result;
        }

        protected override bool GetAnticipationFlagValue(int reelIndex, AnticipationItem anticipationItem)
        {
            var stackAnticipationItem = anticipationItem as StackAnticipationItem;
            // Stack items answer through their own speed-up flag; any other item falls back to the
            // base rule.
            return stackAnticipationItem == null ? base.GetAnticipationFlagValue(reelIndex, anticipationItem) : stackAnticipationItem.GetAnticipationFlagValue(reelIndex, stackAnticipationItem);
        }

        public SuperStackDescription GetSuperStack(SpinResult result)
        {
            // Positions that never reported an icon are filled with -1 so the detector finds an
            // entry for every cell of the ReelsCount by IconsCount grid.
            for (int i = 0; i < ReelsCount * IconsCount; i++)
            {
                if (!m_iconMap.ContainsKey(i))
                {
                    m_iconMap.Add(i, -1);
                }
            }

            var detector = new SuperStackDetector(new Size(MinStackSize, MinStackSize), new Size(ReelsCount, IconsCount), new List<int> { 2, 3 })
            {
                IconOrdinalPositionMap = m_iconMap
            };
            
            // When the detector finds nothing, a new empty description is returned instead of
            // null, and callers check IsValid.
            return detector.GetSuperStack(result) ?? new SuperStackDescription();
        }

        protected override AbstractIntervalAction GetAdditionalVideoAction(SpinResult result)
        {
            var superStack = GetSuperStack(result);
            if (superStack.IsValid)
            {
                // The placeholder id comes from the stack's position, size and icon; if the scene
                // has no such placeholder, no video is played.
                var videoPlaceholder = Scene.FindById<SceneObject>(GetVideoPlaceholderName(superStack));
                if (videoPlaceholder != null)
                {
                    stackParent = videoPlaceholder.SceneParent;
                    var container = new StackVideoObject(m_game, slotContentManager);
                    container.CreateExpandedVideo(GetVideoFilePath(superStack), videoPlaceholder.Model, true);
                    if (container.HasVideo)
                    {
                        superStack.AdditionalIcons.ForEach(icon => container.AddAdditionalVideo(CreateAdditionalVideo(icon)));
                        stackParent.AddChild(container);
                        StackVideo = container;
                        var action = new VideoAction(container.MainVideo.VideoPlayer);
                        // Runs once when the action begins: videos start, the covered reel icons
                        // are hidden, and outside free spins the slot goes idle before listeners
                        // get the icon id.
                        Utils.SubscribeFireOnceEvent(a => action.Beginning += a, a => action.Beginning -= a, () =>
                        {
                            PlayLinesSound = true;
                            StackVideo.Start();
                            SetAdditionalIconsVisibility(superStack, false);
                            if (!this.IsFreeSpins(result))
                            {
                                ToIdle();
                            }

                            if (AdditionalVideoStarted != null)
                            {
                                AdditionalVideoStarted(superStack.IconId);
                            }
                        });
                        // Runs once when the video ends: the stack video is detached and the
                        // hidden reel icons are shown again before listeners are told.
                        Utils.SubscribeFireOnceEvent(a => action.Done += a, a => action.Done -= a, () =>
                        {
                            RemoveAdditionalVideo();
                            SetAdditionalIconsVisibility(superStack, true);
                            if (AdditionalVideoFinished != null)
                            {
                                AdditionalVideoFinished();
                            }
                        });
                        return action;
                    }
                }
            }
            
            // Callers always receive an action; an EmptyAction is returned when there is no valid
            // stack, no placeholder or no loaded video.
            return new EmptyAction();
        }

        protected VideoSceneObject CreateAdditionalVideo(IconInfo icon)
        {
            var iconVideoPlayer = m_videos[icon.IconId];
            var iconVideo = new VideoSceneObject(m_game, slotContentManager, iconVideoPlayer);
            var width = (int)iconVideoPlayer.VideoDecoder.Description.FrameWidth;
            var height = (int)iconVideoPlayer.VideoDecoder.Description.FrameHeight;
            // The cell placeholder is found by one-based row then reel, e.g. RowId 0 and ReelId 2
            // give slot13.placeholder.
            var iconPlaceholder = Scene.FindById<SceneObject>(string.Format("slot{0}{1}.placeholder", icon.RowId + 1, icon.ReelId + 1));
            var centralTopPosition = iconPlaceholder.Model.Position - new Evtero.Vector2D(iconPlaceholder.Model.Origin) + new Evtero.Vector2D(iconPlaceholder.Model.Size.Width * 0.5f, iconPlaceholder.Model.Size.Height * 0.5f);
            // The video is centred on the cell: a placeholder at (100,200) with zero origin and
            // size 150x120 has centre (175,260), so a 200x160 frame starts at (75,180) before the
            // icon's offset is added.
            iconVideo.Model.Position = new Evtero.Vector2D(centralTopPosition.X - (width * 0.5f), centralTopPosition.Y - (height * 0.5f)) + IconsOffsets[icon.IconId];
            iconVideo.BlendState = Scene.RenderSupport.BlendStatesManager.AlphaBlend;
            return iconVideo;
        }

        private static string GetVideoPlaceholderName(SuperStackDescription superStack)
        {
            string additionalSign = string.Empty;
            if (superStack.IconId == ToocanId)
            {
                if (!superStack.Size.Equals(new Size(3, 4)))
                {
                    additionalSign = "_t";
                }
            }
            else if (superStack.IconId == ButterflyId)
            {
                additionalSign = "_b";
            }

            // Example: icon 5 at position (1,0) with size 3x3 gives video10_3x3_t.placeholder, at
            // 3x4 it gives video10_3x4.placeholder; icon 8 always gets _b and other icons no
            // suffix.
            return string.Format("video{0}{1}_{2}x{3}{4}.placeholder", superStack.Position.X, superStack.Position.Y, superStack.Size.Width, superStack.Size.Height, additionalSign);
        }

        private void SetAdditionalIconsVisibility(SuperStackDescription superStackDescription, bool visible)
        {
            superStackDescription.AdditionalIcons.ForEach(p => m_reelsSceneObjects[p.ReelId].SetIconVisible(p.RowId, visible));
        }

        private static string GetVideoFilePath(SuperStackDescription superStackDescription)
        {
            // IconId is written one-based and padded to two digits: icon 5 at 3x3 gives
            // slot/video_06_3x3.bik.
            return string.Format("slot/video_{0:D2}_{1}x{2}.bik", superStackDescription.IconId + 1, superStackDescription.Size.Width, superStackDescription.Size.Height);
        }

        public override void ClearLines()
        {
            RemoveAdditionalVideo();
            PlayLinesSound = false;
            base.ClearLines();
        }

        private void RemoveAdditionalVideo()
        {
            if (StackVideo == null || stackParent == null)
            {
                return;
            }

            // StackVideo is cleared before the child is removed, so a later call, from ClearLines
            // or the Done handler, returns early.
            var video = StackVideo;
            StackVideo = null;
            stackParent.RemoveChild(video);
            video.Clear();
        }

        public override void Dispose()
        {
            RemoveAdditionalVideo();
            // The plugin that made this slot owns the content manager passed in and disposes it.
            slotContentManager = null;

            base.Dispose();
        }

        public void Pause(bool pause)
        {
            if (StackVideo != null)
            {
                StackVideo.Pause(pause);
            }
        }
        #endregion Methods

        #region Properties
        public StackVideoObject StackVideo { get; private set; }

        public bool PlayLinesSound { get; set; }
        #endregion Properties

        #region Events
        public event Action<int> AdditionalVideoStarted;

        public event Action AdditionalVideoFinished;
        #endregion Events

        #region Data members
        private IContentManager slotContentManager;

        /// <summary>
        /// Parent of the placeholder; the stack video is attached here and RemoveAdditionalVideo
        /// detaches it from here.
        /// </summary>
        private SceneObject stackParent;
        #endregion Data members
    }
}
