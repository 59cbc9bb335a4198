/*
 * Runs a four-round pick-an-item bonus game. In each round the player picks a limited number of
 * items, and each pick plays a local spark video before the server answers. Every answer reveals
 * an amount, and sometimes a key. When the server's response contains values for every item, all
 * remaining items are revealed, and the game either finishes or moves to the next round.
 * GotoNextRound builds the next scene, flies the key into the door, plays a door video and
 * disposes the previous scene and its content manager. The picks made so far (m_selectionsMade)
 * are shared state with the spark videos (m_videosPlaying), the round-2 pic activators and m_key.
 * Create rebuilds an interrupted session as one action, and Start runs it.
 */
using System.Collections.Generic;
using Evtero.Graphics;
using Evtero;
using Evtero.Scene;
using Evtero.Video;
using Evtero.Audio;
using Evtero.Scene.Resource;
using Evtero.Actions;
using System;
using ValvoRix.Infrastructure.Helpers;
using Slots.Common;
using Evtero.Content;
using Plugin.Common;

namespace Plugin.MiniGame
{
    public class MiniGame6 : MiniGamePlugin
    {

        #region inner cons
        private const string KEY_SPRITE_NAME = "_i_iconkey.spr";
        /// <summary>
        /// The {0} slot in each pattern is filled with the 1-based item number (selection index +
        /// 1), so index 0 maps to "button1.video", "pic1.sprite" and so on.
        /// </summary>
        private const string PULSE_VIDEO_PATTERN = "button{0}.video";
        private const string SELECTION_PIC_SPRITE_PATTERN = "pic{0}.sprite";
        private const string SELECTION_PIC_VIDEO_PATTERN = "pic{0}.video";
        private const string SELECTION_PIC_PLACEHOLDER_PATTERN = "pic{0}.placeholder";
        private const string TEXT_SELECTED_PATTERN = "pic{0}selected.text";
        private const string TEXT_NOTSELECTED_PATTERN = "pic{0}.text";
        /// <summary>
        /// Largest item count per round. GetSelectionsAvailable returns it for rounds 3 and 4 (8
        /// otherwise), and SetDimensionSource scans this many ids, skipping those a round lacks.
        /// </summary>
        private const int SELECTION_ITEMS_COUNT = 10; 
        #endregion

        #region private fields

        /// <summary>
        /// Picks allowed per round, indexed by round - 1: round 1 gets 5 picks, round 2 gets 4,
        /// rounds 3 and 4 get 3. Indexing with m_currRound outside 1..4 would throw.
        /// </summary>
        private readonly int[] m_itemsAvailable = new int[] { 5, 4, 3, 3 };
        private IContentManager m_allRoundsContentMngr;
        /// <summary>
        /// Picks left in the current round. OnItemSelected decrements it, and Create, HandleRestore
        /// and GotoNextRound reset it; UpdatePicksRemainingText shows negatives as 0.
        /// </summary>
        private int m_itemsLeft;
        private bool m_keyFound;
        private Animation m_appearAnimation;
        private Animation m_dimAnimation;
        private SceneObject m_mainSceneContainer;
        private TextSceneObject m_textPicksRemaining;
        /// <summary>
        /// The info text currently shown, swapped only through SetInfoText; UpdateInfoText leaves
        /// it alone once it is m_textKeyUnlocks.
        /// </summary>
        private SceneObject m_currInfoText;
        private SceneObject m_textPickAnObject;
        private SceneObject m_textKeepPicking;
        private SceneObject m_textFoundKey;
        private SceneObject m_textKeyUnlocks;
        private VideoSceneObject m_startVideo;
        /// <summary>
        /// The key video for the current round, created when the player's own pick holds the key.
        /// GotoNextRound animates it into the door and clears it, and Destroy disposes it if still
        /// set.
        /// </summary>
        private SceneObject m_key;
        /// <summary>
        /// Item indexes revealed or picked in the current round, in pick order. Unrevealed items
        /// are found by excluding these, and the list is cleared per round.
        /// </summary>
        private List<int> m_selectionsMade = new List<int>(5);
        /// <summary>
        /// Spark videos keyed by item index, alive from the pick until that item's reveal begins, a
        /// rollback removes it, or the round changes.
        /// </summary>
        private Dictionary<int, VideoSceneObject> m_videosPlaying = new Dictionary<int, VideoSceneObject>(6);
        /// <summary>
        /// One below the background sprite's draw order; BuildShowdownAction gives it to video
        /// placeholders so their reveal videos sort relative to the background.
        /// </summary>
        private int m_videosDrawOrder;
        /// <summary>
        /// Set in Create only for restored sessions with revealed items; Start hands it to an
        /// activator once and then clears it.
        /// </summary>
        private AbstractIntervalAction m_restoreAction;
        /// <summary>
        /// Looping pic animations of round 2, keyed by item index, so BuildShowdownAction can stop
        /// an item's loop before revealing it.
        /// </summary>
        private Dictionary<int, ActionActivator> m_2ndRoundPicActvtrs;
        private ActionBuilder m_actionBuilder;
        /// <summary>
        /// Amount text scales by magnitude, picked by GetScale: full size under 100, then 0.75, 0.6
        /// and 0.5.
        /// </summary>
        private readonly Vector2D[] m_textScales = new Vector2D[] { new Vector2D(1, 1), new Vector2D(0.75f, 0.75f), new Vector2D(0.6f, 0.6f), new Vector2D(0.5f, 0.5f) };

        #endregion
        #region ctor
        public MiniGame6(Slots.Common.Plugin.GameService gameService, StartParams startParams)
            : base(MiniGamePlugin.PattentType.Pattent1, 6, gameService, startParams)
        {

        } 
        #endregion
        #region overriden

        protected override string PathForSoundManager()
        {
            return "bonus/common";
        }

        /// <summary>
        /// Creates the full-screen intro movie without starting it; Start plays it. The round's
        /// start sound plays while the movie runs, and it is swapped for background music whether
        /// the movie is stopped early or finishes.
        /// </summary>
        private void ShowIntro()
        {
            m_startVideo = CreateFullScreenVideo(m_bonusPath + "/intro/movie.bik", m_game, m_roundContentManager);
            AddStartVideoHandlers(m_startVideo);
            m_startVideo.VideoPlayer.Started += () =>
                {
                    m_soundManager.Play(m_currRound + "_start_bonus", false, false);
                };

                m_startVideo.VideoPlayer.Stopped += () =>
                {
                    m_soundManager.Stop(m_currRound + "_start_bonus");
                    m_soundManager.Play("bg_music", false, false);
                };

                m_startVideo.VideoPlayer.Done += () =>
                {
                    m_soundManager.Stop(m_currRound + "_start_bonus");
                    m_soundManager.Play("bg_music", false, false);
                };

            AddFullScreenVideo(m_startVideo, m_rootScene);
        }

        /// <summary>
        /// Sets up the game, and for a restored session turns the saved picks back into one reveal
        /// action. New-level restores replay the picks and unlock input; current-round restores
        /// replay every item and then advance the round.
        /// </summary>
        public override void Create(SlotsGame game, Evtero.Content.IContentManager commonContentManager)
        {
            // HandleSelectionControlInit and BuildShowdownAction build actions with
            // m_actionBuilder, so it must exist before any selection control is initialised.
            m_actionBuilder = new ActionBuilder();
            base.Create(game, commonContentManager);
            // Holds the shared all_rounds videos (spark, key, door). It is kept apart from
            // m_roundContentManager, which GotoNextRound unloads and disposes at each round
            // change.
            m_allRoundsContentMngr = CreateManagedContentManager(game.Platform, commonContentManager, this.GetPackageName());
            if (!m_startParams.IsRestored)
            {
                m_itemsLeft = m_itemsAvailable[m_currRound - 1];
                UpdateTotalWinText();
            }
            else
            {
                var startMessage = m_bonusStartGameMessage;
                
                // if restored from history
                startMessage.GameRestoreHack();

                // Restore has work only when the saved state lists icons (a new level was entered)
                // or values (picks in the current round); otherwise the scene starts untouched.
                if (startMessage.icons != null || startMessage.values != null)
                {
                    // Input stays off while the restore animation runs; the new-level branch turns
                    // it back on when its sequence ends.
                    EnableControls(false);
                    bool isNewLevel = false;
                    int count;
                    int keyPosition = -1;
                    if (startMessage.icons != null)
                    {
                        // new round
                        isNewLevel = true;
                        // For a new level, icons holds the picked item indexes and values holds
                        // the amounts for the same positions; KEYPOSITION, when present, is the
                        // item with the key.
                        count = startMessage.icons.Count;
                        var additionalValues = startMessage.additionalValues;
                        if (additionalValues.ContainsKey("KEYPOSITION"))
                        {
                            keyPosition = (int)additionalValues["KEYPOSITION"];
                            m_keyFound = true;
                        }
                    }
                    else
                    {
                        // current round
                        count = startMessage.values.Count;
                        // When RESTORE_KEYPOSITION is absent the fallback is -1, so no item shows
                        // the key.
                        keyPosition = (int)startMessage.GetAdditionalValue<object>("RESTORE_KEYPOSITION", -1);
                        m_keyFound = true;
                    }

                    var selectionActions = new List<AbstractIntervalAction>(count);
                    var restActions = new List<AbstractIntervalAction>();
                    // Amounts for every item, indexed by item index; only the current-round branch
                    // reads it, both for the picked items and for the rest.
                    var allItemValues = startMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
                    for (int i = 0; i < count; i++)
                    {
                        int idx;
                        int value;
                        
                        if (isNewLevel)
                        {
                            idx = startMessage.icons[i];
                            value = startMessage.values[i];
                        }
                        else
                        {
                            // In the current-round case values holds item indexes, so the amount
                            // is looked up by index: values = [2, 5] reads allItemValues[2] and
                            // allItemValues[5].
                            idx = startMessage.values[i];
                            value = allItemValues[idx];
                        }

                        m_selectionsMade.Add(idx);

                        var selectionControl = m_selectionControls[idx];

                        // Each saved pick is replayed as the player's own reveal, with the key on
                        // the item that matches keyPosition. The Beginning handler hides its
                        // control and pulse video, as a live pick would.
                        var anim = BuildShowdownAction(idx, value, keyPosition == idx, true);
                        anim.Beginning += () =>
                            {
                                m_soundManager.Play(m_currRound + "_" + String.Format("video_animation{0}", idx + 1), false, false);
                                RemoveFromMainScene(m_mainSceneContainer.FindById<VideoSceneObject>(String.Format(PULSE_VIDEO_PATTERN, idx + 1)));
                                SetVisibility(selectionControl, false);
                            };

                        // After each replayed reveal the total and picks-remaining texts are
                        // refreshed.
                        anim.Done += UpdateTotalWinText;
                        selectionActions.Add(anim);
                    }

                    AbstractIntervalAction action;
                    if (isNewLevel) // movie for new round
                    {
                        // Reveals play one after another, and afterwards the player can keep
                        // picking in the restored round.
                        action = new SequenceAction(selectionActions);

                        action.Done += () =>
                        {
                            EnableControls(true);
                            UpdateTotalWinText();
                        };
                    }
                    else
                    {
                        // restore scene without video
                        for (int i = 0; i < m_selectionControls.Count; i++)
                        {
                            // Every item not already in m_selectionsMade gets a passive reveal
                            // with its saved amount and, at keyPosition, a key sprite.
                            var value = allItemValues[i];

                            if (!m_selectionsMade.Contains(i))
                            {
                                var act = BuildShowdownAction(i, value, keyPosition == i, false);
                                restActions.Add(act);
                            }
                        }

                        var restActionsAction = new SequenceAction(restActions);
                        var selectionActionsAction = new SequenceAction(selectionActions);
                        // The player's picks are replayed first, then the rest of the board, so
                        // the finished round looks as it did live.
                        action = new SequenceAction(selectionActionsAction, restActionsAction);

                        // A restored current round is treated as finished: after the full reveal
                        // it advances exactly as a live round would.
                        action.Done += GotoNextRound;
                    }
                    m_restoreAction = action;
                }
            }
            // The intro plays only for a fresh round 1 with nothing revealed; restored rounds skip
            // it.
            if (m_selectionsMade.Count == 0)
            {
                if (m_currRound == 1)
                {
                    ShowIntro();
                }
            }

            // Runs after the scene is final, so the custom dimension mode reaches the pic sprites
            // and pulse videos of this round's scene.
            SetDimensionSource();
        }

        public override void Start()
        {
            base.Start();
            if (m_startVideo != null)
            {
                // The intro reference is dropped after starting, so a later Start cannot replay
                // it; its handlers stay attached to the player.
                m_startVideo.VideoPlayer.Start();
                m_startVideo = null;
            }

            // The restore action is queued only while the plugin is still alive. It is cleared
            // either way, so it runs at most once.
            if (!IsDisposed && m_restoreAction != null)
            {
                AddActivator(new ActionActivator(m_rootScene.FramePulse, m_restoreAction));   
            }
            m_restoreAction = null;
        }

        /// <summary>
        /// Derives round and picks left from the saved server state. With icons present, bonusLevel
        /// 1 and 2 icons give round 2 and 4 - 2 = 2 picks left. Without icons, level 0 becomes
        /// round 1 with 5 picks, and level 2 becomes round 2 with 0 picks.
        /// </summary>
        protected override void HandleRestore(Slots.Common.Plugin.Model.BonusLevelResponse bonusStartGameMessage)
        {
            int level = bonusStartGameMessage.bonusLevel;
            if (bonusStartGameMessage.icons != null)
            {
                // if just moved to the next round
                m_currRound = level + 1;
                m_itemsLeft = m_itemsAvailable[m_currRound - 1] - bonusStartGameMessage.icons.Count;
            }
            else
            {
                m_currRound = level;
                if (m_currRound == 0)
                {
                    m_currRound = 1;
                    m_itemsLeft = m_itemsAvailable[m_currRound - 1];
                }
                else
                {
                    m_itemsLeft = 0;
                }
            }

            // When the state records that the player made no choice in the new level (flag present
            // and false), the round steps back by one, but never below 1.
            if (bonusStartGameMessage.additionalValues.ContainsKey("USER_CHOISE_IN_NEW_LEWEL")
                && !bonusStartGameMessage.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", false)
                && m_currRound > 1)
            {
                m_currRound--;
            }

            m_totalWin = bonusStartGameMessage.amount;
        }

        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            // Losing uses the bonus-wide lose folder; winning uses the current round's own win
            // folder.
            if (!isWinning)
            {
                return m_bonusPath + "/lose/";
            }
            return GetRoundPath() + "win/";
        }

        private int GetRoundsCount()
        {
            return 4;
        }

        /// <summary>
        /// Rounds 1 and 2 offer 8 items; rounds 3 and above offer SELECTION_ITEMS_COUNT (10).
        /// </summary>
        protected sealed override int GetSelectionsAvailable(int forRound)
        {
            if (forRound > 2)
            {
                return SELECTION_ITEMS_COUNT;
            }

            return 8;
        }

        protected override string GetSelectionsPattern(int forRound)
        {
            return "button{0}.button";
        }

        protected override TextSceneObject GetTotalWinText(SceneObject scene)
        {
            return scene.FindById<TextSceneObject>("win.text");
        }

        protected override SceneObject BuildMainScene()
        {
            // HandleSelectionControlInit adds round-2 loop activators to this dictionary, so it is
            // created fresh before the round-2 scene is built. Other rounds never touch it.
            if (m_currRound == 2)
            {
                m_2ndRoundPicActvtrs = new Dictionary<int, ActionActivator>(5);
            }

            SceneObject scene = base.BuildMainScene();
            var mainScene = scene.FindById<SceneObject>("container");

            // The returned scene takes the size of its inner "container", which holds every item,
            // text and video looked up later.
            scene.Model.Size = new Size(mainScene.Model.Size.Width, mainScene.Model.Size.Height);
            m_mainSceneContainer = mainScene;

            m_textPicksRemaining = mainScene.FindById<TextSceneObject>("picks.text");
            // Throws if the scene has no "bg.sprite"; the value feeds the placeholder draw order
            // in BuildShowdownAction.
            m_videosDrawOrder = mainScene.FindById<SceneObject>("bg.sprite").DrawOrder - 1;

            // Only the first animation of each tween file is used. Appear drives texts and key
            // sprites; dim darkens items revealed passively.
            m_appearAnimation = m_roundContentManager.Load<Animation[]>(GetRoundPath() + "appear.tween", null)[0];
            m_dimAnimation = m_roundContentManager.Load<Animation[]>(GetRoundPath() + "dim.tween", null)[0];

            m_textPickAnObject = mainScene.FindById<SceneObject>("pickanbbject.textsprite");
            m_textKeepPicking = mainScene.FindById<SceneObject>("keeppicking.textsprite");
            m_textFoundKey = mainScene.FindById<SceneObject>("foundkey.textsprite");
            m_textKeyUnlocks = mainScene.FindById<SceneObject>("keyunlocks.textsprite");

            // Every round opens with the pick-an-object prompt visible and the other prompts
            // hidden. The found-key and key-unlocks texts may be absent, hence the null checks.
            m_currInfoText = m_textPickAnObject;

            SetVisibility(m_textKeepPicking, false);
            if (m_textFoundKey != null)
            {
                SetVisibility(m_textFoundKey, false);
            }
            if (m_textKeyUnlocks != null)
            {
                SetVisibility(m_textKeyUnlocks, false);
            }

            if (m_currRound == 4)
            {
                // sky behind windows
                var skyVideo = scene.FindById<VideoSceneObject>("sky.video");
                // The sky video is initialised here, but playback is started through
                // ContextMarshaller on the game's context, following the comment above.
                skyVideo.Initialize();
                
                string typeName = this.GetType().FullName;
                string debugName = "MiniGame6.BuildMainScene()";
                // this operation cannot be performed in background thread which causes failure in video player
                Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. Entering SynchronizationContext.Post(), going to UI thread. Current thread ID = {Environment.CurrentManagedThreadId}");
                ContextMarshaller.MarshalAsync(m_game, () =>
                    {
                        Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() started. Current thread ID = {Environment.CurrentManagedThreadId}");
                        skyVideo.VideoPlayer.Start();
                        Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() finished. Current thread ID = {Environment.CurrentManagedThreadId}");
                    });
                Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. Exited SynchronizationContext.Post(). Current thread ID = {Environment.CurrentManagedThreadId}");
            }

            return scene;
        }

        /// <summary>
        /// Starts the idle pulse video for each item on the game context. In round 2 it also loops
        /// the item's pic tween; in round 3 it loops the window videos of items 3 and 6.
        /// </summary>
        protected override void HandleSelectionControlInit(int selectionIndex, SceneObject control, SceneObject scene)
        {
            var pulseVideo = scene.FindById<VideoSceneObject>(String.Format(PULSE_VIDEO_PATTERN, selectionIndex + 1));
            pulseVideo.Initialize();
            
            string typeName = this.GetType().FullName;
            string debugName = "MiniGame6.HandleSelectionControlInit()";
            Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. Entering SynchronizationContext.Post(), going to UI thread. Current thread ID = {Environment.CurrentManagedThreadId}");
            ContextMarshaller.MarshalAsync(m_game, () =>
            {
                Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() started. Current thread ID = {Environment.CurrentManagedThreadId}");
                pulseVideo.VideoPlayer.Start();
                Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() finished. Current thread ID = {Environment.CurrentManagedThreadId}");
            });
            Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. Exited SynchronizationContext.Post(). Current thread ID = {Environment.CurrentManagedThreadId}");

            if (m_currRound == 2)
            {
                // Each round-2 item may have its own pic{n}.tween; when none loads, the item
                // simply has no idle animation.
                var anims1 = m_roundContentManager.Load<Animation[]>(GetRoundPath() + String.Format("pic{0}.tween", selectionIndex + 1), null);

                if (anims1 != null)
                {
                    // RepeatAction loops the tween on the item's pic sprite. The activator is
                    // stored before starting so BuildShowdownAction can stop it on reveal.
                    AbstractIntervalAction repeat = new RepeatAction(Utils.BuildAction(scene.FindById<SceneObject>(String.Format(SELECTION_PIC_SPRITE_PATTERN, selectionIndex + 1)), anims1[0], m_actionBuilder, m_game));
                    var a = new ActionActivator(m_rootScene.FramePulse, repeat);

                    m_2ndRoundPicActvtrs.Add(selectionIndex, a);
                    Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. Entering SynchronizationContext.Post(), going to UI thread. Current thread ID = {Environment.CurrentManagedThreadId}");
                    ContextMarshaller.MarshalAsync(m_game, () =>
                        {
                            Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() started. Current thread ID = {Environment.CurrentManagedThreadId}");
                            a.Start();
                            Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() finished. Current thread ID = {Environment.CurrentManagedThreadId}");
                        });
                    Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. Exited SynchronizationContext.Post(). Current thread ID = {Environment.CurrentManagedThreadId}");
                }
            }
            else if (m_currRound == 3)
            {
                // Zero-based indexes 2 and 5 are items 3 and 6, whose pics are looping videos
                // rather than sprites.
                if (selectionIndex == 2 || selectionIndex == 5)
                {
                    // windows/windows2
                    var staticVideo = scene.FindById<VideoSceneObject>(String.Format(SELECTION_PIC_VIDEO_PATTERN, selectionIndex + 1));
                    staticVideo.Initialize();

                    staticVideo.VideoPlayer.Loop = true;
                    Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. Entering SynchronizationContext.Post(), going to UI thread. Current thread ID = {Environment.CurrentManagedThreadId}");
                    ContextMarshaller.MarshalAsync(m_game, () =>
                    {
                        Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() started. Current thread ID = {Environment.CurrentManagedThreadId}");
                        staticVideo.VideoPlayer.Start();
                        Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() finished. Current thread ID = {Environment.CurrentManagedThreadId}");
                    });
                    Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. Exited SynchronizationContext.Post(). Current thread ID = {Environment.CurrentManagedThreadId}");
                }
            }
        }

        /// <summary>
        /// Handles a local pick before the server answers. It spends a pick, records the index,
        /// sends the request and shows a looping spark video over the item. OnSelectionResponse
        /// later reveals the result, and may move everything to a different index.
        /// </summary>
        protected override void OnItemSelected(int selection)
        {
            Log.Debug($"OnItemSelected: serverSelection={selection}" + (m_cheatOnNextSelection ? " (cheating)" : ""));
            m_itemsLeft--;
            // Input turns off once the last pick is spent, so further clicks cannot reach here
            // while the response is pending.
            if (m_itemsLeft <= 0)
            {
                EnableControls(false);
            }

            m_selectionsMade.Add(selection);
            UpdatePicksRemainingText();
            SendSelectionRequest(selection);

            var selectionCntrl = m_selectionControls[selection];

            var video = new VideoSceneObject(m_game, m_allRoundsContentMngr);
            video.VideoName = m_bonusPath + "/all_rounds/spark.bik";
            video.Initialize();

            video.DrawOrder = selectionCntrl.DrawOrder;
            video.VideoPlayer.Loop = true;

            // Centres the spark on the control: a control at (100, 200) with size 80x60 gives
            // (140, 230). The origin is half the decoded frame size, so the frame's centre lands
            // there.
            video.Model.Position = new Vector2D(
                    selectionCntrl.Model.Position.X + (selectionCntrl.Model.Size.Width / 2f),
                    selectionCntrl.Model.Position.Y + (selectionCntrl.Model.Size.Height / 2f));

            video.Model.Origin = new Vector2D(
                                    (int)video.VideoPlayer.VideoDecoder.Description.FrameWidth / 2f,
                                    (int)video.VideoPlayer.VideoDecoder.Description.FrameHeight / 2f);

            // The control and its pulse video are hidden only once the spark actually starts, so
            // the item is never left blank in between.
            video.VideoPlayer.Started += () =>
                {
                    SetVisibility(selectionCntrl, false);
                    RemoveFromMainScene(m_mainSceneContainer.FindById<VideoSceneObject>(String.Format(PULSE_VIDEO_PATTERN, selection + 1)));
                };

            m_mainSceneContainer.AddChild(video);
            // Dictionary.Add throws on a repeated key, so each index can hold only one spark video
            // until the reveal or rollback removes it.
            m_videosPlaying.Add(selection, video);

            string typeName = this.GetType().FullName;
            string debugName = "MiniGame6.OnItemSelected()";
            Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. Entering SynchronizationContext.Post(), going to UI thread. Current thread ID = {Environment.CurrentManagedThreadId}");
            ContextMarshaller.MarshalAsync(m_game, () =>
            {
                Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() started. Current thread ID = {Environment.CurrentManagedThreadId}");
                video.VideoPlayer.Start();
                Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() finished. Current thread ID = {Environment.CurrentManagedThreadId}");
            });
            Log.Debug($"Lock debug: type = {typeName}. Method name = {debugName}. Exited SynchronizationContext.Post(). Current thread ID = {Environment.CurrentManagedThreadId}");
        }

        /// <summary>
        /// Applies the server's result for a pick. The server's index wins over the local one, and
        /// the amount is revealed (with the key when zIcons points at it). When the response holds
        /// values for every item, the rest are revealed too. The round's outcome is then chosen:
        /// finish, next round, or keep picking.
        /// </summary>
        protected override void OnSelectionResponse(Slots.Common.Plugin.Model.BonusLevelResponse response, int localSelection)
        {
            // The key's item comes from the first zIcon, or -1 when there is none, in which case
            // no reveal shows the key.
            int keyPosition = (response.zIcons != null && response.zIcons.Count > 0) ? response.zIcons[0].position : -1;
            bool keyPicked = keyPosition == response.userSelection;
            m_keyFound |= keyPicked;

            double winAmount = response.levelAmount;
            int selection = response.userSelection;

            // If the server resolved the pick to another item, local state is moved to that item
            // before building its reveal.
            if (selection != localSelection)
            {
                RollbackSelectionChanges(selection, localSelection);
            }

            m_totalWin = response.amount;
            // More than one icon means the response carries an amount for every item (indexed by
            // item), so the round is over and the board is revealed.
            bool hasRest = response.icons.Count > 1;
            // The state is compared case-insensitively with CLOSED; a null state counts as open.
            var isBonusClosed = response.bonusState != null && response.bonusState.ToUpperInvariant().Equals("CLOSED");

            var anim = BuildShowdownAction(selection, winAmount, keyPicked, true);

            anim.Beginning += () =>
                {
                    m_soundManager.Play(m_currRound + "_" + String.Format("video_animation{0}", selection + 1), false, false);
                };

            Action doneAction;
            if (hasRest)
            {
                // m_selectionsMade already includes the server index after any rollback. For
                // example, with 8 items and picks 0, 3, 5, 6 and 7, the rest are 1, 2 and 4.
                List<int> usedIdxs = m_selectionsMade;
                int count = m_selectionControls.Count;
                List<int> restIdxs = new List<int>(count - m_itemsAvailable[m_currRound - 1]);
                for (int i = 0; i < count; i++)
                {
                    if (!usedIdxs.Contains(i))
                    {
                        restIdxs.Add(i);
                    }
                }


                var restActions = new List<AbstractIntervalAction>(restIdxs.Count);
                foreach (var idx in restIdxs)
                {
                    restActions.Add(BuildShowdownAction(idx, response.icons[idx], (keyPosition == idx), false));
                }

                // The player's own reveal runs first, then the passive reveals one by one.
                anim = new SequenceAction(anim, new SequenceAction(restActions));
            }

            if (isBonusClosed)
            {
                // Closing takes priority over a round change; the finish is requested 1500 ms
                // later. The bonusFinishType > 1 comparison is passed on as a flag.
                doneAction = () => Finish(new FinishResult(response.totalWin, response.totalbet, response.bonusFinishType > 1, true), 1500);
            }
            else if (hasRest)
            {
                // The round ended with the bonus still open: the key-unlocks prompt replaces the
                // current one, and GotoNextRound runs 1500 ms later.
                doneAction = () =>
                    {
                        UpdateTotalWinText();
                        SetInfoText(m_textKeyUnlocks);
                        BuildDelayedAction(GotoNextRound, 1500);
                    };
            }
            else
            {
                // Mid-round: only the totals and picks remaining are refreshed.
                doneAction = UpdateTotalWinText;
            }

            anim.Done += doneAction;
            AddActivator(new ActionActivator(m_rootScene.FramePulse, anim));
        }

        /// <summary>
        /// Moves a local pick to the server's index: it swaps the index in m_selectionsMade,
        /// removes the local spark video, shows the local control again and hides the server's one.
        /// </summary>
        private void RollbackSelectionChanges(int serverSelection, int localSelection)
        {
            m_selectionsMade.Remove(localSelection);
            m_selectionsMade.Add(serverSelection);

            if (m_videosPlaying.ContainsKey(localSelection))
            {
                VideoSceneObject video = m_videosPlaying[localSelection];
                RemoveFromMainScene(video);
                
                m_videosPlaying.Remove(localSelection);
            }

            SetVisibility(m_selectionControls[localSelection], true);
            SetVisibility(m_selectionControls[serverSelection], false);
        }

        /// <summary>
        /// Builds the reveal of one item. Player picks (isUserSelection) play the item's video or
        /// tween, alongside the amount's appear animation and, with showKey, a key video. Passive
        /// reveals dim the pic and show the amount, plus a key sprite when showKey is set. The
        /// caller runs the returned action.
        /// </summary>
        private AbstractIntervalAction BuildShowdownAction(int selection, double winAmount, bool showKey, bool isUserSelection)
        {
            var num = selection + 1;

            var control = m_selectionControls[selection];

            // clear external activator
            if (m_currRound == 2)
            {
                // Round 2's looping pic animation is stopped here, at build time, before the
                // reveal touches the pic.
                if (m_2ndRoundPicActvtrs.ContainsKey(selection))
                {
                    var act = m_2ndRoundPicActvtrs[selection];
                    m_2ndRoundPicActvtrs.Remove(selection);
                    act.Stop();
                }
            }

            // Player picks write into the "selected" text and passive reveals into the plain text.
            // The text is hidden until appearAction begins.
            var text = m_mainSceneContainer.FindById<TextSceneObject>(String.Format(isUserSelection ? TEXT_SELECTED_PATTERN : TEXT_NOTSELECTED_PATTERN, num));
            SetVisibility(text, false);

            // GetScale keeps large amounts within the item: 2500 gives 0.6.
            text.Text = StringFormater.StringSeparatedByCommaFromNumber(winAmount);
            text.Model.Scale = GetScale(winAmount);

            var appearAction = Utils.BuildAction(text, m_appearAnimation, m_actionBuilder, m_game);
            appearAction.Beginning += () => SetVisibility(text, true);

            bool restoreSelectionPic = true;
            var selectionPic = m_mainSceneContainer.FindById<SceneObject>(String.Format(SELECTION_PIC_SPRITE_PATTERN, num));
            // No pic sprite means the item's pic is a video. A video pic is never shown again
            // after its reveal video plays.
            if (selectionPic == null)
            {
                // so it is a video
                selectionPic = m_mainSceneContainer.FindById<SceneObject>(String.Format(SELECTION_PIC_VIDEO_PATTERN, num));
                restoreSelectionPic = false;
            }

            // These items (round 1 items 3 and 7, round 4 items 2 and 4) keep the revealed state
            // and do not restore their pic.
            if ((m_currRound == 1 && (num == 7 || num == 3))
                || (m_currRound == 4 && (num == 2 || num == 4)))
            {
                restoreSelectionPic = false;
            }

            AbstractIntervalAction animation;
            bool hasOwnVideo = false;

            var videoPlaceholder = m_mainSceneContainer.FindById<SceneObject>(String.Format(SELECTION_PIC_PLACEHOLDER_PATTERN, num));
            // Without a placeholder the pic itself is the target and its reveal is a tween
            // (hasOwnVideo). With one, the reveal video is added under the placeholder.
            if (videoPlaceholder == null)
            {
                videoPlaceholder = selectionPic;
                hasOwnVideo = true;
            }
            else
            {
                // Round 4 items 4 and 10 keep their placeholder's own draw order; all other
                // placeholders are moved to just below the background.
                if (m_currRound != 4
                    || (m_currRound == 4 && num != 4 && num != SELECTION_ITEMS_COUNT))
                {
                    videoPlaceholder.DrawOrder = m_videosDrawOrder;
                }
                
            }

            if (isUserSelection)
            {
                if (hasOwnVideo)
                {
                    // The tween is loaded per item from the round folder; the item's spark video
                    // is removed when the tween starts.
                    var anims = m_roundContentManager.Load<Animation[]>(GetRoundPath() + String.Format("video{0}.tween", num), null);
                    Animation videoAnim = anims[0];

                    animation = Utils.BuildAction(selectionPic, videoAnim, m_actionBuilder, m_game);
                    animation.Beginning += () =>
                    {
                        if (m_videosPlaying.ContainsKey(selection))
                        {
                            RemoveFromMainScene(m_videosPlaying[selection]);
                            m_videosPlaying.Remove(selection);
                        }
                    };
                }
                else
                {
                    // The reveal video is created per call under the placeholder, plays once, and
                    // hides the pic and spark while it runs.
                    var videoSelection = new VideoSceneObject(m_game, m_roundContentManager);
                    videoSelection.VideoName = GetRoundPath() + String.Format("video{0}.bik", num);
                    videoSelection.Initialize();
                    
                    videoSelection.VideoPlayer.Loop = false;
                    videoPlaceholder.AddChild(videoSelection);
					
                    animation = new VideoAction(videoSelection.VideoPlayer);
                    animation.Beginning += () =>
                    {
                        SetVisibility(selectionPic, false);

                        if (m_videosPlaying.ContainsKey(selection))
                        {
                            RemoveFromMainScene(m_videosPlaying[selection]);
                            m_videosPlaying.Remove(selection);
                        }
                    };
                    animation.Done += () =>
                        {
                            if(restoreSelectionPic)
                            {
                                SetVisibility(selectionPic, true);
                                RemoveFromMainScene(videoSelection);
                            }

                            // After the video ends, the placeholder returns to the pic's draw
                            // order, undoing the earlier move to m_videosDrawOrder.
                            videoPlaceholder.DrawOrder = selectionPic.DrawOrder;
                        };
                }

                if (showKey)
                {
                    var ph = videoPlaceholder;
                    // The key video sits in the main container at the control's draw order. It is
                    // centred on the placeholder, with offsets for round 1 item 8 and round 3
                    // items 9 and 10.
                    var keyVideo = new VideoSceneObject(m_game, m_allRoundsContentMngr);
                    keyVideo.VideoName = m_bonusPath + "/all_rounds/key.bik";
                    keyVideo.Initialize();
                    keyVideo.DrawOrder = control.DrawOrder;
                    keyVideo.VideoPlayer.Loop = false;
                    keyVideo.Model.Origin = new Vector2D(
                        (int)keyVideo.VideoPlayer.VideoDecoder.Description.FrameWidth / 2f,
                        (int)keyVideo.VideoPlayer.VideoDecoder.Description.FrameHeight / 2f);

                    // +/- key video positioning adjustments
                    if (m_currRound == 1 && selection == 7)
                    {
                        keyVideo.Model.Position = new Vector2D(ph.Model.Position.X + (ph.Model.Size.Width / 1.4f),
                                     ph.Model.Position.Y + (ph.Model.Size.Height / 1.4f));
                    }
                    else if (m_currRound == 3 && selection == 8)
                    {
                        keyVideo.Model.Position = new Vector2D(ph.Model.Position.X + (ph.Model.Size.Width / 2f),
                                     ph.Model.Position.Y + (ph.Model.Size.Height));

                    }
                    else if (m_currRound == 3 && selection == 9)
                    {
                        keyVideo.Model.Position = new Vector2D(ph.Model.Position.X + (ph.Model.Size.Width / 2f),
                                     ph.Model.Position.Y + (ph.Model.Size.Height / 1.6f));                       
                    }
                    else
                    {
                        keyVideo.Model.Position = new Vector2D(ph.Model.Position.X + (ph.Model.Size.Width / 2f),
                                 ph.Model.Position.Y + (ph.Model.Size.Height / 2f));
                    }
                    
                    m_mainSceneContainer.AddChild(keyVideo);
                    // Kept so GotoNextRound can fly this key into the door; a later key pick in
                    // the same round would replace it.
                    m_key = keyVideo;

                    var vidAction = new VideoAction(keyVideo.VideoPlayer);
                    vidAction.Beginning += () =>
                    {
                        m_soundManager.Play(m_currRound + "_item_win", false, false);
                    };
                    // The 2500 ms wait runs beside the key video: it shows the found-key prompt,
                    // then plays the item sound and updates the prompt 1000 ms later.
                    var a2 = new EmptyAction {Duration = 2500};

                    a2.Beginning += () => SetInfoText(m_textFoundKey);
                    a2.Done += () =>
                        {
                            m_soundManager.Play(m_currRound + "_item", false, false);
                            BuildDelayedAction(UpdateInfoText, 1000);
                        };

                    // The item reveal finishes before the key appears; the amount's appear
                    // animation below runs in parallel with this whole sequence.
                    animation = new SequenceAction(animation, new ParallelAction(a2, vidAction));
                }
                else
                {
                    // Without a key, the prompt updates as soon as the amount has appeared.
                    appearAction.Done += UpdateInfoText;

                    appearAction.Beginning += () =>
                    {
                        m_soundManager.Play(m_currRound + "_item", false, false);
                    };
                }


                animation = new ParallelAction(animation, appearAction);
            }
            else
            {
                AbstractIntervalAction keyAction = null;

                if (showKey)
                {
                    // Passive reveals show a static key sprite instead of the video, made visible
                    // by its own appear animation.
                    var key = new SpriteSceneObject(m_game, m_roundContentManager, GetRoundPath() + KEY_SPRITE_NAME);
                    key.Initialize();

                    key.DrawOrder = m_selectionControls[selection].DrawOrder;
                    var dim = key.Sprite.SpriteFrameSheet[key.Sprite.Frame].Dimension;
                    key.Model.Origin = new Vector2D(dim.Width / 2f, dim.Height / 2f);
                    // magic number 1.4 coefficient. Applied to both windows part of restored state

                    // +/- key video positioning adjustments
                    if (m_currRound == 1 && selection == 7)
                    {
                        // Unlike the key video, which goes into the main container and is offset
                        // from ph.Model.Position, this sprite becomes the placeholder's child, and
                        // its position uses only the placeholder's size.
                        key.Model.Position = new Vector2D(videoPlaceholder.Model.Size.Width / 1.4f,
                                     videoPlaceholder.Model.Size.Height / 1.4f);
                    }
                    else if (m_currRound == 3 && selection == 8)
                    {
                        key.Model.Position = new Vector2D(videoPlaceholder.Model.Size.Width / 2f,
                                     videoPlaceholder.Model.Size.Height);
                    }
                    else
                    {
                        key.Model.Position = new Vector2D(videoPlaceholder.Model.Size.Width / 2f,
                                 videoPlaceholder.Model.Size.Height / 2f);
                    }

                    key.Model.Size = new Size(dim.Width, dim.Height);

                    SetVisibility(key, false);
                    videoPlaceholder.AddChild(key);

                    keyAction = Utils.BuildAction(key, m_appearAnimation, m_actionBuilder, m_game);
                    keyAction.Beginning += () => SetVisibility(key, true);
                }

                VideoSceneObject pulseVideo = m_mainSceneContainer.FindById<VideoSceneObject>(String.Format(PULSE_VIDEO_PATTERN, selection + 1));
                // dimming of selected window
                animation = selectionPic.Effect == null ? Utils.BuildAction(selectionPic, m_dimAnimation, m_actionBuilder, m_game) : Utils.BuildAction(selectionPic, m_dimAnimation, m_actionBuilder, m_game, selectionPic.Effect.GetType());
                animation.Beginning += () =>
                    {
                        if (m_currRound == 2)
                        {
                            if (m_2ndRoundPicActvtrs.ContainsKey(selection))
                            {
                                var act = m_2ndRoundPicActvtrs[selection];
                                m_2ndRoundPicActvtrs.Remove(selection);
                                act.Stop();
                            }
                        }
                        
                        // When dimming begins, the item's pulse video is removed so only the
                        // dimmed pic remains.
                        RemoveFromMainScene(pulseVideo);
                    };

                if(keyAction == null)
                {
                    animation = new ParallelAction(animation, appearAction);
                }
                else
                {
                    animation = new ParallelAction(animation, appearAction, keyAction);
                }
            }

            return animation;
        }

        /// <summary>
        /// Advances to the next round, or finishes after round 4. It builds the next scene under
        /// the old one and then sequences the old round's exit: the key flying to the door (if
        /// found), the door video and the old scene's disappear tween. The old scene and its
        /// content manager are released last.
        /// </summary>
        private void GotoNextRound()
        {
            if(IsDisposed)
            {
                return;
            }

            // Read before m_currRound is incremented, so it is the path in effect for the round
            // that is ending; the disappear tween is loaded from it.
            var prevPath = GetRoundPath();

            m_currRound++;

            Log.Debug("GotoNextRound: curr round = " + m_currRound);

            // Moving past round 4 ends the game after 2000 ms, with no transition animation.
            if (m_currRound > GetRoundsCount())
            {
                Log.Debug("   oops.. all rounds played");
                Finish(null, 2000);
                return;
            }

            m_keyFound = false;
            m_itemsLeft = m_itemsAvailable[m_currRound - 1];

            // Leftover spark videos are disposed, and the pick list is emptied so the next round's
            // unrevealed items are computed from scratch.
            foreach (var pair in m_videosPlaying)
            {
                pair.Value.Dispose();
            }
            m_videosPlaying.Clear();

            m_selectionsMade.Clear();

            var game = m_game;
            // Old references are kept in locals because m_mainScene is reassigned below; the Done
            // handler still needs them to remove and dispose the old round.
            var prevContentManager = m_roundContentManager;
            var prevScene = m_mainScene;

            var scene = BuildMainScene();

            // Input stays off during the transition and comes back in the Done handler.
            EnableControls(false);

            m_mainScene = scene;
            // The new scene is attached at once with a draw order one below the old scene's, while
            // the old one stays attached until its disappear tween ends.
            scene.DrawOrder = prevScene.DrawOrder - 1;
            m_rootScene.AddChild(scene);
            SetDimensionSource();

            AbstractIntervalAction action = Utils.BuildAction(prevScene, prevContentManager.Load<Animation[]>(prevPath + "transition_disappear.tween", null)[0], m_actionBuilder, m_game);
            action.Done += () =>
                {
                    m_rootScene.RemoveChild(prevScene);

                    prevScene.Dispose();
                    // The old round's assets are unloaded only after its scene has been removed
                    // and disposed.
                    prevContentManager.UnLoad();
                    prevContentManager.Dispose();
                    EnableControls(true);
                    UpdateTotalWinText();

                };

                var door = prevScene.FindById<SceneObject>("door.sprite");
                var doorPlaceholder = prevScene.FindById<SceneObject>("door.placeholder");

                // key exiting action
                AbstractIntervalAction keyAction = null;
                if (m_key != null)
                {
                    var key = m_key;
                    m_key = null;
                    // The key moves over 1000 ms to a point inside the door: its world position
                    // plus origin, shifted by 15% of the width and 50% of the height. Meanwhile
                    // its scale shrinks from 1 to 0.2.
                    var a1 = new InterpolateAction<Vector2D>().WithParameters(1000,
                        key.Model.Position,
                        door.Model.WorldPosition + door.Model.Origin + new Vector2D(door.Model.Size.Width * 0.15f, door.Model.Size.Height * 0.5f),
                        Vector2D.LinearInterpolation);

                    var a2 = new InterpolateAction<float>().WithParameters(1000,
                        1f,
                        0.2f,
                        Evtero.MathHelper.LinearInterpolation);

                    a1.ValueChange += (Vector2D v) => key.Model.Position = v;
                    // Maps t to its square root (0.25 becomes 0.5), so both the move and the
                    // shrink happen quickly at first and slow near the end.
                    a1.TimeFunction = (float t, float min, float max) => (float)Math.Sqrt(t);
                    a2.ValueChange += (float v) => key.Model.Scale = new Vector2D(v, v);
                    a2.TimeFunction = (float t, float min, float max) => (float)Math.Sqrt(t);

                    keyAction = new ParallelAction(a1, a2);
                    keyAction.Done += () => SetVisibility(key, false);
                }

                // door opening animation
                var videoDoor = new VideoSceneObject(game, m_allRoundsContentMngr);
                videoDoor.VideoName = m_bonusPath + "/all_rounds/door.bik";
                // The door video belongs to the shared manager, so it outlives the old round's
                // content manager, and it is sized to the door placeholder.
                videoDoor.Initialize();
                videoDoor.VideoPlayer.Loop = false;
                videoDoor.VideoPlayer.Started += () => m_soundManager.Play(m_currRound + "_creak_door", false, false);

                var doorPhModel = doorPlaceholder.Model;
                videoDoor.TextureRenderer.DimensionSource = DimensionSource.Custom;
                videoDoor.Model.Size = new Size(doorPhModel.Size.Width, doorPhModel.Size.Height);

                AbstractIntervalAction videoAction = new VideoAction(videoDoor.VideoPlayer);
                videoAction.Beginning += () => SetVisibility(door, false);

                // Order is key flight (when a key was found), then the door video, then the scene
                // transition; the door sprite is hidden once the video starts.
                AddActivator(new ActionActivator(m_rootScene.FramePulse, keyAction == null
                    ? new SequenceAction(videoAction, action)
                    : new SequenceAction(keyAction, videoAction, action)));

                doorPlaceholder.AddChild(videoDoor);
        }


        /// <summary>
        /// Puts the pic sprites and pulse videos of the current m_mainScene into custom dimension
        /// mode, for ids 1 to 10; ids a round lacks are skipped.
        /// </summary>
        private void SetDimensionSource()
        {
            
            for (int i = 0; i < SELECTION_ITEMS_COUNT; i++)
            {
                var scene = m_mainScene.FindById<SpriteSceneObject>(String.Format(SELECTION_PIC_SPRITE_PATTERN, i + 1));
                if (scene != null)
                {
                    scene.Sprite.DimensionSource = DimensionSource.Custom;
                }
                var video = m_mainScene.FindById<VideoSceneObject>(String.Format(PULSE_VIDEO_PATTERN, i + 1));
                if(video != null)
                {
                    video.TextureRenderer.DimensionSource = DimensionSource.Custom;
                }
            }
        }

        #endregion

        #region private
        private void UpdatePicksRemainingText()
        {
            // A negative count, which the restore paths can produce, is shown as 0.
            if (m_itemsLeft >= 0)
            {
                m_textPicksRemaining.Text = "" + m_itemsLeft;
            }
            else
            {
                m_textPicksRemaining.Text = "0";
            }
        }

        private void UpdateInfoText()
        {
            // Once the key-unlocks prompt is up it stays. Otherwise the keep-picking prompt shows
            // while picks remain, and no prompt at all once they run out.
            if (!IsDisposed && m_currInfoText != m_textKeyUnlocks)
            {
                SetInfoText(m_itemsLeft > 0 ? m_textKeepPicking : null);
            }
        }

        protected override void UpdateTotalWinText()
        {
            base.UpdateTotalWinText();
            UpdatePicksRemainingText();
        }

        /// <summary>
        /// Thresholds are exclusive upper bounds: 99 gives scale 1, 100 gives 0.75, 9999 gives 0.6
        /// and 10000 gives 0.5.
        /// </summary>
        private Vector2D GetScale(double number)
        {
            if (number < 100)
            {
                return m_textScales[0];
            }

            if (number < 1000)
            {
                return m_textScales[1];
            }

            if (number < 10000)
            {
                return m_textScales[2];
            }

            return m_textScales[3];
        }

        /// <summary>
        /// Shows at most one info text: the previous one is hidden first, and passing null leaves
        /// none visible.
        /// </summary>
        private void SetInfoText(SceneObject infoText)
        {
            if (m_currInfoText != null)
            {
                SetVisibility(m_currInfoText, false);
            }

            m_currInfoText = infoText;

            if (infoText != null)
            {
                SetVisibility(infoText, true);
            }
        }


        #endregion

        #region dispose

        /// <summary>
        /// Disposes the spark videos and the key this class created before base teardown. It then
        /// disposes the sound manager and drops references so later callbacks find nothing to use.
        /// </summary>
        public override void Destroy()
        {
            foreach (var pair in m_videosPlaying)
            {
                pair.Value.Dispose();
            }
            m_videosPlaying.Clear();

            if (m_key != null)
            {
                m_key.Dispose();
            }


            base.ClearPrevious();
            base.Destroy();

            if (m_soundManager != null)
            {
                m_soundManager.Dispose();
                m_soundManager = null;
            }

            // Note, dispose is handled in base class
            m_allRoundsContentMngr = null;
            m_actionBuilder = null;
            m_videosPlaying = null;
            m_selectionsMade = null;
        } 

        #endregion
    }
}
