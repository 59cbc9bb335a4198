/*
 * Adds scatter videos, a night background and a wolf icon transformation to a touchable slot.
 * StartScatterAnimation clears the per-scatter lists before the base runs. BuildScatterAnimation
 * then adds one video, one hidden win text and one delayed action per scatter icon.
 * ShowScatterResult fills those texts from the server's possible wins and dims the machine behind
 * them. It plays all the actions and, after a pause, restores the background and reports the
 * total. ChangeIcons returns a per-reel sequence that overlays a transform animation on every
 * displayed icon and then swaps the reel's injected icons to the moon wolf icon.
 */
using System.Collections.Generic;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Plugin.Common;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.VideoSlot
{
    public class Slot19 : TouchableSlot
    {
        /// <summary>
        /// Keeps the running scatter result action alive. It is replaced on each ShowScatterResult
        /// call.
        /// </summary>
        private ActionActivator m_actionActivator;
        private SceneObject m_container;
        private SceneObject m_background;
        /// <summary>
        /// Counts the scatter videos built in the current round. It is the key into m_addedVideos
        /// and sets each video's start delay. ShowScatterResult resets it to 0.
        /// </summary>
        private int m_countVideos;
        /// <summary>
        /// Saved colour and draw order of the machine background, put back when the scatter result
        /// finishes.
        /// </summary>
        private Color m_currentColor;
        private int m_bgCurrentDrawOrder;

        /// <summary>
        /// One delayed video action per scatter icon, in build order, played together by
        /// ShowScatterResult.
        /// </summary>
        private readonly List<AbstractIntervalAction> m_seqAnimation = new List<AbstractIntervalAction>();
        /// <summary>
        /// Win texts in the same order as the videos, so ShowScatterResult can pair them index by
        /// index with possibleWins.
        /// </summary>
        private readonly List<TextSceneObject> m_textValues = new List<TextSceneObject>();
        /// <summary>
        /// Icon index whose sprite sheet is drawn during the transform and injected into the reels
        /// afterwards.
        /// </summary>
        private const int m_IndexMoonWolf = 11;
        private SceneObject m_bgspins = null;

        public Slot19(SlotsGame game, IContentManager commonContentManager) : base(game, commonContentManager)
        {
        }

        public override void Init(string packageName, int gameSubTypeId)
        {
            base.Init(packageName, gameSubTypeId);
            // The night background is looked up once after the base scene loads and starts hidden.
            m_bgspins = Scene.FindById<SceneObject>("bgnight.sprite");
            Utils.SetVisibility(m_bgspins, false);
        }

        public override void FreeSpinsBgVisibility(bool visible)
        {
            base.FreeSpinsBgVisibility(visible);
            // Shown and hidden together with the base free-spin background. ShowScatterResult also
            // uses its Active state to pick which machine sprite to dim.
            Utils.SetVisibility(m_bgspins, visible);
        }

        protected override bool IsNeedHideStartObjects()
        {
            return false;
        }

        protected override bool IsNeedSortResultWinLine()
        {
            return true;
        }

        public override void StartScatterAnimation(SpinResult spinResult, IScattterAction action)
        {
            // These lists are emptied before the base call so objects from a previous scatter
            // round are not played or filled again.
            m_textValues.Clear();
            m_addedVideos.Clear();
            m_seqAnimation.Clear();
            base.StartScatterAnimation(spinResult, action);
            // Selects the first scatter slot right after the base has set up the animation. Any
            // win line the base created is then hidden.
            OnSelectionScatterSlot(0);

            if (m_scatterAction.Line != null)
            {
                m_scatterAction.Line.IsVisible = false;
            }
        }

        protected override void BuildScatterAnimation(WinLineResult resultWinLine, int iconIndex, SlotsGame game, SceneObject components)
        {
            var iconPivot = resultWinLine.icons[iconIndex];
            // Splits the flat icon index into row and reel. For example, with 5 reels, index 7
            // gives row 1 and reel 2.
            var requiredOrientation = iconPivot / Slot.ReelsCount;
            var pivot = iconPivot % Slot.ReelsCount;
            var iconPh = GetIconPlaceholder(pivot, requiredOrientation).Model;
            // Works out the centre of the icon placeholder: its position minus origin, plus half
            // its size. The video and the win text are both centred on this point.
            var iconLocalPosition = iconPh.Position - new Vector2D(iconPh.Origin) + new Vector2D(iconPh.Size.Width * .5f, iconPh.Size.Height * .5f);
            VideoSceneObject scatterVideoObj = new VideoSceneObject(m_game, m_scatterContentMngr) {VideoName = Configuration.GetValue(Plugin.Windows.Plugins.Plugin.ConfigurationSectionType.ScatterMap, "scatter_video")};
            scatterVideoObj.Initialize();
            var descr = scatterVideoObj.VideoPlayer.VideoDecoder.Description;
            scatterVideoObj.Model.Size = new Size((int)descr.FrameWidth, (int)descr.FrameHeight);
            // The frame size comes from the decoder description, so the video is placed with its
            // centre on the icon and then shifted by IconsOffsets[1].
            scatterVideoObj.Model.Position = new Vector2D((int)(iconLocalPosition.X - descr.FrameWidth * .5f), (int)(iconLocalPosition.Y - descr.FrameHeight * .5f)) + IconsOffsets[1];
            scatterVideoObj.DrawOrder = int.MaxValue - 100;
            scatterVideoObj.VideoPlayer.Loop = false;
            m_container = Scene.FindById<SceneObject>("container");
            m_container.AddChild(scatterVideoObj);
            // Showing frame 0 puts the first frame on screen before playback starts. The reel icon
            // underneath is then hidden.
            scatterVideoObj.VideoPlayer.PresentFrame(0);
            HideReelsSceneObject(pivot, requiredOrientation);

            m_addedVideos.Add(m_countVideos, scatterVideoObj);
            m_scatterObjectsToHide.Add(scatterVideoObj);
            TextSceneObject winText = new TextSceneObject(m_game, m_scatterContentMngr, Configuration.GetValue(Plugin.Windows.Plugins.Plugin.ConfigurationSectionType.ScatterMap, "scatterSpinsFont")) {Model = {Position = iconLocalPosition}, TextLineRenderer = {HorizontalAlignment = HAlignment.Center, VerticalAlignment = VAlignment.Center}, DrawOrder = int.MaxValue, Visible = false};

            m_container.AddChild(winText);
            m_textValues.Add(winText);
            m_scatterObjectsToHide.Add(winText);
            // Staggers the videos: the n-th one built waits n times DRAWORDER_VIDEO before it
            // plays. For example, the third one (count 2) waits twice that.
            AbstractIntervalAction empty = new EmptyAction {Duration = m_countVideos * DRAWORDER_VIDEO};
            AbstractIntervalAction aVideo = new VideoAction(scatterVideoObj.VideoPlayer);
            AbstractIntervalAction sequence = new SequenceAction(empty, aVideo);
            // The win text appears only after its own video finishes.
            sequence.Done += () => { winText.Visible = true; };
            m_seqAnimation.Add(sequence);
            m_countVideos++;
        }

        public override void ShowScatterResult(ScatterMiniGameMessage response)
        {
            // The counter is reset before the scene check, so an early return still starts the
            // next round at 0.
            m_countVideos = 0;
            if (!IsSafeToChangeScene())
            {
                return;
            }
            long win = 0;
            // Assumes possibleWins has no more entries than win texts built. Each text gets a
            // comma-separated amount scaled to fit, and the total is summed for ScatterFinished.
            for (var i = 0; i < response.possibleWins.Count; i++)
            {
                string txtValue = StringFormater.StringSeparatedByCommaFromNumber(response.possibleWins[i]);
                m_textValues[i].TextLineRenderer.Text = txtValue;
                m_textValues[i].Model.Scale = GetScale(txtValue);
                win += response.possibleWins[i];
            }
            string selectMachine = m_bgspins.Active ? "machinefree.sprite" : "machine.sprite";
            m_background = Scene.FindById<SceneObject>(selectMachine);
            m_bgCurrentDrawOrder = m_background.DrawOrder;
            // Draw order 900 and alpha 220 lift and fade the machine for the duration of the
            // scatter playback.
            m_background.DrawOrder = 900;
            m_currentColor = m_background.Model.Color;
            m_background.Model.Color = new Color(m_currentColor.R, m_currentColor.G, m_currentColor.B, 220);
            // All the staggered video sequences run in parallel, followed by a pause of 2000
            // before completion.
            var sAct = new SequenceAction(new ParallelAction((m_seqAnimation)), new EmptyAction {Duration = 2000});

            sAct.Done += () =>
            {
                // ScatterFinished is called before the background's colour and draw order are
                // restored.
                ScatterFinished(false, win, response);
                m_background.Model.Color = m_currentColor;
                m_background.DrawOrder = m_bgCurrentDrawOrder;
            };
            m_actionActivator = new ActionActivator(m_game, sAct);
            m_actionActivator.Start();
        }

        public AbstractIntervalAction ChangeIcons()
        {
            var timeline = new List<AbstractIntervalAction>();
            // Each reel step lasts as long as the "anim" action of a temporary copy of the wolf
            // scene. The copy is disposed right after its duration is read.
            var builder = new SceneBuilder(m_game, m_scatterContentMngr);
            var sceneResource = m_scatterContentMngr.Load<SceneResource>("slot/scatter/wolf_anim/scene.object");
            for (var i = 0; i < Slot.ReelsCount; i++)
            {
                var reel = ReelsSceneObjects[i];
                var tempScene = builder.BuildSceneObject<SceneObject>("root", sceneResource);
                var skAct = tempScene.GetAction("anim");
                var act = new EmptyAction {Duration = skAct.Duration};
                tempScene.Dispose();
                // When the reel's step starts, every displayed icon placeholder gets its own fresh
                // transform scene with an icon-11 sprite in "wolf_placeholder". The placeholder is
                // moved to just below the night background's draw order.
                act.Beginning += () =>
                {
                    for (var j = 0; j < reel.DisplayedIcons.Count; j++)
                    {
                        // The Scene check skips the work if the slot scene has gone by the time
                        // the action fires.
                        if (Scene != null)
                        {
                            SceneObject newTransformWolf = builder.BuildSceneObject<SceneObject>("root", sceneResource);
                            var wolfPlaceholder = newTransformWolf.FindById<SceneObject>("wolf_placeholder");
                            var spr = new SpriteSceneObject(m_game, m_scatterContentMngr) {Sprite = {SpriteFrameSheet = m_icons[m_IndexMoonWolf].SpriteFrameSheet}};
                            wolfPlaceholder.AddChild(spr);
                            newTransformWolf.Id = "wolfTranform";
                            reel.GetIconPlaceholder(j).DrawOrder = m_bgspins.DrawOrder - 2;
                            reel.GetIconPlaceholder(j).AddChild(newTransformWolf);
                        }
                    }
                };
                // At the end of the step, the reel's injected icons become the moon wolf. The
                // transform objects are found by their id and detached without being disposed.
                act.Done += () =>
                {
                    if (Scene != null)
                    {
                        reel.ReplaceInjectionsIcons(m_IndexMoonWolf);
                        for (int j = 0; j < reel.DisplayedIcons.Count; j++)
                        {
                            var sceneObject = reel.GetIconPlaceholder(j).FindById<SceneObject>("wolfTranform");
                            reel.GetIconPlaceholder(j).RemoveChild(sceneObject, ComponentRemoveMode.DontDisposeChild);
                        }
                    }
                };
                timeline.Add(act);
            }
            // The reels transform one after another, not all at once.
            return new SequenceAction(timeline);
        }

        public override bool IsFreeSpinWinLine(SpinResult spinResult, WinLineResult resultWinLine)
        {
            return false;
        }
    }
}
