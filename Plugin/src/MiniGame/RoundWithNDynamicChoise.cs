/*
 * Runs a pick round in which a fixed set of items is brought in one at a time, every two seconds
 * of game time, each touchable only while its button is fully on screen. A tap pauses the item's
 * animation, queues the item and raises the round's selection. When a result arrives,
 * StartSelectedAnimation takes the oldest queued item and shows the amount in a result object
 * attached to it. FakePicksAvailable counts taps and stops touching; m_picksAvailable counts shown
 * results and ends the round at the last shown result's win state. Restored games replay earlier
 * values on the first items displayed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.States;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Slots.Common;
using Slots.Common.Plugin.Model;
using StringFormater = Plugin.Common.StringFormater;

namespace Plugin.MiniGame {
    public class RoundWithNDynamicChoise : RoundWithNCoice {
        /// <summary>
        /// Game time in seconds of the last item display. It is 0 at first, so the first item
        /// appears once total time passes 2 seconds.
        /// </summary>
        private double m_currentTime;
        /// <summary>
        /// Index of the next item to display, cycling from 0 to m_itemsCount - 1.
        /// </summary>
        private int m_indexNeedToDisplayItem;

        /// <summary>
        /// Number of taps so far, or the count of restored values. It is passed as the selection
        /// index and advanced after each tap.
        /// </summary>
        public int SelectedIndex { get; private set; }
        /// <summary>
        /// Result objects built one per item; entry i belongs to m_items[i].
        /// </summary>
        private readonly List<RoundItem> m_resultItems = new List<RoundItem>();
        private readonly int m_itemsCount;
        /// <summary>
        /// Win amount shown in m_winText, set from the response or rebuilt while restoring.
        /// </summary>
        private double m_amount;
        /// <summary>
        /// Tapped items awaiting their result, in tap order.
        /// </summary>
        private readonly Queue<RoundItem> m_queue = new Queue<RoundItem>();
        /// <summary>
        /// Restored values still to be replayed, consumed from the front.
        /// </summary>
        private readonly List<int> m_valuesNeedToShow = new List<int>();
        private bool m_isRoundFinished;
        /// <summary>
        /// Index of the item whose result was shown last; only that result can end the round.
        /// </summary>
        private int m_lastShowItemIndex = -1;
        private readonly String PLACEHOLDER_RESULT;

        private readonly String AdditionalStateName;

        private readonly String SCENE_RESOURCES_BUTTON;
        private readonly String SCENE_RESOURCES_RESULT;

        /// <summary>
        /// True while restored values are being replayed. During this time the display step leaves
        /// items untouchable, until ShowResult clears the flag.
        /// </summary>
        private bool m_isNeedShowPrevSelectedItems;

        public RoundWithNDynamicChoise(SlotsGame game, string path, string dynamicItemResources,
                string alternativeDynamicItemresource, XmlNode config, int n, int itemsCount,
                int roundId = 1) : base(game, path, config, n, roundId) {
            m_itemsCount = itemsCount;
            SCENE_RESOURCES_BUTTON = dynamicItemResources;
            SCENE_RESOURCES_RESULT = alternativeDynamicItemresource;

            // Reads the placeholder object id for results and the extra item state name from the
            // config's item elements. Without config both stay null.
            if (config != null)
                foreach (var element in config.Elements()) {
                    if (element.Name == "item") {
                        switch (element.Attribute("name")) {
                            case "placeholderResult":
                                PLACEHOLDER_RESULT = element.Attribute("value"); break;
                            case "additionalStateName":
                                AdditionalStateName = element.Attribute("value"); break;
                        }
                    }
                }
                
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage) {
            foreach (var value in mBonusStartGameMessage.values) {
                m_valuesNeedToShow.Add(value);
            }
            // New taps continue numbering after the restored values, e.g. 2 restored values make
            // the next tap index 2.
            SelectedIndex = mBonusStartGameMessage.values.Count;
        }

        protected override void ShowIntroScene(StartParams startParams, BonusLevelResponse response) {}

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false) {
            m_amount = response.amount;
            // The selection argument is not used; results are matched to taps in order, so each
            // call needs an item enqueued by an earlier tap.
            var currentItem = m_queue.Dequeue();
            ShowResult(response.levelAmount, currentItem);
        }

        private void ShowResult(double levelAmount, RoundItem ri) {
            if (IsDestroyed) {
                return;
            }
            // The tapped item is locked, and its index picks the matching result object, which is
            // then parented into the item's placeholder.
            var itemIndex = m_items.IndexOf(ri);
            ri.IsTouchable = false;
            m_lastShowItemIndex = itemIndex;
            var resultItem = m_resultItems[itemIndex];
            resultItem.NumberText = levelAmount;
            ri.Container.FindById<SceneObject>(PLACEHOLDER_RESULT).AddChild(resultItem.Container);

            // Each shown result uses one real pick and updates the counter.
            DecrementPicks();
            // A win state is drawn at random from the configured list, and its sound is played
            // with it.
            var nextStateIndex = StaticRandom.Instance.Next(0, m_configReader.WinStates.Count);
            var idNextState = m_configReader.WinStates[nextStateIndex].StateKey; //ключ состояния победного
            // DisplayCurrentItem wrapped the active enter action as a PausedAction; unpausing it
            // resumes the item's animation as its additional state is set.
            var item = m_items[itemIndex];
            ((PausedAction)
                item.Container.StateMachine.ActiveStates.First().EnterAction).IsPaused = false;
            item.SetState(AdditionalStateName);
            // The handler fires once per result, when the result enters its win state.
            resultItem.OnStateEntered += ResultItemStateEntered;
            resultItem.SetState(idNextState);
            SoundManager.Play(m_configReader.WinStates[nextStateIndex].Sound);

            // When the last restored value has been replayed and taps remain, items still in the
            // up state become touchable again and replay mode ends.
            if (m_isNeedShowPrevSelectedItems && FakePicksAvailable > 0 && m_valuesNeedToShow.Count == 0) {
                foreach (var i in m_items) {
                    if (i.CurrentState == "up") {
                        i.IsTouchable = true;
                    }
                }
                m_isNeedShowPrevSelectedItems = false;
            }
        }

        private void ResultItemStateEntered(object sender, EventArgs eventArgs) {
            if (IsDestroyed) {
                return;
            }
            m_winText.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(m_amount);
            m_winText.FixTextScale();
            var currentItem = sender as RoundItem;
            currentItem.OnStateEntered -= ResultItemStateEntered;
            var itemIndex = m_resultItems.IndexOf(currentItem);
            // The round finishes once no real picks are left. The finish is raised only for the
            // result of the last shown item, so other results entering their state later do not
            // raise it.
            if (m_picksAvailable == 0) {
                m_isRoundFinished = true;
                if (m_lastShowItemIndex == itemIndex) {
                    OnFinishAnimationCompleted();
                }
            }
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response,
                ISoundManager soundManager, StartParams startParams) {
            base.Create(contentManager, response, soundManager, startParams);
            var builder = new SceneBuilder(Game, m_contentManager);
            var buttonResource = m_contentManager.Load<SceneResource>(SCENE_RESOURCES_BUTTON);
            var resultResource = m_contentManager.Load<SceneResource>(SCENE_RESOURCES_RESULT);
            // Each pass builds a tappable item, added to m_items and to the scene at the top draw
            // order. It also builds a result object, kept at the origin until ShowResult attaches
            // it.
            for (int i = 0; i < m_itemsCount; i++) {
                var roundItem = CreateRoundItem(buttonResource, builder, m_configReader.ItemPattern);
                roundItem.Container.DrawOrder = int.MaxValue;
                m_scene.AddChild(roundItem.Container);

                var roundItem2 = new RoundItem(builder.BuildSceneObject<SceneObject>("root", resultResource),
                    m_configReader.PrizeTextPattern);
                roundItem2.Container.Model.Position = Vector2D.Zero;
                m_resultItems.Add(roundItem2);
            }
            if (startParams.IsRestored) {
                // Restored: taps left are the response's failsCount, and real picks add the values
                // already shown, e.g. failsCount 2 with 3 values gives 5 real picks and 2 taps.
                m_picksAvailable = response.failsCount;
                FakePicksAvailable = m_picksAvailable;
                if (response.values != null && response.values.Count>0) {
                    m_picksAvailable += response.values.Count;
                    m_isNeedShowPrevSelectedItems = true;
                    
                    // The amount is rolled back by the restored values, e.g. 300 with values 100
                    // and 50 becomes 150. It climbs back to 300 as DisplayCurrentItem replays
                    // them.
                    m_amount = response.amount;
                    foreach (var a in response.values) {
                        m_amount -= a;
                    }
                    m_winText.Text = StringFormater.StringSeparatedByCommaFromNumber(m_amount);
                    m_winText.FixTextScale();
                }
            } else {
                // Fresh round: the pick count is the icon value at the user's earlier selection
                // and seeds both counters.
                m_picksAvailable = response.icons[response.userSelection];
                FakePicksAvailable = m_picksAvailable;
            }
            
            SetPicksCounter(m_picksAvailable);
            // Items are brought in from the per-frame pulse until the round ends or is disposed.
            m_scene.FramePulse.FramePulsate += GameOnBeforeUpdateFrame;
        }

        private void GameOnBeforeUpdateFrame(float gameTime) {
            if (IsDestroyed || m_isRoundFinished) {
                return;
            }
            // Fires when more than 2 seconds of game time have passed since the last display,
            // wrapping to the first item after the last.
            if ((Game.TotalTime.TotalSeconds - m_currentTime) > 2) {
                m_currentTime = Game.TotalTime.TotalSeconds;
                if (m_indexNeedToDisplayItem > m_itemsCount - 1) {
                    m_indexNeedToDisplayItem = 0;
                }
                var item = m_items[m_indexNeedToDisplayItem];
                DisplayCurrentItem(item);
                m_indexNeedToDisplayItem++;
            }
        }

        private void DisplayCurrentItem(RoundItem currentItem) {
            // The first default state's key is a format pattern filled with the item's index,
            // giving each item its own state.
            var stateKey = string.Format(m_configReader.DefaultStates.First().StateKey,
                m_items.IndexOf(currentItem));
            var state = currentItem.Container.StateMachine.FindStateById<State>(new FastString(stateKey));
            // Wrapping the enter action lets a tap pause it and makes touchability follow the
            // button's position.
            state.EnterAction = new PausedAction(state.EnterAction, currentItem, Game);
            // Runs at once: empties the placeholder of any earlier result, sets the item to up,
            // and restarts the indexed state by posting default and then that state.
            var wrapper = new RoundItemActionWrapper(() => {
                    if (IsDestroyed) {
                        return;
                    }
                    // While restored values are replayed, the item is left untouchable.
                    if (!m_isNeedShowPrevSelectedItems) {
                        currentItem.IsTouchable = true;
                    }
                    currentItem.Container.FindById<SceneObject>(PLACEHOLDER_RESULT).RemoveAllChildren();
                    currentItem.SetState("up");
                    currentItem.Container.StateMachine.PostEvent(new ParamEvent<FastString>(new FastString("default")));
                    currentItem.Container.StateMachine.PostEvent(new ParamEvent<FastString>(state.Id));
                }, state.EnterAction);
            // The wrapper's Done handler only removes itself.
            wrapper.Done += WrapperOnDone;
            wrapper.Run();
            // During restore, each displayed item takes the next stored value, adds it back to the
            // amount and shows it as that item's result.
            if (m_valuesNeedToShow.Count > 0) {
                var value = m_valuesNeedToShow[0];
                m_valuesNeedToShow.Remove(value);
                m_amount += value;
                ShowResult(value, currentItem);
            }
        }

        private void WrapperOnDone(object sender, EventArgs eventArgs) {
            var wrapper = sender as RoundItemActionWrapper;
            wrapper.Done -= WrapperOnDone;
        }

        private RoundItem CreateRoundItem(SceneResource sceneResource, SceneBuilder builder, string name) {
            var buttonSceneObject = builder.BuildSceneObject<SceneObject>("root", sceneResource);
            buttonSceneObject.Initialize();
            var itemToChoice = new RoundItem(buttonSceneObject, m_configReader.PrizeTextPattern, name);
            // Items enter m_items in creation order, so the list index is the index used for state
            // keys and result objects.
            m_items.Add(itemToChoice);
            itemToChoice.ItemSelected += DynamicItemSelected;
            return itemToChoice;
        }

        public override void Dispose() {
            // Handlers are detached before base disposal so no frame or tap reaches a disposed
            // round.
            m_scene.FramePulse.FramePulsate -= GameOnBeforeUpdateFrame;
            foreach (var item in m_items) {
                item.ItemSelected -= DynamicItemSelected;
            }
            base.Dispose();
        }

        private void DynamicItemSelected(object sender, TouchEventArgs e) {
            var currentItem = sender as RoundItem;
            // A tap locks the item and pauses its active PausedAction, freezing its animation
            // where it is.
            currentItem.IsTouchable = false;
            ((PausedAction)currentItem.Container.StateMachine.ActiveStates.First().EnterAction).IsPaused = true;
            // The last tap stops touching and sends every other item to the additional state
            // before any result arrives.
            if (--FakePicksAvailable == 0) {
                m_isRoundFinished = true;
                SetRoundTouchable(false);
                foreach (var item in m_items) {
                    if (!currentItem.Equals(item)) {
                        item.SetState(AdditionalStateName);
                    }
                }
            }
            // The selection is raised with the current index. The item is then queued for
            // StartSelectedAnimation and the index advanced.
            FireRoundItemSelected(SelectedIndex);
            m_queue.Enqueue(currentItem);
            SelectedIndex++;
        }

        /// <summary>
        /// Runs the wrapped enter action in parallel but skips updates while paused. While running,
        /// it keeps the item touchable only when its first button lies fully within the screen
        /// width.
        /// </summary>
        private class PausedAction : ParallelAction {
            public bool IsPaused;
            private readonly RoundItem m_currentItem;
            private readonly SlotsGame m_game;

            public PausedAction(AbstractIntervalAction enterAction, RoundItem currentItem,
                    SlotsGame game) : base(enterAction) {
                m_currentItem = currentItem;
                m_game = game;
            }

            protected override void Update(float elapsedtime, float lastupdatetime) {
                if (IsPaused) {
                    return;
                }
                var buttonX = m_currentItem.FirstButtonContainer.Model.WorldPosition.X;
                // E.g. a screen width of 1280, button x 1200 and touch width 150 give 1350, past
                // the edge, so the item is made untouchable. A fully visible item in the up state
                // becomes touchable again.
                if  (buttonX < 0 ||
                     (buttonX + m_currentItem.FirstButtonContainer.TouchableArea.Width) > Utils.CoordinateSystem.Width)  {
                    m_currentItem.IsTouchable = false;
                } else if (m_currentItem.CurrentState == "up" && !m_currentItem.IsTouchable) {
                    m_currentItem.IsTouchable = true;
                }
                base.Update(elapsedtime, lastupdatetime);
            }
        }

        /// <summary>
        /// Only shown results decrement the real pick count; taps decrement FakePicksAvailable
        /// instead.
        /// </summary>
        private void DecrementPicks() {
            m_picksAvailable--;
            SetPicksCounter(m_picksAvailable);
        }

        /// <summary>
        /// Runs an action and raises Done when a given final action finishes, or right after the
        /// action when there is none.
        /// </summary>
        private class RoundItemActionWrapper {
            private readonly Action m_action;
            private readonly AbstractAction m_finalAction;
            public event EventHandler Done;

            public RoundItemActionWrapper(Action action, AbstractAction finalAction) {
                m_action = action;
                if (finalAction != null) {
                    m_finalAction = finalAction;
                }
            }

            private void FinalActionOnDone() {
                if (m_finalAction != null) {
                    m_finalAction.Done -= FinalActionOnDone;
                }
                if (Done != null) {
                    Done(this, EventArgs.Empty);
                }
            }

            public void Run() {
                // Subscribing before running the action means a Done raised during the action is
                // not missed.
                if (m_finalAction != null) {
                    m_finalAction.Done += FinalActionOnDone;
                }
                m_action();
                if (m_finalAction == null) {
                    FinalActionOnDone();
                }
            }
        }
    }
}
