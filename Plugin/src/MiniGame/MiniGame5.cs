/*
 * Runs a four-round pick-an-item bonus game on top of the MiniGamePlugin base, where each round's
 * scene objects are found by id patterns kept in a per-round table. A server selection response
 * enters OnSelectionResponse, which builds one showdown action per item through
 * BuildShowdownAction, plays the picked item first and the rest together, then either finishes the
 * game or schedules GotoNextRound a second later. GotoNextRound builds the next round's scene on a
 * worker task, marshals back to the game thread to run a background transition, and afterwards
 * disposes the old scene and its content manager. The round number m_currRound, m_mainScene and
 * m_roundContentManager are shared by these steps, so m_currRound must be advanced before
 * BuildMainScene runs; HandleRestore sets them from a saved message before Create and Start use
 * them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Evtero.Video;
using Plugin.Common;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.MiniGame
{
    public class MiniGame5 : MiniGamePlugin
    {
        /// <summary>
        /// Id patterns for one round's scene objects, each filled by String.Format with a 1-based
        /// item number, so "ice{0}.button" gives "ice3.button" for the third item. A null pattern
        /// means the round has no such object, and the code that uses a pattern either tests it for
        /// null or reaches it only in rounds where it is set.
        /// </summary>
        private class RoundParams
        {
            public readonly string selectionBtnPattern;
            public readonly string textSelectedPattern, textNotselectedPattern, textCollectSelectedPattern, textCollectNotselectedPattern, spriteCollectPattern;
            /// <summary>
            /// Number of selectable items in the round; also the upper bound of the 1-based loops
            /// in BuildMainScene.
            /// </summary>
            public readonly int selectionsNum;

            public RoundParams(string selectionBtnPattern, int selectionsNum, string textSelectedPattern, string textNotselectedPattern, string textCollectSelectedPattern,
                string textCollectNotselectedPattern, string spriteCollectPattern)
            {
                this.selectionBtnPattern = selectionBtnPattern;
                this.selectionsNum = selectionsNum;
                this.textSelectedPattern = textSelectedPattern;
                this.textNotselectedPattern = textNotselectedPattern;
                this.textCollectSelectedPattern = textCollectSelectedPattern;
                this.textCollectNotselectedPattern = textCollectNotselectedPattern;
                this.spriteCollectPattern = spriteCollectPattern;
            }
        }

        #region Private fields

        /// <summary>
        /// Four entries, indexed by round number minus one; the array length is the round count
        /// returned by GetRoundsCount.
        /// </summary>
        private readonly RoundParams[] m_roundParams;

        private ActionBuilder m_actionBuilder;

        /// <summary>
        /// Runs the scene transition built in GotoNextRound.
        /// </summary>
        private ActionActivator m_nextRoundActvtr;
        /// <summary>
        /// Runs the showdown sequence of the latest selection response.
        /// </summary>
        private ActionActivator m_responseActvtr;

        /// <summary>
        /// Drives the snow particle system; started from Start on a restored game or from
        /// OnStartBtnPressed.
        /// </summary>
        private ActionActivator m_snowActvtr;

        /// <summary>
        /// Glow animation last started by ShowGlowSelectionsControl; each call stores a new
        /// activator here.
        /// </summary>
        private ActionActivator m_glowControlsActivator;

        private ParticleSceneObject m_particle;

        /// <summary>
        /// Tweens loaded once in Create and reused by every GotoNextRound call: the background, the
        /// transition overlay and the layer holding the previous round's objects.
        /// </summary>
        private Animation m_bgAnimation;
        private Animation m_bgTransitionAnimation;
        private Animation m_objectAnimation;

        /// <summary>
        /// Glow tween applied to each selectable object in ShowGlowSelectionsControl.
        /// </summary>
        private Animation m_animDesc;

        /// <summary>
        /// Showdown video of the player's pick, recreated each time BuildShowdownAction builds the
        /// selected item, and hidden by GotoNextRound when the round is left.
        /// </summary>
        private VideoSceneObject m_video;
        /// <summary>
        /// Follow-up video that loops after m_video ends; set only when the pick's round and
        /// outcome call for one, and hidden on the transition into round 3.
        /// </summary>
        private VideoSceneObject m_additionalVideo;

        #endregion

        #region Members masked by patterns

        /// <summary>
        /// Id of the ice video objects in the round 2 scene, numbered from 1.
        /// </summary>
        private const string PATTERN_VIDEO = "ice{0}.video";

        #endregion

        public MiniGame5(GameService gameService, StartParams startParams) : base(1, 5, gameService, startParams)
        {
            // Round table: holes with 10 picks and no collect objects, ice with 6, penguins with 5
            // and no collect sprite, homes with 4. Round 1 has no collect patterns, so code that
            // formats them must skip round 1.
            this.m_roundParams = new RoundParams[4];
            this.m_roundParams[0] = new RoundParams("hole{0}.button", 10, "hole{0}selected.text", "hole{0}.text", null, null, null);
            this.m_roundParams[1] = new RoundParams("ice{0}.button", 6, "ice{0}selected.text", "ice{0}.text", "ice{0}collectselected.textsprite", "ice{0}collect.textsprite", "cracked{0}.sprite");
            this.m_roundParams[2] = new RoundParams("penguin{0}.button", 5, "penguin{0}selected.text", "penguin{0}.text", "penguin{0}collectselected.textsprite",
                "penguin{0}collect.textsprite", null);
            this.m_roundParams[3] = new RoundParams("home{0}.button", 4, "home{0}selected.text", "home{0}.text", "home{0}collectselected.textsprite", "home{0}collect.textsprite",
                "dark{0}.sprite");
        }

        /// <summary>
        /// Four, from the size of the round table.
        /// </summary>
        int GetRoundsCount()
        {
            return m_roundParams.Length;
        }

        /// <summary>
        /// Rounds are 1-based here, so round 1 reads entry 0; a round outside 1..4 throws
        /// IndexOutOfRangeException.
        /// </summary>
        protected override Int32 GetSelectionsAvailable(Int32 forRound)
        {
            return m_roundParams[forRound - 1].selectionsNum;
        }

        /// <summary>
        /// Button id pattern for a 1-based round, for example "penguin{0}.button" for round 3.
        /// </summary>
        protected override String GetSelectionsPattern(Int32 forRound)
        {
            return m_roundParams[forRound - 1].selectionBtnPattern;
        }

        /// <summary>
        /// A losing finish uses the shared lose folder under the bonus path; a win uses the win
        /// folder of the current round, whatever forRound is.
        /// </summary>
        protected override String GetFinishPath(Int32 forRound, Boolean isWinning)
        {
            if (!isWinning)
                return m_bonusPath + "/lose/";
            return GetRoundPath() + "win/";
        }

        /// <summary>
        /// Loads the content shared by all rounds and adds the snow emitter; when a restored start
        /// message already carries a level amount, that response is replayed through
        /// OnSelectionResponse.
        /// </summary>
        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);

            // Content manager for the plugin package; it loads the snow effect and the four shared
            // tweens.
            IContentManager cm = this.CreateManagedContentManager(game.Platform, commonContentManager, this.GetPackageName());

            m_actionBuilder = new ActionBuilder();

            // The snow emitter is placed at the horizontal middle of the first scene's container,
            // at its top edge, and drawn just above it; for a container 1024 wide the emitter sits
            // at x = 512, y = 0.
            var oldContainer = m_mainScene.FindById<SceneObject>("container");
            this.m_particle = new ParticleSceneObject(this.m_game, cm, this.m_bonusPath + "/animation/snow.pex");
            this.m_rootScene.AddChild(this.m_particle);
            this.m_particle.Initialize();
            this.m_particle.ParticleSystem.EmitterPosition = Vector2D.Zero;
            this.m_particle.Model.Position = new Vector2D(oldContainer.Model.Size.Width / 2.0f, 0.0f);
            this.m_particle.DrawOrder = oldContainer.DrawOrder + 1;

            // Snow is not started here; Start or OnStartBtnPressed starts this activator.
            this.m_snowActvtr = new ActionActivator(this.m_game, new Common.ParticlesAction(this.m_particle.ParticleSystem));

            // Each tween file holds an array of animations and only its first entry is used.
            this.m_animDesc = cm.Load<Animation[]>(this.m_bonusPath + "/animation/selection.tween")[0];
            this.m_bgAnimation = cm.Load<Animation[]>(this.m_bonusPath + "/animation/bg.tween")[0];
            this.m_bgTransitionAnimation = cm.Load<Animation[]>(this.m_bonusPath + "/animation/bgtransition.tween")[0];
            this.m_objectAnimation = cm.Load<Animation[]>(this.m_bonusPath + "/animation/objects.tween")[0];

            // A non-null start message with a non-zero level amount is handled as a selection
            // response, using the user selection it carries.
            if (m_bonusStartGameMessage != null && m_bonusStartGameMessage.levelAmount != 0)
            {
                OnSelectionResponse(this.m_bonusStartGameMessage, this.m_bonusStartGameMessage.userSelection);
            }
        }

        public override void Destroy()
        {
            m_actionBuilder = null;
            base.Destroy();
        }

        /// <summary>
        /// After the base shows the finish screen, the snow emitter moves from just above the
        /// container to draw order -1.
        /// </summary>
        protected override void ShowFinishScreen(FinishResult result)
        {
            base.ShowFinishScreen(result);

            this.m_particle.DrawOrder = -1;
        }

        /// <summary>
        /// On iPad the scene is centred with the shared Utils helpers and its slot coordinate
        /// position is adjusted; other platforms use the base centring.
        /// </summary>
        protected override SceneObject CenterScene(SceneObject scene)
        {
            if (Utils.IsIPad)
            {
                Utils.CenterScene(scene, m_game);
                Utils.FixSlotCoordinateSystemPosition(scene);
                return scene;
            }

            return base.CenterScene(scene);
        }

        /// <summary>
        /// Builds one glow action per selection control and runs them together as a single parallel
        /// action. In round 2 the glow goes to the ice videos found through PATTERN_VIDEO instead
        /// of the buttons, so both lists are walked up to the selection control count.
        /// </summary>
        private void ShowGlowSelectionsControl()
        {
            List<AbstractIntervalAction> v = new List<AbstractIntervalAction>();

            List<SceneObject> list = new List<SceneObject>();
            if (m_currRound != 2)
            {
                list = m_selectionControls;
            }
            else
            {
                for (Int32 i = 0; i < this.m_selectionControls.Count; ++i)
                {
                    list.Add(this.Scene.FindById<SceneObject>(String.Format(PATTERN_VIDEO, i + 1)));
                }
            }

            for (Int32 i = 0; i < m_selectionControls.Count; ++i)
            {
                v.Add(list[i].BuildAction(this.m_animDesc, m_actionBuilder, m_game));
            }

            var a = new ParallelAction(v);
            this.m_glowControlsActivator = new ActionActivator(this.m_game, a);
            this.AddActivator(this.m_glowControlsActivator, false);
            this.m_glowControlsActivator.Start();
        }

        /// <summary>
        /// Advances to the next round and swaps scenes with an animated transition. The round
        /// number is raised first because BuildMainScene and the round table lookups read it; past
        /// the last round the game finishes after 2000 ms instead. The old scene and content
        /// manager are captured before the new ones exist, and they are disposed only when the
        /// transition is done.
        /// </summary>
        private void GotoNextRound()
        {
            // A delayed call can arrive after disposal, so it returns without touching the scene.
            if (IsDisposed)
                return;
            ++m_currRound;
            Log.Debug("GotoNextRound: curr round = " + m_currRound);
            if (m_currRound > GetRoundsCount())
            {
                Log.Debug("   oops.. all rounds played");
                this.Finish(null, 2000.0f);
                return;
            }

            IContentManager prevContentMngr = m_roundContentManager;
            SceneObject prevScene = m_mainScene;

            // The root scene takes the container's size so the new scene lines up with the old
            // one.
            SceneObject container = prevScene.FindById<SceneObject>("container");
            Size containerSize = container.Model.Size;
            this.m_rootScene.Model.Size = containerSize;

            Int32 SelectionControlsCount = m_selectionControls.Count;

            // A layer inside the old container collects the finished round's objects so the
            // objects tween can animate them as one group. Entering round 3, the ice videos and
            // the collect sprites of round 2 are moved in instead of the buttons, since round 2
            // shows its picks with those videos.
            SceneObject layerScene = new SceneObject(m_game, m_roundContentManager);
            container.AddChild(layerScene);
            layerScene.Model.Position = new Vector2D(0.0f, 0.0f);
            layerScene.Model.Size = containerSize;
            for (Int32 i = 0; i < SelectionControlsCount; ++i)
            {
                if (m_currRound == 3)
                {
                    var video = prevScene.FindById<SceneObject>(String.Format(PATTERN_VIDEO, i + 1));
                    // Each object is detached from its current parent before being added, so it
                    // has a single parent.
                    if (video.SceneParent != null)
                    {
                        video.SceneParent.RemoveChild(video);
                    }
                    layerScene.AddChild(video);

                    var collectScene = prevScene.FindById<SceneObject>(String.Format(m_roundParams[m_currRound - 2].spriteCollectPattern, i + 1));
                    if (collectScene.SceneParent != null)
                    {
                        collectScene.SceneParent.RemoveChild(collectScene);
                    }
                    // A hidden collect sprite is detached but not re-added, so it leaves the scene
                    // tree.
                    if (collectScene.Visible)
                        layerScene.AddChild(collectScene);
                }
                else
                {
                    if (m_selectionControls[i].SceneParent != null)
                    {
                        m_selectionControls[i].SceneParent.RemoveChild(m_selectionControls[i]);
                    }
                    layerScene.AddChild(m_selectionControls[i]);
                }
            }

            SceneObject prevBgTransitionScene = prevScene.FindById<SceneObject>("bgtransition.sprite");

            // Input stays off for the whole transition; the Done handler turns it back on.
            this.EnableControls(false);

            // m_currRound is already the new round, so index m_currRound - 2 is the round just
            // finished; entering round 3 gives entry 1, the ice round.
            var roundParams = m_roundParams[m_currRound - 2];

            // Hide dynamic texts stuff
            var objectsToHide = new List<SceneObject>(SelectionControlsCount * 4 + 4);
            // The finished round's showdown video, frame, info text and total win are hidden when
            // the transition begins; the looping follow-up video is added only when entering round
            // 3, leaving the ice round.
            objectsToHide.Add(m_video);
            objectsToHide.Add(prevScene.FindById<SceneObject>("frame.sprite"));
            objectsToHide.Add(prevScene.FindById<SceneObject>("infotext.textsprite"));
            objectsToHide.Add(prevScene.FindById<SceneObject>("totalwin.textsprite"));
            objectsToHide.Add(prevScene.FindById<SceneObject>("totalwin.text"));
            if (m_currRound == 3)
            {
                objectsToHide.Add(m_additionalVideo);
            }
            for (Int32 i = 1; i <= SelectionControlsCount; ++i)
            {
                // Entering round 2, the finished round is round 1, whose collect patterns are null
                // and would make String.Format throw, so only its plain texts are hidden.
                if (m_currRound != 2)
                {
                    objectsToHide.Add(prevScene.FindById<SceneObject>(String.Format(roundParams.textCollectNotselectedPattern, i)));
                    objectsToHide.Add(prevScene.FindById<SceneObject>(String.Format(roundParams.textCollectSelectedPattern, i)));
                }
                objectsToHide.Add(prevScene.FindById<SceneObject>(String.Format(roundParams.textNotselectedPattern, i)));
                objectsToHide.Add(prevScene.FindById<SceneObject>(String.Format(roundParams.textSelectedPattern, i)));
            }
            // Three tweens run in parallel: the transition overlay and background of the old
            // scene, and the layer of old objects.
            AbstractIntervalAction actionTransition = prevBgTransitionScene.BuildAction(m_bgTransitionAnimation, m_actionBuilder, this.Scene.Game);
            AbstractIntervalAction actionChangeBg = prevScene.FindById<SceneObject>("bg.sprite").BuildAction(m_bgAnimation, m_actionBuilder, this.Scene.Game);
            AbstractIntervalAction actionAnimateObjects = layerScene.BuildAction(m_objectAnimation, m_actionBuilder, this.Scene.Game);

            var transtion = new ParallelAction(new[] { actionTransition, actionChangeBg, actionAnimateObjects });
            // Hiding is deferred to the start of the transition, so the texts stay visible until
            // the new scene has been added and the activator starts.
            transtion.Beginning += () =>
            {
                foreach (SceneObject obj in objectsToHide)
                {
                    SetVisibility(obj, false);
                }
            };

            // Once the animation ends, the old scene is removed with dispose mode and disposed,
            // and the old content manager is unloaded and disposed, so nothing from the old round
            // may be used after this.
            transtion.Done += () =>
            {
                m_rootScene.RemoveChild(prevScene, Evtero.ComponentRemoveMode.Dispose);
                prevScene.Dispose();
                prevContentMngr.UnLoad();
                prevContentMngr.Dispose();
                this.EnableControls(true);
                // The glow on the new round's controls starts 300 ms later, and is skipped if the
                // plugin was disposed in between.
                if (m_currRound > 1)
                    this.BuildDelayedAction(() =>
                    {
                        if (!IsDisposed)
                            this.ShowGlowSelectionsControl();
                    }, 300);
            };

            SceneObject newScene = null;
            // BuildMainScene runs on a worker task and its result is handed to the game thread
            // through ContextMarshaller, where the scene tree and activators are changed. The new
            // scene gets a draw order one below the outgoing scene's.
            Task.Run(() =>
            {
                newScene = this.BuildMainScene();
                newScene.DrawOrder = prevScene.DrawOrder - 1;
            }).ContinueWith((Task t) =>
                {
                    Int32 threadId = Environment.CurrentManagedThreadId;
                    String typeName = this.GetType().FullName;
                    String debugName = "MiniGame5.GotoNextRound()";

                    Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. Entering SynchronizationContext.Post(), going to UI thread. " +
                                            "Current thread ID = {2}", typeName, debugName, threadId));
                    ContextMarshaller.MarshalAsync(m_game, delegate
                        {
                            var threadId2 = Environment.CurrentManagedThreadId;
                            Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Post() started. Current thread ID = {2}",
                                typeName, debugName, threadId2));

                            // If the plugin was disposed while the scene was built, the new scene
                            // is not attached and the transition never starts.
                            if (!IsDisposed)
                            {
                                // m_mainScene points at the new scene before the transition runs,
                                // while the captured locals still hold the old scene for the Done
                                // handler.
                                m_mainScene = newScene;
                                this.EnableControls(false);
                                // The total win text is refreshed in the new scene before it is
                                // attached.
                                this.UpdateTotalWinText();
                                m_rootScene.AddChild(newScene);
                                m_nextRoundActvtr = new ActionActivator(m_game, transtion);
                                this.AddActivator(m_nextRoundActvtr, false);
                                this.m_nextRoundActvtr.Start();
                            }
                           
                            Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Post() finished. Current thread ID = {2}",
                                typeName, debugName, threadId2));
                        });
                    Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. Exited SynchronizationContext.Post(). Current thread ID = {2}",
                        typeName, debugName, threadId));
                });
        }

        /// <summary>
        /// On a restored start, snow and the selection glow begin directly here; otherwise
        /// OnStartBtnPressed starts them.
        /// </summary>
        public override void Start()
        {

            base.Start();

            if (this.m_startParams.IsRestored && m_snowActvtr != null)
            {
                m_snowActvtr.Start();
                ShowGlowSelectionsControl();
            }
        }

        protected override void OnStartBtnPressed()
        {
            base.OnStartBtnPressed();

            this.BuildDelayedAction(() => { }, 500);
            // Snow is started only if Create built its activator.
            if (m_snowActvtr != null)
            {
                m_snowActvtr.Start();
            }

            ShowGlowSelectionsControl();
        }

        /// <summary>
        /// Builds the scene for m_currRound through the base and hides objects that only appear
        /// during a showdown: the transition overlay and, per round, the collect texts and sprites.
        /// Round 1 has no collect patterns and needs nothing beyond the overlay.
        /// </summary>
        protected override SceneObject BuildMainScene()
        {
            SceneObject newScene = base.BuildMainScene();
            RoundParams roundParams = m_roundParams[m_currRound - 1];
            Int32 selectionsAvailable = roundParams.selectionsNum;

            SceneObject bgTransition = newScene.FindById<SceneObject>("bgtransition.sprite");
            if (bgTransition != null)
            {
                SetVisibility(bgTransition, false);
            }

            switch (m_currRound)
            {
                // Round 2 also starts each ice video from frame 0 on the game thread. Items 3 and
                // 6 are mirrored: the -180 x skew flips the video, and shifting it right by its
                // own width keeps it over the same area.
                case 2:
                {
                    SlotsGame game = m_game;
                    for (Int32 i = 1; i <= selectionsAvailable; ++i)
                    {
                        SetVisibility(newScene.FindById<SceneObject>(String.Format(roundParams.textCollectSelectedPattern, i)), false);
                        SetVisibility(newScene.FindById<SceneObject>(String.Format(roundParams.textCollectNotselectedPattern, i)), false);
                        SetVisibility(newScene.FindById<SceneObject>(String.Format(roundParams.spriteCollectPattern, i)), false);
                        VideoSceneObject video = newScene.FindById<VideoSceneObject>(String.Format(PATTERN_VIDEO, i));
                        video.Initialize();
                        if (i == 3 || i == 6)
                        {
                            video.Model.Skew = new Vector2D(-180.0f, 0.0f);
                            video.Model.Position += new Vector2D(video.Model.Size.Width, 0.0f);
                        }
                        Int32 threadId = Environment.CurrentManagedThreadId;
                        String typeName = this.GetType().FullName;
                        String debugName = "MiniGame5.BuildMainScene()";

                        Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. Entering SynchronizationContext.Post(), going to UI thread. " +
                                                "Current thread ID = {2}", typeName, debugName, threadId));
                        ContextMarshaller.MarshalAsync(game, delegate
                            {
                                var threadId2 = Environment.CurrentManagedThreadId;
                                Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Post() started. Current thread ID = {2}",
                                    typeName, debugName, threadId2));

                                video.VideoPlayer.Start(0);

                                Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Post() finished. Current thread ID = {2}",
                                    typeName, debugName, threadId2));
                            });
                        Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. Exited SynchronizationContext.Post(). Current thread ID = {2}",
                            typeName, debugName, threadId));
                    }
                    break;
                }
                // Round 3 has no collect sprite pattern, so only its texts are hidden.
                case 3:
                    for (Int32 i = 1; i <= selectionsAvailable; ++i)
                    {
                        SetVisibility(newScene.FindById<SceneObject>(String.Format(roundParams.textCollectSelectedPattern, i)), false);
                        SetVisibility(newScene.FindById<SceneObject>(String.Format(roundParams.textCollectNotselectedPattern, i)), false);
                    }
                    break;
                case 4:
                    for (Int32 i = 1; i <= selectionsAvailable; ++i)
                    {
                        SetVisibility(newScene.FindById<SceneObject>(String.Format(roundParams.textCollectSelectedPattern, i)), false);
                        SetVisibility(newScene.FindById<SceneObject>(String.Format(roundParams.textCollectNotselectedPattern, i)), false);
                        SetVisibility(newScene.FindById<SceneObject>(String.Format(roundParams.spriteCollectPattern, i)), false);
                    }
                    break;
            }
            return newScene;
        }

        /// <summary>
        /// Plays the outcome of a selection. Every item in response.icons gets a showdown action;
        /// the player's pick runs first, then all others in parallel, and the total win text
        /// updates when the pick's showdown ends. For icons [0, 500, 0] with userSelection 1, the
        /// second item shows 500 as the pick, and the first and third run together afterwards.
        /// </summary>
        protected override void OnSelectionResponse(BonusLevelResponse response, Int32 localSelection)
        {
            this.EnableControls(false);

            // Fields are copied to locals so the actions built here keep this round's scene and
            // content even after GotoNextRound replaces the fields.
            Int32 curRound = m_currRound;
            RoundParams roundParams = m_roundParams[curRound - 1];
            SceneObject scene = m_mainScene;
            IContentManager cm = m_roundContentManager;
            ActionBuilder actionBuilder = m_actionBuilder;
            SlotsGame game = m_game;
            String roundPath = GetRoundPath();

            // Tweens are loaded from the current round's folder and shared by all showdown actions
            // built below.
            Animation animTextNotSelected = cm.Load<Animation[]>(roundPath + "text_not_selected.tween")[0];
            Animation animTextSelected = cm.Load<Animation[]>(roundPath + "text_selected.tween")[0];
            Animation animObjNotSelected = cm.Load<Animation[]>(roundPath + "obj_not_selected.tween")[0];

            AbstractIntervalAction showdownSel = null;

            // Capacity is one less than the round's selections, since the pick goes to showdownSel
            // instead.
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>(GetSelectionsAvailable(curRound) - 1);

            var levelAmount = response.levelAmount;

            Int32 itemsCount = response.icons.Count;
            for (Int32 i = 0; i < itemsCount; ++i)
            {
                Int32 amount = response.icons[i];
                Boolean isUserSelection = response.userSelection == i;
                // An icon amount of zero counts as a losing item.
                Boolean isWinning = amount != 0;

                if (isUserSelection)
                {
                    showdownSel = BuildShowdownAction(i, true, amount, isWinning, itemsCount, roundParams, scene, animTextSelected, animTextNotSelected, animObjNotSelected,
                        cm, actionBuilder, game);
                }
                else
                {
                    actions.Add(BuildShowdownAction(i, false, amount, isWinning, itemsCount, roundParams, scene, animTextSelected, animTextNotSelected, animObjNotSelected,
                        cm, actionBuilder, game));
                }
            }

            // The running total comes from the response, not from summing icon amounts.
            m_totalWin = response.amount;

            // The game ends on a losing level, where the level amount is zero, or after the last
            // round; in round 4 with a non-zero level amount, exit is true and the finish is
            // reported as a win.
            Boolean isLosing = levelAmount == 0;
            Boolean exit = isLosing || (curRound >= this.GetRoundsCount());

            AbstractIntervalAction allForOne;

            // If userSelection matches no index, there is no pick to show first and only the
            // parallel group runs.
            if (showdownSel != null)
            {
                allForOne = new SequenceAction(showdownSel, new ParallelAction(actions));
                showdownSel.Done += this.UpdateTotalWinText;
            }
            else
            {
                allForOne = new ParallelAction(actions);
            }

            allForOne.Done += () =>
            {
                if (exit)
                {
                    m_soundManager.Stop("bg_music");
                    this.Finish(new FinishResult(response.totalWin, response.totalbet, !isLosing, false), 2000);
                }
                else
                {
                    // Otherwise the next round begins 1000 ms after the showdown ends.
                    BuildDelayedAction(new DelayedAction(this.GotoNextRound), 1000.0f);
                }
            };
            // The activator is started on the game thread through ContextMarshaller.
            m_responseActvtr = new ActionActivator(game, new SequenceAction(allForOne));
            AddActivator(m_responseActvtr, false);

            Int32 threadId = Environment.CurrentManagedThreadId;
            String typeName = GetType().FullName;
            String debugName = "MiniGame5.OnSelectionResponse()";

            Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. Entering SynchronizationContext.Send(), going to UI thread. " +
                                    "Current thread ID = {2}", typeName, debugName, threadId));
            ContextMarshaller.MarshalAsync(m_game, delegate
                {
                    var threadId2 = Environment.CurrentManagedThreadId;
                    Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Send() started. Current thread ID = {2}", typeName, debugName, threadId2));
                    m_responseActvtr.Start();
                    Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Send() finished. Current thread ID = {2}", typeName, debugName, threadId2));
                });
            Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. Exited SynchronizationContext.Send(). Current thread ID = {2}", typeName, debugName, threadId));
        }

        /// <summary>
        /// Builds the reveal for one item. For the player's pick it plays a video in the item's
        /// placeholder, optionally followed by a looping video, then shows the amount or collect
        /// text; for other items it shows the text while the item object runs its own tween. In
        /// both cases the chosen text starts hidden with alpha 0 and becomes visible when its
        /// action begins.
        /// </summary>
        private AbstractIntervalAction BuildShowdownAction(Int32 itemIndex, Boolean isUserSelection, Int32 amount, Boolean isWinning, Int32 totalItems, RoundParams roundParams, SceneObject scene,
            Animation animTextSelected, Animation animTextNotSelected, Animation animObjNotSelected, IContentManager cm, ActionBuilder actionBuilder, SlotsGame game)
        {
            AbstractIntervalAction result;

            Int32 itemNum = itemIndex + 1;
            SceneObject text;
            SceneObject currControl = m_selectionControls[itemIndex];

            String roundPath = this.GetRoundPath();

            if (isUserSelection)
            {
                var actionGroup = new List<AbstractIntervalAction>(2);

                // A losing pick in a round with collect texts shows the collect text; otherwise
                // the amount is written comma-separated and scaled by GetScale, so a losing round
                // 1 pick shows 0.
                if (!isWinning && roundParams.textCollectSelectedPattern != null)
                {
                    text = scene.FindById(String.Format(roundParams.textCollectSelectedPattern, itemNum));
                }
                else
                {
                    var textSceneObj = (TextSceneObject) scene.FindById(String.Format(roundParams.textSelectedPattern, itemNum));
                    textSceneObj.Text = StringFormater.StringSeparatedByCommaFromNumber(amount);
                    textSceneObj.Model.Scale = GetScale(amount);
                    text = textSceneObj;
                }

                var showTextAction = text.BuildAction(animTextSelected, actionBuilder, game);
                showTextAction.Beginning += () =>
                {
                    SetVisibility(text, true);
                };

                actionGroup.Add(showTextAction);

                // Video choice per round: round 2 uses the ice placeholder, round 3 a numbered
                // penguin placeholder, round 4 the home placeholder on a win and the bear one on a
                // loss, and round 1 always plays the win video in the hole placeholder.
                String videoName, placeholder;
                Boolean isMirror = false, isDisappear = true;
                String additionalVideoName = null;
                String additionalVideoTween = null;

                switch (m_currRound)
                {
                    case 2:
                        // Items 3 and 6 are mirrored as in BuildMainScene. A winning ice pick also
                        // gets a moving follow-up video with one tween per item, such as
                        // win4.tween for item 4; a losing pick keeps boy.sprite.
                        placeholder = String.Format("ice{0}.placeholder", itemNum);
                        if (itemNum == 3 || itemNum == 6)
                        {
                            isMirror = true;
                        }
                        videoName = roundPath + (isWinning ? "win.bik" : "lose.bik");
                        if (!isWinning)
                        {
                            isDisappear = false;
                        }
                        else
                        {
                            additionalVideoTween = roundPath + String.Format("win{0}.tween", itemNum);
                            additionalVideoName = roundPath + "win_move.bik";
                        }
                        break;
                    // Items 1 to 3 use their own number and are mirrored; higher items count from
                    // the end, so with 5 items item 4 uses video 2 and item 5 uses video 1. A loss
                    // adds the matching loop video.
                    case 3:
                        placeholder = String.Format("penguinwin{0}.placeholder", itemNum);
                        if (itemNum <= 3)
                        {
                            videoName = roundPath + String.Format(isWinning ? "win{0}.bik" : "lose{0}.bik", itemNum);
                            isMirror = true;
                        }
                        else
                        {
                            videoName = roundPath + String.Format(isWinning ? "win{0}.bik" : "lose{0}.bik", totalItems - itemNum + 1);
                        }
                        if (!isWinning)
                        {
                            if (itemNum <= 3)
                            {
                                additionalVideoName = roundPath + String.Format("lose{0}loop.bik", itemNum);
                            }
                            else
                            {
                                additionalVideoName = roundPath + String.Format("lose{0}loop.bik", totalItems - itemNum + 1);
                            }
                        }
                        break;
                    // A loss in round 4 keeps boy.sprite.
                    case 4:
                        placeholder = String.Format(isWinning ? "home{0}.placeholder" : "bear{0}.placeholder", itemNum);
                        videoName = roundPath + (isWinning ? "win.bik" : "lose.bik");
                        if (!isWinning)
                        {
                            isDisappear = false;
                        }
                        break;
                    default:
                        placeholder = String.Format("hole{0}.placeholder", itemNum);
                        videoName = roundPath + "win.bik";
                        break;
                }

                // Sound names join the outcome and round number, such as "item_lose3".
                m_soundManager.Play((isWinning ? "item_win" : "item_lose") + m_currRound, false, false);

                // A fresh video object replaces m_video for each pick; it does not loop and stays
                // hidden until its VideoAction begins.
                m_video = new VideoSceneObject(game, cm);
                m_video.VideoName = videoName;
                m_video.Initialize();
                if (isMirror)
                {
                    m_video.Model.Skew = new Vector2D(-180.0f, 0.0f);
                    // Mirroring shifts by the decoded frame width so the flipped video covers its
                    // original area.
                    m_video.Model.Position += new Vector2D(m_video.VideoPlayer.VideoDecoder.Description.FrameWidth, 0.0f);
                }
                m_video.VideoPlayer.Loop = false;
                SetVisibility(m_video, false);

                scene.FindById<SceneObject>(placeholder).AddChild(m_video);
                var video = new VideoAction(m_video.VideoPlayer);
                // When the video action begins, the video is shown and started on the game thread;
                // in round 2 the pick's ice video disappears, and in round 3 the pick's button.
                video.Beginning += () =>
                {
                    SetVisibility(m_video, true);

                    Int32 threadId = Environment.CurrentManagedThreadId;
                    String typeName = GetType().FullName;
                    String debugName = "MiniGame5.BuildShowdownAction()";

                    Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. Entering SynchronizationContext.Post(), going to UI thread. " +
                                            "Current thread ID = {2}", typeName, debugName, threadId));
                    ContextMarshaller.MarshalAsync(game, delegate
                        {
                            var threadId2 = Environment.CurrentManagedThreadId;
                            Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Post() started. Current thread ID = {2}",
                                typeName, debugName, threadId2));

                            m_video.VideoPlayer.Start(0);

                            Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Post() finished. Current thread ID = {2}",
                                typeName, debugName, threadId2));
                        });
                    Log.Debug(String.Format("Lock debug: type = {0}. Method name = {1}. Exited SynchronizationContext.Post(). Current thread ID = {2}",
                        typeName, debugName, threadId));

                    switch (m_currRound)
                    {
                        case 2:
                            MakeDisappear(scene.FindById<SceneObject>(String.Format(PATTERN_VIDEO, itemNum)), cm, roundPath, actionBuilder, game);
                            break;
                        case 3:
                            MakeDisappear(currControl, cm, roundPath, actionBuilder, game);
                            break;
                    }
                };

                // The follow-up video loops and appears only after the main video is done, which
                // also hides the main video; the switch is posted to the game thread's
                // SynchronizationContext.
                if (additionalVideoName != null)
                {
                    m_additionalVideo = new VideoSceneObject(game, cm);
                    m_additionalVideo.VideoName = additionalVideoName;
                    m_additionalVideo.Initialize();
                    if (isMirror)
                    {
                        m_additionalVideo.Model.Skew = new Vector2D(-180.0f, 0.0f);
                        m_additionalVideo.Model.Position += new Vector2D(m_additionalVideo.VideoPlayer.VideoDecoder.Description.FrameWidth, 0.0f);
                    }
                    m_additionalVideo.VideoPlayer.Loop = true;
                    SetVisibility(m_additionalVideo, false);

                    scene.FindById<SceneObject>(placeholder).AddChild(m_additionalVideo);
                    video.Done += () =>
                    {
                        m_game.Platform.GameThreadEnvironment.SynchronizationContext.Post((state) =>
                            {
                                SetVisibility(m_additionalVideo, true);
                                m_additionalVideo.VideoPlayer.Start(0);
                                SetVisibility(m_video, false);

                            }, this.Scene);
                    };

                    // The move tween goes to the front of the group now, and the video is put in
                    // front of it below, so the sequence is video, move, then text.
                    if (additionalVideoTween != null)
                    {
                        Animation animationMove = cm.Load<Animation[]>(additionalVideoTween)[0];
                        AbstractIntervalAction actionMove = m_additionalVideo.BuildAction(animationMove, actionBuilder, game);
                        actionGroup.Insert(0, actionMove);
                    }
                }

                // Unless the round and outcome keep it, boy.sprite disappears in parallel with the
                // video.
                if (isDisappear)
                {
                    var disappearAction = BuildDisappearAction(scene.FindById<SceneObject>("boy.sprite"), cm, roundPath, actionBuilder);
                    actionGroup.Insert(0, new ParallelAction(disappearAction, video));
                }
                else
                {
                    actionGroup.Insert(0, video);
                }

                result = new SequenceAction(actionGroup);

            }
            else
            {
                // A zero-amount item in a round with collect texts shows the collect text; other
                // items show the amount.
                if (amount == 0 && roundParams.textCollectNotselectedPattern != null)
                {
                    text = scene.FindById(String.Format(roundParams.textCollectNotselectedPattern, itemNum));
                }
                else
                {
                    var textSceneObj = (TextSceneObject) scene.FindById(String.Format(roundParams.textNotselectedPattern, itemNum));
                    textSceneObj.Text = StringFormater.StringSeparatedByCommaFromNumber(amount);
                    textSceneObj.Model.Scale = GetScale(amount);
                    text = textSceneObj;
                }

                var actionTextNotSelected = text.BuildAction(animTextNotSelected, actionBuilder, game);
                actionTextNotSelected.Beginning += () =>
                {
                    SetVisibility(text, true);
                };

                AbstractIntervalAction objNotSelected;
                // Rounds 2 and 4 have collect sprites: a losing item, or any item in round 4,
                // fast-disappears (the ice video in round 2, the button in round 4) and reveals
                // its collect sprite as it begins. Winning ice items, and all items of rounds 1
                // and 3, play the not-selected object tween instead.
                if (roundParams.spriteCollectPattern != null)
                {
                    if (amount == 0 || m_currRound == 4)
                    {
                        var notSelectedObj = scene.FindById(String.Format(roundParams.spriteCollectPattern, itemNum));
                        objNotSelected = BuildFastDisappearAction(m_currRound == 2 ? scene.FindById<SceneObject>(String.Format(PATTERN_VIDEO, itemNum)) : currControl, cm, roundPath, actionBuilder);
                        objNotSelected.Beginning += () =>
                        {
                            SetVisibility(notSelectedObj, true);
                        };
                    }
                    else
                    {
                        objNotSelected = currControl.BuildAction(animObjNotSelected, actionBuilder, game);
                    }
                }
                else
                {
                    objNotSelected = currControl.BuildAction(animObjNotSelected, actionBuilder, game);
                }

                result = new ParallelAction(actionTextNotSelected, objNotSelected);
            }

            // Zero alpha and a hidden text are the starting state that the Beginning handlers
            // above undo.
            Color c = text.Model.Color;
            c.A = 0;
            text.Model.Color = c;
            SetVisibility(text, false);

            return result;
        }

        /// <summary>
        /// Same as BuildDisappearAction but with disappear_fast.tween from the round folder; the
        /// object is hidden when the tween ends.
        /// </summary>
        private AbstractIntervalAction BuildFastDisappearAction(SceneObject obj, IContentManager cm, String roundPath, ActionBuilder actionBuilder)
        {
            Animation animation = cm.Load<Animation[]>(roundPath + "disappear_fast.tween")[0];
            AbstractIntervalAction action = obj.BuildAction(animation, actionBuilder, m_game);
            action.Done += () =>
            {
                SetVisibility(obj, false);
            };
            return action;
        }

        /// <summary>
        /// Builds a disappear tween from the round folder that hides the object when it ends, for
        /// use inside a larger action or through MakeDisappear.
        /// </summary>
        private AbstractIntervalAction BuildDisappearAction(SceneObject obj, IContentManager cm, String roundPath, ActionBuilder actionBuilder)
        {
            Animation animation = cm.Load<Animation[]>(roundPath + "disappear.tween")[0];
            AbstractIntervalAction action = obj.BuildAction(animation, actionBuilder, m_game);
            action.Done += () =>
            {
                SetVisibility(obj, false);
            };
            return action;
        }

        /// <summary>
        /// Runs a disappear tween at once on its own activator, outside the showdown sequence that
        /// triggered it.
        /// </summary>
        private void MakeDisappear(SceneObject obj, IContentManager cm, String roundPath, ActionBuilder actionBuilder, SlotsGame game)
        {
            var activator = new ActionActivator(game, BuildDisappearAction(obj, cm, roundPath, actionBuilder));
            AddActivator(activator, false);
            activator.Start();
        }

        /// <summary>
        /// Restores the round and total win from a saved start message; bonus level 0 maps to round
        /// 1, and any other level is used as the round number.
        /// </summary>
        protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
        {
            if (bonusStartGameMessage.bonusLevel == 0)
                m_currRound = 1;
            else
                m_currRound = bonusStartGameMessage.bonusLevel;
            m_totalWin = bonusStartGameMessage.amount;
        }
    }
}
