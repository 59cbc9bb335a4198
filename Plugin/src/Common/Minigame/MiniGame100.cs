/*
 * Plugin for minigame 100 that chooses a sub-minigame from the start round (14 or 15; any other
 * value throws) and hands the engine hooks to it. Round conversion passes on the sub-game's
 * messages, and once the bonus state is closed it stops and clears the message queue and adds a
 * finish message aimed at the last round, after the sub-game has filled it in. Selections the
 * sub-game rejects never reach base handling, and the config file name uses the same room index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Minigame
{
    public class MiniGame100 : MiniGamePluginV3
    {
        /// <summary>
        /// Start round kept for building the config file name.
        /// </summary>
        readonly int _bonusRoomIndex;
        readonly ISubMinigame _currentMinigame;

        public MiniGame100(GameService gameService, MiniGame.StartParams startParams)
            : base(1, 100, gameService, startParams)
        {
            _bonusRoomIndex = startParams.StartRound;
            _currentMinigame = GetMinigame(startParams.StartRound);
        }

        #region Overrides of MiniGamePluginV3

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            _currentMinigame.InitializeStartMessage(initMessage);
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            return _currentMinigame.GetRestoreMessage(bonusMessage, RestoreMessages, GetSelectionArgs);
        }

        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            // Selection args are built from the response's user selection index.
            foreach (var msg in _currentMinigame.GetRoundMessages(response, GetSelectionArgs(response.userSelection)))
            {
                yield return msg;
            }

            // Checked only after every sub-game message has been yielded.
            if (BonusGameState == BonusState.Closed)
            {
                // The queue is stopped and cleared before the finish message is yielded, so it is
                // not sent behind stale queued messages.
                StopMessagesQueue(true);
                ClearMessagesQuery();

                var finishMessage = GetFinishMessage(response, null);
                // Works on the same message object in place; BeansTalk writes its win type here,
                // and the return value is not used.
                _currentMinigame.PrepareFinalMessage(finishMessage);
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, finishMessage) { PlayFinishAnimation = false };
            }
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            if (_currentMinigame.BreakSelection(e.Index))
            {
                return;
            }
            base.OnUserSelection(sender, e);
        }

        #endregion

        #region Overrides of Minigame

        protected override string GetConfigFileName()
        {
            // For example, room 14 gives "bonus/config14.xml".
            return string.Format("bonus/config{0}.xml", _bonusRoomIndex);
        }

        #endregion

        ISubMinigame GetMinigame(int bonusChoosenRoom)
        {
            switch (bonusChoosenRoom)
            {
                case 14:
                    return new BeansTalkMinigame();

                case 15:
                    // A lambda, so the engine's current round is read each time the sub-game needs
                    // it rather than once here.
                    return new GiantsCaveMinigame(() => MiniGameEngine.CurrentRound);

                default:
                    throw new ArgumentException("Incorrect BonusChoosenRoom in Minigame100");
            }
        }

    }
}
