/*
 * Runs a five-round pick-one bonus game. In each round the player picks one of five objects, and
 * the server's response drives a chain of videos and tweens: the angel flies to the pick, carries
 * it back, pours it out, and the fountain fills; then the amounts behind the other picks are
 * revealed. BuildMainScene caches, per round, the buttons, the objects to hide or keep, and the
 * text slots. Start, OnSelectionResponse and GotoNextRound then use those caches, so
 * BuildMainScene must have run before them. All of them share m_currRound, which is 1-based and
 * indexes the per-round arrays as m_currRound - 1. A losing pick or the fifth round ends the game;
 * any other winning pick schedules GotoNextRound.
 */
namespace Plugin.MiniGame
{
    using Evtero;
    using Evtero.Actions;
    using Evtero.Content;
    using Evtero.Scene;
    using Evtero.Scene.Resource;
    using Evtero.Scene.Widgets;
    using Evtero.Video;
    using Plugin.Common;
    using Slots.Common;
    using Slots.Common.Plugin;
    using Slots.Common.Plugin.Model;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Overrides the MiniGamePlugin hooks for the round path, selection counts and button id
    /// patterns, scene building, restore and selection response.
    /// </summary>
    public class MiniGame2 : MiniGamePlugin
    {
        /// <summary>
        /// Sizes every per-round array below, and is the round at which a winning pick finishes the
        /// game.
        /// </summary>
        private const int    ROUNDS_COUNT                        = 5;
        /// <summary>
        /// Every round offers this many picks; it also bounds the per-selection text slots built in
        /// BuildMainScene.
        /// </summary>
        private const int    SELECTIONS_COUNT                    = 5;
        /// <summary>
        /// Id of the scene placeholder that receives the fill and loop videos for a round; {0} is
        /// the round number.
        /// </summary>
        private const string PLACEHOLDER_FOUNTAIN_FILLING_PATTERN = "fontain{0}.placeholder";
        private const string VIDEO_FOUNTAIN_FILLING_PATTERN       = "fontain_{0}.bik";
        /// <summary>
        /// Looping video shown once a round's fountain is filled; Start also uses it to re-fill
        /// earlier rounds after a restore.
        /// </summary>
        private const string VIDEO_FOUNTAIN_FILLED_PATTERN        = "fontain_{0}_loop.bik";
        /// <summary>
        /// The {0} in this and the next two patterns is the current round number.
        /// </summary>
        private const string VIDEO_ANGEL_FLYING_PATTERN           = "Angel_item_{0}.bik";
        private const string VIDEO_ANGEL_WIN_PATTERN              = "Angel_item_win_{0}.bik";
        private const string VIDEO_ANGEL_LOSING_PATTERN           = "Angel_item_lose_{0}.bik";
        /// <summary>
        /// Looping video played after a losing pick; round 5 uses the separate name on the next
        /// line.
        /// </summary>
        private const string VIDEO_ANGEL_LOST_NAME                = "angel_sorrow_fly.bik";
        private const string VIDEO_ANGEL_LOST_ROUND5_NAME         = "angel_sorrow_fly_5.bik";

        private SceneObject m_mainSceneContainer;
        private SceneObject m_angelPlaceholder;

        /// <summary>
        /// Snapshot of the angel placeholder taken right after the sitting video is attached. It is
        /// restored after each non-final round so that the next round's flight tweens start from
        /// the same geometry.
        /// </summary>
        private Utils.GeometricState m_angelPlachldrRefState;

        private VideoSceneObject m_angelSittingVideo;
        private VideoSceneObject m_angelFlyingVideo;

        /// <summary>
        /// Shared by every Utils.BuildAction call to turn tween animations into runnable actions.
        /// </summary>
        private ActionBuilder m_actionBuilder;

        private Animation m_animAppear;
        private Animation m_animDisappear;
        private Animation m_animDim;
        private Animation m_animTextSelected;
        private Animation m_animTextNotSelected;

        /// <summary>
        /// Built once in the constructor from m_bonusPath; every video and tween name is prefixed
        /// with it.
        /// </summary>
        private readonly string m_roundPath;

        /// <summary>
        /// Per-round lists indexed by round - 1. Hide objects are visible only during their own
        /// round; keep objects stay visible from their round onward.
        /// </summary>
        private readonly List<SceneObject>[] m_roundsButtons = new List<SceneObject>[ROUNDS_COUNT];
        private readonly List<SceneObject>[] m_roundsObjectsToHide = new List<SceneObject>[ROUNDS_COUNT];
        private readonly List<SceneObject>[] m_roundsObjectsToKeep = new List<SceneObject>[ROUNDS_COUNT];

        /// <summary>
        /// Slots indexed by selection, not by round, and reused every round. A text holds the
        /// amount behind an unpicked item; the collect sprite is shown instead when that item's
        /// icon value is 0.
        /// </summary>
        private readonly List<TextSceneObject> m_textsUnselected = new List<TextSceneObject>(ROUNDS_COUNT);
        private readonly List<SceneObject> m_textsUnselectedCollect = new List<SceneObject>(ROUNDS_COUNT);

        /// <summary>
        /// Slots indexed by round - 1 for the picked item's result. The text gets the level amount
        /// on a win; the collect sprite is shown on a loss.
        /// </summary>
        private readonly SceneObject[] m_textsSelectedCollect = new SceneObject[ROUNDS_COUNT];
        private readonly TextSceneObject[] m_textsSelected = new TextSceneObject[ROUNDS_COUNT];

        public MiniGame2(GameService gameService, StartParams startParams)
                   : base(1, 2, gameService, startParams)
        {
            m_actionBuilder = new ActionBuilder();
            // m_bonusPath comes from the base class, so the round folder is a subfolder of the
            // bonus content.
            m_roundPath = m_bonusPath + "/round/";
        }

        protected override string GetRoundPath()
        {
            return m_roundPath;
        }

        private int GetRoundsCount()
        {
            return ROUNDS_COUNT;
        }

        /// <summary>
        /// The count is the same for every round; forRound is ignored.
        /// </summary>
        protected override int GetSelectionsAvailable(int forRound)
        {
            return SELECTIONS_COUNT;
        }

        /// <summary>
        /// Maps a 1-based round to a button id pattern that is formatted with the 1-based selection
        /// number, e.g. round 3, selection index 0 gives "goblet1.button". Any round outside 1..5
        /// yields null.
        /// </summary>
        protected override string GetSelectionsPattern(int forRound)
        {
            switch (forRound)
            {
                case 1: return "grape{0}.button";
                case 2: return "cup{0}.button";
                case 3: return "goblet{0}.button";
                case 4: return "vase{0}.button";
                case 5: return "bag{0}.button";
                default: return null;
            }
        }

        /// <summary>
        /// Calls the base Create first, which fills m_bonusStartGameMessage before it is inspected
        /// here.
        /// </summary>
        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            // A start message with a non-zero levelAmount is replayed through OnSelectionResponse,
            // using its own userSelection, so the game resumes the pending result's animation
            // chain.
            if (m_bonusStartGameMessage != null && m_bonusStartGameMessage.levelAmount != 0)
            {
                OnSelectionResponse(m_bonusStartGameMessage, m_bonusStartGameMessage.userSelection);
            }
        }

        /// <summary>
        /// Extends the base scene by caching per-round objects and setting their initial visibility
        /// for m_currRound. It also creates the angel videos and loads the shared tweens.
        /// </summary>
        protected override SceneObject BuildMainScene()
        {
            SceneObject scene = base.BuildMainScene();

            string roundPath = m_roundPath;

            SceneObject container = scene.FindById<SceneObject>("container");
            m_mainSceneContainer = container;

            var roundsButtons                 = m_roundsButtons;
            var roundsHide                    = m_roundsObjectsToHide;
            var roundsKeep                    = m_roundsObjectsToKeep;

            // Despite its name, this local aliases m_textsSelected, so the per-round
            // "{n}selected.text" objects are stored there.
            var textsUnselected               = m_textsSelected;
            var textsCollect                  = m_textsSelectedCollect;

            // Taken from the current round but used for every round; this works because
            // GetSelectionsAvailable returns the same count for all rounds.
            int selectionsCount               = GetSelectionsAvailable(m_currRound);

            // Buttons are looked up and wired for all five rounds up front; only the current
            // round's buttons stay visible.
            for (int i = 0; i < ROUNDS_COUNT; i++)
            {
                int round              = i + 1;

                roundsHide[i]    = new List<SceneObject>();
                roundsKeep[i]    = new List<SceneObject>();
                var selectionButtons = roundsButtons[i] = new List<SceneObject>();

                string selectionsPattern = GetSelectionsPattern(round);
                for (int j = 0; j < selectionsCount; j++)
                {
                    // FindById is cast to Button, so each id produced by the pattern must name a
                    // Button in the container.
                    var b = (Button) container.FindById(string.Format(selectionsPattern, j + 1));
                    // Copies j because a lambda in a for loop captures the single loop variable;
                    // without the copy every handler would see j's final value (5) instead of its
                    // own index.
                    int choise = j;
                    b.Up += (bttn, t1, t2) => { OnItemSelected(choise); };

                    if (round != m_currRound)
                    {
                        SetVisibility(b, false);
                    }

                    selectionButtons.Add(b);
                }

                // Ids are formed as "{round}selected.text", e.g. "2selected.text". Both per-round
                // result slots start hidden and are shown only by OnSelectionResponse.
                var textSelected = container.FindById<TextSceneObject>(string.Format("{0}selected.text", round));
                SetVisibility(textSelected, false);
                textsUnselected[i] = textSelected;

                var collectSelected = container.FindById<SceneObject>(string.Format("{0}collectselected.textsprite", round));
                SetVisibility(collectSelected, false);
                textsCollect[i] = collectSelected;
            }

            // Requires m_currRound to be 1..5 here; the base class's selection handling works
            // against this list.
            m_selectionControls = roundsButtons[m_currRound - 1];

            // Round 1 has only hide objects; rounds 2 to 5 also have keep objects that stay
            // visible once reached.
            var hide1 = roundsHide[0];
            hide1.Add(container.FindById<SceneObject>("pan.sprite"));
            hide1.Add(container.FindById<SceneObject>("textfield1.textsprite"));
            hide1.Add(container.FindById<SceneObject>("selectgrapes.textsprite"));

            var hide2 = roundsHide[1];
            hide2.Add(container.FindById<SceneObject>("aphine.sprite"));
            hide2.Add(container.FindById<SceneObject>("textfield2.textsprite"));
            hide2.Add(container.FindById<SceneObject>("selectchalis.textsprite"));

            var keep2 = roundsKeep[1];
            keep2.Add(container.FindById<SceneObject>("level2selected.textsprite"));
            keep2.Add(container.FindById<SceneObject>("selected2.sprite"));

            var hide3 = roundsHide[2];
            hide3.Add(container.FindById<SceneObject>("bachus.sprite"));
            hide3.Add(container.FindById<SceneObject>("textfield3.textsprite"));
            hide3.Add(container.FindById<SceneObject>("choosegrail.textsprite"));

            var keep3 = roundsKeep[2];
            keep3.Add(container.FindById<SceneObject>("level3selected.textsprite"));
            keep3.Add(container.FindById<SceneObject>("selected3.sprite"));

            var hide4 = roundsHide[3];
            hide4.Add(container.FindById<SceneObject>("blond.sprite"));
            hide4.Add(container.FindById<SceneObject>("textfield4.textsprite"));
            hide4.Add(container.FindById<SceneObject>("pickchalice.textsprite"));

            var keep4 = roundsKeep[3];
            keep4.Add(container.FindById<SceneObject>("level4selected.textsprite"));
            keep4.Add(container.FindById<SceneObject>("selected4.sprite"));

            var hide5 = roundsHide[4];
            hide5.Add(container.FindById<SceneObject>("zeus.sprite"));
            hide5.Add(container.FindById<SceneObject>("textfield5.textsprite"));
            hide5.Add(container.FindById<SceneObject>("selectbag.textsprite"));

            var keep5 = roundsKeep[4];
            keep5.Add(container.FindById<SceneObject>("level5selected.textsprite"));
            keep5.Add(container.FindById<SceneObject>("selected5.sprite"));

            var textUnselectedCollect = m_textsUnselectedCollect;
            var textUnselected        = m_textsUnselected;
            // Ids "1.text".."5.text" and "1collect.textsprite".."5collect.textsprite" are shared
            // by all rounds, one per selection position.
            for (int i = 1; i <= selectionsCount; i++)
            {
                var text                 = container.FindById<TextSceneObject>(string.Format("{0}.text", i));
                SetVisibility(text, false);
                textUnselected.Add(text);

                var collect              = container.FindById<SceneObject>(string.Format("{0}collect.textsprite", i));
                SetVisibility(collect, false);
                textUnselectedCollect.Add(collect);
            }

            // Keep objects of rounds after the current one are hidden, and hide objects of every
            // round except the current one are hidden. For example, with m_currRound = 3, keep
            // lists 4 and 5 are hidden and hide lists 1, 2, 4 and 5 are hidden.
            for (int i = 1; i <= ROUNDS_COUNT; i++)
            {
                if (i >= m_currRound + 1)
                {
                    foreach (SceneObject leftToKeep in roundsKeep[i - 1])
                    {
                        SetVisibility(leftToKeep, false);
                    }
                }

                if (i != m_currRound)
                    foreach (SceneObject leftToHide in roundsHide[i - 1])
                    {
                        SetVisibility(leftToHide, false);
                    }
            }

            // A single looping flight video reused across rounds. OnSelectionResponse attaches it
            // to the placeholder and removes it again when the outbound flight ends.
            m_angelFlyingVideo = new VideoSceneObject(m_game, m_roundContentManager, null)
            {
                VideoName = m_roundPath + "angel_flying.bik"
            };
            m_angelFlyingVideo.Initialize();
            m_angelFlyingVideo.VideoPlayer.Loop = true;
            m_angelFlyingVideo.BlendState = m_game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;

            m_angelSittingVideo = new VideoSceneObject(m_game, m_roundContentManager, null)
            {
                VideoName = m_roundPath + "angel_sitting.bik"
            };
            m_angelSittingVideo.Initialize();
            m_angelSittingVideo.VideoPlayer.Loop = true;
            m_angelSittingVideo.BlendState = m_game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;

            // The sitting video is attached before the state backup, so the snapshot is taken with
            // the angel in its rest position.
            m_angelPlaceholder = container.FindById<SceneObject>("angel.placeholder");
            m_angelPlaceholder.AddChild(m_angelSittingVideo);
            m_angelPlachldrRefState = Utils.BackupState(m_angelPlaceholder);

            // Each tween file is loaded as an array, and only its first animation is used.
            m_animTextSelected    = m_roundContentManager.Load<Animation[]>(roundPath + "text_selected.tween", null)[0];
            m_animTextNotSelected = m_roundContentManager.Load<Animation[]>(roundPath + "text_not_selected.tween", null)[0];
            m_animDim             = m_roundContentManager.Load<Animation[]>(roundPath + "dim.tween", null)[0];
            m_animAppear          = m_roundContentManager.Load<Animation[]>(roundPath + "appear.tween", null)[0];
            m_animDisappear       = m_roundContentManager.Load<Animation[]>(roundPath + "disappear.tween", null)[0];

            return scene;
        }

        public override void Start()
        {
            // Music keys are numbered by round; GotoNextRound starts the next key and stops the
            // previous one.
            m_soundManager.Play("bg_music" + m_currRound, true);
            m_angelSittingVideo.VideoPlayer.Start(0);

            // On a restore, the completed rounds 1..m_currRound-1 get their looping
            // filled-fountain videos again, e.g. round 3 refills fountains 1 and 2.
            if (m_startParams.IsRestored)
            {
                for (int i = 1; i < m_currRound; i++)
                {
                    VideoSceneObject video = GetFountainFilledVideo(m_roundContentManager, i);
                    GetFountainFilledPlaceholder(m_mainSceneContainer, i).AddChild(video);
                    video.VideoPlayer.Start(0);
                }
            }
        }

        /// <summary>
        /// Runs 2000 ms after a non-final round's sequence completes. The disposed check covers the
        /// plugin closing during that delay.
        /// </summary>
        private void GotoNextRound()
        {
            if (IsDisposed)
                return;

            m_currRound++;
            m_cheatOnNextSelection = false;
            Log.Debug("GotoNextRound: curr round = " + m_currRound);

            UpdateTotalWinText();

            // After the increment, m_currRound - 2 indexes the round just played, e.g. finishing
            // round 2 makes m_currRound 3 and hides list index 1.
            var observacion1 = m_roundsObjectsToHide[m_currRound - 2];
            foreach (SceneObject leftToHide in observacion1)
            {
                SetVisibility(leftToHide, false);
            }

            // At this point m_selectionControls still holds the previous round's buttons; it is
            // switched to the new round's buttons further down.
            var observacion2 = m_selectionControls;
            foreach (SceneObject selectiontToHide in observacion2)
            {
                SetVisibility(selectiontToHide, false);
            }

            // All per-selection and per-round result slots are hidden so the new round starts with
            // no revealed amounts.
            var observacion3 = m_textsUnselectedCollect;
            foreach (SceneObject textUnselectedToHide in observacion3)
            {
                SetVisibility(textUnselectedToHide, false);
            }

            var observacion4 = m_textsUnselected;
            foreach (TextSceneObject textUnselectedToHide in observacion4)
            {
                SetVisibility(textUnselectedToHide, false);
            }

            var observacion5 = m_textsSelectedCollect;
            foreach (SceneObject textSelectedToHide in observacion5)
            {
                SetVisibility(textSelectedToHide, false);
            }

            var observacion6 = m_textsSelected;
            foreach (TextSceneObject textSelectedToHide in observacion6)
            {
                SetVisibility(textSelectedToHide, false);
            }

            // The new round's hide objects become visible only during this round, while its keep
            // objects stay visible from now on.
            var observacion7 = m_roundsObjectsToHide[m_currRound - 1];
            foreach (var leftToVisible in observacion7)
            {
                SetVisibility(leftToVisible, true);
            }

            var observacion8 = m_roundsObjectsToKeep[m_currRound - 1];
            foreach (var leftToVisible in observacion8)
            {
                SetVisibility(leftToVisible, true);
            }

            var observacion9 = m_roundsButtons[m_currRound - 1];
            m_selectionControls = observacion9;
            foreach (SceneObject selectiontToShow in observacion9)
            {
                SetVisibility(selectiontToShow, true);
            }

            if (m_soundManager != null)
            {
                // The new round's music starts before the previous track is stopped.
                m_soundManager.Play("bg_music" + m_currRound, true);
                m_soundManager.Stop("bg_music" + (m_currRound - 1));
            }

            // Re-enables the controls that OnSelectionResponse disabled when the pick was made.
            EnableControls(true);
        }

        /// <summary>
        /// Builds one long action chain from the server response. The chain runs the flight out,
        /// the flight back, the pour and fountain fill, then reveals the pick's result, then
        /// reveals the other picks while dimming their buttons. It then either finishes the game or
        /// fades out and advances to the next round.
        /// </summary>
        protected override void OnSelectionResponse(BonusLevelResponse response, int localSelection)
        {
            // Controls stay disabled for the whole chain, so no second pick can start while it
            // plays.
            EnableControls(false);

            var mainScene            = m_mainSceneContainer;
            var cm                   = m_roundContentManager;
            var roundPath            = m_roundPath;

            var selection            = response.userSelection;
            var levelAmount          = response.levelAmount;
            bool isWinning           = levelAmount != 0;
            // The game finishes on any loss or on a pick in the last round, e.g. a win in round 5
            // sets isFinish.
            bool isFinish            = !isWinning || m_currRound >= GetRoundsCount();

            // The running total is taken from the response immediately, but the on-screen total
            // updates only when seq3 completes.
            m_totalWin = response.amount;

            if (selection >= m_selectionControls.Count)
            {
                FireCloseRequest(new CloseRequestEventArgs(false));
            }

            // Uses the server's userSelection rather than localSelection to pick the button, the
            // tweens and the skipped slot.
            SceneObject objSelected = m_selectionControls[selection];

            // Flies the angel along the tween for the picked position, e.g. selection 2 uses
            // "flying_empty3.tween".
            var seq1 = Utils.BuildAction(m_angelPlaceholder, GetFlyingEmptyAnimation(cm, selection), m_actionBuilder, m_game);
            seq1.Beginning += () =>
            {
                SetVisibility(m_angelSittingVideo, false);
                Log.Debug($"Lock debug: type = {GetType().FullName}. Method name = MiniGame2.OnSelectionResponse(). Entering SynchronizationContext.Send(), going to UI thread. Current thread ID = {System.Environment.CurrentManagedThreadId}");
                // Starting the flying video is passed to ContextMarshaller.MarshalAsync with
                // m_game instead of being called directly; the log lines around it trace the
                // thread id before, inside and after.
                ContextMarshaller.MarshalAsync(m_game, delegate()
                {
                    Log.Debug($"Lock debug: type = {GetType().FullName}. Method name = MiniGame2.OnSelectionResponse(). SynchronizationContext.Send() started. Current thread ID = {System.Environment.CurrentManagedThreadId}");
                        m_angelFlyingVideo.VideoPlayer.Start(0);
                        Log.Debug($"Lock debug: type = {GetType().FullName}. Method name = MiniGame2.OnSelectionResponse(). SynchronizationContext.Send() finished. Current thread ID = {System.Environment.CurrentManagedThreadId}");
                    });
                Log.Debug($"Lock debug: type = {GetType().FullName}. Method name = MiniGame2.OnSelectionResponse(). Exited SynchronizationContext.Send(). Current thread ID = {System.Environment.CurrentManagedThreadId}");
            };
            seq1.Done += () =>
            {
                // When the outbound flight ends, the picked button is hidden and the empty-flight
                // video is removed.
                SetVisibility(objSelected, false);
                RemoveFromMainScene(m_angelFlyingVideo, true);
            };

            m_angelPlaceholder.AddChild(m_angelFlyingVideo);

            var flyingFullVideo = GetFlyingFullVideo(cm);

            // Flies back with the item, using a tween chosen by both the pick and the current
            // round. The carrying video is hidden at the end so the outpouring video can play in
            // its place.
            var seq2 = Utils.BuildAction(m_angelPlaceholder, GetFlyingFullAnimation(cm, selection), m_actionBuilder, m_game);
            seq2.Beginning += () => { flyingFullVideo.VideoPlayer.Start(0); };
            seq2.Done +=      () => { SetVisibility(flyingFullVideo, false); };
            m_angelPlaceholder.AddChild(flyingFullVideo);

            VideoSceneObject lostVideo = null;
            // Created only on a loss; it stays attached but idle until the outpouring video
            // finishes.
            if (!isWinning)
            {
                lostVideo = new VideoSceneObject(m_game, cm, null)
                {
                    VideoName = roundPath + (m_currRound == 5 ? VIDEO_ANGEL_LOST_ROUND5_NAME : VIDEO_ANGEL_LOST_NAME)
                };
                lostVideo.Initialize();
                lostVideo.VideoPlayer.Loop = true;
                lostVideo.BlendState = m_game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
                m_angelPlaceholder.AddChild(lostVideo);
            }

            // In the non-final path isWinning is always true, so seq4 fades out flyingFullVideo
            // there.
            var lastVideoToRemove = isWinning
                                  ? flyingFullVideo
                                  : lostVideo;

            var outpouringVideo = GetOutpouringVideo(cm, isWinning);
            outpouringVideo.VideoPlayer.Started += () =>
            {
                m_soundManager.Play(isWinning ? "item_win" : "item_lose");
            };
            // When the pour ends, a win shows the carrying angel again and a loss starts the
            // looping sorrow video.
            outpouringVideo.VideoPlayer.Done += () =>
                                                {
                                                    RemoveFromMainScene(outpouringVideo, true);
                                                    if (lostVideo == null)
                                                    {
                                                        SetVisibility(flyingFullVideo, true);
                                                    }
                                                    else
                                                    {
                                                        lostVideo.VideoPlayer.Start(0);
                                                    }
                                                };
            m_angelPlaceholder.AddChild(outpouringVideo);

            AbstractIntervalAction fountainFillSeq;
            // In round 5 the pour, the lightning and the fountain's lightning reaction play one
            // after another. A win plays the round-5 fill video on the water placeholder, and a
            // loss plays "5_lose.bik" on the fountain-piece placeholder.
            if (m_currRound == ROUNDS_COUNT)
            {
                var lightningVideo = new VideoSceneObject(m_game, cm, null)
                {
                    VideoName = roundPath + "5_lightning.bik"
                };
                lightningVideo.Initialize();
                lightningVideo.VideoPlayer.Loop = false;
                lightningVideo.VideoPlayer.Done += () => { RemoveFromMainScene(lightningVideo, true); };
                lightningVideo.VideoPlayer.Started += () =>
                    {
                        m_soundManager.Play(isWinning ? "lightning_win" : "lightning_lose");
                    };

                var fountainLightningVideo = new VideoSceneObject(m_game, cm, null)
                {
                    VideoName = roundPath + (isWinning ? string.Format(VIDEO_FOUNTAIN_FILLING_PATTERN, ROUNDS_COUNT) : string.Format("5_lose.bik"))
                };
                fountainLightningVideo.Initialize();
                fountainLightningVideo.VideoPlayer.Loop = false;
                fountainLightningVideo.VideoPlayer.Done += () => { RemoveFromMainScene(fountainLightningVideo, true); };

                SceneObject fountainParent;
                if (isWinning)
                {
                    fountainParent = mainScene.FindById<SceneObject>("water.placeholder");
                    var fountainFilledVideo = GetFountainFilledVideo(cm, m_currRound);
                    fountainParent.AddChild(fountainFilledVideo);

                    // A second Done handler: once the round-5 fill finishes, the looping filled
                    // video that was attached earlier starts.
                    fountainLightningVideo.VideoPlayer.Done += () => { fountainFilledVideo.VideoPlayer.Start(0); };
                }
                else
                {
                    fountainParent = mainScene.FindById<SceneObject>("fontanpiece.placeholder");
                }

                mainScene.FindById<SceneObject>("lightning.placeholder").AddChild(lightningVideo);
                fountainParent.AddChild(fountainLightningVideo);

                fountainFillSeq = new SequenceAction(new VideoAction(outpouringVideo.VideoPlayer),
                                                     new VideoAction(lightningVideo.VideoPlayer),
                                                     new VideoAction(fountainLightningVideo.VideoPlayer));
            }
            else
            {
                // In rounds 1 to 4, a win runs the pour and the fountain fill in parallel, and the
                // fill hands over to its loop. A loss plays only the pour.
                if (isWinning)
                {
                    var duckFilledPlaceholder = GetFountainFilledPlaceholder(mainScene, m_currRound);
                    var fountainFillingVideo = new VideoSceneObject(m_game, cm, null)
                                               {
                                                   VideoName =
                                                       roundPath + string.Format(VIDEO_FOUNTAIN_FILLING_PATTERN, m_currRound)
                                               };
                    fountainFillingVideo.Initialize();
                    fountainFillingVideo.VideoPlayer.Loop = false;

                    var fountainFilledVideo = GetFountainFilledVideo(cm, m_currRound);

                    fountainFillingVideo.VideoPlayer.Done += () =>
                    {
                        RemoveFromMainScene(fountainFillingVideo, true);
                        fountainFilledVideo.VideoPlayer.Start(0);
                    };

                    duckFilledPlaceholder.AddChild(fountainFillingVideo);
                    duckFilledPlaceholder.AddChild(fountainFilledVideo);

                    fountainFillSeq = new ParallelAction(new VideoAction(outpouringVideo.VideoPlayer),
                                                         new VideoAction(fountainFillingVideo.VideoPlayer));
                }
                else
                {
                    fountainFillSeq = new VideoAction(outpouringVideo.VideoPlayer);
                }
            }

            // Collects the actions that reveal the other picks, all run in parallel. From round 3
            // on, the angel movement tween is added as well.
            var angelMoveEnd = new List<AbstractIntervalAction>(4);
            if (m_currRound > 2)
            {
                var angelMove = cm.Load<Animation[]>(roundPath + "angel_round5.tween", null)[0];
                var seq5 = Utils.BuildAction(m_angelPlaceholder, angelMove, m_actionBuilder, m_game);
                angelMoveEnd.Add(seq5);
            }


            SceneObject text;
            if (isWinning)
            {
                // The winning text is hidden before its reveal tween and receives the formatted
                // level amount; a loss reveals the collect sprite instead.
                text = m_textsSelected[m_currRound - 1];
                SetVisibility(text, false);
                ((TextSceneObject) text).Text = StringFormater.StringSeparatedByCommaFromNumber(levelAmount);
            }
            else
            {
                text = m_textsSelectedCollect[m_currRound - 1];
            }

            // Reveals the pick's result and then refreshes the total win text, which by now
            // reflects m_totalWin from this response.
            var seq3 = Utils.BuildAction(text, m_animTextSelected, m_actionBuilder, m_game);
            seq3.Beginning += () => { SetVisibility(text, true); };
            seq3.Done += UpdateTotalWinText;

            // For each unpicked position, response.icons[i] picks the reveal: 0 shows the collect
            // sprite, any other value is written into the text slot and scaled by GetScale. The
            // button is dimmed alongside.
            for (int i = 0; i < m_selectionControls.Count; i++)
            {
                if (i == selection)
                {
                    continue;
                }

                var resultctrl    = response.icons[i];
                SceneObject win;
                if (resultctrl == 0)
                {
                    win = m_textsUnselectedCollect[i];
                }
                else
                {
                    win = m_textsUnselected[i];
                    ((TextSceneObject) win).Text = StringFormater.StringSeparatedByCommaFromNumber(resultctrl);
                    win.Model.Scale = GetScale(resultctrl);
                }

                var seqWin = Utils.BuildAction(win, m_animTextNotSelected, m_actionBuilder, m_game);
                var winLocal = win;
                seqWin.Beginning += () => { SetVisibility(winLocal, true); };

                var observacion = m_selectionControls[i];
                var seqDim = Utils.BuildAction(observacion, m_animDim, m_actionBuilder, m_game);

                angelMoveEnd.Add(new ParallelAction(seqWin, seqDim));
            }

            // The final chain has no fade-out or angel return; when it completes, Finish is called
            // with the response's totals and a 2000 ms delay.
            if (isFinish)
            {
                var finishSeq = new SequenceAction(seq1, seq2, fountainFillSeq,
                                                   new ParallelAction(seq3),
                                                   new ParallelAction(angelMoveEnd));
                finishSeq.Done += () => { Finish(new FinishResult(response.totalWin, response.totalbet, isWinning, true), 2000); };
                AddActivator(new ActionActivator(m_game, finishSeq), true);
            }
            else
            {
                // In a non-final round, the remaining video fades out and is removed. The
                // placeholder's geometry is then reset from the snapshot, and the sitting angel
                // fades back in.
                var seq4 = Utils.BuildAction(lastVideoToRemove, m_animDisappear, m_actionBuilder, m_game);
                seq4.Done += () =>
                {
                    RemoveFromMainScene(lastVideoToRemove, true);
                    Utils.RestoreState(m_angelPlaceholder, m_angelPlachldrRefState);
                };

                var seq6 = Utils.BuildAction(m_angelSittingVideo, m_animAppear, m_actionBuilder, m_game);
                seq6.Beginning += () => { SetVisibility(m_angelSittingVideo, true); };

                var finishSeq = new SequenceAction(seq1, seq2, fountainFillSeq, seq3,
                                                   new ParallelAction(angelMoveEnd),
                                                   seq4,
                                                   seq6);
                // The next round starts only after the whole chain and a further 2000 ms delay.
                finishSeq.Done += () =>
                    {
                        BuildDelayedAction(new DelayedAction(GotoNextRound), 2000);
                    };
                AddActivator(new ActionActivator(m_game, finishSeq), true);
            }
        }

        protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
        {
            // A bonus level of 0 maps to round 1; any other value is used directly as the 1-based
            // round.
            if (bonusStartGameMessage.bonusLevel == 0)
            {
                m_currRound = 1;
            }
            else
            {
                m_currRound = bonusStartGameMessage.bonusLevel;
            }

            m_totalWin = bonusStartGameMessage.amount;
        }

        private Animation GetFlyingEmptyAnimation(IContentManager cm, int toSelection)
        {
            // Tween names are 1-based by position, e.g. selection index 0 loads
            // "flying_empty1.tween".
            return cm.Load<Animation[]>(m_roundPath + string.Format("flying_empty{0}.tween", toSelection + 1), null)[0];
        }

        private Animation GetFlyingFullAnimation(IContentManager cm, int fromSelection)
        {
            // The name is formatted from the 1-based pick and the current round, so the same pick
            // uses a different return path in each round.
            return cm.Load<Animation[]>(m_roundPath + string.Format("flying_full{0} ---) {1}.tween", fromSelection + 1, m_currRound), null)[0];
        }

        /// <summary>
        /// A looping carrying video for the current round; the caller attaches it and starts it
        /// when seq2 begins.
        /// </summary>
        private VideoSceneObject GetFlyingFullVideo(IContentManager cm)
        {
            var video = new VideoSceneObject(m_game, cm, null)
                        {
                            VideoName = m_roundPath + string.Format(VIDEO_ANGEL_FLYING_PATTERN, m_currRound)
                        };
            video.Initialize();
            video.BlendState = m_game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
            video.VideoPlayer.Loop = true;
            return video;
        }

        private VideoSceneObject GetOutpouringVideo(IContentManager cm, bool isWinning)
        {
            var video = new VideoSceneObject(m_game, cm, null);
            // In the last round the win video is used even on a loss; the loss there is shown by
            // the lightning and "5_lose.bik" videos. For example, a loss in round 2 gives
            // "Angel_item_lose_2.bik".
            if (m_currRound != ROUNDS_COUNT)
            {
                video.VideoName = m_roundPath + string.Format(isWinning ? VIDEO_ANGEL_WIN_PATTERN : VIDEO_ANGEL_LOSING_PATTERN, m_currRound);
            }
            else
            {
                video.VideoName = m_roundPath + string.Format(VIDEO_ANGEL_WIN_PATTERN, m_currRound);
            }

            video.Initialize();
            video.BlendState = m_game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
            video.VideoPlayer.Loop = false;
            return video;
        }

        /// <summary>
        /// Looks up the per-round placeholder by id, e.g. round 3 gives "fontain3.placeholder".
        /// </summary>
        private SceneObject GetFountainFilledPlaceholder(SceneObject scene, int forRound)
        {
            return scene.FindById<SceneObject>(string.Format(PLACEHOLDER_FOUNTAIN_FILLING_PATTERN, forRound));
        }

        /// <summary>
        /// Returns an initialized looping video, e.g. round 3 gives "fontain_3_loop.bik"; callers
        /// attach it and start it themselves.
        /// </summary>
        private VideoSceneObject GetFountainFilledVideo(IContentManager cm, int forRound)
        {
            var video = new VideoSceneObject(m_game, cm, null)
                        {
                            VideoName = m_roundPath + string.Format(VIDEO_FOUNTAIN_FILLED_PATTERN, forRound)
                        };
            video.Initialize();
            video.VideoPlayer.Loop = true;
            return video;
        }

        /// <summary>
        /// Selection controls are already collected per round in BuildMainScene and assigned to
        /// m_selectionControls there and in GotoNextRound.
        /// </summary>
        protected override void FillSelectionControls(SceneObject scene)
        {
            // do nothing
        }
    }
}
