/*
 * Slot variant that adds a scatter bonus animation on top of the base reel game. For each icon of
 * each scatter win line, it builds a ship fly-then-shot video sequence running beside a delayed
 * city video and a win label. It chains all of them into one action run by an ActionActivator and,
 * after a fixed delay once that ends, removes every created object and raises
 * ScatterFinishedEvent. OnStartScatter must run before ShowScatterResult, since the sound manager
 * it creates is used there and in ScatterFinished without a null check. m_disposed keeps late
 * callbacks from touching the scene after Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.Scene.Resource;
using ValvoRix.Infrastructure.Sound;
using Plugin.Common;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Content = Evtero.Content;

namespace Plugin.VideoSlot
{
    public class Slot3 : Slot
    {
        public delegate void ScatterFinishedHandler();

        /// <summary>
        /// Raised by ScatterFinished after all scatter objects are detached and disposed.
        /// </summary>
        public event ScatterFinishedHandler ScatterFinishedEvent;

        /// <summary>
        /// Shared by the win text and the city video. The flying and shot videos use 1001 and 1002
        /// to draw above them.
        /// </summary>
        private const int DRAWORDER_VIDEO = 1000;

        private Content.IContentManager m_scatterContentMngr;

        public SceneObject RespinBg { get; private set; }

        /// <summary>
        /// Every object BuildSingleScatterAnimation adds to the main container; ScatterFinished
        /// detaches and disposes them together.
        /// </summary>
        private readonly List<SceneObject> m_scatterObjectsToHide = new List<SceneObject>(8);
        /// <summary>
        /// Holds only city videos, so Pause reaches their players and ScatterFinished disposes
        /// them.
        /// </summary>
        private readonly List<VideoSceneObject> m_scatterVideos = new List<VideoSceneObject>(4);
        
        private ISoundManager m_scatterSoundManager;
        private List<SceneObject> m_FreeSpinsBg = new List<SceneObject>(2);

        // Scatter
        private IScattterAction m_scatterAction;
        /// <summary>
        /// Activator of the running scatter sequence. AddScatterActivator clears it when the action
        /// is done, so Pause only reaches a sequence still in progress.
        /// </summary>
        private ActionActivator m_scatterActvtr;
        #region Cache objects for scatter animation
        /// <summary>
        /// Built once per ShowScatterResult call and shared by every icon animation, including a
        /// single ActionBuilder.
        /// </summary>
        private readonly struct Reusables {
            internal readonly Content.IContentManager contentMngr;
            internal readonly Animation[] animFlyArray;
            internal readonly ActionBuilder actionBuilder;
            internal readonly SlotsGame game;
            internal readonly SceneObject mainSceneContComponents;

            internal Reusables(Animation[] animFlyArray, Content.IContentManager contentMngr,
                SlotsGame game, SceneObject mainSceneContComponents) {
                this.animFlyArray = animFlyArray;
                this.contentMngr = contentMngr;
                this.actionBuilder = new ActionBuilder();
                this.game = game;
                this.mainSceneContComponents = mainSceneContComponents;
            }
        }
        #endregion

        /// <summary>
        /// Win label scales, from full size for small amounts down to 0.55 for the largest;
        /// GetScale picks one.
        /// </summary>
        private readonly Vector2D[] m_textScales =
        {
            new Vector2D(1, 1),
            new Vector2D(0.8f, 0.8f),
            new Vector2D(0.7f, 0.7f),
            new Vector2D(0.55f, 0.55f)
        };
        
        private SceneObject m_mainSceneContainer;

        private bool m_disposed;
        private bool m_isSuspendDownload;
        
        public Slot3(SlotsGame game, Content.IContentManager commonContentManager)
            : base(game, commonContentManager) 
        {
            // Scatter assets load through a separate manager layered over the common one, which
            // Unload and Dispose release.
            m_scatterContentMngr =
                Evtero.Content.CompositeContentManager.Build(game, commonContentManager, "game3");
        }
        
        public override void Init(string packageName, int gameSubTypeId)
        {
            base.Init(packageName, gameSubTypeId);

            // FreeSpinsBgVisibility and scatter playback use these lookups without null checks, so
            // Init must run first.
            m_mainSceneContainer = Scene.FindById<SceneObject>("container");
            RespinBg = Scene.FindById<SceneObject>("respin_big.sprite");
            RespinBg.Visible = false;

            m_FreeSpinsBg.Add(Scene.FindById<SceneObject>("respinbg.sprite"));
            m_FreeSpinsBg.Add(Scene.FindById<SceneObject>("respin.sprite"));
        }

        public void OnStartScatter()
        {
            // Creates the sound manager used by ShowScatterResult, ScatterFinished and the video
            // callbacks; it must exist before ShowScatterResult.
            m_scatterSoundManager =
                BaseSoundManager.Manager(m_game, ValvoRix.Infrastructure.State.StateType.MiniGame,
                    new PackageInfo("game3_common.zip", "slot/scatter/sounds"));
        }

        protected override void HideOldFreeSpins()
        {
            // The three respin objects are looked up again and hidden only when found, then the
            // base hides its own.
            var objs = new List<SceneObject>();
            objs.Add(Scene.FindById<SceneObject>("respinbg.sprite"));
            objs.Add(Scene.FindById<SceneObject>("respin.textsprite"));
            objs.Add(Scene.FindById<SceneObject>("respin.sprite"));

            foreach (var obj in objs)
            {
                if (obj != null)
                    obj.Visible = false;
            }

            base.HideOldFreeSpins();
        }

        /// <summary>
        /// Uses the two backgrounds cached in Init, without a null check.
        /// </summary>
        public override void FreeSpinsBgVisibility(bool visible)
        {
            foreach (var bg in m_FreeSpinsBg)
            {
                bg.Visible = visible;
            }
        }

        protected override String GetLinesPlaceholderName()
        {
            return "mainbg.sprite";
        }
        
        public void Pause(bool pause)
        {
            // The activator is null once its sequence has ended, so this reaches only a running
            // scatter. Of the videos, only city ones are paused directly.
            if(m_scatterActvtr != null)
                m_scatterActvtr.Pause = pause;
            
            foreach (VideoSceneObject video in m_scatterVideos)
                video.VideoPlayer.Pause = pause;

            if (m_scatterSoundManager != null)
                m_scatterSoundManager.Pause(pause);
        }
        
        public override void Unload()
        {
            base.Unload();
            m_scatterContentMngr.UnLoad();
        }
        
        public override void Dispose()
        {
            // Set first so that a delayed ScatterFinished or a video Done callback arriving after
            // disposal does nothing.
            m_disposed = true;
            base.Dispose();
            m_scatterContentMngr.Dispose();
            m_scatterContentMngr = null;
            m_mainSceneContainer = null;

            DisposeScatterSoundManager();
        }

        /// <summary>
        /// A second call does nothing because the field is nulled after disposal.
        /// </summary>
        public void DisposeScatterSoundManager()
        {
            if (m_scatterSoundManager != null)
            {
                m_scatterSoundManager.Dispose();
                m_scatterSoundManager = null;
            }
        }

        // Scatter
        public void ShowScatterResult(ScatterMiniGameMessage scatterResult, SpinResult spinResult, IScattterAction action) {
            // Kept so the per-icon callbacks can hide an icon when its ship video starts and
            // ScatterFinished can show all icons again.
            m_scatterAction = action;

            // With no win lines, no animation is built, but the welcome sound and music below
            // still start.
            if (spinResult.winLines != null) {
                var winLines = spinResult.winLines;
                var game = m_game;
                var contMngr = m_scatterContentMngr;
                
                var mainContComponents = m_mainSceneContainer;
                 
                // One fly tween per row, loaded as ufo1 to ufoN. BuildSingleScatterAnimation picks
                // the entry by the icon's row.
                var animFlyArray = new Animation[IconsCount];
                for (int i = 0; i < IconsCount; ++i) {
                    animFlyArray[i] = contMngr.Load<Animation[]>("slot/scatter/ufo" + (i + 1) + ".tween")[0];
                }

                var possibleWins = scatterResult.possibleWins;
                
                // cache objects
                var reusables = new Reusables(animFlyArray, contMngr, game, mainContComponents);
                
                var actions = new List<AbstractIntervalAction>(winLines.Count);
                foreach (Slots.Common.Plugin.Model.WinLineResult winLine in winLines) {
                    if (winLine.scatter)
                    {
                        // sort by ufo flies order
                        winLine.icons.Sort((obj1, obj2) => {
                            // Icon indices are row-major: x = index % ReelsCount, y = index /
                            // ReelsCount. The order is by column left to right, then lower row
                            // first. With 5 reels, indices 7 (2,1) and 12 (2,2) sort as 12 then 7.
                            int x1 = obj1 % ReelsCount;
                            int y1 = obj1 / ReelsCount;
                            int x2 = obj2 % ReelsCount;
                            int y2 = obj2 / ReelsCount;

                            if (x1 < x2) return -1;
                            else if (x1 > x2) return 1;
                            else if (y1 < y2) return 1;
                            else if (y1 > y2) return -1;
                            return 0;
                        });

                        int len = winLine.icons.Count;
                        // build actio for one payline
                        var singleScatterActs = new List<AbstractIntervalAction>(len);
                        for (int i = 0; i < len; ++i)
                        {
                            int rawIconPos = winLine.icons[i];
                            // After sorting, the i-th win amount goes to the i-th icon, so
                            // possibleWins needs at least as many entries as the line has icons.
                            singleScatterActs.Add(BuildSingleScatterAnimation(rawIconPos, possibleWins[i], reusables));
                        }

                        // Icons of one line animate one after another, and the line sequences
                        // below also run one after another.
                        actions.Add(new SequenceAction(singleScatterActs));
                    }
                }
                // set callback for last action
                var seqAction = new SequenceAction(actions);
                seqAction.Done += () => {
                    // wait until all objects finish their animations.
                    // we haven't implement such dependencies between objects now;
                    // so just wait. :(
                    Utils.BuildDelayedAction(ScatterFinished, 1500,
                        game.Platform.GameThreadEnvironment.SynchronizationContext);
                };

                AddScatterActivator(new ActionActivator(game, seqAction));
            }

            // Played whether or not any animation was built. bg_music loops until ScatterFinished
            // stops it.
            m_scatterSoundManager.Play("scatter_welcome", false, false);
            m_scatterSoundManager.Play("bg_music", looped: true, dontPause: false);
        }
        
        // --
        // methods for temporal scatter obj
        // --

        private void AddScatterActivator(ActionActivator actvtr) {
            // The handler removes itself and clears m_scatterActvtr when the action completes, so
            // the field only refers to a running activator.
            Action done = null;
            done = () => {
                actvtr.Action.Done -= done;
                m_scatterActvtr = null;
            };
            actvtr.Action.Done += done;
            m_scatterActvtr = actvtr;
            // The activator starts on a thread-pool task. The fly action's video calls reach the
            // game thread through ContextMarshaller.
            System.Threading.Tasks.Task.Run(() => actvtr.Start ());
        }

        /// <summary>
        /// Builds one icon's scatter effect as a single action: a delay then the city video, in
        /// parallel with the ship flight tween followed by the shot video. Every scene object is
        /// added to the main container now and stays hidden or idle until its action runs.
        /// </summary>
        private AbstractIntervalAction BuildSingleScatterAnimation(int rawIconPos, double win, Reusables reusables) {
            var mainContComponents = reusables.mainSceneContComponents;
            var game = reusables.game;
            var contMngr = reusables.contentMngr;
            
            // Same row-major decoding as the sort in ShowScatterResult.
            var slotPosY = rawIconPos / ReelsCount;
            var slotPosX = rawIconPos % ReelsCount;
            var iconPos = GetIconPlaceholder(slotPosX, slotPosY).Model;

            // Center of the icon cell: its position minus its origin plus half its size. The label
            // and the videos are centered on this point.
            var offset = iconPos.Position - new Vector2D(iconPos.Origin) +
                         new Vector2D(iconPos.Size.Width / 2.0f, iconPos.Size.Height / 2.0f);

            var winText = new TextSceneObject(game, contMngr, "slot/scatter/scatter_bonus.fnt");
            winText.DrawOrder = DRAWORDER_VIDEO; // under ufo in z coordinate
            winText.Model.Position = new Vector2D(offset);
            winText.TextLineRenderer.HorizontalAlignment = HAlignment.Center;
            winText.TextLineRenderer.VerticalAlignment = VAlignment.Middle;
            // Stays hidden until the city video is done.
            Utils.SetVisibility(winText, false);

            winText.Text = StringFormater.StringSeparatedByCommaFromNumber(win);
            winText.Model.Scale = GetScale(win);

            m_scatterObjectsToHide.Add(winText);
            mainContComponents.AddChild(winText);
            
            var videoFlying = new VideoSceneObject(game, contMngr);
            videoFlying.VideoName = "slot/scatter/ufo_flying.bik";
            
            // Draws above the win text and the city video.
            videoFlying.DrawOrder = 1001;
            videoFlying.Initialize();
            videoFlying.VideoPlayer.Loop = false;

            var descr = videoFlying.VideoPlayer.VideoDecoder.Description;
            // Shifted by half the video frame so the frame's center sits on the cell center.
            videoFlying.Model.Position =
                new Vector2D(offset.X - (float) descr.FrameWidth / 2,
                    offset.Y - (float) descr.FrameHeight / 2);

            // When the ship video starts, the real icon beneath it is hidden; ScatterFinished
            // makes all icons visible again.
            videoFlying.VideoPlayer.Started += () =>
            {
                if (m_scatterAction != null) {
                    m_scatterAction.SetIconVisible(slotPosX, slotPosY, false);
                }

                if (m_scatterSoundManager != null)
                    m_scatterSoundManager.Play("ship_attack", false);
            };
            
            m_scatterObjectsToHide.Add(videoFlying);
            mainContComponents.AddChild(videoFlying);

            // The tween is chosen by row, so ships over different rows follow different flight
            // animations.
            var actionFly = Utils.BuildAction(videoFlying, reusables.animFlyArray[slotPosY],
                reusables.actionBuilder, game);
            actionFly.Beginning += () => {
                const string methodName = "Slot3.BuildSingleScatterAnimation()";
                var typeName = GetType().FullName;
                Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. Entering SynchronizationContext.Post(), going to UI thread. Current thread ID = {2}", typeName, methodName, Environment.CurrentManagedThreadId));
                ContextMarshaller.MarshalAsync(game, () => {
                    Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Post() started. Current thread ID = {2}", typeName, methodName, Environment.CurrentManagedThreadId));
                    videoFlying.VideoPlayer.Start(0);
                    Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Post() finished. Current thread ID = {2}", typeName, methodName, Environment.CurrentManagedThreadId));
                });
                Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. Exited SynchronizationContext.Post(). Current thread ID = {2}", typeName, methodName, Environment.CurrentManagedThreadId));
            };
            actionFly.Done += () => {
                const string methodName = "Slot3.BuildSingleScatterAnimation()";
                var typeName = GetType().FullName;
                Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. Entering SynchronizationContext.Post(), going to UI thread. Current thread ID = {2}", typeName, methodName, Environment.CurrentManagedThreadId));
                ContextMarshaller.MarshalAsync(game, () => {
                    Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Post() started. Current thread ID = {2}", typeName, methodName, Environment.CurrentManagedThreadId));
                    // ScatterFinished may already have disposed the video. Otherwise it stops and
                    // holds its last frame so the ship stays on screen.
                    if (!videoFlying.IsDisposed)
                    {
                        videoFlying.VideoPlayer.Stop();
                        videoFlying.VideoPlayer.PresentFrame((int)videoFlying.VideoPlayer.VideoDecoder.Description.TotalFrames - 1);
                    }
                    Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Post() finished. Current thread ID = {2}", typeName, methodName, Environment.CurrentManagedThreadId));
                });
                Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. Exited SynchronizationContext.Post(). Current thread ID = {2}", typeName, methodName, Environment.CurrentManagedThreadId));
            };

            var videoShot = new VideoSceneObject(game, contMngr);
            videoShot.VideoName = "slot/scatter/ufo_shot" + (slotPosY + 1) + ".bik";
            
            videoShot.DrawOrder = 1002;
            videoShot.Initialize();
            videoShot.VideoPlayer.Loop = false;
            videoShot.VideoPlayer.Started += () => {
                // Read when the shot starts rather than at build time, because the flight tween
                // moves the flying video.
                videoShot.Model.Position = new Vector2D(videoFlying.Model.Position);
            };
            videoShot.VideoPlayer.Done += () => {
                // The shot removes and disposes itself when it is done.
                RemoveFromMainScene(videoShot);
            };

            m_scatterObjectsToHide.Add(videoShot);
            mainContComponents.AddChild(videoShot);

            var actionShot = new VideoAction(videoShot.VideoPlayer);
            actionShot.Beginning += () => {
                if (m_scatterSoundManager != null)
                    m_scatterSoundManager.Play("ship_shot", false);
            };

            var videoCity = new VideoSceneObject(game, contMngr);
            videoCity.VideoName = "slot/scatter/city" + (slotPosY + 1) + ".bik";
            videoCity.DrawOrder = DRAWORDER_VIDEO;
            videoCity.Initialize();
            videoCity.VideoPlayer.Loop = false;

            descr = videoCity.VideoPlayer.VideoDecoder.Description;
            videoCity.Model.Position =
                new Vector2D(offset.X - (float) descr.FrameWidth / 2,
                    offset.Y - (float) descr.FrameHeight / 2);
            // When the city video ends, it leaves the scene and the win label appears in its
            // place.
            videoCity.VideoPlayer.Done += () => {
                RemoveFromMainScene(videoCity);
                Utils.SetVisibility(winText, true);
            };

            // Also tracked in m_scatterVideos so Pause can reach its player.
            m_scatterVideos.Add(videoCity);
            m_scatterObjectsToHide.Add(videoCity);
            mainContComponents.AddChild(videoCity);

            // build actions
            var delayAction = new EmptyAction();
            // Starts the city a fixed delay after the icon's action begins, while the ship is
            // still flying.
            delayAction.Duration = 600; // city delay
            var showCityAction = new SequenceAction(delayAction, new VideoAction(videoCity.VideoPlayer));

            return new ParallelAction(showCityAction, new SequenceAction(actionFly, actionShot));
        }

        /// <summary>
        /// Runs after the delay set in ShowScatterResult, on the game thread's synchronization
        /// context. It is skipped entirely after Dispose.
        /// </summary>
        private void ScatterFinished() {
            if (!IsSafeToChangeScene ()) {
                return;
            }

            // Restores every icon hidden during the flights, then detaches and disposes each
            // scatter object so the next scatter starts with empty lists.
            var toDispose = m_scatterObjectsToHide;
            if (m_scatterAction != null) {
                m_scatterAction.SetIconsVisible(true);
            }
            
            foreach (SceneObject obj in toDispose)
            {
                m_mainSceneContainer.RemoveChild(obj, ComponentRemoveMode.Detach);
                obj.Dispose();
            }
            toDispose.Clear();

            foreach (VideoSceneObject video in m_scatterVideos)
                video.Dispose();
            m_scatterVideos.Clear();

            // Raised after cleanup, so handlers see the scene without scatter objects.
            ScatterFinishedEvent();

            // Ends the looping music started in ShowScatterResult.
            m_scatterSoundManager.Stop("bg_music");
            m_scatterSoundManager.Play("scatter_finish", false);
        }

        private bool IsSafeToChangeScene () {
            return !m_disposed;
        }

        /// <summary>
        /// Detaches obj from whichever container holds it, falling back to the main container when
        /// Parent is null. It disposes obj unless dispose is false, and does nothing after Dispose
        /// or for null.
        /// </summary>
        private void RemoveFromMainScene(SceneObject obj, bool dispose = true)
        {
            if (m_disposed || obj == null)
            {
                return;
            }

            if (obj.Parent != null)
                // if object destroyed by himself but not by parent container
                obj.SceneParent.RemoveChild(obj, ComponentRemoveMode.Detach);
            else
                m_mainSceneContainer.RemoveChild(obj, ComponentRemoveMode.Detach);
            
            if (dispose)
                obj.Dispose();
        }

        /// <summary>
        /// Below 1,000 gives full size, below 10,000 gives 0.8, below 1,000,000 gives 0.7, and
        /// anything larger gives 0.55. For example, 25,000 gets 0.7.
        /// </summary>
        private Vector2D GetScale(double number)
        {
            if (number < 1000)
            {
                return m_textScales[0];
            }

            if (number < 10000)
            {
                return m_textScales[1];
            }

            if (number < 1000000)
            {
                return m_textScales[2];
            }

            return m_textScales[3];
        }
    }
}
