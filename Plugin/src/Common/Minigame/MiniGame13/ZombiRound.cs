/*
 * Runs a pick round: each revealed item shows a state picked from the server values, and the third
 * revealed loss state ends the round. Picks can come from a live response or be replayed by
 * `Restore`. Each pick goes through the private `StartSelectedAnimation`, which records the index,
 * picks a state key with `GetState` and plays the sound. It also updates the item's text and the
 * fail counter. When the round ends, the pick enters its state, the remaining items are shown
 * dimmed, and `OnFinishAnimationCompleted` fires once the first of them enters its state.
 */
using System;
using System.Linq;
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Content;
using Evtero.Input;
using Evtero.Scene;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Evtero.Events;
using Evtero.States;
using Plugin.MiniGame;

namespace Plugin.Common.Minigame.MiniGame13
{
    public class ZombiRound : RoundWithFail
    {
        #region CTORS
        public ZombiRound(SlotsGame game, string path, XmlNode config, int roundId)
            : base(game, path, config)
        {
            RoundId = roundId;
        }
        #endregion

        /// <summary>
        /// The multiplier is taken from the response in `Create` or from `additionalIcons` in
        /// `Restore`. Every amount shown on screen is divided by it using integer division.
        /// </summary>
        private int m_roundMultyplayer;
        public int Multiplayer { get { return m_roundMultyplayer; } }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, Plugin.MiniGame.StartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            m_roundMultyplayer = response.multiplayer;
        }

        public override void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
            // Only after the chosen item enters its state are the unchosen items revealed. The
            // handler is attached before the animation starts so that this event is not missed.
            GetItemByIndex(selection).OnStateEntered += (sender, args) =>
            {
                var isFirst = true;
                for (var i = 0; i < m_items.Count; i++)
                {
                    if (!m_selectedItemIndexes.Contains(i))
                    {
                        // Only the first unrevealed item is given the completion handler, so
                        // `OnFinishAnimationCompleted` is raised a single time.
                        if (isFirst)
                        {
                            GetItemByIndex(i).OnStateEntered += OnLastSelectionCompleted;
                            isFirst = false;
                        }

                        // These reveals pass `isSuccess` false, so the items are dimmed first and
                        // then given a `LoseStates` key.
                        StartSelectedAnimation(i, response.icons[i], (int)response.amount, selection, response.multiplayer, false);
                    }
                }
            };

            StartSelectedAnimation(selection, response.icons[selection], (int)response.amount, selection, response.multiplayer, true);
        }

        protected override void ShowIntroScene(StartParams startParams, BonusLevelResponse response)
        {
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            // Negative icons are dropped, so the i-th non-negative icon is the item index for
            // `values[i]`. There must be at least as many of these as there are values.
            var roundsIds = mBonusStartGameMessage.icons.Where(t => t >= 0).ToList();
            m_roundMultyplayer = (int)mBonusStartGameMessage.additionalIcons.First();
            for (var i = 0; i < mBonusStartGameMessage.values.Count; i++)
            {
                var currentItem = GetItemByIndex(roundsIds[i]);
                currentItem.Container.IsTouchable = false;
                // Restored picks are locked so they cannot be chosen a second time.
                currentItem.Container.TouchUp -= ButtonOnUp;

                StartSelectedAnimation(roundsIds[i], mBonusStartGameMessage.values[i], (int)mBonusStartGameMessage.amount, roundsIds[i], mBonusStartGameMessage.multiplayer, true);
            }
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            // Only the latest entry is used. The icon becomes the amount shown on the item, and
            // the last value becomes the `value` argument of `GetState`.
            var icon = response.icons.LastOrDefault();
            var win = response.values.LastOrDefault();
            StartSelectedAnimation(selection, icon, (int)response.amount, win, response.multiplayer, true);
        }


        private void StartSelectedAnimation(int selection, int responseWinAmount, int totalWin, int responseSelection, int multiplayer, bool isSuccess)
        {
            // The index is recorded before anything else, so `StartFinishAntimation` will skip
            // this item when it reveals the rest.
            m_selectedItemIndexes.Add(selection);

            var roundState = GetState(multiplayer, responseSelection, responseWinAmount, isSuccess);

            var item = GetItemByIndex(selection);
            var sceneObjectStateMachine = item.Container.StateMachine;
            if (sceneObjectStateMachine != null)
            {
                // A handler is added on every call, so each pick adds one more label update. Each
                // update shows `totalWin` divided by the multiplier, so 900 with a multiplier of 3
                // shows "300".
                sceneObjectStateMachine.EventPosted += s =>
                {
                    var winLabel = Scene.FindById<TextSceneObject>(m_configReader.WinPattern);
                    if (winLabel != null)
                    {
                        winLabel.Text = StringFormater.StringSeparatedByCommaFromNumber(totalWin / m_roundMultyplayer);
                    }
                };

                // Only `WinStates` keys are compared here. With `isSuccess` false, a branch
                // matches only if the `LoseStates` key equals the matching `WinStates` key.
                if (roundState.Equals(m_configReader.WinStates[0].StateKey))
                {
                    m_failCount++;

                    SoundManager.Play(string.Format("round{0}_lose", RoundId));

                    // The fail count is part of the event name, so the first, second and third
                    // fails trigger separate fail-display states.
                    Scene.FindById<SceneObject>(FailPattern).StateMachine.PostEvent(new ParamEvent<FastString>(
                        string.Format(FailStatePattern, m_failCount)));
                }
                else
                {
                    if (roundState.Equals(m_configReader.WinStates[1].StateKey))
                    {
                        SoundManager.Play(string.Format("item_win"));
                    }
                    else if (roundState.Equals(m_configReader.WinStates[2].StateKey))
                    {
                        SoundManager.Play(string.Format("special_item_win"));
                    }

                    // With a multiplier of 3, an amount of 30 shows "10". Zero or negative amounts
                    // clear the text.
                    item.Text = responseWinAmount > 0
                                    ? StringFormater.StringSeparatedByCommaFromNumber(responseWinAmount / m_roundMultyplayer)
                                    : string.Empty;

                }

                // Reveals that are not the player's pick go through the dim state before their own
                // state and return before the plain `SetState`.
                if (!isSuccess)
                {
                    item.SequenceState(new[] { m_configReader.DimPattern, roundState });
                    return;
                }

                item.SetState(roundState);
            }
        }

        private void OnLastSelectionCompleted(object sender, EventArgs eventArgs)
        {
            (sender as RoundItem).OnStateEntered -= OnLastSelectionCompleted;
            OnFinishAnimationCompleted();
        }

        /// <summary>
        /// Отключаем доступность тычков во время анимации
        /// </summary>
        protected override RoundItem CreateRoundItem(int i)
        {
            // The base may return null, so the flag is only set on an item that exists.
            var result = base.CreateRoundItem(i);
            if (result != null)
            {
                result.IsTouchable = false;
            }
            return result;
        }

        /// <summary>
        /// A positive `icon` gives index 1 and zero or less gives index 0. Index 2 is used when
        /// `value * multiplier` equals a positive `icon`. For example, with multiplier 2, value 5
        /// and icon 10 the result is index 2, and icon 7 gives index 1. `isSuccess` selects
        /// `WinStates` or `LoseStates`.
        /// </summary>
        private string GetState(int multiplayer, int value, int icon, bool isSuccess = true)
        {
            var result = icon > 0
                             ? (isSuccess ? m_configReader.WinStates[1].StateKey : m_configReader.LoseStates[1].StateKey)
                             : (isSuccess ? m_configReader.WinStates[0].StateKey : m_configReader.LoseStates[0].StateKey);
            if (value * multiplayer == icon && icon > 0)
            {
                result = isSuccess ? m_configReader.WinStates[2].StateKey : m_configReader.LoseStates[2].StateKey;
            }
            return result;
        }
    }
}
