/*
 * Runs a paytable round in which tapping an item only marks it. The send button starts the spin,
 * and the base `ButtonOnUp` runs only after the paytable's "acceleration" enter action finishes.
 * When a result arrives, `StartSelectedAnimation` works out a paytable state from the marked
 * item's index and `levelAmount`, and saves the response in the pending fields. When that state's
 * enter action finishes, `PaytableStateOnDone` sets the marked item to its win state. When that
 * state is entered, the round either finishes or resets for another pick. `m_selectedItem`,
 * `m_isCoinsRemoved` and the pending fields carry state between these callbacks.
 */
using System;
using System.Linq;
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Audio;
using Evtero.Content;
using Evtero.Scene;
using Evtero.States;
using Evtero.Events;
using Evtero.Input;
using Evtero.AudioPlayers;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Evtero.SceneV2;

namespace Plugin.Common.Minigame.MiniGame16
{
    public class Round3 : RoundWithNCoiseWithoutUserSelection
    {
        #region CTORS
        public Round3(SlotsGame game, string path, XmlNode config, int n)
            : base(game, path, config, 2, n, ConfigReaderType.RoundWithNCoiseWithoutUserSelection)
        {
        }

        #endregion

        /// <summary>
        /// This holds the item tapped last. It stays set across resets and is read after the server
        /// reply.
        /// </summary>
        private RoundItem m_selectedItem = null;
        private bool m_isMinigameFinished = false;
        /// <summary>
        /// This makes `UpdateLeftObjects` run only on the first tap of each pick cycle.
        /// `ButtonOnUp` clears it again.
        /// </summary>
        private bool m_isCoinsRemoved = false;
        /// <summary>
        /// The pending fields keep the response and the finish flag until the paytable animation
        /// chosen for it has finished.
        /// </summary>
        private AbstractAction m_pendingStateAction = null;
        private BonusLevelResponse m_pendingResponse = null;
        private bool m_pendingIsMinigameFinished = false;

        protected override RoundItem CreateRoundItem(int i)
        {
            var roundItem = base.CreateRoundItem(i);
            var button = Scene.FindById<SceneObject>(string.Format(m_configReader.ItemPattern, i));
            // Tapping moves the tapped item to the first default state and puts every other item
            // back to "up". Changing the pick before sending therefore keeps just one item marked.
            button.TouchUp += (o, touch, upTouch) =>
                              {
                                  foreach (var item in m_items)
                                  {
                                      if (item.Equals(roundItem))
                                      {
                                          item.SetState(m_configReader.DefaultStates.First().StateKey);
                                          m_selectedItem = item;
                                      }
                                      else
                                      {
                                          item.SetState("up");
                                      }
                                  }

                                  if (!m_isCoinsRemoved)
                                  {
                                      UpdateLeftObjects();
                                      m_isCoinsRemoved = true;
                                  }

                                  SoundManager.Play("pre_item3_selected");
                                  // Posts "up" to the send button, which `ResetRound` and
                                  // `ButtonOnUp` set to "dis".
                                  m_sendToServerButton.StateMachine.PostEvent(new ParamEvent<FastString>("up"));
                              };
            return roundItem;
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, Plugin.MiniGame.StartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            ResetRound();
        }

        /// <summary>
        /// Items and the send button are locked before the spin starts, so the selection cannot
        /// change while the request is pending.
        /// </summary>
        protected override void ButtonOnUp(SceneObject obj, Touch touch, Touch upTouch)
        {
            UpdateroundItemsState(isEnabled: false);
            m_isCoinsRemoved = false;

            var paytableContainer = Scene.FindById<SceneObject>(m_configReader.m_paytableContainer);
            var paytable = paytableContainer.StateMachine;

            m_sendToServerButton.IsTouchable = false;
            m_sendToServerButton.StateMachine.PostEvent(new ParamEvent<FastString>("dis"));

            // The handler is attached before the event is posted so that the end of the
            // acceleration is not missed.
            paytable.FindStateById<State>("acceleration").EnterAction.Done += AccelerationActionOnDone;
            paytable.PostEvent(new ParamEvent<FastString>("acceleration"));

            SoundManager.Play("roll3");
        }

        private void AccelerationActionOnDone()
        {
            var paytableContainer = Scene.FindById<SceneObject>(m_configReader.m_paytableContainer);
            var paytable = paytableContainer.StateMachine;

            paytable.PostEvent(new ParamEvent<FastString>("roll"));

            // Unsubscribing here means the handler runs once for each press and does not pile up
            // over several rounds.
            paytable.FindStateById<State>("acceleration").EnterAction.Done -= AccelerationActionOnDone;
            // The base handler is given the send button and null touches, because the original
            // touch has already been used by the override.
            base.ButtonOnUp(m_sendToServerButton, null, null);
        }


        private void UpdateroundItemsState(bool isEnabled)
        {
            foreach (var item in m_items)
            {
                item.IsTouchable = isEnabled;
            }
        }

        /// <summary>
        /// Unlocks every item, puts it back to "up" and posts "dis" to the send button. This runs
        /// after `Create` and after every pick that does not end the round.
        /// </summary>
        private void ResetRound()
        {
            UpdateroundItemsState(isEnabled: true);

            foreach (var item in m_items)
            {
                item.SetState("up");
            }

            m_sendToServerButton.StateMachine.PostEvent(new ParamEvent<FastString>("dis"));
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            if (m_scene == null)
            {
                return;
            }

            // This gives -1 when no item has been marked.
            var currentSelection = m_items.IndexOf(m_selectedItem);

            // `idx` is the first paytable entry whose value equals `levelAmount`. If none matches,
            // it is left at the last index.
            var idx = 0;
            for (int i = 0; i < m_configReader.PaytableStates.Count; i++)
            {
                idx = i;
                if (m_configReader.PaytableStates[i].StateValue == (int)response.levelAmount)
                {
                    break;
                }
            }

            // Adding the count wraps the difference into range. With 8 states, marked index 2 and
            // `idx` 5, the result is 2+8-5 = 5, and marked 6 with `idx` 1 also gives 5.
            if (idx > currentSelection)
                currentSelection += m_configReader.PaytableStates.Count;
            
            var state = m_configReader.PaytableStates[currentSelection - idx];

            var paytableContainer = Scene.FindById<SceneObject>(m_configReader.m_paytableContainer);
            var paytable = paytableContainer.StateMachine;

            // A handler left over from an earlier call is removed first, so one state's completion
            // cannot apply a newer response twice.
            if (m_pendingStateAction != null)
                m_pendingStateAction.Done -= PaytableStateOnDone;
            m_pendingStateAction = paytable.FindStateById<State>(state.StateKey).EnterAction;
            m_pendingResponse = response;
            m_pendingIsMinigameFinished = isMinigameFinished;
            m_pendingStateAction.Done += PaytableStateOnDone;
            paytable.PostEvent(new ParamEvent<FastString>(state.StateKey));
        }

        private void PaytableStateOnDone()
        {
            m_pendingStateAction.Done -= PaytableStateOnDone;
            m_pendingStateAction = null;
            {
                if (m_selectedItem != null)
                {
                    // This is attached before `SetState`, so the item's entry into its win state
                    // runs `SelectedItemOnOnStateEntered`.
                    m_selectedItem.OnStateEntered += SelectedItemOnOnStateEntered;
                   
                    m_isMinigameFinished = m_pendingIsMinigameFinished;
                    // The total win is updated only after the paytable has stopped on the state
                    // chosen for this response.
                    UpdateTotalWin(m_pendingResponse);

                    if (m_selectedItem != null)
                    {
                        SoundManager.Stop("roll3");
                        SoundManager.Play("coins_win");
                        m_selectedItem.SetState(m_configReader.WinStates.First().StateKey);
                    }
                }
            }
        }

        private void SelectedItemOnOnStateEntered(object sender, EventArgs eventArgs)
        {
            m_selectedItem.OnStateEntered -= SelectedItemOnOnStateEntered;
            m_selectedItem.SetState(m_configReader.WinStates.First().StateKey);
            // The round ends when the response marks it finished or no picks are left. Otherwise
            // `ResetRound` unlocks the items for another pick.
            if (m_isMinigameFinished || leftCount == 0)
                OnFinishAnimationCompleted();
            else
                ResetRound();
        }
    }
}
