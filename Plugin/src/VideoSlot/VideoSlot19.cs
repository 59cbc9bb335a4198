/*
 * Adds a full-screen video layer to this slot: one video is built in Create and started from
 * Start, and the layer is rebuilt for the free-spin intro. While a video plays, the layer is shown
 * and controls are disabled. The startup video's Done handler tears the layer down and re-enables
 * controls unless a popup is open. For the free-spin intro, a clouds scene runs its "clouds" state
 * first; when that state's enter action completes, the clouds are removed and a parallel action
 * runs the video together with the slot's icon change. When that action is done, the scatter
 * action is finished. AddFullScreenVideo and RemoveFullScreenVideo share the container, video and
 * popup filter fields: each add assigns them and each removal nulls them.
 */
namespace Plugin.VideoSlot
{
    using ValvoRix.Infrastructure.Sound;
    using ValvoRix.Infrastructure.State;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Content;
    using Evtero.Events;
    using Evtero.Graphics;
    using Evtero.Scene;
    using Evtero.SceneV2;
    using Evtero.Video;
    using Evtero.AudioPlayers;
    using Slots.Common;
    using Slots.Common.Plugin;
    using Slots.Common.Utils;
    using System;

    public class VideoSlot19 : SelectableVideoSlot
    {
        /// <summary>
        /// Video currently in the layer; null once RemoveFullScreenVideo has run.
        /// </summary>
        private VideoSceneObject m_fullScreenVideo;
        /// <summary>
        /// Runs the free-spin intro action; it is started only after the clouds state's enter
        /// action completes.
        /// </summary>
        private ActionActivator m_actionActivator;
        /// <summary>
        /// Full-screen layer that holds a fade object and the video; the footer's popup filter is
        /// built on it.
        /// </summary>
        private SceneObject m_sceneObjectContainer;
        /// <summary>
        /// Clouds scene for the free-spin intro; it is removed when its state's enter action
        /// completes, or in Destroy if the intro is cut short.
        /// </summary>
        private SceneObject m_sceneClouds;
        private PopupEventFilter m_eventFilterScene;

        public VideoSlot19(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession) : 
            base(0x13, gameService, userSettings, gameSession, false)
        {
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            // Base creation runs before the video layer is added, which reads m_game,
            // m_contentManager, m_footer and Scene.
            base.Create(game, commonContentManager);
            this.AddFullScreenVideo();
            // This handler is attached only to the video built here; videos built later for the
            // free-spin intro are removed through the intro action instead. Controls return here
            // only when no popup is visible, leaving that case to the popup close path.
            this.m_fullScreenVideo.VideoPlayer.Done += () => {
                this.RemoveFullScreenVideo();
                if (!this.m_isPopupVisible)
                {
                    this.EnableControls(true);
                }
            };
        }

        protected override void FixSlotPositionForIpad(Slot slot)
        {
            if (slot.Scene != null)
            {
                // Moves the reel scene 1 unit down along Y and keeps X unchanged.
                slot.Scene.Model.Position = new Evtero.Vector2D(slot.Scene.Model.Position.X, slot.Scene.Model.Position.Y + 1f);
            }
        }

        private void AddFullScreenVideo()
        {
            this.m_sceneObjectContainer = new SceneObject(this.m_game, this.m_contentManager);
            this.m_sceneObjectContainer.BlendState = this.m_game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
            // The container spans the whole coordinate system from its left/top corner.
            this.m_sceneObjectContainer.Model.Size = new Evtero.Size(Utils.CoordinateSystem.Width, Utils.CoordinateSystem.Height);
            this.m_sceneObjectContainer.Model.Position = new Evtero.Vector2D(Utils.CoordinateSystem.Left, Utils.CoordinateSystem.Top);
            this.m_sceneObjectContainer.DrawOrder = 0x3e8;
            Utils.FixSlotCoordinateSystemPosition(this.m_sceneObjectContainer);
            this.m_fullScreenVideo = new VideoSceneObject(this.m_game, this.m_contentManager, null);
            this.m_fullScreenVideo.VideoName = "slot/wolf.bik";
            this.m_fullScreenVideo.VideoPlayer.Loop = false;
            this.m_fullScreenVideo.Initialize();
            // The video takes the decoder's native frame size and is centered, so it plays at its
            // own resolution inside the container instead of being stretched over it. The size is
            // read after Initialize.
            Evtero.Size size = new Evtero.Size((int) this.m_fullScreenVideo.VideoPlayer.VideoDecoder.Description.FrameWidth, (int) this.m_fullScreenVideo.VideoPlayer.VideoDecoder.Description.FrameHeight);
            this.m_fullScreenVideo.Model.Size = size;
            this.m_fullScreenVideo.Model.VPositionAlignment = VAlignment.Middle;
            this.m_fullScreenVideo.Model.HPositionAlignment = HAlignment.Center;
            // The layer stays hidden from creation until playback actually begins; only then is it
            // shown and input to the controls blocked.
            this.m_fullScreenVideo.VideoPlayer.Started += () => {
                Utils.SetVisibility(this.m_sceneObjectContainer, true);
                this.EnableControls(false);
            };
            FadeSceneObject child = new FadeSceneObject(this.m_game, this.m_contentManager, 0.5f);
            this.m_sceneObjectContainer.AddChild(child);
            this.m_sceneObjectContainer.AddChild(this.m_fullScreenVideo);
            // The filter is added to the footer's scene so footer input is filtered against this
            // layer while it exists; RemoveFullScreenVideo takes it out again.
            this.m_eventFilterScene = new PopupEventFilter(this.m_sceneObjectContainer);
            this.m_footer.Scene.EventFilters.Add(this.m_eventFilterScene);
            Utils.SetVisibility(this.m_sceneObjectContainer, false);
            base.Scene.AddChild(this.m_sceneObjectContainer);
        }

        public override void Start()
        {
            base.Start();
            // The field is null if the video has already been removed, in which case nothing is
            // started.
            if (this.m_fullScreenVideo != null)
            {
                this.m_fullScreenVideo.VideoPlayer.Start(0);
            }
        }

        protected override int ScatterIconId
        {
            get
            {
                return 1;
            }
        }

        protected override void OnStartScatterProcessing(IScattterAction action)
        {
            // Scatter sounds come from "<common package>.zip" under "slot/scatter/sounds"; the
            // manager is replaced before base processing runs.
            PackageInfo packageInfo = new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", "slot/scatter/sounds");
            this.m_scatterSoundManager = BaseSoundManager.Manager(this.m_game, StateType.VideoSlot, packageInfo);
            base.OnStartScatterProcessing(action);
        }

        protected override bool NeedsScatterInfoBorder()
        {
            return false;
        }

        protected override string GetScatterInfoText()
        {
            return "";
        }

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot19(game, commonContentManager);
        }

        public override void Destroy()
        {
            // The clouds are still attached if the intro was interrupted before the clouds state's
            // enter action completed.
            if (this.m_sceneClouds != null)
            {
                base.Scene.RemoveChild(this.m_sceneClouds, Evtero.ComponentRemoveMode.Dispose);
                this.m_sceneClouds = null;
            }
            // Runs before base.Destroy because RemoveFullScreenVideo does nothing once IsDisposed
            // is true.
            this.RemoveFullScreenVideo();
            base.Destroy();
        }

        protected override void EnableContrlsAfterClosePopup()
        {
            if (!this.IsDisposed)
            {
                // Keeps controls disabled while a full-screen video is still playing, even though
                // a popup has closed.
                if ((this.m_fullScreenVideo != null) && (this.m_fullScreenVideo.VideoPlayer.PlayerState == PlayerState.Playing))
                {
                    return;
                }
                base.EnableContrlsAfterClosePopup();
            }
        }

        /// <summary>
        /// Each field is nulled after release, so repeated calls from Done handlers and Destroy
        /// skip work already done. The filter leaves the footer before the container is disposed.
        /// </summary>
        private void RemoveFullScreenVideo()
        {
            if (!this.IsDisposed)
            {
                if (this.m_eventFilterScene != null)
                {
                    this.m_footer.Scene.EventFilters.Remove(this.m_eventFilterScene);
                    this.m_eventFilterScene = null;
                }
                if (this.m_fullScreenVideo != null)
                {
                    this.m_fullScreenVideo.Dispose();
                    this.m_fullScreenVideo = null;
                }
                if (this.m_sceneObjectContainer != null)
                {
                    base.Scene.RemoveChild(this.m_sceneObjectContainer, Evtero.ComponentRemoveMode.Dispose);
                    this.m_sceneObjectContainer = null;
                }
            }
        }

        protected override void OnSelectScatterSlot(int selected)
        {
        }

        protected override void OnChooseAnimationStarted()
        {
        }

        protected override void ShowFreeSpinIntroPopup(IScattterAction action, bool isDimmed = false, string nameState = null)
        {
            // The cast holds because CreateSlot always builds a Slot19.
            Slot19 slot = (Slot19) this.m_slot;
            this.m_slot.FreeSpinsBgVisibility(true);
            SceneBuilder builder = new SceneBuilder(this.m_game, this.m_contentManager);
            Evtero.SceneV2.Resource.SceneResource resource = this.m_contentManager.Load<Evtero.SceneV2.Resource.SceneResource>("slot/scatter/clouds/scene.object", null);
            // The "root" object of the clouds scene is built and placed at the coordinate system's
            // left/top corner.
            this.m_sceneClouds = builder.BuildSceneObject<SceneObject>("root", resource);
            this.m_sceneClouds.Model.Position = new Evtero.Vector2D(Utils.CoordinateSystem.Left, Utils.CoordinateSystem.Top);
            Utils.FixSlotCoordinateSystemPosition(this.m_sceneClouds);
            base.Scene.AddChild(this.m_sceneClouds);
            SceneObject child = this.m_sceneClouds.FindById<SceneObject>("clouds_states");
            Evtero.States.State cloudsState = child.StateMachine.FindStateById<Evtero.States.State>("clouds");
            // Builds a fresh video layer for the intro, assigning new values to the shared fields.
            this.AddFullScreenVideo();
            AbstractIntervalAction videoAction = new VideoAction(this.m_fullScreenVideo.VideoPlayer);
            // When the video action is done, the layer is removed.
            videoAction.Done += new Action(this.RemoveFullScreenVideo);
            videoAction.Beginning += () => this.m_soundManager.PlaySound("start_slot", false);
            // The video and the slot's icon change run in parallel; the scatter action is finished
            // only when this combined action is done.
            AbstractIntervalAction introAction = new Evtero.Actions.ParallelAction(new AbstractIntervalAction[] { videoAction, slot.ChangeIcons() });
            introAction.Done += () => action.Finish();
            this.m_actionActivator = new ActionActivator(this.m_game, introAction);
            cloudsState.EnterAction.Done += () => {
                // If the plugin has been disposed or the scene is no longer initialized, the
                // clouds stay and the intro action is never started.
                if (!this.IsDisposed && base.Scene.IsInitialized)
                {
                    base.Scene.RemoveChild(this.m_sceneClouds, Evtero.ComponentRemoveMode.Dispose);
                    this.m_sceneClouds = null;
                    this.m_actionActivator.Start();
                }
            };
            // Posting the state's id to the clouds state machine enters the "clouds" state, whose
            // enter action drives the handler above.
            child.StateMachine.PostEvent(new ParamEvent<Evtero.FastString>(cloudsState.Id));
        }
    }
}
