/*
 * Runs a bonus game in which the player first picks one of several lobby items, which then becomes
 * the moving character for a repeating cycle of rounds. Odd rounds spawn tappable stars about once
 * a second. Each tap queues the star's position, and each server response shows the won amount in
 * a bubble at the oldest queued position. When no picks remain and the queue is empty, the round
 * counter advances, and the character's move animation hands over to a single-choice round. That
 * round's finish animation either leads to the next star round or, when the bonus state is
 * "CLOSED", shows the finish screen. The counter runs 1 to 4 and wraps back to 1, many transitions
 * wait on state-machine EnterAction.Done callbacks, and a restored session rebuilds this state in
 * Start from the saved start message.
 */
using System;
using System.IO;
using System.Linq;
using Evtero;
using Plugin.Common;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Slots.Common;
using Slots.Common.Plugin;
using Evtero.Content;
using Evtero.Actions;
using Evtero.Events;
using Evtero.States;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.Scene;
using ValvoRix.Infrastructure.Helpers;
using Slots.Common.Plugin.Model;
using System.Collections.Generic;

namespace Plugin.MiniGame
{
    public class MiniGame15 : SmartMiniGamePluginV2
    {
        #region Private Members

        /// <summary>
        /// Id of the table scene object that holds the win and remaining-pick texts and receives
        /// round state events.
        /// </summary>
        private const string TABLE_ITEM_PATTERN = "bgStates";
        /// <summary>
        /// Event posted to the table when the lobby result arrives.
        /// </summary>
        private const string TABLE_INTRO_HIDE_PATTERN = "arena_table_hide";

        private SceneObject m_table_item;
        private SceneObject m_bg1;
        private SceneObject m_bg2;
        /// <summary>
        /// Found in Create; SetTotalWin and SetLeftObjectCount write to every object in these two
        /// groups, so Create must run before any response is handled.
        /// </summary>
        private IEnumerable<TextSceneObject> m_totalWinObjects;
        private IEnumerable<TextSceneObject> m_selectLeftObjects;
        /// <summary>
        /// Screen positions of tapped stars waiting for their server result; first in, first out,
        /// so each response is shown where the oldest outstanding tap was.
        /// </summary>
        private readonly Queue<Vector2D> bubbles_positions = new Queue<Vector2D>();
        /// <summary>
        /// Game time in seconds of the last star spawn; it starts at zero, so the first spawn only
        /// waits until total time passes one second.
        /// </summary>
        private double m_currentTime;
        /// <summary>
        /// True until the chosen item is handed into round 1 by GoToWayNeptune or a restore lands
        /// past the lobby; while true, responses go to ProcessLobbyResponse and no stars spawn.
        /// </summary>
        private bool m_isInLobby = true;
        /// <summary>
        /// Container id of the chosen item; items with any other id are removed at round changes.
        /// </summary>
        private string m_horseId;
        /// <summary>
        /// Vertical middle of the coordinate system, set in GoToRound; also the threshold that
        /// picks a jump up or a jump down.
        /// </summary>
        private int m_centerScreen;
        /// <summary>
        /// Half of m_centerScreen; stars get a random offset between minus and plus this value
        /// around the middle.
        /// </summary>
        private int m_epsilon;

        /// <summary>
        /// Cap on m_items.Count for star spawning; reset to 10 for every star round and raised by
        /// one per tap, so each tapped star makes room for one more.
        /// </summary>
        private int maxCountDisplayedStar = 10;
        /// <summary>
        /// Picks still left in the current star round; counted down per tap and shown through
        /// SetLeftObjectCount.
        /// </summary>
        private int m_leftObject;
        /// <summary>
        /// Created once and kept across rounds; used only as a factory for result bubbles.
        /// </summary>
        private DynamicRound bubbleRound;
        /// <summary>
        /// Set when round 4 ends without closing, or when a restore reads four multipliers; makes
        /// the next round 1 skip the first background move.
        /// </summary>
        private bool m_isAfterMermaid;
        /// <summary>
        /// Number of saved selections on restore, used to continue the star round's selection
        /// index.
        /// </summary>
        private int m_countSelections;

        /// <summary>
        /// Holds the lobby items first, then spawned stars are appended; cleared when a
        /// single-choice round starts and on Destroy.
        /// </summary>
        private readonly List<RoundItem> m_items = new List<RoundItem>();
        /// <summary>
        /// The chosen lobby item, kept after m_items is cleared; its state machine drives the
        /// character animations.
        /// </summary>
        private RoundItem m_horseItem;

        /// <summary>
        /// These three are filled by ProcessConfig from the config's intro section and used by
        /// BuildMainSceneObject to find the lobby items.
        /// </summary>
        protected string PrizeTextPattern { get; set; }
        protected string ItemPattern { get; set; }
        protected int ItemsCount { get; set; }
        /// <summary>
        /// State names from the config's win and lose entries, used for the chosen and the
        /// not-chosen lobby items.
        /// </summary>
        protected string m_selectState;
        protected string m_nonSelectState;

        #endregion

        #region Constructor

        public MiniGame15(GameService gameService, StartParams startParams)
            : base(1, 15, gameService, startParams)
        { }

        #endregion


        #region Region Override members

        protected override bool NeedCenterStartScreen
        {
            get { return false; }
        }

        protected override bool NeedCenterRound
        {
            get { return false; }
        }

        /// <summary>
        /// Centres the scene for the game and then adjusts it to the slot coordinate system, the
        /// same two calls Create applies to the main scene.
        /// </summary>
        protected override SceneObject CenterScene(SceneObject scene)
        {
            Utils.CenterScene(scene, m_game);
            Utils.FixSlotCoordinateSystemPosition(scene);
            return scene;
        }

        /// <summary>
        /// Once out of the lobby, when the server's selection differs from the local one, makes the
        /// local item touchable again and the server's item untouchable on the current round.
        /// </summary>
        protected override void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            if (!m_isInLobby && userSelection != localSelection && m_currentRound != null)
            {
                m_currentRound.GetItemByIndex(localSelection).IsTouchable = true;
                m_currentRound.GetItemByIndex(userSelection).IsTouchable = false;
            }
        }

        /// <summary>
        /// All scenes load from this folder; BuildMainSceneObject appends "scene.object" to it.
        /// </summary>
        protected override string GetRoundPath()
        {
            return @"bonus/round1/";
        }
        /// <summary>
        /// Config must be read before the main scene is built, because ProcessConfig supplies the
        /// item count and the id patterns the build loop uses.
        /// </summary>
        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);

            ProcessConfig();
            var mainScene = BuildMainSceneObject();
            if (mainScene != null)
            {
                Utils.CenterScene(mainScene, m_game);
                Utils.FixSlotCoordinateSystemPosition(mainScene);

                m_rootScene.AddChild(mainScene);
            }
            // Looked up after the main scene is attached to the root; holds both text groups
            // below.
            m_table_item = Scene.FindById<SceneObject>(TABLE_ITEM_PATTERN);
            m_totalWinObjects = m_table_item.FindAllById<TextSceneObject>("TotalWinText");
            m_selectLeftObjects = m_table_item.FindAllById<TextSceneObject>("ProsesText");
        }


        /// <summary>
        /// On restore, rebuilds round state from the saved start message instead of the normal
        /// start; otherwise defers to the base start.
        /// </summary>
        public override void Start()
        {
            if (m_isMinigameRestored)
            {
                // Index of the chosen lobby item within m_items.
                var selectedIndex = m_bonusStartGameMessage.GetAdditionalValue<int>("ITEM_COLOR");

                m_currRound = m_bonusStartGameMessage.bonusRound;
                SetTotalWin(m_bonusStartGameMessage.amount);
                // The saved fail count serves as the number of picks still left.
                m_leftObject = m_bonusStartGameMessage.failsCount;

                // Each saved icon counts as one selection already made; no icons means zero.
                m_countSelections = m_bonusStartGameMessage.icons == null ? 0 : m_bonusStartGameMessage.icons.Count;
                m_horseId = m_items[selectedIndex].Container.Id.String;
                m_horseItem = m_items[selectedIndex];

                foreach (var item in m_items)
                {
                    item.IsTouchable = false;
                    // In a saved round 0 the other items stay, because ProcessLobbyResponse below
                    // removes them after the select animation.
                    if (item.Container.Id != m_horseId && m_currRound != 0)
                    {
                        item.Container.Visible = false;
                        Scene.RemoveChild(item.Container);
                    }

                }

                // Round 0 means the lobby pick was made but not played; the counter moves to 1,
                // and the saved MULTIPLIERS take the place of the response icons so the lobby flow
                // replays.
                if (m_currRound == 0)
                {
                    m_currRound++;
                    m_bonusStartGameMessage.icons = m_bonusStartGameMessage.GetAdditionalValueList<int>("MULTIPLIERS");
                    m_isMinigameRestored = false;

                    ProcessLobbyResponse(m_bonusStartGameMessage, selectedIndex);
                    return;
                }
                

                m_isInLobby = false;
                SetLeftObjectCount(m_leftObject.ToString());
                // No picks left means the star round was finished, so the restore resumes at the
                // following single-choice round; for example, saved round 1 with zero left resumes
                // at round 2.
                if (m_leftObject == 0)
                {
                    m_currRound++;
                }
                for (var i = 0; i < m_items.Count; i++)
                {
                    if (i == selectedIndex && m_currRound == 1)
                    {
                        m_horseItem.SetState("move");
                    }
                }
                
                var icons = m_bonusStartGameMessage.GetAdditionalValueList<int>("MULTIPLIERS");

                // Four multipliers marks a session that has passed the round 4 choice; a null list
                // leaves the flag unchanged.
                if(icons != null)
                    m_isAfterMermaid = icons.Count == 4;
                
                    
                GoToRound(m_bonusStartGameMessage, selectedIndex);

                m_isMinigameRestored = false;

                // Odd rounds are star rounds and get the round music; for example, round 3 plays
                // "round1_bg_music" and round 4 plays "bg_music".
                if (m_currRound % 2 != 0)
                {
                    m_soundManager.Play("round1_bg_music");
                }
                else
                    m_soundManager.Play("bg_music");
                return;
            }
            base.Start();
        }

        /// <summary>
        /// One-shot handler for the single-choice round's finish animation; it unsubscribes itself
        /// first, so it runs once per subscription made in ProcessResponse.
        /// </summary>
        void FinishAnimationCompleted(object sender, EventArgs e)
        {
            m_currentRound.FinishAnimationCompleted -= FinishAnimationCompleted;
            var currentRound = m_currentRound as RoundWithOneChoice;
            if (m_response.bonusState != "CLOSED")
            {
                // Round 4 wraps: the counter is set to 0 and incremented below to 1, and
                // m_isAfterMermaid makes GoToRound skip the first background move; round 2 simply
                // becomes 3.
                if (m_currRound == 4)
                {
                    m_currRound = 0;
                    m_isAfterMermaid = true;

                    // After the "after_mermaid" animation finishes, the character returns to its
                    // move state.
                    m_horseItem.Container.StateMachine.FindStateById<Evtero.States.State>("after_mermaid").EnterAction.Done +=
                        () =>
                        {
                            m_horseItem.SetState("move");
                        };
                    m_horseItem.SetState("after_mermaid");
                }
                m_currRound++;
                // The chosen value becomes the number of star picks; when it is 0, the first
                // positive response icon is used, so icons {0, 3, 5} give 3.
                m_leftObject = currentRound.SelecedValue;
                if (m_leftObject == 0)
                {
                    m_leftObject = m_response.icons.First(f => f > 0);
                }
                SetLeftObjectCount(m_leftObject.ToString());
                GoToRound(m_response, currentRound.SelecedIndex);
            }
            else
            {
                // A "CLOSED" state ends the bonus with the response totals.
                Finish(new FinishResult(m_response.totalWin, m_response.totalbet, true, true));
            }
        }

        /// <summary>
        /// Controls are disabled first. With a result, the win is reported now and the finish
        /// screen shown after delay milliseconds (2000 by default); a null result asks to close
        /// instead.
        /// </summary>
        protected override void Finish(FinishResult result, double delay = 2000)
        {
            EnableControls(false);
            if (result != null)
            {
                OnGameFinished(result.totalWin);
                BuildDelayedAction(new DelayedAction(() => ShowFinishScreen(result)), delay);
            }
            else
            {
                FireCloseRequest(new CloseRequestEventArgs(false));
            }
        }

        /// <summary>
        /// Lobby pick handler: sends the item's position in m_items as the selection, then
        /// unsubscribes and locks every lobby item so only one pick is sent.
        /// </summary>
        protected void ButtonOnUp(object sender, TouchEventArgs e)
        {
            var currentItem = sender as RoundItem;
            OnItemSelected(m_items.IndexOf(currentItem));
            foreach (var item in m_items)
            {
                item.ItemSelected -= ButtonOnUp;
                item.IsTouchable = false;

            }
        }
        /// <summary>
        /// Same finish folder for every round and outcome.
        /// </summary>
        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            return @"bonus/win/";
        }

        /// <summary>
        /// Routes the response by phase: lobby, star round (1 or 3) or single-choice round (2 or
        /// 4). The win text is updated from levelAmount in every case except after disposal.
        /// </summary>
        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            if (IsDisposed)
            {
                return;
            }
            if (m_isInLobby)
            {
                ProcessLobbyResponse(response, localSelection);
            }
            else if (m_currRound == 1 || m_currRound == 3)
            {
                // Each response is paired with the oldest queued star position; the bubble shows
                // the amount, and BubbleAppered removes it once its state is entered.
                if (bubbles_positions.Count > 0)
                {
                    if (bubbleRound != null)
                    {
                        var bubble = bubbleRound.CreateItem("bubble_item");
                        bubble.Container.Model.Position = bubbles_positions.Dequeue();
                        bubble.NumberText = response.amount;
                        bubble.OnStateEntered += BubbleAppered;
                        bubble.SetState("show_result");
                        Scene.AddChild(bubble.Container);
                    }
                }
                // Last pick answered and no positions waiting: the star round is disposed and the
                // counter advances to the single-choice round, whose GoToRound waits for the move
                // animation started from BubbleAppered.
                if (bubbles_positions.Count == 0 && m_leftObject == 0)
                {
                    m_currRound++;
                    m_currentRound.Dispose();
                    GoToRound(response, localSelection);
                    m_isMinigameRestored = false;
                }
            }
            else if (m_currRound == 2 || m_currRound == 4)
            {
                // Subscribed before the animation starts so the finish callback is not missed.
                m_currentRound.FinishAnimationCompleted += FinishAnimationCompleted;
                m_currentRound.StartSelectedAnimation(localSelection, response, false);
            }
            SetTotalWin(response.levelAmount);
        }

        /// <summary>
        /// Detaches itself and removes the bubble from the scene. When it was the last bubble of a
        /// finished star round, the counter has already advanced, so round 2 moves the character
        /// right and round 4 moves it left, which fires MoveRight or MoveLeft.
        /// </summary>
        private void BubbleAppered(object sender, EventArgs eventArgs)
        {
            var bubble = sender as RoundItem;
            if (bubble != null)
            {
                bubble.OnStateEntered -= BubbleAppered;
            }
            if (IsDisposed)
            {
                return;
            }
            if (Scene != null)
            {
                Scene.RemoveChild(bubble.Container);
            }
            if (m_leftObject == 0 && bubbles_positions.Count == 0 && m_horseItem != null)
            {
                if (m_currRound == 2)
                {
                    m_horseItem.SetState("move_right");
                }
                else if (m_currRound == 4)
                {
                    m_horseItem.SetState("move_left");
                }
                
            }
        }

        /// <summary>
        /// Writes each item's value from response.icons by index, so icons needs at least as many
        /// entries as m_items; the chosen item plays the select state and the others the non-select
        /// state.
        /// </summary>
        private void ProcessLobbyResponse(BonusLevelResponse response, int localSelection)
        {
            for (var i = 0; i < m_items.Count; i++)
            {
                m_table_item.StateMachine.PostEvent(new ParamEvent<FastString>(TABLE_INTRO_HIDE_PATTERN));
                var stateMachine = m_items[i].Container.StateMachine;
                m_items[i].NumberText = response.icons[i];
                if (i == localSelection)
                {
                    // Everything after the pick waits for the select animation: the other items
                    // leave the scene, the chosen one becomes the character, and the round starts
                    // with its icon value as the number of picks.
                    stateMachine.FindStateById<State>(m_selectState).EnterAction.Done += () =>
                        {
                            foreach (var item in m_items)
                            {
                                if (m_items[localSelection] != item)
                                {
                                    item.Container.IsTouchable = false;
                                    item.Container.Visible = false;
                                    Scene.RemoveChild(item.Container);
                                }
                            }

                            m_horseId = m_items[localSelection].Container.Id.String;
                            m_horseItem = m_items[localSelection];
                            m_horseItem.SetState("move");

                            GoToRound(response, localSelection);
                            m_leftObject = response.icons[localSelection];
                            SetLeftObjectCount(m_leftObject.ToString());
                        };

                    m_items[i].SetState(m_selectState);
                    m_soundManager.Play("item");
                }
                else
                {
                    m_items[i].SetState(m_nonSelectState);
                }
            }

        }

        /// <summary>
        /// Detaches the selection handler from the round that was current, then sets up the round
        /// given by m_currRound; several steps only take effect when a state's EnterAction.Done
        /// fires.
        /// </summary>
        protected override void GoToRound(BonusLevelResponse response, int localSelection)
        {
            base.GoToRound(response, localSelection);
            if (m_currentRound != null)
                m_currentRound.RoundItemSelected -= RoundItemSelected;
            if (m_currRound == 1 || m_currRound == 3)
            {
                maxCountDisplayedStar = 10;
                XmlNode cfgRound = null;
                if (m_configFile != null)
                {
                    cfgRound = m_configFile.Root.Element("round" + m_currRound);
                }
                // The bubble factory is built once and reused in later star rounds.
                if (bubbleRound == null)
                {
                    bubbleRound = new DynamicRound(m_game, @"bonus/round1/bubble.object", cfgRound)
                    {
                        ShareResult = _socialService.IsSharingEnabled(),
                        IsSharingActive = _socialService.IsSharingActive
                    };
                
                    bubbleRound.Create(m_roundContentManager, response, m_soundManager, m_startParams);
                }
                var round = new DynamicRound(m_game, @"bonus/round1/star.object", cfgRound)
                {
                    ShareResult = _socialService.IsSharingEnabled(),
                    IsSharingActive = _socialService.IsSharingActive
                };
                
                // For example, a height of 1080 gives a centre of 540 and an epsilon of 270, so
                // stars land near Y 270 to 810.
                m_centerScreen = (int)( Utils.CoordinateSystem.Height * 0.5 );
                m_epsilon = (int)(m_centerScreen * 0.5);

                round.Create(m_roundContentManager, response, m_soundManager, m_startParams);

                // On restore, the star round continues its selection index from the saved icon
                // count.
                if (m_isMinigameRestored)
                {
                    round.CountSelection = m_countSelections;
                }

                // The backgrounds, the table state and the current round are set only when the
                // star round has a global state.
                if (!String.IsNullOrEmpty(round.GlobalState))
                {
                    m_bg1 = Scene.FindById<SceneObject>("bg_2");
                    m_bg2 = Scene.FindById<SceneObject>("bg_3");
                    var state = round.GlobalState;
                    if (m_currRound == 1)
                    {
                        // First visit: both backgrounds play "move_1". The round only becomes
                        // current, and stars start spawning, when bg_2 finishes it, while bg_3
                        // then chains to "move_2".
                        if (!m_isAfterMermaid)
                        {
                            m_bg1.StateMachine.PostEvent(new ParamEvent<FastString>("move_1"));
                            m_bg2.StateMachine.PostEvent(new ParamEvent<FastString>("move_1"));
                            m_bg1.StateMachine.FindStateById<State>("move_1").EnterAction.Done +=
                                () => GoToWayNeptune(round);
                            m_bg2.StateMachine.FindStateById<State>("move_1").EnterAction.Done +=
                                () => m_bg2.StateMachine.PostEvent(new ParamEvent<FastString>("move_2"));
                        }
                        else
                        {
                            // After round 4, the first background move is skipped and the table
                            // gets "mermaid_hide" in place of the round's global state.
                            m_isAfterMermaid = false;
                            state = "mermaid_hide";
                            GoToWayNeptune(round);
                            m_bg2.StateMachine.PostEvent(new ParamEvent<FastString>("move_2"));
                        }
                        
                    } else if (m_currRound == 3)
                    {
                        // Round 3 becomes current at once, so stars spawn without waiting for a
                        // background move.
                        m_currentRound = round;
                        m_soundManager.Play("round1_bg_music");
                        m_bg1.StateMachine.PostEvent(new ParamEvent<FastString>("move_3"));
                        m_bg2.StateMachine.PostEvent(new ParamEvent<FastString>("move_3"));
                        // With picks left, the character plays "after_neptune" and then
                        // "move_back", the state that round 3 jumps return to.
                        if (m_leftObject > 0)
                        {
                            m_horseItem.SetState("after_neptune");
                            m_horseItem.Container.StateMachine.FindStateById<State>("after_neptune").EnterAction.Done +=
                                () =>
                                    m_horseItem.SetState("move_back");
                            m_horseItem.SetState("after_neptune");
                        }
                    }
                    m_table_item.StateMachine.PostEvent(new ParamEvent<FastString>(state));
                    return;
                }
            }
            else if(m_currRound == 2)
            {
                // On restore there is no move animation to wait for, so the single-choice round
                // opens at once with its named table state, and the character is set to
                // "empty_state".
                if (m_isMinigameRestored)
                {
                    GoToItemWithOneChoiseRound("neptune_round");
                    m_horseItem.SetState("empty_state");
                    return;
                }
                m_soundManager.Stop("round1_bg_music");
                m_soundManager.Play("bg_music");
                // Normally the single-choice round opens only when the "move_right" state, set in
                // BubbleAppered, finishes; MoveRight then unsubscribes.
                m_horseItem.Container.StateMachine.FindStateById<State>("move_right").EnterAction.Done +=
                    MoveRight;
                
            }
            else if(m_currRound == 4)
            {
                if (m_isMinigameRestored)
                {
                    GoToItemWithOneChoiseRound("mermaid_round");
                    m_horseItem.SetState("empty_state");
                    return;
                }
                m_soundManager.Stop("round1_bg_music");
                m_soundManager.Play("bg_music");
                m_horseItem.Container.StateMachine.FindStateById<State>("move_left").EnterAction.Done +=
                    MoveLeft;
            }   
        }

        /// <summary>
        /// Makes the star round current and selectable, switches to the round music, moves bg_2 on
        /// and leaves the lobby, which lets OnBeforeUpdateFrame start spawning stars.
        /// </summary>
        private void GoToWayNeptune(DynamicRound round)
        {
            m_soundManager.Stop("bg_music");
            m_currentRound = round;
            m_currentRound.RoundItemSelected += RoundItemSelected;
            m_soundManager.Play("round1_bg_music");
            m_bg1.StateMachine.PostEvent(new ParamEvent<FastString>("move_2"));
            m_isInLobby = false;
        }

        /// <summary>
        /// One-shot handler for "move_left": removes every non-character item (lobby items and
        /// stars) from the table, stops their tap handling, then opens the single-choice round.
        /// </summary>
        private void MoveLeft()
        {
            m_horseItem.Container.StateMachine.FindStateById<State>("move_left").EnterAction.Done -= MoveLeft;
            foreach (var item in m_items)
            {
                if (item.Container.Id != m_horseId)
                {
                    m_table_item.RemoveChild(item.Container);
                    item.ItemSelected -= ButtonOnTouchUp;
                }
            }
            GoToItemWithOneChoiseRound();
        }

        /// <summary>
        /// Same steps as MoveLeft, for the "move_right" state reached after round 1.
        /// </summary>
        private void MoveRight()
        {
            m_horseItem.Container.StateMachine.FindStateById<State>("move_right").EnterAction.Done -= MoveRight;
            foreach (var item in m_items)
            {
                if (item.Container.Id != m_horseId)
                {
                    m_table_item.RemoveChild(item.Container);
                    item.ItemSelected -= ButtonOnTouchUp;
                }
            }
            GoToItemWithOneChoiseRound();
        }


        /// <summary>
        /// Builds the single-choice round on the existing scene, using the config node for the
        /// current round; m_items is emptied here, so the next star round's spawn cap counts only
        /// stars.
        /// </summary>
        void GoToItemWithOneChoiseRound(string state = null)
        {
            XmlNode cfgRound = null;
            if (m_configFile != null)
            {
                cfgRound = m_configFile.Root.Element("round" + m_currRound);
            }

            m_items.Clear();

            var round = new RoundWithOneChoice(m_game, @"bonus/round1/scene.object", cfgRound)
            {
                Container = Scene,
                IsSceneInitialized = true,
                ShareResult = _socialService.IsSharingEnabled(),
                IsSharingActive = _socialService.IsSharingActive
            };

            m_currentRound = round;
            // Without an explicit state (the non-restore path), the table gets the round's own
            // global state.
            if (String.IsNullOrEmpty(state))
            {
                state = m_currentRound.GlobalState;
            }
            
            // The table state is posted before the round is created.
            m_table_item.StateMachine.PostEvent(new ParamEvent<FastString>(state));
            m_currentRound.Create(m_roundContentManager, m_response, m_soundManager, m_startParams);
            
            m_currentRound.RoundItemSelected += RoundItemSelected;
        }

        /// <summary>
        /// Spawns stars only while a star round is current and the lobby is over.
        /// </summary>
        protected override void OnBeforeUpdateFrame(float gameTime)
        {
            if (IsDisposed)
            {
                return;
            }
            base.OnBeforeUpdateFrame(gameTime);
            if (!m_isInLobby && m_currentRound as DynamicRound != null)
            {
                // At most one star per second, and only while the list is below the cap. In round
                // 3 the list starts empty, ten stars appear, and each tap raises the cap so one
                // more can appear; in round 1 the list still holds the lobby items, which count
                // toward the cap.
                if (m_game.TotalTime.TotalSeconds - m_currentTime > 1 && m_items.Count < maxCountDisplayedStar)
                {
                    m_currentTime = m_game.TotalTime.TotalSeconds;

                    var item = (m_currentRound as DynamicRound).CreateItem("star");
                    item.ItemSelected += ButtonOnTouchUp;

                    // Keeps the template's X and gives a random Y within epsilon of the centre.
                    var j = m_centerScreen + StaticRandom.Instance.Next(-m_epsilon, m_epsilon);
                    item.Container.Model.Position = new Vector2D(item.Container.Model.Position.X, j);

                    m_items.Add(item);

                    // Stars spawned after the last pick appear but cannot be tapped.
                    if(m_leftObject == 0)
                        item.IsTouchable = false;

                    m_table_item.AddChild(item.Container);
                }
            }
        }

        /// <summary>
        /// Writes the amount with comma separators to every total-win text and scales each one by
        /// GetScale for that amount.
        /// </summary>
        private void SetTotalWin(double totalWin)
        {
            foreach (var totalWinObject in m_totalWinObjects)
            {
                totalWinObject.Text = StringFormater.StringSeparatedByCommaFromNumber(totalWin);
                totalWinObject.Model.Scale = GetScale(totalWin);
            }
        }

        /// <summary>
        /// Shows the remaining pick count in every text of the group.
        /// </summary>
        private void SetLeftObjectCount(string leftCount)
        {
            foreach (var totalWinObject in m_selectLeftObjects)
            {
                totalWinObject.Text = leftCount;
            }
        }

        /// <summary>
        /// Star tap: uses up one pick, hides and detaches the star, and queues its position for the
        /// bubble shown when the response arrives.
        /// </summary>
        private void ButtonOnTouchUp(object sender, TouchEventArgs e)
        {
            m_leftObject--;
            var states = new List<string>();

            var item = sender as RoundItem;
            item.Container.Visible = false;
            item.IsTouchable = false;
            item.ItemSelected -= ButtonOnTouchUp;
            bubbles_positions.Enqueue(item.ButtonWorldPosion);
            // The last pick locks all stars and skips the jump; otherwise the character jumps
            // toward the star and returns to its round's base state.
            if (m_leftObject == 0)
            {
                foreach (var item1 in m_items)
                {
                    item1.IsTouchable = false;
                }
            }
            else
            {
                // A star whose Y is below the centre value gives a jump up; for example, a centre
                // of 540 and a Y of 400 in round 1 give "jump_up_right" then "move". Round 3 uses
                // the left variants and "move_back".
                if (m_centerScreen > item.ButtonWorldPosion.Y)
                {
                    states.Add(m_currRound == 3 ? "jump_up_left" : "jump_up_right");
                }
                else
                {
                    states.Add(m_currRound == 3 ? "jump_down_left" : "jump_down_right");
                }

                states.Add(m_currRound == 3 ? "move_back" : "move");

                m_horseItem.SequenceState(states.ToArray());
            }
            
            m_soundManager.Play("item_win");
            // The hidden star stays in m_items, so the cap rises to keep the same number of stars
            // on screen.
            maxCountDisplayedStar++;
            SetLeftObjectCount(m_leftObject.ToString());

            var round = m_currentRound as DynamicRound;
            // The selection is sent with the round's running index, then the index is increased
            // for the next tap.
            OnItemSelected(round.CountSelection);
            round.CountSelection++;
        }

        #region Private Region

        /// <summary>
        /// Loads the round scene into a new managed content manager, builds it under "root", and
        /// wraps ItemsCount objects into lobby items, each subscribed to ButtonOnUp.
        /// </summary>
        SceneObject BuildMainSceneObject()
        {
            m_roundContentManager = CreateManagedContentManager(m_game.Platform, m_roundContentManager, this.GetPackageName());
            var builder = new SceneBuilder(m_game, m_roundContentManager);

            var scene = m_roundContentManager.Load<SceneResource>(GetRoundPath() + "scene.object");

            var mainSceneObject = builder.BuildSceneObject<SceneObject>(
                "root",
                scene);

            m_textTotalWin = mainSceneObject.FindById<TextSceneObject>("totalwin.text");

            for (var i = 0; i < ItemsCount; i++)
            {
                // Ids come from the config patterns with a zero-based index; for example, a
                // pattern "item{0}" with ItemsCount 3 would give item0, item1 and item2.
                var pattern = string.Format(ItemPattern,
                    FirstItemIndex + i);
                var label = string.Format(PrizeTextPattern,
                    (FirstItemIndex + i));


                var item = new RoundItem(
                     mainSceneObject.FindById<SceneObject>(pattern),
                     label);

                item.ItemSelected += ButtonOnUp;

                m_items.Add(item);
            }

            return mainSceneObject;
        }

        int FirstItemIndex
        {
            get { return 0; }
        }

        /// <summary>
        /// Reads the config's intro section: "item" entries set the count and patterns by their
        /// name attribute, and unknown names are ignored; "win" and "lose" entries take the state
        /// of their first child. Without an intro section nothing is set.
        /// </summary>
        void ProcessConfig()
        {
            var intro = m_configFile.Root.Element("intro");
            if (intro != null)
            {
                foreach (var itemNode in intro.Elements())
                {
                    if (itemNode.Name == "item")
                    {
                        var value = itemNode.Attribute("value");

                        switch (itemNode.Attribute("name"))
                        {
                            case "ItemsCount":
                                // The value must parse as an integer, otherwise int.Parse throws.
                                ItemsCount = int.Parse(value);
                                break;
                            case "ItemPattern":
                                ItemPattern = value;
                                break;
                            case "PrizeTextPattern":
                                PrizeTextPattern = value;
                                break;
                        }
                    } else if(itemNode.Name == "win")
                    {
                        m_selectState = itemNode.Elements().First().Attribute("state");
                    }
                    else if (itemNode.Name == "lose")
                    {
                        m_nonSelectState = itemNode.Elements().First().Attribute("state");
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// After the base teardown, disposes whatever items the list still holds and empties it.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            foreach(var item in m_items)
            {
                item.Dispose();
            }
            m_items.Clear();
        }
        #endregion
    }
}
