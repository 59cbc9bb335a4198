/*
 * Stops the reels of one engine as one step of a multi-engine stop, sharing anticipation state
 * with the other engines through a MultiAnticipationParameter. Each reel stop publishes this
 * engine's success counts, and CalculateSuccessAttempts adds the shared counts to its own, so
 * anticipation can count icons across engines. Locks and each engine's anticipator stop actions
 * are kept in the same shared object. Only the last rotating engine waits for the slot and ends
 * the spin sounds.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Plugin.Common.Slot.Actions.Sounds;
using Plugin.Common.Slot.Actions.Stop;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;

namespace Plugin.Common.Slot.MultiEngine.Actions
{
    internal class MultiEngineSlotStopAction : SlotStopAction
    {
        private readonly MultiAnticipationParameter _anticipationParameter;
        /// <summary>
        /// Computed once from the full engine list and this engine's index.
        /// </summary>
        private readonly bool _isLastRotationEngine;

        internal MultiEngineSlotStopAction(IReadOnlyList<ReelEngine> engines,
                                           int engineIndex,
                                           List<List<int>> viewReels,
                                           ISpinConfig spinConfig,
                                           IAnticipationConfig anticipationConfig,
                                           IReelSoundModel sounds,
                                           IList<IReelAnimationActivator> anticipatorActivators,
                                           MultiAnticipationParameter anticipationParameter)
            : base(engines[engineIndex],
                   viewReels,
                   spinConfig,
                   anticipationConfig,
                   sounds,
                   anticipatorActivators)
        {
            _anticipationParameter = anticipationParameter;
            _isLastRotationEngine = MultiEngineUtils.IsLastRotationEngine(engines, engineIndex);
        }

        protected override AbstractIntervalAction Build()
        {
            // Both arrays are rebuilt on every Build, with one entry per anticipation icon.
            IsLocked = new bool[AnticipationConfig.AnticipationIcons.Length];
            AllAttempts = new int[AnticipationConfig.AnticipationIcons.Length];

            var actions = new List<AbstractIntervalAction>
            {
                new ReelStopSoundAction(Engine, Sounds.GetStopReelSound())
            };

            // For every reel, the stop action comes first and then the action that disables that
            // reel's anticipator.
            for (int i = 0; i < Engine.ReelConfig.ReelCount; i++)
            {
                var param = CollectParams(i);
                actions.Add(CreateReelStopAction(i, param));

                actions.Add(param.DisableAnticipatorAction);
            }

            if (_isLastRotationEngine)
            {
                actions.Add(new WaitForSlotStop(Engine));
                actions.Add(new StopSoundAction(Sounds.GetReelAccelerationSound()));
                actions.Add(new FadeStopSoundAction(Sounds.GetStartSpinSound()));
            }

            return new SeriesAction(actions);
        }

        /// <summary>
        /// Replaces this engine's entry with the stop actions for its current success count. The
        /// first time this icon becomes locked, the stored actions of every engine are added, so
        /// all running anticipations end together.
        /// </summary>
        protected override void CheckToAddStopAnticipatiors(int index, bool isLocked, List<AbstractIntervalAction> disableActions)
        {
            var newActions = StopAnticipatorForIndex(index, SuccessAttempts[index]).ToList();

            // обновляем информацию об уже остановившихся ролах.
            _anticipationParameter.StopAttemptsActiovators[Engine] = newActions;

            if (!IsLocked[index] && isLocked)
            {
                IsLocked[index] = true;

                // все предыдущие ролы должны остановить анимации.
                foreach (var actions in _anticipationParameter.StopAttemptsActiovators.Values)
                {
                    disableActions.AddRange(actions);
                }
            }
        }

        protected override bool IsLose(bool hasReel, bool hasIcon, int index, int minIconForWin)
        {
            // A reel that exists but lacks the icon marks the index as locked in the shared state.
            // The stop counts as lost only if the base test agrees and the shared state reports
            // the index as locked.
            _anticipationParameter.TrySetLocked(index, hasReel && !hasIcon);
            return base.IsLose(hasReel, hasIcon, index, minIconForWin) && _anticipationParameter.IsLocked(index);
        }

        protected override int[] CalculateSuccessAttempts(int reel)
        {
            // Adds the counts carried in the shared parameter: a base result of [1, 0] with shared
            // [2, 1] gives [3, 1].
            var succesAttempts = base.CalculateSuccessAttempts(reel);

            for (var i = 0; i < AnticipationConfig.AnticipationIcons.Length; i++)
            {
                succesAttempts[i] += _anticipationParameter.AllSuccessAttempts[i];
            }

            return succesAttempts;
        }

        protected override AbstractIntervalAction CreateReelStopAction(int reel, ReelStopParams parameters)
        {
            var action = base.CreateReelStopAction(reel, parameters);
            // Published after the base call, so later CalculateSuccessAttempts calls read
            // SuccessAttempts as this reel's stop left it.
            _anticipationParameter.AllSuccessAttempts = SuccessAttempts;
            return action;
        }
    }
}
