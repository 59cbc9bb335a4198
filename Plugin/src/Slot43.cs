/*
 * Plays a one-shot video over each winning cell that holds the extra wild symbol, hiding the reel
 * icon while the video plays. GetWildOrdinaryVideoAction walks the win lines, creates one
 * VideoAction per distinct cell through CreateVideo, and returns them all in one parallel action.
 * Each action's Beginning and Done handlers add the video to the scene object with id "container"
 * and later remove it. The handlers are registered through Utils.SubscribeFireOnceEvent, which
 * receives matching add and remove delegates for the event.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;
using Plugin.VideoSlot;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin
{
    class Slot43 : Slot
    {
        #region Additions
        private readonly IContentManager commonContentManager;
        /// <summary>
        /// Only cells showing this symbol id get a video.
        /// </summary>
        private const int ExtraWildId = 14;

        public Slot43(SlotsGame game, IContentManager commonContentManager)
            : base(game, commonContentManager)
        {
            this.commonContentManager = commonContentManager;
        }

        #endregion

        protected override AbstractIntervalAction GetWildOrdinaryVideoAction(SpinResult result)
        {
            List<AbstractIntervalAction> animations = new List<AbstractIntervalAction>();
            var container = Scene.FindById<SceneObject>("container");
            var reelsInWinlines = new List<int>();

            foreach (WinLineResult line in result.winLines)
            {
                foreach (int cellNumber in line.icons)
                {
                    int reelNumber = cellNumber % ReelsCount;
                    // Row index, with reelNumber as the column: with ReelsCount 5, cell 12 is reel
                    // 2 in row 2.
                    int i = cellNumber/ReelsCount;
                    int id = result.viewReels[i][reelNumber];
                    if (id == ExtraWildId)
                    {
                        // Skips cells already handled through an earlier win line.
                        if (reelsInWinlines.Contains(cellNumber))
                            continue;
                        reelsInWinlines.Add(cellNumber);
                        var video = CreateVideo(id, reelNumber, i);
                        var videoAction = new VideoAction(video.VideoPlayer);
                        Utils.SubscribeFireOnceEvent(
                            a  => videoAction.Beginning += a, 
                            a => videoAction.Beginning -= a, 
                            () =>
                            {
                                // Guards against a video that Done has already disposed and set to
                                // null.
                                if (video == null || video.VideoPlayer == null)
                                    return;
                                container.AddChild(video);
                                video.VideoPlayer.Start();
                                ReelsSceneObjects[reelNumber].SetIconVisible(i, false);
                            });

                        Utils.SubscribeFireOnceEvent(
                            a => videoAction.Done += a, 
                            a => videoAction.Done -= a, 
                            () =>
                            {
                                if (video == null || video.VideoPlayer == null)
                                    return;
                                // The icon is shown again before the video is stopped, detached
                                // and disposed.
                                ReelsSceneObjects[reelNumber].SetIconVisible(i, true);
                                video.VideoPlayer.Stop();
                                container.RemoveChild(video);
                                video.Dispose();
                                video = null;
                            });
                        animations.Add(videoAction);
                    }
                }
            }

            return new ParallelAction(animations);
        }


        private VideoSceneObject CreateVideo(int idIcon, int x, int y)
        {
            var video = new VideoSceneObject(m_game, commonContentManager);
            // No zero padding here: id 14 loads slot/video_15.bik.
            video.VideoName = string.Format("slot/video_{0}.bik", idIcon + 1);
            video.Initialize();
            video.VideoPlayer.Loop = false;

            SceneObject placeholder = m_reelsSceneObjects[x].GetIconPlaceholder(y);
            // Truncates the placeholder's own position to whole pixels and stores it back on the
            // placeholder.
            placeholder.Model.Position = new Vector2D((int)placeholder.Model.Position.X, (int)placeholder.Model.Position.Y);

            // Placeholder centre: position minus origin plus half its size.
            Vector2D iconPosition = placeholder.Model.Position
                                    - new Vector2D(placeholder.Model.Origin)
                                    + new Vector2D((int)(placeholder.Model.Size.Width*0.5f), (int)(placeholder.Model.Size.Height*0.5f));

            // Top-left corner that centres the video frame on the icon, then shifted by the offset
            // for this id.
            var finalPosition = new Vector2D(
                (int)(iconPosition.X - video.VideoPlayer.VideoDecoder.Description.FrameWidth * 0.5f),
                (int)(iconPosition.Y - video.VideoPlayer.VideoDecoder.Description.FrameHeight * 0.5f)) + IconsOffsets[idIcon];

            video.Model.Position = finalPosition;
            video.DrawOrder = int.MaxValue;
            return video;
        }
    }
}
