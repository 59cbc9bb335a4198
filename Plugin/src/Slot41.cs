/*
 * Touchable slot that, after the server response, adds a final wait video in place of each scatter
 * video. It tracks those videos so they can be removed together, takes every scatter placeholder
 * from row 1, and stops anticipation as soon as the scatter animation is built.
 * ChangeVideoAfterResponse fills the shared list, and StopChangingVideos detaches everything in it
 * and empties it.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;
using Plugin.VideoSlot;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin
{
    class Slot41 : TouchableSlot
    {
        /// <summary>
        /// Final videos added by ChangeVideoAfterResponse and emptied by StopChangingVideos.
        /// </summary>
        private List<VideoSceneObject> videos = new List<VideoSceneObject>(5);

        public Slot41(SlotsGame game, IContentManager commonContentManager)
            : base(game, commonContentManager)
        {

        }

        protected override bool IsNeedInitialVideo()
        {
            return true;
        }

        protected override bool IsNeedFinalVideo()
        {
            return true;
        }

        protected override void ChangeVideoAfterResponse(VideoSceneObject videoInitial)
        {
            var videoFinal = new VideoSceneObject(m_game, m_scatterContentMngr);
            Configuration.GetValue(Windows.Plugins.Plugin.ConfigurationSectionType.ScatterMap, "scatter_bonuswin");
            videoFinal.VideoName = "slot/scatter/scatter_final_not_selected_wait.bik";
            videoFinal.Initialize();
            videoFinal.DrawOrder = DRAWORDER_VIDEO;
            // Placed exactly where the initial video was.
            videoFinal.Model.Position = videoInitial.Model.Position;
            m_scatterObjectsToHide.Add(videoFinal);

            string containerId = Configuration.GetValue(Windows.Plugins.Plugin.ConfigurationSectionType.ScatterMap, "container");
            // Falls back to the id "container" when the scatter section has no container entry.
            var container = Scene.FindById<SceneObject>(containerId ?? "container");
            container.AddChild(videoFinal);
            videoFinal.VideoPlayer.Start();
            videos.Add(videoFinal);
        }

        protected override void StopChangingVideos()
        {
            string containerId = Configuration.GetValue(Windows.Plugins.Plugin.ConfigurationSectionType.ScatterMap, "container");
            var container = Scene.FindById<SceneObject>(containerId ?? "container");
            foreach (var video in videos)
            {
                // If no container is found, nothing is removed, but the list is still cleared
                // below.
                if (container != null)
                {
                    container.RemoveChild(video);
                }
            }

            videos.Clear();
        }

        protected override SceneObject GetScatterPlaceholder(int x, int y)
        {
            // Ignores y: each reel's scatter placeholder is the icon placeholder in row 1.
            return GetIconPlaceholder(x, 1);
        }

        protected override void BuildScatterAnimation(WinLineResult resultWinLine, int iconIndex, SlotsGame game, SceneObject components)
        {
            base.BuildScatterAnimation(resultWinLine, iconIndex, game, components);
            // Stops every anticipation immediately after the base has built the animation.
            foreach (var keyValue in m_anticipationMap)
            {
                keyValue.Value.ResetAnticipation();
                keyValue.Value.Stop();
            }
        }
    }
}
