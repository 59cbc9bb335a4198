/*
 * Plays a picking round in which the player chooses items from a row a set number of times, and
 * each pick reveals every item's value and ranking. Create sorts the response values into a
 * paytable and links each value to a win state and a lose state. After a tap, OnRoundItemSelected
 * locks input, and StartSelectedAnimation then sets the item states. A chain of state-entered
 * handlers follows: LastObjectRunning, then OnShowResults, then BackToStart. That chain reveals
 * the win, lights the paytable and either resets the items for another pick or ends the round. The
 * remaining pick count, the last selection and the won value are fields shared along this chain.
 */
using ValvoRix.Infrastructure.Helpers;
using ValvoRix.Infrastructure.Sound;
using Plugin.Common;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Input;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero.States;
using Slots.Common;
using Slots.Common.Plugin.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.MiniGame
{
    public class Round2 : Round
    {
        /// <summary>
        /// Picks still available; it also chooses the "coins_N" state, which shows one coin more
        /// than the picks left.
        /// </summary>
        private int m_selectionsLeft;
        private readonly List<TextSceneObject> m_txtPositions = new List<TextSceneObject>();
        private SceneObject m_coins;
        private SceneObject m_shine;
        private SceneObject m_sceneObjectPaytable;
        /// <summary>
        /// Lowest response value; the item holding it starts the reveal chain in
        /// StartSelectedAnimation.
        /// </summary>
        private int m_minValue;
        private int m_lastSelection;
        private int m_totalWin;
        private string m_position;
        private object m_win;

        public Round2(SlotsGame game, string path, XmlNode config)
            : base(game, path, config, 1, ConfigReaderType.Default)
        {
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);

            // After sorting and reversing, values runs from highest to lowest, for example 5, 20,
            // 10 becomes 20, 10, 5 with m_minValue 5.
            var values = response.values.ToList();
            values.Sort();
            m_minValue = values[0];
            values.Reverse();

            // A restored game reads the pick count from bonusRound; a fresh one reads it from the
            // icon at the user's selection.
            if (response.GetAdditionalValue<bool>("IS_BONUS_GAME_RESTORED", false))
            {
                m_selectionsLeft = response.bonusRound;
            }
            else
            {
                m_selectionsLeft = response.icons[response.userSelection];
            }

            var coins = Scene.FindById<SceneObject>("coins_all");
            m_coins = coins;
            coins.Visible = false;

            // The coins stay hidden until the enter action of the matching state finishes, which
            // avoids showing a stale coin count; 3 picks left posts "coins_4".
            var animationState = coins.StateMachine.FindStateById<State>("coins_" + (m_selectionsLeft + 1)).EnterAction;
            animationState.Done +=
                () =>
                {
                    coins.Visible = true;
                };

            m_coins.StateMachine.PostEvent(new ParamEvent<FastString>("coins_" + (m_selectionsLeft + 1)));
            
            m_sceneObjectPaytable = m_scene.FindById<SceneObject>(m_configReader.PrizePattern);
            m_shine = m_scene.FindById<SceneObject>("shine_ways");

            m_winText = Scene.FindById<TextSceneObject>(m_configReader.WinPattern);
            m_winText.Text = response.amount.ToString();
            Utils.FixTextScale(m_winText);
            var paymentSceneObject = m_scene.FindById<SceneObject>("payment");
            // The paytable text "res_1" gets the highest value, and the i-th win and lose states
            // are keyed to the i-th highest value. This needs at least as many items, paytable
            // texts and states as there are values.
            for (int i = 0; i < response.values.Count; i++)
            {
                var paytableText = paymentSceneObject.FindById<TextSceneObject>("res_" + (i + 1));
                paytableText.TextLineRenderer.Text = values[i].ToString();
                m_configReader.WinStates[i].StateValue = values[i];
                m_configReader.LoseStates[i].StateValue = values[i];
                // Each item's "place_result" text is collected in item order so later code can
                // index it by selection.
                m_txtPositions.Add(m_items[i].Container.FindById<TextSceneObject>("place_result"));
            }
        }

        /// <summary>
        /// Restore does nothing here; a restored pick count is already taken from bonusRound in
        /// Create.
        /// </summary>
        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            m_totalWin = (int)response.amount;
            m_lastSelection = selection;
            for (int i = 0; i < response.values.Count; i++)
            {
                // The handler is attached to every item whose value equals the minimum, and each
                // such item runs the reveal chain when it next enters a state.
                if (response.values[i] == m_minValue)
                {
                    m_items[i].OnStateEntered += LastObjectRunning;
                }

                if (i == selection)
                {
                    // The selected item's win state is the first one whose value matches.
                    // Duplicate values therefore share one state and one position.
                    string winState = m_configReader.WinStates.First(s => s.StateValue == response.values[i]).StateKey;
                    m_items[i].SequenceState(winState, "result_shine");

                    m_items[i].Container.FindById<TextSceneObject>("win_result").Text = "";

                    m_win = response.values[i];
                    // The position is the last character of the state key, so a key ending in "2"
                    // shows "#2" and later posts "win_2" to the paytable.
                    m_position = winState.Substring(winState.Length - 1);
                    m_txtPositions[i].Text = "#" + m_position;
                }
                else
                {
                    string loseState = m_configReader.LoseStates.First(s => s.StateValue == response.values[i]).StateKey;
                    m_items[i].SetState(loseState);
                    var loseText = m_items[i].Container.FindById<TextSceneObject>("lose_result");
                    if (loseText != null)
                    {
                        loseText.Text = response.values[i].ToString();
                        Utils.FixTextScale(loseText);
                    }

                    m_txtPositions[i].Text = "#" + loseState.Substring(loseState.Length - 1);                 
                }
            }
            // The count drops only after all states are set, so OnRoundItemSelected, which runs
            // first, has already shown the coins for the picks left after this one.
            --m_selectionsLeft;
        }

        private void LastObjectRunning(object sender, EventArgs eventArgs)
        {
            (sender as RoundItem).OnStateEntered -= LastObjectRunning;
            // The won value is written into the selected item only now, after
            // StartSelectedAnimation cleared its "win_result" text.
            var winText = m_items[m_lastSelection].Container.FindById<TextSceneObject>("win_result");
            if (winText != null)
            {
                winText.Text = m_win.ToString();
                Utils.FixTextScale(winText);
            }
            m_items[m_lastSelection].OnStateEntered += OnShowResults;
            m_items[m_lastSelection].SetState("show_result_win");         
        }
        
        private void OnShowResults(object sender, EventArgs eventArgs)
        {
            (sender as RoundItem).OnStateEntered -= OnShowResults;
            var state = m_sceneObjectPaytable.StateMachine.FindStateById<State>("win_" + m_position);
            m_sceneObjectPaytable.StateMachine.PostEvent(new ParamEvent<FastString>(state.Id));

            // Only the first unselected item gets BackToStart, so the reset or finish runs once
            // rather than once for each losing item.
            bool firstIteration = true;
            for (int i = 0; i < m_items.Count; i++)
            {
                if (m_lastSelection != i)
                {
                    if (firstIteration)
                    {
                        m_items[i].OnStateEntered += BackToStart;
                        firstIteration = false;
                    }
                    m_items[i].SetState("show_result_lose");
                }
            }
        }

        private void PaytableAnimation()
        {
            SoundManager.Play("coins_win", false, false);
            // The win text is shown as a comma-separated number, for example 12500 as "12,500".
            m_winText.Text = StringFormater.StringSeparatedByCommaFromNumber(m_totalWin);
        }

        private void BackToStart(object sender, EventArgs eventArgs)
        {
            (sender as RoundItem).OnStateEntered -= BackToStart;
            PaytableAnimation();

            // With picks left, the shine resets and every item plays "back"; SetStartUp then
            // returns each one to "up" and makes it pickable again. With none left, the round
            // signals that its finish animation is complete.
            if (m_selectionsLeft >= 1)
            {
                m_shine.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
                for (int i = 0; i < m_items.Count; i++)
                {
                    m_items[i].OnStateEntered += SetStartUp;
                    m_items[i].SetState("back");                    
                }
            }
            else
            {
                OnFinishAnimationCompleted();
            }
        }

        private void SetStartUp(object sender, EventArgs eventArgs)
        {
            (sender as RoundItem).OnStateEntered -= SetStartUp;
            (sender as RoundItem).SetState("up");
            (sender as RoundItem).IsTouchable = true;            
        }

        protected override void OnRoundItemSelected(int selection)
        {
            // All items are locked before the selection is passed on, so a second tap cannot
            // register while the result is pending.
            for (int i = 0; i < m_items.Count; i++)
            {
                m_items[i].IsTouchable = false;
            }

            base.OnRoundItemSelected(selection);
            m_shine.StateMachine.PostEvent(new ParamEvent<FastString>("shine_" + selection));
            // This runs before StartSelectedAnimation decrements the count, so with 3 picks left
            // "coins_3" is posted and one coin disappears.
            m_coins.StateMachine.PostEvent(new ParamEvent<FastString>("coins_" + m_selectionsLeft));                       
        }

        protected override void ButtonOnUp(SceneObject obj, Touch touch, Touch upTouch)
        {
            var button = obj as Button;
            var item = m_items.FirstOrDefault(i => i.Container.Equals(button));
            // The selection is -1 when user selections are ignored, and IndexOf also gives -1 if
            // no item's container matches the button.
            int selection = IgnoreUserSelection ? -1 : m_items.IndexOf(item);
            OnRoundItemSelected(selection);
        }
    }
}
