/*
 * Runs a 25-pick burger-building pick game. Each server response is turned into client messages by
 * BurgerBuilder, which reads the engine's current round through the delegate given at
 * construction. When the bonus is closed, the message queue is stopped and cleared. Then a reveal
 * message listing every unpicked icon is emitted, followed by a finish message carrying stamp and
 * burger values. Restore hands the response and RestoreMessages to BurgerBuilder and wraps its
 * result as round 1.
 */
using System.Collections.Generic;
using System.Linq;
using Slots.Common.Plugin;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Plugin.MiniGame;
using Slots.Common.Plugin.Model;
using Evtero.Actions;
using ValvoRix.Infrastructure;

namespace Plugin.Common.Minigame
{
    public class MiniGame107 : MiniGamePluginV3
    {
        private const int MAX_PICKS = 25;
        private const string DIM_INDEXES_KEY = "DimIndexes";
        private const string DIM_VALUES_KEY = "DimValues";
        private const string DIM_STATES_KEY = "DimStates";
        private const string WIN_PATTERN = "win{0}";
        private const string STAMP_KEY = "Stamp";
        private const string BURGER_NAME_KEY = "BurgerName";

        private readonly BurgerBuilder _burgerBuilder;

        public MiniGame107(GameService gameService, StartParams startParams) 
            : base(1, 107, gameService, startParams)
        {
            // Passing a delegate rather than the round itself lets BurgerBuilder read CurrentRound
            // later, instead of the value at construction time.
            _burgerBuilder = new BurgerBuilder(() => MiniGameEngine.CurrentRound);
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            initMessage.Picks = MAX_PICKS;
            initMessage.SetValue("StartSoundState", "sound");
            initMessage.DynamicActions.Add("CustomActions", new EmptyAction());
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            return new NextRoundMessage(1, _burgerBuilder.GetRestoredBurger(bonusMessage, RestoreMessages));
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the engine enumerates it. The closed-state
        /// check below therefore sees BonusGameState as it is after all ingredient messages have
        /// been consumed.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            foreach(IMessageCore message in _burgerBuilder.AppendIngredient(response, GetSelectionArgs(response.userSelection)))
            {
                yield return message;
            }

            if (BonusGameState == BonusState.Closed)
            {
                // Done before yielding the reveal and finish messages, so the queue is stopped and
                // emptied ahead of them.
                StopMessagesQueue(true);
                ClearMessagesQuery();
                yield return GetFinalRoundMessage(response);

                IRoundMessage finishMessage = GetFinishMessage(response);
                finishMessage.SetValue(STAMP_KEY, BurgerBuilder.GetStampState(response));
                finishMessage.SetValue(BURGER_NAME_KEY, _burgerBuilder.GetBurgerState(response));

                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, finishMessage);
            }
        }

        /// <summary>
        /// Builds the end-of-game reveal. Icons whose position is not among the user's choices go
        /// into three parallel lists at the same index. Example: zIcons at positions 0, 1 and 2,
        /// with userChoices [1] and icon 2 of type 4, gives DimIndexes [0,2] and DimStates ending
        /// in "win4".
        /// </summary>
        private IMessageCore GetFinalRoundMessage(BonusLevelResponse response)
        {
            RoundMessage resultMsg = new RoundMessage(MessageResult.RoundWinFinish);
            // MAX_PICKS is only the initial capacity; the lists grow if more icons are unpicked.
            List<int> dimIndexes = new List<int>(MAX_PICKS);
            List<int> dimValues = new List<int>(MAX_PICKS);
            List<string> dimStates = new List<string>(MAX_PICKS);

            foreach (Icon icon in response.zIcons.Cast<Icon>().Where(icon => !response.userChoices.Contains(icon.position)).ToList())
            {
                dimIndexes.Add(icon.position);
                dimValues.Add(icon.value);
                dimStates.Add(string.Format(WIN_PATTERN, icon.type));
            }

            resultMsg.SetValue(DIM_INDEXES_KEY, dimIndexes);
            resultMsg.SetValue(DIM_VALUES_KEY, dimValues);
            resultMsg.SetValue(DIM_STATES_KEY, dimStates);

            return resultMsg;
        }
    }
}
