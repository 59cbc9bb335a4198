/*
 * Finds super stacks of matching icons in a slot's result grid and plays one large video over the
 * stack. It also plays extra videos for the icons the stack does not cover, and raises start and
 * done events around that playback. FillVideos and GetSuperStack build a position-to-icon map that
 * the detector reads. GetAdditionalVideoAction then places the stack video and returns the action
 * that drives it. Stop also decides which reels get anticipation, using a reel-by-reel icon check
 * whose flags UpdateAnticipationReel reads later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.VideoSlot
{
    internal class Slot21 : Slot
    {
        /// <summary>
        /// Smallest stack the detector accepts, in both directions (3 reels by 3 rows).
        /// </summary>
        private const int MinStackSize = 3;
        private IContentManager m_slotContentManager;
        private const int WildIconId = 2;

        /// <summary>
        /// Both events pass the stack's IconId plus 1.
        /// </summary>
        public event Action<int> AdditionalVideoStarted;
        public event Action<int> AdditionalVideoDone;

        /// <summary>
        /// The stack video currently attached to the scene, or null when none is showing.
        /// </summary>
        public StackVideoObject StackVideo { get; private set; }

        public Slot21(SlotsGame game, IContentManager commonContentManager)
            : base(game, commonContentManager)
        {
            m_slotContentManager = commonContentManager;
        }

        /// <summary>
        /// Records the first icon seen at each flat position. Later calls for the same position
        /// keep the first value.
        /// </summary>
        protected override void FillVideos(ref List<IDrawableIcon> videos, int icon,
                                           int pos, WinLineResult resultWinLine, List<List<int>> viewReels)
        {
            if (!m_iconMap.ContainsKey(pos))
            {
                m_iconMap.Add(pos, icon);
            }
            base.FillVideos(ref videos, icon, pos, resultWinLine, viewReels);
        }

        public override string GetAnticipationSound(int reelIndex)
        {
            // The reel index is not used. Any entry in anticipation gives the same sound name,
            // otherwise null.
            string anticipationSound = null;
            foreach (var kvp in m_anticipationMap)
            {
                if (kvp.Value.IsAnticipation)
                {
                    return "anticipationSound_8_0";
                }
            }
            return anticipationSound;
        }

        public SuperStackDescription GetSuperStack(SpinResult result)
        {
            // Positions never filled by FillVideos are set to -1, so the detector sees a complete
            // ReelsCount by IconsCount map.
            for (var i = 0; i < Slot.IconsCount * Slot.ReelsCount; i++)
            {
                if (!m_iconMap.ContainsKey(i))
                {
                    m_iconMap.Add(i, -1);
                }
            }
            var detector = new SuperStackDetector(new Size(MinStackSize, MinStackSize),
                                                  new Size(Slot.ReelsCount, Slot.IconsCount), new List<int> {WildIconId})
                           {IconOrdinalPositionMap = m_iconMap};
            // A null result from the detector is replaced by a default description, which callers
            // test through IsValid.
            return detector.GetSuperStack(result) ??
                   new SuperStackDescription();
        }

        protected override AbstractIntervalAction GetAdditionalVideoAction(SpinResult result)
        {
            var superStack = GetSuperStack(result);
            if (superStack.IsValid)
            {
                // The placeholder id joins the stack's reel position and width. For example, a
                // stack at X 1 with width 3 looks up "video13.placeholder". If no such placeholder
                // exists, an EmptyAction is returned.
                var parent = Scene.FindById<SceneObject>(string.Format("video{0}{1}.placeholder",
                                                                        superStack.Position.X, superStack.Size.Width));
                if (parent != null)
                {
                    stackParent = parent.SceneParent;
                    var videoObject = new StackVideoObject(m_game, m_slotContentManager);
                    // If the video file cannot be loaded, HasVideo stays false and an EmptyAction
                    // is returned instead.
                    videoObject.CreateExpandedVideo(GetVideoFilePath(superStack),
                                                    parent.Model, false);
                    if (videoObject.HasVideo)
                    {
                        superStack.AdditionalIcons.ForEach(icon =>
                                                           videoObject.AddAdditionalVideo(
                                                               CreateAdditionalVideo(icon)));
                        stackParent.AddChild(videoObject);
                        StackVideo = videoObject;
                        var videoAction = new VideoAction(videoObject.MainVideo.VideoPlayer);
                        // The start handler fires once. It starts the stack and extra videos,
                        // hides the covered icons, and returns the reels to idle outside free
                        // spins.
                        Utils.SubscribeFireOnceEvent(
                            (action) => videoAction.Beginning += action,
                            (action) => videoAction.Beginning -= action,
                            () =>
                            {
                                StackVideo.Start();
                                SetAdditionalIconsVisibility(superStack, false);
                                if (!IsFreeSpins(result))
                                {
                                    ToIdle();
                                }
                                if (AdditionalVideoStarted != null)
                                {
                                    AdditionalVideoStarted(superStack.IconId + 1);
                                }
                            });
                        // The done handler also fires once. It raises the event, then detaches the
                        // stack video and shows the hidden icons again.
                        Utils.SubscribeFireOnceEvent(
                            (action) => videoAction.Done += action,
                            (action) => videoAction.Done -= action,
                            () =>
                            {
                                if (AdditionalVideoDone != null)
                                {
                                    AdditionalVideoDone(superStack.IconId + 1);
                                }
                                RemoveAdditionalVideo();
                                SetAdditionalIconsVisibility(superStack, true);
                            });
                        return videoAction;
                    }
                }
            }
            return new EmptyAction();
        }

        /// <summary>
        /// For IconId 4 the name is "05", giving "slot/video_big_05.bik". For the wild icon (2) the
        /// name also encodes the stack width: width 3 gives "0104", giving
        /// "slot/video_big_0104.bik".
        /// </summary>
        private static string GetVideoFilePath(SuperStackDescription superStackDescription)
        {
            var videoName = (superStackDescription.IconId + 1).ToString("D2");
            if (superStackDescription.IconId == WildIconId)
            {
                videoName = string.Format("01{0:D2}",
                                          superStackDescription.Size.Width + 1);
            }
            return string.Format("slot/video_big_{0}.bik", videoName);
        }

        private void SetAdditionalIconsVisibility(SuperStackDescription superStackDescription,
                                                  bool visible)
        {
            superStackDescription.AdditionalIcons.ForEach(
                p => m_reelsSceneObjects[p.ReelId].SetIconVisible(p.RowId, visible));
        }


        /// <summary>
        /// Builds a scene object around the icon's existing video player from m_videos. It is
        /// centred on the cell "slot{row+1}{reel+1}.placeholder", shifted by that icon's offset and
        /// drawn with alpha blending.
        /// </summary>
        protected VideoSceneObject CreateAdditionalVideo(IconInfo icon)
        {
            var iconVideo = m_videos[icon.IconId];
            var video = new VideoSceneObject(m_game, m_slotContentManager, iconVideo);
            var width = (int)iconVideo.VideoDecoder.Description.FrameWidth;
            var height = (int)iconVideo.VideoDecoder.Description.FrameHeight;

            var targetCell = Scene.FindById<SceneObject>(string.Format("slot{0}{1}.placeholder",
                                                                        icon.RowId + 1,
                                                                        icon.ReelId + 1));
            var iconGlobalPosition = targetCell.Model.Position - new Vector2D(targetCell.Model.Origin) +
                                     new Vector2D(targetCell.Model.Size.Width * .5f,
                                                  targetCell.Model.Size.Height * .5f);

            video.Model.Position = new Vector2D(iconGlobalPosition.X - width * .5f,
                                                iconGlobalPosition.Y - height * .5f) + IconsOffsets[icon.IconId];
            video.BlendState = Scene.RenderSupport.BlendStatesManager.AlphaBlend;
            return video;
        }

        /// <summary>
        /// Returns null when the video has no decoder or the "video{reel}{count}.placeholder"
        /// placeholder is missing. Otherwise the video fills the placeholder, is centred in it, and
        /// is visible only while playing.
        /// </summary>
        public VideoSceneObject GetAdditionalVideo(string videoFilePath, int reelId = 0, int iconsCount = 5)
        {
            var p1 = Scene.FindById<SceneObject>(string.Format("video{0}{1}.placeholder", reelId, iconsCount));
            var video = new VideoSceneObject(m_game, m_slotContentManager) {VideoName = videoFilePath};
            video.Initialize();
            video.VideoPlayer.Loop = false;
            video.TextureRenderer.DimensionSource = Evtero.Graphics.DimensionSource.VideoPlayer;
            if (video.VideoPlayer.VideoDecoder == null || p1 == null)
            {
                return null;
            }
            video.Model.Size = p1.Model.Size;
            video.Model.VPositionAlignment = Evtero.Graphics.VAlignment.Center;
            video.Model.HPositionAlignment = Evtero.Graphics.HAlignment.Center;
            video.VideoPlayer.Started += () => video.Visible = true;
            video.VideoPlayer.Done += () => video.Visible = false;
            p1.AddChild(video);
            return video;
        }

        public override void ClearLines()
        {
            RemoveAdditionalVideo();
            base.ClearLines();
        }

        private void RemoveAdditionalVideo()
        {
            // StackVideo is cleared before the removal, so a second call does nothing. The video
            // is detached without disposal and then cleared by its own Clear.
            if (StackVideo != null && stackParent != null)
            {
                var sv = StackVideo;
                StackVideo = null;
                stackParent.RemoveChild(sv, ComponentRemoveMode.DontDisposeChild);
                sv.Clear();
            }
        }

        /// <summary>
        /// Written by Stop through VerifyAnticipationResult and read by UpdateAnticipationReel, so
        /// that method relies on Stop having run with a result.
        /// </summary>
        bool[] anticipationFlags;
        private SceneObject stackParent;

        public override void Stop(SpinResult result, bool force)
        {
            var reelCount = m_reelEngine.GetReelsCount();
            var isAnticipating = false;

            if (result != null)
            {
                // viewReels is indexed row first. Each reel's column is copied into the icons
                // array, row by row, before it is passed to that reel.
                var viewReels = result.viewReels;
                var icons = new int[IconsCount];
                for (var i = 0; i < ReelsCount; i++)
                {
                    var rso = m_reelsSceneObjects[i];
                    for (var j = 0; j < IconsCount; j++)
                    {
                        var viewReel = viewReels[j];
                        icons[j] = viewReel[i];
                    }
                    rso.SetSpinResult(icons);
                }
                foreach (var item in m_anticipationMap)
                {
                    // The anticipation flags come from the icons now displayed on the reel
                    // objects. Once any entry is set to custom anticipation, isAnticipating stops
                    // further checks.
                    if (VerifyAnticipationResult(out anticipationFlags) && !isAnticipating)
                    {
                        for (int j = 0; j < reelCount; j++)
                        {
                            isAnticipating = true;
                            item.Value.SetCustomAnticipation();
                        }
                    }
                }
            }
            if (force)
            {
                m_reelEngine.ForceStop();
            }
            else
            {
                // The flags reach the reel engine only when anticipation was found; otherwise it
                // gets null.
                m_reelEngine.Stop(isAnticipating ? anticipationFlags : null);
            }
        }
        protected override void UpdateAnticipationReel(int reelIndex)
        {
            bool allFalse = false;
            foreach (var item in m_anticipationMap)
            {
                // Plays this reel's anticipation when its flag is set. If the flag is clear, every
                // entry is stopped for the reel.
                if (anticipationFlags[reelIndex])
                {
                    item.Value.Play(reelIndex, ReelsSceneObjects[reelIndex], 1);
                }
                else
                {
                    allFalse = true;
                }
            }
            if (allFalse)
            {
                foreach (var item in m_anticipationMap)
                {
                    item.Value.Stop(reelIndex, true);
                }
            }
        }

        private bool VerifyAnticipationResult(out bool[] flags)
        {
            flags = new bool[m_reelsSceneObjects.Length];
            for (int i = 0; i < m_reelsSceneObjects.Length; i++)
            {
                var reelObj = m_reelsSceneObjects[i];
                if (i > 0)
                {
                    // A reel is flagged only if every displayed icon equals its index plus 8 and
                    // the reel before it is flagged. For example, reel 0 all 8s and reel 1 all 9s
                    // flags both, but a break at reel 1 clears every later reel.
                    flags[i] = reelObj.DisplayedIcons.All(di => di == i + 8) && flags[i - 1];
                }
                else
                {
                    flags[i] = reelObj.DisplayedIcons.All(di => di == i + 8);
                }
            }
            // The result is true only when the first reel matches.
            return flags[0];
        }

        /// <summary>
        /// Removes the stack video before dropping the content manager it was loaded from, which
        /// the plugin that made this slot owns and disposes.
        /// </summary>
        public override void Dispose()
        {
            RemoveAdditionalVideo();
            m_slotContentManager = null;
            base.Dispose();
        }
        public void Pause(bool pause)
        {
            // Does nothing while no stack video is showing.
            if (StackVideo != null)
            {
                StackVideo.Pause(pause);
            }
        }
    }

    public class AdditinalVideoParams
    {
        public int reelId;
        public int iconsCount;
        public int iconId;
    }
}
