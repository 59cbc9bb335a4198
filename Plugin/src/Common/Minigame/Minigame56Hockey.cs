/*
 * Runs a two-stage hockey bonus: round 1 reveals how many shots the player gets, and round 2 plays
 * each shot as a goal or a save chosen from the amount won. ConvertResponceToMessage routes by the
 * engine's current round index to Round1Messages or Round2Message, and CreateRestoreMessages
 * rebuilds either stage from saved data, replaying past shots with a recovery flag set. _picks,
 * _winAmounts and _totalWin are shared across those calls, so shot counts and the goal test depend
 * on every shot seen so far. Engine events in round 2 queue random puck trajectory messages, and a
 * user selection there first pushes a WinAll message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.MiniGame;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure;
using MinigameEngine.Infrastructure.Messaging;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;

namespace Plugin.Common.Minigame
{
    /// <summary>
    /// MiniGame56Hockey
    /// </summary>
    internal class MiniGame56Hockey : MiniGamePluginV3
    {
        /// <summary>
        /// Exclusive upper bound for random shot and catch ids on a save, giving ids 0 to 4.
        /// </summary>
        private const int CountStateCatches = 5;
        private int _picks;
        private int _totalWin;
        /// <summary>
        /// Set when restoring into round 2, so the first ready Next event triggers exactly one puck
        /// animation.
        /// </summary>
        private bool _isRecovery;
        /// <summary>
        /// Pairs of a shot id and the catch ids allowed with it for a goal; no entry lists its own
        /// shot id, and shot 3 never appears.
        /// </summary>
        private readonly List<Tuple<int, List<int>>> _goalCombination = new List<Tuple<int, List<int>>>();
        /// <summary>
        /// Every level amount shown so far, live or replayed; Round2Message compares each new
        /// amount with their average.
        /// </summary>
        private readonly List<int> _winAmounts = new List<int>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gameService">gameService</param>
        /// <param name="startParams">Start Params</param>
        public MiniGame56Hockey(GameService gameService, StartParams startParams) : base(1,
                                                                                              56,
                                                                                              gameService,
                                                                                              startParams)
        {
            _goalCombination.Add(new Tuple<int, List<int>>(0, new List<int> { 1, 2, 3, 4 }));
            _goalCombination.Add(new Tuple<int, List<int>>(1, new List<int> { 2, 3, 4 }));
            _goalCombination.Add(new Tuple<int, List<int>>(2, new List<int> { 4 }));
            _goalCombination.Add(new Tuple<int, List<int>>(4, new List<int> { 1, 2 }));
        }

        /// <summary>
        /// Create Restore Messages
        /// </summary>
        /// <param name="bonusMessage">Bonus Level Response</param>
        /// <returns>Next Round Message model for restore</returns>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            RoundMessage initMessage = new RoundMessage();

            // Index into the restore icons of the choice made in round 1, defaulting to 0.
            int start = bonusMessage.GetAdditionalValue<int>("USER_CHOISE_IN_NEW_LEWEL", 0);
            var icons = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            // The icon at that index is the number of shots, as in Round1Messages.
            _picks = icons[start];

            initMessage.Picks = _picks;
            initMessage.TotalWin = 0;

            // A zero total amount restores into round 1 with the pick replayed; any other total
            // resumes round 2 with past shots replayed.
            if (bonusMessage.amount == 0)
            {
                InitializeStartMessage(initMessage, bonusMessage);

                var message = Round1Messages(bonusMessage, start);
                foreach (var airMessage in message)
                {
                    RestoreMessages.Add(airMessage);
                }

                 return new NextRoundMessage(1, initMessage);
            }

            _isRecovery = true;

            // Saved per-shot amounts are replayed one by one; without them the whole amount is
            // replayed as a single shot.
            if (bonusMessage.values != null)
            {
                foreach (var winAmount in bonusMessage.values)
                {
                    AddRecoveryMsg(winAmount);
                }
            }
            else
            {
                AddRecoveryMsg((int)bonusMessage.amount);
            }

            // Ends the replay with a random trajectory message, the same kind MovingPuckAnimation
            // sends in live play.
            RestoreMessages.Add(PuckRandomMessage());

            return new NextRoundMessage(2, initMessage);
        }

        /// <summary>
        /// Add Recovery Msg
        /// </summary>
        /// <param name="levelAmount"></param>
        private void AddRecoveryMsg(int levelAmount)
        {
            // Keeps its own running total, since each recovery message needs the total up to that
            // shot.
            _totalWin += levelAmount;
            var recoveryMessage = Round2Message(levelAmount, _totalWin, "puck_recovery");
            RestoreMessages.Add(recoveryMessage);
        }

        /// <summary>
        /// OnRound Ready
        /// </summary>
        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            if (MiniGameEngine.CurrentRoundIndex == 2)
            {
                // The return keeps this Next from also matching the check below, which would queue
                // a second puck message.
                if (_isRecovery && e.RoundContext.Result == MessageResult.Next)
                {
                    _isRecovery = false;
                    MovingPuckAnimation();
                    return;
                }

                if (e.RoundContext.Result == MessageResult.Next
                    || e.RoundContext.Result == MessageResult.Win)
                {
                    MovingPuckAnimation();
                }

            }
        }

        /// <summary>
        /// On Round Loaded
        /// </summary>
        protected override void OnRoundLoaded(object sender, EventArgs e)
        {
            // Entering round 2 starts one puck animation after the base handling.
            base.OnRoundLoaded(sender, e);
            if (MiniGameEngine.CurrentRoundIndex == 2)
            {
                MovingPuckAnimation();
            }
        }

        /// <summary>
        /// MovingPuckAnimation
        /// </summary>
        private void MovingPuckAnimation()
        {
            var puckMessage = PuckRandomMessage();
            MiniGameEngine.ProceedMessage(puckMessage, false);
        }

        /// <summary>
        /// PuckRandomMessage
        /// </summary>
        private RoundMessage PuckRandomMessage()
        {
            var randomMessage = new RoundMessage(MessageResult.Next);
            // Next(0, 6) excludes 6, so trajectory ids run from 0 to 5.
            int randomStartTrajectory = StaticRandom.Instance.Next(0, 6);
            randomMessage.SetValue("id_trajectory", randomStartTrajectory);

            return randomMessage;
        }

        /// <summary>
        /// On User Selection
        /// </summary>
        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            if (MiniGameEngine.CurrentRoundIndex == 2)
            {
                // In round 2 the WinAll message is proceeded before the base selection handling
                // runs.
                var nextMessage = new RoundMessage(MessageResult.WinAll);
                MiniGameEngine.ProceedMessage(nextMessage, true);
            }
            base.OnUserSelection(sender, e);
        }

        /// <summary>
        /// response Converter
        /// </summary>
        /// <param name="response">Catapult response</param>
        /// <param name="localSelection">local value of selection</param>
        /// <returns>Converted messages</returns>
        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            if (MiniGameEngine.CurrentRoundIndex == 1)
            {
                var messages = Round1Messages(response, response.userSelection);
                foreach (var message in messages)
                {
                    yield return message;
                }
            }
            else
            {
                // Uses the response's level amount and running total; the "puck_mc" start position
                // sets it apart from replayed shots, which use "puck_recovery".
                yield return Round2Message((int) response.levelAmount, (int) response.amount, "puck_mc");

                if (BonusGameState == BonusState.Closed)
                {
                    var finishMessage = GetFinishMessage(response);

                    // Round 3 follows the shooting round once the bonus closes.
                    var endRoundMessage = new NextRoundMessage(3, finishMessage);
                    yield return endRoundMessage;
                }
            }
        }

        /// <summary>
        /// Round1Messages
        /// </summary>
        private IEnumerable<IMessageCore> Round1Messages(BonusLevelResponse response, int localSelection)
        {
            var messages = new List<IMessageCore>();

            // The chosen icon is the shot count, e.g. icons {3,5,7} with selection 1 give 5 shots.
            var selectedValue = response.icons[localSelection];

            _picks = selectedValue;
            int totalWon = (int)response.amount;

            // Built as a list rather than an iterator, so _picks is set as soon as the method is
            // called.
            var round1Message = GetRoundMessage(totalWon, _picks, selectedValue, localSelection);
            round1Message.Result = MessageResult.Win;
            round1Message.AllValues = response.icons.Cast<object>().ToList();

            messages.Add(round1Message);

            var spinningMessage = new RoundMessage()
            {
                Picks = selectedValue,
                TotalWin = totalWon
            };

            // Moves to round 2, carrying the shot count and total for its start.
            var end = new NextRoundMessage(2, spinningMessage);
            messages.Add(end);

            return messages;
        }

        /// <summary>
        /// Round2Message
        /// </summary>
        private IRoundMessage Round2Message(int levelAmount, int totalWin, string startPositionPuck)
        {
            // Recorded before the average, so the divisor is never zero and the first shot's
            // average equals its own amount.
            _winAmounts.Add(levelAmount);
            // Each shot uses up one pick; the selection index is always 0.
            var message = GetRoundMessage(totalWin, --_picks, levelAmount, 0);
            message.SelectionArgs.RestoreDefaults = true;

            // Integer average of all amounts so far, current included: amounts 10 and 30 give
            // 40/2=20 ≤ 30, a goal; a following 5 gives 45/3=15 > 5, a save. The first shot in the
            // history is always a goal.
            bool isWin = _winAmounts.Sum() / _winAmounts.Count <= levelAmount;

            var catchValues = GetShotAndCatch(isWin);

            message.Result = MessageResult.Win;
            if (isWin)
            {
                message.SetValue("result_action", "goal");
            }
            else
            {
                // A save picks left or right with equal odds, from 0 or 1.
                int result = StaticRandom.Instance.Next(0, 2);
                message.SetValue("result_action", result == 0 ? "save_to_left" : "save_to_right");

            }
            message.SetValue("id_shot", catchValues.Item1);
            message.SetValue("id_catch", catchValues.Item2);
            message.SetValue("start_position", startPositionPuck);

            return message;
        }

        /// <summary>
        ///  GetShotAndCatch
        /// </summary>
        /// <param name="isWin">win</param>
        /// <returns>id_shot, id_catch</returns>
        private Tuple<int, int> GetShotAndCatch(bool isWin)
        {
            int shot;
            int catchPoint;
            if (isWin)
            {
                // A goal picks a random shot entry, then a random catch id from that entry's list,
                // so shot and catch ids always differ.
                int combinationIndex = StaticRandom.Instance.Next(0, _goalCombination.Count);

                shot = _goalCombination[combinationIndex].Item1;

                int pointIndex = StaticRandom.Instance.Next(0, _goalCombination[combinationIndex].Item2.Count);
                catchPoint = _goalCombination[combinationIndex].Item2[pointIndex];
            }
            else
            {
                shot = StaticRandom.Instance.Next(0, CountStateCatches);
                // On a save the catch id matches the shot id, except for shot 0, which gets a
                // catch id from 2 to 4.
                catchPoint = shot == 0 ? StaticRandom.Instance.Next(2, CountStateCatches) : shot;
            }

            return new Tuple<int, int>(shot, catchPoint);
        }
    }
}
