/*
 * Builds the wild animation for a spin. For each distinct winning cell whose symbol is a wild, it
 * plays a one-shot video over that cell while hiding the reel icon beneath it.
 * GetWildOrdinaryVideoAction walks the win lines, filters symbols with HasWild, builds and
 * positions each video with CreateVideo, and returns all the timers in one parallel action. Each
 * timer's Beginning and Done handlers add the video to the scene object with id "container" and
 * later remove it.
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
    class Slot36 : Slot
    {
        #region Additions

        /// <summary>
        /// Content manager used for every wild VideoSceneObject this class creates.
        /// </summary>
        private readonly IContentManager m_commonContentManager;

        public Slot36(SlotsGame game, IContentManager commonContentManager)
            : base(game, commonContentManager)
        {
            m_commonContentManager = commonContentManager;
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
                    // Cells are numbered row by row: with ReelsCount 5, cell 7 is reel 2 in row 1.
                    int reelNumber = cellNumber % ReelsCount;
                    int i = cellNumber / ReelsCount;
                    int id = HasWild(result.viewReels[i][reelNumber]);
                    if (id != -1)
                    {
                        // A cell that lies on several win lines gets only one video.
                        if (reelsInWinlines.Contains(cellNumber))
                            continue;
                        reelsInWinlines.Add(cellNumber);
                        var video = CreateVideo(id, reelNumber, i);
                        var emptyAction = new EmptyAction();
                        // The timer lasts as long as the video, taken from a VideoAction built on
                        // the video's player.
                        emptyAction.Duration = new VideoAction(video.VideoPlayer).Duration;

                        emptyAction.Beginning += () =>
                        {
                            // Done disposes the video and sets it to null, so if the action begins
                            // again a new video is created.
                            if (video == null)
                                video = CreateVideo(id, reelNumber, i);
                            container.AddChild(video);
                            video.VideoPlayer.Start();
                            ReelsSceneObjects[reelNumber].SetIconVisible(i, false);
                        };

                        emptyAction.Done += () =>
                        {
                            ReelsSceneObjects[reelNumber].SetIconVisible(i, true);
                            video.VideoPlayer.Stop();
                            container.RemoveChild(video);
                            video.Dispose();
                            video = null;
                        };
                        animations.Add(emptyAction);
                    }
                }
            }

            return new ParallelAction(animations);
        }

        private VideoSceneObject CreateVideo(int idIcon, int x, int y)
        {
            // Shifted by one for the file name: id 3 loads slot/video_04.bik and, after the later
            // minus one, uses IconsOffsets[3].
            idIcon++;

            var video = new VideoSceneObject(m_game, m_commonContentManager);
            video.VideoName = string.Format("slot/video_0{0}.bik", idIcon);
            video.Initialize();
            video.VideoPlayer.Loop = false;

            // The truncated position below is written back to the placeholder itself, not just
            // used here.
            var placeholderModel = m_reelsSceneObjects[x].GetIconPlaceholder(y).Model;

            // Use pixel perfect coordinates
            placeholderModel.Position = new Vector2D((int)placeholderModel.Position.X, (int)placeholderModel.Position.Y);

            // Centre of the placeholder is position minus origin plus half its size, e.g.
            // (100,200) with origin (0,0) and size 80x60 gives (140,230).
            var iconPosition = placeholderModel.Position
                               - new Vector2D(placeholderModel.Origin)
                               + new Vector2D((int)(placeholderModel.Size.Width * 0.5f), (int)(placeholderModel.Size.Height * 0.5f));

            // Centres the video frame on that point: a 120x90 frame around (140,230) starts at
            // (80,185), and the icon offset is then added.
            var finalPosition = new Vector2D(
                            (int)(iconPosition.X - video.VideoPlayer.VideoDecoder.Description.FrameWidth * 0.5f),
                            (int)(iconPosition.Y - video.VideoPlayer.VideoDecoder.Description.FrameHeight * 0.5f)) + IconsOffsets[idIcon - 1];

            video.Model.Position = finalPosition;
            // Highest possible draw order, so the video is drawn over the reel icons.
            video.DrawOrder = int.MaxValue;
            return video;
        }


        /// <summary>
        /// Returns the id itself for symbols 3, 4 and 5, and -1 for every other id.
        /// </summary>
        private static int HasWild(int id)
        {
            switch (id)
            {
                case 3:
                case 4:
                case 5:
                    return id;
                default:
                    return -1;
            }
        }
    }
}
