/*
 * Runs a pick bonus round where the player taps animated UFO video controls and each tap goes to
 * the server one at a time, with further taps queued until the pending response arrives. Each
 * response plays an explosion over the picked UFO and reveals its win. A response carrying zIcons
 * also explodes the nearest remaining UFOs as fuel-ship bonuses and records a local-to-server
 * index mapping for them. When the server reports the bonus closed, the untouched UFOs fly away
 * one after another and Finish is called. BuildMainScene must run before Create, which starts the
 * color activator it builds. A restored game replays its earlier picks as one parallel action that
 * Start schedules.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Evtero.Video;
using Evtero.Content;
using System.Collections.Generic;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common;
using System;
using Plugin.Common;

namespace Plugin.MiniGame
{
    public class MiniGame3 : MiniGamePlugin
    {
        /// <summary>
        /// Pairs a control index with its distance from the picked UFO so GetAdjacentControls can
        /// sort candidates nearest first.
        /// </summary>
        private struct DistanceToObj
        {
            public int    index;
            public float  distance;
        }

        /// <summary>
        /// Each pattern below is filled with a 1-based UFO number (control index + 1) to find a
        /// scene object or load a resource.
        /// </summary>
        private const string SELECTION_PATTERN              = "ufo{0}.video";
        private const string UFO_COLOR_ANIMATION_PATTERN    = "ufo{0}color.tween";
        private const string UFO_FLY_AWAY_ANIMATION_PATTERN = "ufo{0}.tween";
        private const string SELECTION_EXTRA_VIDEO1_PATTERN = "ufoshot{0}.video";
        private const string SELECTION_EXTRA_VIDEO2_PATTERN = "explosion{0}.video";
        private const string TEXT_SELECTED_PATTERN          = "ufo{0}selected.text"; 
        private const string TEXT_NOTSELECTED_PATTERN       = "ufo{0}.text";
        private const string TEXT_FUEL_SELECTED_PATTERN     = "ufo{0}fuelselected.textsprite";
        private const string TEXT_FUEL_NOTSELECTED_PATTERN  = "ufo{0}fuel.textsprite";
        private const string TEXT_SHOOTING_PATTERN          = "text{0}.textsprite";

        /// <summary>
        /// Number of picks the player gets (3); picks remaining is this minus
        /// m_localSelectionsMade.Count.
        /// </summary>
        private readonly int                    m_totalSelectionsAvailable;
        /// <summary>
        /// Taps made while a request is outstanding wait here in tap order until
        /// SendNextQueuedSelection drains them.
        /// </summary>
        private readonly Queue<int>             m_selectionQueue = new Queue<int>(4);
        /// <summary>
        /// Incremented per request sent and decremented per response, so a new request is sent only
        /// when it is zero.
        /// </summary>
        private int                             m_responsesPending;
        /// <summary>
        /// Local control indices already picked, whether restored in HandleRestore or added from
        /// each response.
        /// </summary>
        private readonly List<int>              m_localSelectionsMade;
        /// <summary>
        /// Local indices of UFOs exploded as fuel-ship neighbours; they are excluded from later
        /// picks, adjacency searches and fly-away.
        /// </summary>
        private readonly List<int>              m_extraShipsHit;
        /// <summary>
        /// Index is a local control index and the value is the server position that control now
        /// stands for; -1 means no remapping. Created lazily by the first fuel-ship search.
        /// </summary>
        private List<int>                       m_selectionsMapping;
        private SceneObject                     m_mainSceneContainer;
        /// <summary>
        /// The instruction label currently shown during an explosion; BuildShowdownVideo hides the
        /// old one before choosing a new one.
        /// </summary>
        private SceneObject                     m_textInstructions;
        private SceneObject                     m_textPickShips;
        private SceneObject                     m_textPickShipOne;
        private SceneObject                     m_textFuilShip;
        private TextSceneObject                 m_textPicksRemaining;
        private TextSceneObject                 m_textPicksRemaining2;
        private VideoSceneObject                m_videoBig;
        /// <summary>
        /// Set once any response or restored state contained fuel ships; when still false at the
        /// end, one fly-away UFO gets a fuel label at random.
        /// </summary>
        private bool                            m_fuelShipHit;
        private Random                          m_randomInstructions;
        private ActionBuilder                   m_actionBuilder;
        private ActionActivator                 m_ufosColorActionActvtr;
        private ActionActivator                 m_ufosActionActvtr;
        private Animation                       m_animSelection;
        /// <summary>
        /// Looping selection animation per tapped control, keyed by local index, stopped when that
        /// control's response arrives.
        /// </summary>
        private Dictionary<int, ActionActivator> m_ufoSelectionActvtrs;
        /// <summary>
        /// UFOs hidden after flying away; they are removed from the scene only after the whole
        /// closing sequence ends.
        /// </summary>
        private readonly List<VideoSceneObject> hidedUfos = new List<VideoSceneObject> ();

        public MiniGame3(GameService gameService, StartParams startParams ) 
            : base( 1, 3, gameService, startParams )
        {
            // Capacity 3 matches the number of picks available.
            m_localSelectionsMade     = new List<int>(3);
            m_extraShipsHit           = new List<int>();
            m_totalSelectionsAvailable= 3;
            // Only the first round is used; GetRoundPath and the other overrides ignore the round
            // argument.
            m_currRound               = 0;
        }

        protected override void HandleRestore( BonusLevelResponse bonusStartGameMessage )
        {
            // A restored message is treated as having picks already made only when icons is
            // non-empty and its first entry differs from values[0]; the icons are then copied as
            // local indices.
            if (bonusStartGameMessage.icons != null && bonusStartGameMessage.icons.Count > 0 && bonusStartGameMessage.icons[0] != bonusStartGameMessage.values[0])
            {
                //already chosen a selection, setup appropirate fields
                foreach (int item in bonusStartGameMessage.icons)
                    m_localSelectionsMade.Add(item);
            }
            // The running total is taken from the server so UpdateTotalWinText shows it after
            // restore.
            m_totalWin = bonusStartGameMessage.amount;
        }

        protected override string GetRoundPath()
        {
            // All round resources are loaded relative to this path, e.g. "<bonus
            // path>/round/selection.tween".
            return m_bonusPath + "/round/";
        }

        protected override string GetFinishPath( int forRound, bool isWinning )
        {
            // Both arguments are ignored: every finish uses the "win/" folder under the round
            // path.
            return GetRoundPath() + "win/";
        }

        protected override int GetSelectionsAvailable( int forRound )
        {
            // Every round reports 9, independent of the three picks the player may make.
            return 9;
        }
                    
        protected override string GetSelectionsPattern( int forRound )
        {
            return SELECTION_PATTERN;
        }

        protected override TextSceneObject GetTotalWinText( SceneObject scene )
        {
            return scene.FindById<TextSceneObject>("win.text");
        }

        public override void Create( SlotsGame game, IContentManager commonContentManager )
        {
            // The builder and random source are created before base.Create so any overrides called
            // from it can use them.
            m_actionBuilder = new ActionBuilder();
            m_randomInstructions = new Random ();

            base.Create(game, commonContentManager);

            // Equivalent to "no picks were made yet": a fresh bonus or a restore with an empty
            // pick list gets the intro movie; a restore with picks skips it.
            if (!m_startParams.IsRestored|| (m_startParams.IsRestored && m_localSelectionsMade.Count <= 0))
            {
                m_videoBig = MiniGamePlugin.CreateFullScreenVideo(GetRoundPath () + "movie.bik", game, m_roundContentManager);
                AddStartVideoHandlers (m_videoBig);
                // The intro sounds begin with the movie and are stopped again in IntroEnded.
                m_videoBig.VideoPlayer.Started += () =>
                {
                    m_soundManager.Play("start_bonus", false, false);
                    m_soundManager.Play("start_bonus_song", false, false);
                };
                // Both Stopped and Done end the intro, so a skipped movie and a finished one clean
                // up the same way.
                m_videoBig.VideoPlayer.Stopped += IntroEnded;
                m_videoBig.VideoPlayer.Done    += IntroEnded;
                AddFullScreenVideo(m_videoBig, m_rootScene);
            }

            var mainScene   = m_mainScene;
            var ufos        = m_selectionControls;

            // m_ufosColorActionActvtr is only assigned in BuildMainScene, so the main scene must
            // already be built by the time this runs.
            m_ufosColorActionActvtr.Start();
            for (int i = 0; i < ufos.Count; i++)
            {
                VideoSceneObject  ufo = (VideoSceneObject)ufos[i];
                // The UFO body video loops for as long as the control stays in the scene.
                ufo.Initialize();
                ufo.VideoPlayer.Loop = true;

                int             num = i + 1;

                // Fuel labels start hidden; BuildShowdownVideo or the closing fly-away turns one
                // on.
                MiniGamePlugin.SetVisibility(mainScene.FindById<SceneObject>(string.Format(TEXT_FUEL_NOTSELECTED_PATTERN, num)), false);
                MiniGamePlugin.SetVisibility(mainScene.FindById<SceneObject>(string.Format(TEXT_FUEL_SELECTED_PATTERN, num)), false);

                // Staggers the ambient shot loop per UFO: num 1 gives 1500, num 5 gives 0 + 1000 =
                // 1000, num 7 gives 3000 + 1000 = 4000, num 9 gives 6000 + 1000 = 7000.
                int             extraVideoDelay = 1500 * (num % 5) + 1000 * (num / 5);
                VideoSceneObject  extraVideo1 = mainScene.FindById<VideoSceneObject>(string.Format(SELECTION_EXTRA_VIDEO1_PATTERN, num));
                VideoSceneObject  extraVideo2 = mainScene.FindById<VideoSceneObject>(string.Format(SELECTION_EXTRA_VIDEO2_PATTERN, num));

                MiniGamePlugin.SetVisibility(extraVideo1, false);
                MiniGamePlugin.SetVisibility(extraVideo2, false);
                // Both ambient videos play once per cycle; the Done handlers chain them and
                // restart the cycle.
                extraVideo1.VideoPlayer.Loop = false;
                extraVideo2.VideoPlayer.Loop = false;

                extraVideo1.VideoPlayer.Started += () =>
                {
                    MiniGamePlugin.SetVisibility(extraVideo1, true);
                };
                // The shot video hands over to the explosion video; the IsDisposed check stops the
                // chain from touching players after the plugin is torn down.
                extraVideo1.VideoPlayer.Done += () =>
                {
                    if (IsDisposed) return;
                    extraVideo2.VideoPlayer.Start(0);
                    MiniGamePlugin.SetVisibility(extraVideo1, false);
                };
                extraVideo2.VideoPlayer.Started += () =>
                {
                    MiniGamePlugin.SetVisibility(extraVideo2, true);
                };
                // After the explosion, the cycle repeats after the same delay while the UFO is
                // still visible; once the UFO has been hidden, both ambient videos are deactivated
                // and removed instead of restarting.
                extraVideo2.VideoPlayer.Done += () =>
                {
                    if (IsDisposed) return;
                    if (ufo.Visible)
                    {
                        BuildDelayedAction(() => extraVideo1.VideoPlayer.Start(0), extraVideoDelay);
                    }
                    else
                    {
                        extraVideo1.Active = false;
                        extraVideo2.Active = false;
                        RemoveFromMainScene(extraVideo1, true);
                        RemoveFromMainScene(extraVideo2, true);
                    }
                };

                // Starts the first ambient cycle for this UFO after its staggered delay.
                BuildDelayedAction(() => extraVideo1.VideoPlayer.Start(0), extraVideoDelay);
            }

            // Restore path: rebuild the reveal of every earlier pick so the board matches the
            // saved state.
            int         cnt = m_localSelectionsMade.Count;
            if (cnt > 0)
            {
                BonusLevelResponse   bonusStartGameMessage = m_bonusStartGameMessage;
                //if UI is not disabled it can happen that some of the messages are not displayed and still added to memory
                EnableControls(false);

                // The saved message does not say which restored pick was the fuel ship, so one
                // restored pick is chosen at random (0 to cnt - 1) to replay the neighbour
                // explosions.
                bool hasFuelShips = bonusStartGameMessage.zIcons != null && bonusStartGameMessage.zIcons.Count > 0;
                m_fuelShipHit |= hasFuelShips;
                int     fuelShipIndex = -1;
                if(hasFuelShips)
                {
                    Random  r = new Random();
                    fuelShipIndex = r.Next(0, cnt);
                }

                List<AbstractIntervalAction>    actions = new List<AbstractIntervalAction>( cnt);
                // icons[i] is used as the local control index and values[i] as its win; only the
                // chosen index receives zIcons.
                for (int i = 0; i < cnt; i++)
                    actions.Add(BuildShowdownVideo(bonusStartGameMessage.icons[i], bonusStartGameMessage.values[i], i == fuelShipIndex ? bonusStartGameMessage.zIcons : null, mainScene));
                // All restored reveals play together and controls come back only when the whole
                // parallel action is done.
                AbstractIntervalAction  finalAction = new ParallelAction(actions);
                finalAction.Done += () => EnableControls(true);
                // The activator is only built here; Start registers it with AddActivator.
                m_ufosActionActvtr = new ActionActivator(m_game, finalAction);
            }
            // Selection pulse animation used by OnItemSelected for the tapped UFO.
            m_animSelection = m_roundContentManager.Load<Animation[]>(GetRoundPath() + "selection.tween", null)[0];
        }

        private void IntroEnded()
        {
            // Runs for both Stopped and Done, so the movie is hidden and removed and the intro
            // sounds are replaced by looping background music either way.
            MiniGamePlugin.SetVisibility(m_videoBig, false);
            RemoveFromMainScene(m_videoBig, true);

            m_soundManager.Stop("start_bonus");
            m_soundManager.Stop("start_bonus_song");
            m_soundManager.Play("bg_music", true, false);
        }

        protected override SceneObject BuildStartScene( IContentManager globalContentMngr )
        {
            // The start screen shows the pick count, e.g. "3".
            var startScene = base.BuildStartScene(globalContentMngr);
            (startScene.FindById<TextSceneObject>("number.text")).Text = "" + m_totalSelectionsAvailable;
            return startScene;
        }

        protected override SceneObject CenterScene(SceneObject scene)
        {
            //can't do this in MiniGamePlugin, scene may not have reel coordinate system
            if (Utils.IsIPad)
            {
                // On iPad the scene is centered here and its slot coordinate offset corrected;
                // other devices use the base centering.
                Utils.CenterScene(scene, m_game);
                Utils.FixSlotCoordinateSystemPosition(scene);
                return scene;
            }
            else
            {
                return (base.CenterScene(scene));
            }
        }

        /// <summary>
        /// Same test as in Create: the start-up screen appears unless a restored game already has
        /// picks.
        /// </summary>
        protected override bool ShowStartUpScreen() 
        {
            //bonus stared
            return (!m_startParams.IsRestored || (m_startParams.IsRestored && !(m_localSelectionsMade.Count > 0)));
        }
                
        protected override SceneObject BuildMainScene()
        {
            // Caches labels and the container that explosion videos are added to; the ids must
            // exist in the main scene resource.
            var mainScene = base.BuildMainScene();
            var container = mainScene.FindById<SceneObject>("container");

            m_mainSceneContainer  = container;
            m_textPicksRemaining  = mainScene.FindById<TextSceneObject>("text.text");
            m_textPicksRemaining2 = mainScene.FindById<TextSceneObject>("ufopicks.text");
            
            //! Only one of those text labels will be visible at a time.
            m_textPickShips    = mainScene.FindById<SceneObject>("text.textsprite");
            // Label used when exactly one pick is left; when absent, UpdateTotalWinText uses the
            // plural label for every count.
            m_textPickShipOne  = mainScene.FindById<SceneObject>("pickship.textsprite");
            m_textFuilShip     = mainScene.FindById<SceneObject>("fuilship.textsprite");

            // The three shooting instruction labels start hidden; BuildShowdownVideo shows one at
            // random per explosion.
            for (int i = 1; i <= 3; i++)
            {
                MiniGamePlugin.SetVisibility( mainScene.FindById<SceneObject>(string.Format(TEXT_SHOOTING_PATTERN, i)), false);
            }

            var game        = m_game;
            var content     = m_roundContentManager;
            var actionBuilder = m_actionBuilder;
            var target      = GetRoundPath();
            var ufos        = m_selectionControls;
            var ufoCount    = ufos.Count;
            var actions     = new List<AbstractIntervalAction>(ufoCount - 1);
            // One color tween per UFO, loaded by 1-based number; a UFO whose tween loads as null
            // simply gets no color action.
            for (int i = 0; i < ufoCount; i++)
            {
                var animations = content.Load<Animation[]>(target + string.Format(UFO_COLOR_ANIMATION_PATTERN, i + 1), null);
                if (animations != null)
                    actions.Add(Utils.BuildAction(ufos[i], animations[0], actionBuilder, game));
            }
            // All color tweens run together under one activator that Create starts.
            m_ufosColorActionActvtr = new ActionActivator(game, new ParallelAction(actions));

            //starting round - disable buttons
            EnableControls(false);

            return mainScene;
        }

        public override void Start()
        {
            // Each UFO body video restarts from frame 0.
            foreach (SceneObject ufo in m_selectionControls)
                ((VideoSceneObject)ufo).VideoPlayer.Start(0);            

            // Schedules the restore replay built in Create.
            AddActivator(m_ufosActionActvtr, true);

            if (m_videoBig != null)
                m_videoBig.VideoPlayer.Start(0);
            else 
            {
                // A restored game with picks has no intro movie, so the music that IntroEnded
                // would start is started here.
                if (m_startParams.IsRestored)
                {
                    m_soundManager.Play("bg_music", true, false);
                    m_soundManager.Play("start_bonus", false, false);
                }
            }
        }

        protected override bool AreSelectionsButtons()
        {
            return false;
        }

        protected override void OnItemSelected( int selection )
        {
            // Taps are ignored while controls are disabled, e.g. during the intro or a replay.
            if (!m_sceneControlsEnabled)
                return;

            Log.Debug("OnItemSelected: selection=" + selection + (m_cheatOnNextSelection ? " (cheating)" : ""));
            //if it hasn't execute, send request else send to queue
            m_selectionControls[selection].IsTouchable = false;
            // The control is made untouchable first so the same UFO cannot be tapped again. With
            // nothing queued and nothing pending the request goes out now and a repeating pulse
            // animation starts on the UFO. Otherwise the tap is queued without an animation.
            if (m_selectionQueue.Count <= 0 && m_responsesPending <= 0)
            {
                SendSelectionRequest(selection);
                //disable selected UFO - while waiting for response

                if (m_ufoSelectionActvtrs == null)
                {
                    // Created lazily; the first tap always takes this branch because the queue and
                    // pending count both start empty.
                    m_ufoSelectionActvtrs = new Dictionary<int, ActionActivator>(3);
                }

                var action = m_actionBuilder.BuildAction(m_selectionControls[selection], m_animSelection);              
                var actionActivator = new ActionActivator (m_game, new RepeatAction(action));
                m_ufoSelectionActvtrs.Add(selection, actionActivator);
                actionActivator.Start ();
                m_soundManager.Play("item", false, false);
                return;
            }
            // Queued taps are sent by SendNextQueuedSelection after the current response has been
            // handled.
            m_selectionQueue.Enqueue(selection);
        }

        private void SendNextQueuedSelection()
        {
            // Nothing is sent while a response is outstanding, the queue is empty, or the plugin
            // is disposed.
            if (m_selectionQueue.Count <= 0 || m_responsesPending > 0 || IsDisposed)
                return;

            int     selection = m_selectionQueue.Dequeue();
            //let's remove items which can't be selected
            while (m_localSelectionsMade.Contains(selection) || m_extraShipsHit.Contains(selection))
            {
                // Discards queued taps that have since been picked or exploded as fuel neighbours;
                // int.MinValue marks that the queue ran dry with no valid tap left.
                if (m_selectionQueue.Count > 0)
                {
                    selection = m_selectionQueue.Dequeue();
                }
                else
                {
                    selection = int.MinValue;
                    break;
                }
            }//while
            if (selection != int.MinValue)
                SendSelectionRequest(selection);
        }

        private int GetCorrectServerSelection(int localSelection)
        {
            // Local index to server position: a control remapped after a fuel explosion sends the
            // server position it now stands for; unmapped controls send their own index.
            if (m_selectionsMapping != null && m_selectionsMapping[localSelection] >= 0)
                return m_selectionsMapping[localSelection];
            return localSelection;
        }

        private int GetCorrectLocalSelection(int serverSelection)
        {
            if (m_selectionsMapping != null)
            {
                // Server position to local index, the reverse lookup: with m_selectionsMapping[4]
                // = 2, a server answer of 2 returns local control 4.
                int pos = m_selectionsMapping.IndexOf(serverSelection);
                if (pos >= 0)
                    return pos;
            }
            return serverSelection;
        }

        /// <summary>
        /// Returns the models (local instances) of selection controls adjacent to control that has index "refCntrlIndex"
        /// </summary>
        /// <returns>The selection controls.</returns>
        /// <param name="refCntrlIndex">Ref cntrl index.</param>
        private List<int> GetAdjacentControls(int refCntrlIndex, List<object> zIconsAdjacentInServerSense)
        {
            // Candidates are the visible UFOs not yet picked, not already exploded and not the
            // reference control. They are sorted by distance from the reference control, and the
            // nearest ones are taken, one for each zIcon the server sent.
            var ufos = m_selectionControls;

            if (m_selectionsMapping == null)
            {
                //index of initial selection which has been mapped to server selection == localSelection
                m_selectionsMapping = new List<int>(ufos.Count);
                for(int i=0; i < ufos.Count; i++)
                    m_selectionsMapping.Add(-1);
            }

            int     adjacentCount   = zIconsAdjacentInServerSense.Count;    //this is what server sends us
            Vector2D refPoint = ufos[refCntrlIndex].Model.Position;
            List<DistanceToObj>  closestSelections = new List<DistanceToObj>(ufos.Count - m_localSelectionsMade.Count);
            for (int i = 0; i < ufos.Count; i++)
            {
                var         ufoSceneObj = ufos[i];
                if (!ufoSceneObj.Visible)
                    continue;

                if (!m_localSelectionsMade.Contains(i) && !m_extraShipsHit.Contains(i) && i != refCntrlIndex)
                {
                    //calculate distance between scene object currently being examined as selected
                    //and the current control
                    Vector2D candidatPos = Vector2D.Zero;
                    candidatPos = new Vector2D(ufoSceneObj.Model.Position) - refPoint;
                    // Straight-line distance between the two controls' model positions, e.g. a
                    // difference of (30, 40) gives 50.
                    float   distance = candidatPos.Length();
                    closestSelections.Add(new DistanceToObj(){
                        index = i, distance = distance
                    });
                }
            } //for


            closestSelections.Sort((d1, d2) =>
            {
                if (d1.distance < d2.distance) return -1;
                if (d1.distance > d2.distance) return 1;
                return 0;
            });

            List<int>       adjacentControls = new List<int>(adjacentCount);
            // Stops at the shorter of the server's icon list and the candidate list, so surplus
            // icons get no local ship.
            for (int i = 0; i < adjacentCount && i < closestSelections.Count; i++)
            {
                int     finalIndex = closestSelections[i].index;
                Icon    icon = (Icon)zIconsAdjacentInServerSense[i];
                int     zFlyingShipPosition = icon.position;
                adjacentControls.Add(finalIndex);    //next  "closest"
                // When the nearest local ship is not the one the server named, that ship explodes
                // locally while the server's named position stays free on the server side. Control
                // zFlyingShipPosition is then mapped to the exploded ship's index so later taps on
                // it reach the server as that still-unpicked position.
                if (finalIndex != zFlyingShipPosition)
                {
                    m_selectionsMapping[zFlyingShipPosition] = finalIndex;
                }
            }

            return adjacentControls;
        }

        private void SendSelectionRequest(int selection)
        {
            // Counted before sending so OnItemSelected and SendNextQueuedSelection hold back
            // further requests until OnSelectionResponse decrements it.
            m_responsesPending++;
            base.SendSelectionRequest(GetCorrectServerSelection(selection));
        }

        protected override void OnSelectionResponse( BonusLevelResponse response, int localSelection )
        {
            m_responsesPending--;

            // The passed index is replaced by the server's answer translated through the mapping,
            // so the reveal lands on the control the player actually sees.
            localSelection = GetCorrectLocalSelection(response.userSelection);
            m_localSelectionsMade.Add(localSelection);
            // A translated index means the server answered for a remapped control; that control is
            // made touchable again.
            if (response.userSelection != localSelection)//=>  controls have been rotated 
                m_selectionControls[localSelection].IsTouchable = true;
            double  userWin = response.levelAmount;
 
            //some ships might be "fuel" ones
            bool hasFuelShips = response.zIcons != null && response.zIcons.Count > 0;
            m_fuelShipHit |= hasFuelShips;
            
            //should be checked after any animation plays to prevent buttons to get disabled
            //prematurely
            bool    bonusState = ((response.bonusState == null || response.bonusState.ToUpperInvariant().Equals("CLOSED")));

            SceneObject     mainScene = m_mainScene;
            m_totalWin = response.amount;

            var     shootShipAction = BuildShowdownVideo(localSelection, userWin, response.zIcons, mainScene);
            AbstractIntervalAction     action;
            var     ufos       = m_selectionControls;
            int     ufosCount  = ufos.Count;
            // Only taps sent directly have a pulse animation; taps sent from the queue have no
            // entry, hence the key check.
            if (m_ufoSelectionActvtrs.ContainsKey (localSelection)) {
                var sele = m_ufoSelectionActvtrs[localSelection];
                m_ufoSelectionActvtrs.Remove (localSelection);
                if (sele != null) sele.Stop ();
            }
            // The bonus is treated as closed when bonusState is null or equals "CLOSED" in any
            // letter case.
            if (bonusState)
            {
                EnableControls(false);
                var mainScene_ = m_roundContentManager;
                SetVisibility(m_textPicksRemaining, false);
                SetVisibility(m_textPickShipOne ?? m_textPickShips, false);
 
                var     actionBuilder = m_actionBuilder;
 
                //let's fly away not clicked UFOs
                var     ufosToFlyAway = new List<int>(ufosCount - 3);
                // Every UFO neither picked nor exploded as a fuel neighbour flies away.
                for(int i = 0; i < ufosCount; i++)
                {
                    if( !m_localSelectionsMade.Contains(i) && !m_extraShipsHit.Contains(i) )
                        ufosToFlyAway.Add(i);
                }
                int     fuelShipIndex = -1;
                // If no fuel ship appeared during the whole bonus, one fly-away UFO, chosen at
                // random, shows the fuel label to reveal where it was.
                if (!m_fuelShipHit)
                {
                    Random rand  = new Random();
                    fuelShipIndex = ufosToFlyAway[rand.Next(0, ufosToFlyAway.Count)];
                }
                // The final sequence plays the last explosion first, then each fly-away animation
                // followed by a short empty pause.
                var     actions = new List<AbstractIntervalAction>(ufosToFlyAway.Count + 1);
                actions.Add(shootShipAction);
                foreach(var  ufoIndex in ufosToFlyAway)
                {
                    int     index = ufoIndex;
                    VideoSceneObject        ufo = (VideoSceneObject)ufos[index];
                    VideoSceneObject        extraVideo1 = mainScene.FindById<VideoSceneObject>(string.Format(SELECTION_EXTRA_VIDEO1_PATTERN, index + 1));
                    VideoSceneObject        extraVideo2 = mainScene.FindById<VideoSceneObject>(string.Format(SELECTION_EXTRA_VIDEO2_PATTERN, index + 1));
                    Animation               animation = (mainScene_.Load<Animation[]>(GetRoundPath() + string.Format(UFO_FLY_AWAY_ANIMATION_PATTERN, index + 1), null))[0];
                    AbstractIntervalAction  a = Utils.BuildAction(ufo, animation, actionBuilder, m_game);
                    TextSceneObject         text = (TextSceneObject)mainScene.FindById(string.Format(TEXT_NOTSELECTED_PATTERN, index + 1));
                    // icons is indexed by local control index here, giving the amount revealed on
                    // that UFO as it leaves.
                    int amount = response.icons[index];
                    // As the fly-away starts, the UFO's ambient videos are stopped and removed and
                    // its unpicked amount is written to its label.
                    a.Beginning += delegate
                    {
                        extraVideo1.Active = false;
                        extraVideo2.Active = false;
                        ufo.VideoPlayer.Stop();
                        m_soundManager.Play("dimmed_ships", false, false);
                        MiniGamePlugin.SetVisibility(extraVideo1, false);
                        MiniGamePlugin.SetVisibility(extraVideo2, false);
                        RemoveFromMainScene(extraVideo1, true);
                        RemoveFromMainScene(extraVideo2, true);
                        text.Text = StringFormater.StringSeparatedByCommaFromNumber(amount);
                        if (index == fuelShipIndex)
                        {
                            MiniGamePlugin.SetVisibility(mainScene.FindById<SceneObject>(string.Format(TEXT_FUEL_NOTSELECTED_PATTERN, index + 1)), true);
                        }
                    };
                    // Flown-away UFOs are only hidden here; they are removed together once the
                    // sequence finishes.
                    a.Done += delegate
                    {
                        MiniGamePlugin.SetVisibility(ufo, false);
                        hidedUfos.Add (ufo);
                    };
                    actions.Add(a);
                    actions.Add(new EmptyAction() { Duration = 100f });
                }
                action = new SequenceAction(actions);
                // After the last UFO leaves, the hidden UFOs are removed and the finish screen is
                // requested with a 1500 delay.
                action.Done += () => 
                {
                    foreach(var hidedUfo in hidedUfos){
                        RemoveFromMainScene(hidedUfo, true);
                    }
                    hidedUfos.Clear ();
                    Finish(new FinishResult(response.totalWin, response.totalbet, true, false), 1500d); 
                };
            }
            else
            {
                // UpdateTotalWinText must not be in finish action, - it finishes always after y-axis animation
                // If second UFO is hit - first have dissapear before finish()
                shootShipAction.Done += () => UpdateTotalWinText();
                // A round that stays open clears the cheat flag and immediately sends the next
                // valid queued tap, if any.
                action = shootShipAction;
                m_cheatOnNextSelection  = false;
                SendNextQueuedSelection();
            }

            // Both branches run their action through a new activator.
            AddActivator(new ActionActivator(m_game, action), true);
        }

        private AbstractIntervalAction BuildShowdownVideo( int selection, double userWin, List<object> zIcons, SceneObject mainScene)
        {
            SlotsGame                game = m_game;
            SceneObject              textSceneStatic = m_mainSceneContainer;
            List<SceneObject>        ufos = m_selectionControls;
            SceneObject              selectionCntrl = ufos[selection];

            string                   path = GetRoundPath();

            // Only one instruction label is visible at a time, so the previous one is hidden
            // before a new one is chosen.
            if (m_textInstructions != null)
            {
                SetVisibility(m_textInstructions, false);
            }

            bool     fuelship = zIcons != null && zIcons.Count > 0;
            // A fuel hit shows the fuel label when the scene has one; otherwise Next(1, 4) picks
            // one of the three shooting labels, text1 to text3.
            m_textInstructions = fuelship && m_textFuilShip != null ? m_textFuilShip : mainScene.FindById<SceneObject>(string.Format(TEXT_SHOOTING_PATTERN, m_randomInstructions.Next(1, 4) ));

            // The win label stays hidden until the explosion finishes and is filled now, e.g.
            // 12500 formatted with comma separators.
            TextSceneObject          text = (TextSceneObject)mainScene.FindById(string.Format(TEXT_SELECTED_PATTERN, selection + 1));
            SetVisibility(text, false);
            text.Text = StringFormater.StringSeparatedByCommaFromNumber(userWin);

            string                   videoName = path + (fuelship ? "ufo_explosion_fuel.bik" : "ufo_explosion.bik");
            // The explosion video sits over the UFO's center and is added to the container, not to
            // the UFO.
            VideoSceneObject         video = CreateExplosionVideo(videoName, selectionCntrl, game);
            textSceneStatic.AddChild(video);

            // The UFO is hidden and deactivated when the action is built, before the explosion
            // starts playing.
            SetVisibility(selectionCntrl, false);
            selectionCntrl.Active = false;

            var         extraVideo1 = mainScene.FindById<VideoSceneObject>(string.Format(SELECTION_EXTRA_VIDEO1_PATTERN, selection + 1));
            var         extraVideo2 = mainScene.FindById<VideoSceneObject>(string.Format(SELECTION_EXTRA_VIDEO2_PATTERN, selection + 1));

            AbstractIntervalAction   action = new VideoAction(video.VideoPlayer);
            // When the explosion starts, the UFO and its ambient shot and explosion videos leave
            // the scene, the instruction label shows and a win sound plays; the sound differs for
            // fuel ships.
            action.Beginning += () =>
            {
                extraVideo1.Active = false;
                extraVideo2.Active = false;

                SetVisibility(m_textPicksRemaining, false);
                SetVisibility(m_textPickShips, false);
                SetVisibility(m_textInstructions, true);
                RemoveFromMainScene(selectionCntrl, true);

                SetVisibility(m_textPicksRemaining, false);
                SetVisibility(extraVideo1, false);
                SetVisibility(selectionCntrl, false);
                SetVisibility(extraVideo2, false);
                RemoveFromMainScene(extraVideo1, true);
                RemoveFromMainScene(extraVideo2, true);
                m_soundManager.Play(!fuelship ? "ship_win" : "fuel_ship_win", false, false);
            };
            // When it ends, the win label appears, the explosion video is removed, the totals and
            // pick labels refresh, and a fuel ship gets its selected fuel label.
            action.Done += () =>
            {
                SetVisibility(text, true);
                SetVisibility(video, false);
                RemoveFromMainScene(video, true);

                UpdateTotalWinText();
                SetVisibility(m_textInstructions, false);
                if (fuelship)
                {
                    SetVisibility(mainScene.FindById<SceneObject>(string.Format(TEXT_FUEL_SELECTED_PATTERN, selection + 1)), true);
                }
            };

            // For a fuel ship, each zIcon explodes one nearby UFO, all in parallel after the main
            // explosion; each shows the zIcon's value as its win.
            if (fuelship)
            {
                List<int>    adjacentControls = GetAdjacentControls(selection, zIcons);
                List<AbstractIntervalAction>       actions = new List<AbstractIntervalAction>(adjacentControls.Count);
                for (int i = 0; i < zIcons.Count && i < adjacentControls.Count; i++)
                {
                    Icon                       icon = (Icon)zIcons[i];
                    int                        win = icon.value;
                    int                        pos = adjacentControls[i];
                    SceneObject                extrarSelectionCntrl = ufos[pos];
                    VideoSceneObject           videoExtraShip = CreateExplosionVideo(path + "ufo_explosion.bik", extrarSelectionCntrl, game);
                    TextSceneObject            textExtra = (TextSceneObject)mainScene.FindById(string.Format(TEXT_SELECTED_PATTERN, pos + 1));
                    textSceneStatic.AddChild(videoExtraShip);
                    var  extraShipExtraVideo1 = mainScene.FindById<VideoSceneObject>(string.Format(SELECTION_EXTRA_VIDEO1_PATTERN, pos + 1));
                    var  extraShipExtraVideo2 = mainScene.FindById<VideoSceneObject>(string.Format(SELECTION_EXTRA_VIDEO2_PATTERN, pos + 1));
                    var  extraVideoAction = new VideoAction(videoExtraShip.VideoPlayer);
                    extraVideoAction.Beginning += () =>
                    {
                        extraShipExtraVideo1.Active = false;
                        extraShipExtraVideo2.Active = false;
                        SetVisibility(extrarSelectionCntrl, false);

                        SetVisibility(extraShipExtraVideo1, false);
                        SetVisibility(extraShipExtraVideo2, false);
                        RemoveFromMainScene(extraShipExtraVideo1, true);
                        RemoveFromMainScene(extraShipExtraVideo2, true);
                    };
                    extraVideoAction.Done += () =>
                    {
                        SetVisibility(videoExtraShip, false);
                        RemoveFromMainScene(videoExtraShip, true);
                        textExtra.Text = StringFormater.StringSeparatedByCommaFromNumber(win);
                    };
                    actions.Add(extraVideoAction);

                    // Recorded at build time, so later queued taps and adjacency searches skip
                    // this UFO even before its explosion plays.
                    m_extraShipsHit.Add(pos);
                }
                AbstractIntervalAction parallelActions = new ParallelAction(actions);
                // Main explosion, then all neighbour explosions together, then a short pause.
                action = new SequenceAction(new List<AbstractIntervalAction>() { action, parallelActions,
                    new EmptyAction() { Duration = 100f }
                });
            }

            return action;
        }

        private VideoSceneObject CreateExplosionVideo( string name, SceneObject refSceneObj, SlotsGame game )
        {
            VideoSceneObject  result = new VideoSceneObject(game, m_roundContentManager, null);
            result.VideoName = name;
            result.Initialize();
            // Shares the reference control's draw order so it draws at the same depth.
            result.DrawOrder = refSceneObj.DrawOrder;
            // Centers the video on the control: a control at (100, 200) sized 80 by 60 gives
            // position (140, 230); with a 256 by 256 frame the origin becomes (128, 128), so the
            // frame's center lands there.
            result.Model.Position = new Vector2D(
                refSceneObj.Model.Position.X + refSceneObj.Model.Size.Width  / 2f,
                refSceneObj.Model.Position.Y + refSceneObj.Model.Size.Height / 2f 
            );
            result.Model.Origin = new Vector2D(
                (int)result.VideoPlayer.VideoDecoder.Description.FrameWidth  / 2f,
                (int)result.VideoPlayer.VideoDecoder.Description.FrameHeight / 2f 
            );
            result.VideoPlayer.Loop = false;
            return result;
        }

        protected override void FillFinishScreenTotalWin( FinishResult result, TextSceneObject textWin )
        {
            // The total is cast to int before formatting, so any fractional part is dropped.
            textWin.Text = @"$" + StringFormater.StringSeparatedByCommaFromNumber((int)result.totalWin);
        }

        protected override void FillFininshScreenFormula(FinishResult result, TextSceneObject textFormula)
        {
            // The formula is only written for a non-zero initial bet, which also avoids dividing
            // by zero; a total of 500 on a bet of 25 shows 20 as the multiplier.
            if (Math.Abs(result.initialBet) > 0d)
            {
                textFormula.Text = StringFormater.StringSeparatedByCommaFromNumber(result.totalWin / result.initialBet) + " x " + StringFormater.StringSeparatedByCommaFromNumber(result.initialBet) + " = $" + StringFormater.StringSeparatedByCommaFromNumber(result.totalWin);
            }
        }

        protected override void UpdateTotalWinText()
        {
            base.UpdateTotalWinText();
            // Counts restored picks as well, e.g. one pick made leaves 3 - 1 = 2.
            int         picksRemaining = m_totalSelectionsAvailable - m_localSelectionsMade.Count;
            
            // Without a single-pick label, the plural label is shown for any positive count and
            // hidden at zero.
            if (m_textPickShipOne == null)
            {
                if (picksRemaining > 0 ) 
                {
                    SetVisibility(m_textPickShips, true);
                    UpdateSetInfo(picksRemaining);
                }
                else
                {
                    ResetInfo();
                    SetVisibility(m_textPickShips, false);
                }
            }
            else
            {
                // With a single-pick label: 2 or more remaining shows the plural label, exactly 1
                // shows the single-pick label, and 0 resets the counters and hides the single-pick
                // label.
                if (picksRemaining > 1 ) 
                {
                    SetVisibility(m_textPickShips, true);
                    UpdateSetInfo(picksRemaining);
                }
                //one selection left
                else if (picksRemaining > 0) 
                {
                    SetVisibility(m_textPickShipOne, true);
                    UpdateSetInfo(picksRemaining);
                }
                else 
                {
                    ResetInfo();
                    SetVisibility(m_textPickShipOne, false);
                }
            }
        }

        private void ResetInfo()
        {
            // The secondary counter is kept at "0" instead of hidden, while the primary counter is
            // hidden.
            m_textPicksRemaining2.Text = "0";
            SetVisibility(m_textPicksRemaining, false);
        }

        private void UpdateSetInfo(int picksRemaining)
        {
            // Both counter labels show the same number, e.g. "2".
            SetVisibility(m_textPicksRemaining, true);
            m_textPicksRemaining.Text  = "" + picksRemaining;
            m_textPicksRemaining2.Text  = "" + picksRemaining;
        }
    }
}
