/*
 * Turns footer button messages for lines and bet into changes on the game feature manager.
 * Initialize takes that manager from MachineEnvironment.BetManager, and every handler uses it.
 * After each change the handler posts either LinesChanged or BetChanged through the event
 * aggregator. Both messages carry the updated value together with TotalFeatureValue, read after
 * the change has been made.
 */
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Events;
using static Plugin.Common.Slot.Events.BetEvents;
using static Plugin.Common.Slot.Events.FooterEvents;
using Slots.Common;
using Plugin.VideoSlot;

namespace Plugin.Common.Slot
{
    public class BetManagerComponent : ListenerSlotComponent
        , IListener<LinesDecreasePressed>
        , IListener<LinesIncreasePressed>
        , IListener<LinesIncreaseMaxPressed>
        , IListener<LinesDecreaseMaxPressed>
        , IListener<LinesSetPressed>
        , IListener<BetDecreasePressed>
        , IListener<BetIncreasePressed>
        , IListener<BetIncreaseMaxPressed>
        , IListener<BetDecreaseMaxPressed>
    {
        /// <summary>
        /// Stays null until Initialize runs, so Initialize has to come before any message is
        /// handled.
        /// </summary>
        private GameFeatureManager _gameFeatureManager;

        public override void Initialize()
        {
            _gameFeatureManager = MachineEnvironment.BetManager;
        }

        #region Implementation of IListener<in LinesIncreasePressed>

        public void Handle(LinesIncreasePressed message)
        {
            _gameFeatureManager.IncreaseLines();
            // The values are read after IncreaseLines, so listeners get the new line count and the
            // total it leads to.
            MachineEnvironment.EventAggregator.SendMessageAsync(new LinesChanged(_gameFeatureManager.LinesCount, _gameFeatureManager.TotalFeatureValue));
        }
        #endregion

        #region Implementation of IListener<in LinesDecreasePressed>

        public void Handle(LinesDecreasePressed message)
        {
            _gameFeatureManager.DecreaseLines();
            MachineEnvironment.EventAggregator.SendMessageAsync(new LinesChanged(_gameFeatureManager.LinesCount, _gameFeatureManager.TotalFeatureValue));
        }

        #endregion

        #region Implementation of IListener<in LinesIncreaseMaxPressed>

        public void Handle(LinesIncreaseMaxPressed message)
        {
            _gameFeatureManager.SetMaxLines();
            MachineEnvironment.EventAggregator.SendMessageAsync(new LinesChanged(_gameFeatureManager.LinesCount, _gameFeatureManager.TotalFeatureValue));
        }

        #endregion

        #region Implementation of IListener<in LinesDecreaseMaxPressed>

        public void Handle(LinesDecreaseMaxPressed message)
        {
            // The minimum line count used here is LineStep, not zero or one.
            _gameFeatureManager.SetLinesCount(_gameFeatureManager.LineStep);
            MachineEnvironment.EventAggregator.SendMessageAsync(new LinesChanged(_gameFeatureManager.LinesCount, _gameFeatureManager.TotalFeatureValue));
        }

        #endregion

        #region Implementation of IListener<in LinesSetPressed>

        /// <summary>
        /// Clamps the requested count before applying it. A value below LineStep is raised to
        /// LineStep, while a value above MaxLinesCount keeps the current count instead of going to
        /// the maximum. Example: with LineStep 5, maximum 25 and current 10, a request of 3 gives
        /// 5, 30 gives 10, and 15 gives 15.
        /// </summary>
        public void Handle(LinesSetPressed message)
        {
            var count = message.LineCount;
            if (count < _gameFeatureManager.LineStep)
            {
                count = _gameFeatureManager.LineStep;
            }
            else if (count > _gameFeatureManager.MaxLinesCount)
            {
                count = _gameFeatureManager.LinesCount;
            }

            _gameFeatureManager.SetLinesCount(count);
            MachineEnvironment.EventAggregator.SendMessageAsync(new LinesChanged(_gameFeatureManager.LinesCount, _gameFeatureManager.TotalFeatureValue));
        }

        #endregion

        #region Implementation of IListener<in BetDecreasePressed>

        public void Handle(BetDecreasePressed message)
        {
            _gameFeatureManager.DecreaseFeature();
            // Sends the per-line feature value and the total; lines-only changes send LinesChanged
            // instead.
            MachineEnvironment.EventAggregator.SendMessageAsync(new BetChanged(_gameFeatureManager.FeatureValue, _gameFeatureManager.TotalFeatureValue));
        }

        #endregion

        #region Implementation of IListener<in BetIncreasePressed>

        public void Handle(BetIncreasePressed message)
        {
            _gameFeatureManager.IncreaseFeature();
            MachineEnvironment.EventAggregator.SendMessageAsync(new BetChanged(_gameFeatureManager.FeatureValue, _gameFeatureManager.TotalFeatureValue));
        }

        #endregion

        #region Implementation of IListener<in BetIncreaseMaxPressed>

        public void Handle(BetIncreaseMaxPressed message)
        {
            _gameFeatureManager.SetMaxFeature();
            MachineEnvironment.EventAggregator.SendMessageAsync(new BetChanged(_gameFeatureManager.FeatureValue, _gameFeatureManager.TotalFeatureValue));
        }

        #endregion

        #region Implementation of IListener<in BetDecreaseMaxPressed>

        public void Handle(BetDecreaseMaxPressed message)
        {
            // The minimum bet is a feature value of 1.
            _gameFeatureManager.SetFeatureValue(1);
            MachineEnvironment.EventAggregator.SendMessageAsync(new BetChanged(_gameFeatureManager.FeatureValue, _gameFeatureManager.TotalFeatureValue));
        }

        #endregion

    }
}
