/*
 * Runs a dice round. After the base class handles a press, any die that enters a state before the
 * server response has arrived is sent back to the configured waiting state. Once the response is
 * there, each die lands on the win state whose value matches its icon. StartSelectedAnimation only
 * stores the response, and RoundItemOnOnStateEntered picks it up. DiceSelected counts the landed
 * dice, and when all of them have stopped, RunAnimation sums the icons and lights the matching
 * paytable row. It then either re-enables the send button or ends the round once the paytable
 * animation finishes.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Evtero;
using Evtero.Events;
using Evtero.Input;
using Evtero.Scene;
using Evtero.States;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;
using SceneObject = Evtero.Scene.SceneObject;

namespace Plugin.Common.Minigame.MiniGame16
{
    public class Round1 : RoundWithNCoiseWithoutUserSelection
    {
        /// <summary>
        /// Latest server response. StartSelectedAnimation sets it, and RunAnimation clears it once
        /// it has been consumed.
        /// </summary>
        BonusLevelResponse m_response;
        private int countOfStoppedDices;
        private bool m_isMinigameFinished;
        private TextSceneObject m_roundWin;

        /// <summary>
        /// Die faces copied from the response when the first die lands. They are kept so that later
        /// dice still find their faces after RunAnimation clears m_response. ButtonOnUp resets them
        /// for the next throw.
        /// </summary>
        List<int> m_icons = null;

        public Round1(SlotsGame game, string path, XmlNode config, int n) : base(game, path, config, 0, n, ConfigReaderType.RoundWithNCoiseWithoutUserSelection)
        {
        }

        protected override void ButtonOnUp(SceneObject obj, Touch touch, Touch upTouch)
        {
            if (m_roundWin != null)
                m_roundWin.Text = string.Empty;

            // Puts the paytable back to its default state so that the row lit by the previous
            // throw goes dark.
            if (m_configReader.PaytableStates != null)
                Scene.FindById<SceneObject>(m_configReader.m_paytableContainer).StateMachine.PostEvent(
                                                                                                        new ParamEvent<FastString>
                                                                                                            (
                                                                                                            "default"));
            // Resetting these before the base call means a new throw cannot reuse the old faces or
            // the old count of landed dice.
            m_icons = null;
            countOfStoppedDices = 0;
            base.ButtonOnUp(obj, touch, upTouch);
            UpdateLeftObjects();
            SoundManager.Play("coins_insert");
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            m_isMinigameFinished = isMinigameFinished;
            m_response = response;
            // Only stores the response. The dice pick it up on their next state entry in
            // RoundItemOnOnStateEntered.
            m_isResponseReceived = true;
        }

        private void EnterActionOnDone()
        {
            OnFinishAnimationCompleted();
        }

        private void RunAnimation()
        {
            // RunAnimation runs at most once per response, because the response is taken and
            // cleared below.
            if (m_response == null)
            {
                return;
            }
            UpdateTotalWin(m_response);
            var tempResponse = m_response;
            m_response = null;
            int totalValue = 0;
            // Only icons that have a matching die are summed. For example, icons [3, 4] with two
            // dice give totalValue 7.
            for (int i = 0; i < tempResponse.icons.Count; i++)
            {
                if (i < m_items.Count)
                {
                    totalValue += tempResponse.icons[i];
                }
            }
           

            if (m_configReader.PaytableStates != null)
            {
                var paytable = Scene.FindById<SceneObject>(m_configReader.m_paytableContainer);
                StateMachine container = paytable.StateMachine;
                // The paytable index is the sum minus 2, so a total of 7 selects
                // PaytableStates[5]. On the last throw, the round ends only when that row's enter
                // action is done.
                if (m_isMinigameFinished || leftCount == 0)
                {
                    container.FindStateById<State>(m_configReader.PaytableStates[totalValue - 2].StateKey)
                             .EnterAction.Done += EnterActionOnDone;
                }
                else
                {
                    // When throws remain, posting "up" to the send button makes it available for
                    // the next throw.
                    m_sendToServerButton.StateMachine.PostEvent(new ParamEvent<FastString>("up"));
                }
                SoundManager.Play("coins_win");
                if (m_roundWin == null)
                {
                    m_roundWin = paytable.FindById<TextSceneObject>("winBig");

                }
                m_roundWin.Text = StringFormater.StringSeparatedByCommaFromNumber(m_configReader.PaytableStates[totalValue - 2].StateValue);
                container.PostEvent(new ParamEvent<FastString>(m_configReader.PaytableStates[totalValue - 2].StateKey));

            }
        }

        protected override void RoundItemOnOnStateEntered(object sender, EventArgs eventArgs)
        {
            // Each handler unsubscribes first. A die is then re-subscribed only when it has to
            // wait again.
            var ri = (sender as RoundItem);
            ri.OnStateEntered -= RoundItemOnOnStateEntered;
            if (m_response != null)
            {
                m_icons = m_response.icons;
                SetDiceState(ri);
            }
            else if (m_icons != null)
            {
                SetDiceState(ri);
            }

            //can be changed by server response event
            else if (!m_isResponseReceived)
            {
                // With no response yet, the die re-enters the waiting state and comes back here.
                // This repeats until StartSelectedAnimation delivers the response.
                ri.OnStateEntered += RoundItemOnOnStateEntered;
                ri.SetState(m_configReader.DataWithoutUserSelections.ItemStateToServer);
            }

        }

        private void SetDiceState(RoundItem ri)
        {
            // First throws when no win state has a value equal to this die's icon. The icon is
            // found by the die's position in m_items.
            var winState =
                m_configReader.WinStates.First(w => w.StateValue == m_icons[m_items.IndexOf(ri)]);
            SoundManager.Play("dices_stop");
            ri.OnStateEntered += DiceSelected;
            ri.SetState(winState.StateKey);
        }

        private void DiceSelected(object sender, EventArgs eventArgs)
        {
            (sender as RoundItem).OnStateEntered -= DiceSelected;
            countOfStoppedDices++;
            // RunAnimation waits until every die in m_items has landed.
            if (countOfStoppedDices == m_items.Count)
            {
                RunAnimation();
            }
        }
    }
}
