/*
 * Builds the stop sequence for all reels and decides, reel by reel, whether each reel shows
 * anticipation, waits longer or speeds up. Build sizes per-group counters, then for each reel
 * calls CollectParams, which reads and updates those counters. The result is turned into a
 * SingleReelStopAction, followed by an action that shuts down anticipators whose icon can no
 * longer win. Actions at both ends play the stop sound, wait for every reel, and end the
 * acceleration and spin sounds. Because the counters carry over from reel to reel, CollectParams
 * must run for reels 0, 1, 2 and so on in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Plugin.Common.Slot.Actions.Sounds;
using ReelsEngine.BaseGame.Config;
using ReelsEngine;

namespace Plugin.Common.Slot.Actions.Stop
{
    internal class SlotStopAction : BaseAction
    {
        /// <summary>
        /// Sticky: once any reel starts the anticipation delay, every later reel also uses
        /// ContinueDurationAnticipating.
        /// </summary>
        protected bool UseAnticipationDelay;
        /// <summary>
        /// One flag per anticipation icon group, set once the group can no longer reach its
        /// minimum, so its anticipators are stopped only once.
        /// </summary>
        protected bool[] IsLocked;
        /// <summary>
        /// Per group, the number of the group's reels processed so far.
        /// </summary>
        protected int[] AllAttempts;
        /// <summary>
        /// Recomputed for each reel by CalculateSuccessAttempts, then increased if the current reel
        /// shows the icon.
        /// </summary>
        protected int[] SuccessAttempts;

        protected ReelEngine Engine { get; private set; }

        protected List<List<int>> ViewReels { get; private set; }

        protected ISpinConfig SpinConfig { get; private set; }

        protected IAnticipationConfig AnticipationConfig { get; private set; }

        protected IReelSoundModel Sounds { get; private set; }

        protected IList<IReelAnimationActivator> AnticipatorActivators { get; private set; }

        internal SlotStopAction(ReelEngine engine, List<List<int>> viewReels,
            ISpinConfig spinConfig, IAnticipationConfig anticipationConfig,
            IReelSoundModel sounds, IList<IReelAnimationActivator> anticipatorActivators)
        {
            Engine = engine;
            ViewReels = viewReels;
            SpinConfig = spinConfig;
            AnticipationConfig = anticipationConfig;
            Sounds = sounds;
            AnticipatorActivators = anticipatorActivators;
        }

        protected override AbstractIntervalAction Build()
        {
            // The per-group arrays are sized by AnticipationIcons, so AnticipationReels and the
            // activators are indexed the same way.
            IsLocked = new bool[AnticipationConfig.AnticipationIcons.Length];
            AllAttempts = new int[AnticipationConfig.AnticipationIcons.Length];
            var actions = new List<AbstractIntervalAction>();

            actions.Add(new ReelStopSoundAction(Engine, Sounds.GetStopReelSound()));
            for (var i = 0; i < Engine.ReelConfig.ReelCount; i++)
            {
                var parameters = CollectParams(i);
                actions.Add(CreateReelStopAction(i, parameters));
                // The disable action follows each reel's stop action and is an EmptyAction when
                // nothing needs stopping.
                actions.Add(parameters.DisableAnticipatorAction);
            }

            actions.Add(new WaitForSlotStop(Engine));
            actions.Add(new StopSoundAction(Sounds.GetReelAccelerationSound()));
            actions.Add(new FadeStopSoundAction(Sounds.GetStartSpinSound()));

            return new SeriesAction(actions);
        }

        protected virtual AbstractIntervalAction CreateReelStopAction(int reel, ReelStopParams parameters)
        {
            return new SingleReelStopAction(Engine, reel, ViewReels[reel],
                parameters.Delay, parameters.ShowAnticipator, AnticipationConfig,
                parameters.AddAccelerationFromNextReel, Sounds, AnticipatorActivators);
        }

        protected virtual ReelStopParams CollectParams(int reel)
        {
            AbstractIntervalAction disableAnticipatorAction = new EmptyAction();
            if (!SpinConfig.UseAnticipation)
            {
                // Without anticipation, every reel uses the plain stop delay and no counters are
                // touched.
                return new ReelStopParams(SpinConfig.SpinStopDelay, disableAnticipatorAction);    
            }

            SuccessAttempts = CalculateSuccessAttempts(reel);
            UseAnticipationDelay |= DelayStarted(SuccessAttempts, reel);
            var delay = UseAnticipationDelay
                            ? AnticipationConfig.ContinueDurationAnticipating
                            : SpinConfig.SpinStopDelay;

            var addAccelerationFromNextReel = false;
            var showAnticipator = false;
            var prepareDisableActions = new List<AbstractIntervalAction>();

            for (var i = 0; i < AnticipationConfig.AnticipationIcons.Length; i++)
            {
                var hasReel = AnticipationConfig.AnticipationReels[i].Contains(reel);
                
                if (hasReel)
                {
                    AllAttempts[i]++;
                }

                var hasIcon = ViewReels[reel].Contains(AnticipationConfig.AnticipationIcons[i]);

                if (hasIcon)
                {
                    SuccessAttempts[i]++;
                }

                var minIconsForWin = GetMinIconsForWin(i);

                // IsLocked[i] still holds its previous value here, which lets
                // CheckToAddStopAnticipatiors detect the change to locked.
                var isLocked = IsLocked[i] || IsLose(hasReel, hasIcon, i, minIconsForWin);
                // With a minimum of 3, icons on reels 0 and 1 give SuccessAttempts 2 at reel 1,
                // one short of a win, which requests acceleration.
                addAccelerationFromNextReel |=
                    (!isLocked && hasIcon && SuccessAttempts[i] == minIconsForWin - 1);
                showAnticipator |= (!isLocked && hasIcon);

                CheckToAddStopAnticipatiors(i, isLocked, prepareDisableActions);
            }

            if (prepareDisableActions.Count > 0)
            {
                // Waiting for this reel's stop first keeps the anticipators running until the reel
                // that ruled out the win has landed.
                prepareDisableActions.Insert(0, new WaitForReelStop(Engine, reel));
                disableAnticipatorAction = new SeriesAction(prepareDisableActions);
            }

            return new ReelStopParams(delay, addAccelerationFromNextReel, showAnticipator,
                disableAnticipatorAction);
        }

        protected virtual void CheckToAddStopAnticipatiors(int index, bool isLocked,
            List<AbstractIntervalAction> disableActions)
        {
            // Only the change from unlocked to locked adds stop actions; both operands are plain
            // bools, so & gives the same result as &&.
            if (!IsLocked[index] & isLocked)
            {
                IsLocked[index] = true;
                disableActions.AddRange(StopAnticipatorForIndex(index, SuccessAttempts[index]));
            }
        }

        protected virtual bool IsLose(bool hasReel, bool hasIcon, int index, int minIconForWin)
        {
            // A group is lost when its remaining reels plus its successes cannot reach the
            // minimum. Example with group reels {0,1,2,3} and minimum 3: reel 0 without the icon
            // gives 4 - 1 + 0 = 3, which is not below the minimum, so the group is still open.
            // Reel 1 also without the icon gives 4 - 2 + 0 = 2 < 3, so the group locks.
            return hasReel &&
                   (AnticipationConfig.AnticipationReels[index].Length - AllAttempts[index] +
                    SuccessAttempts[index]) < minIconForWin;
        }

        protected int GetMinIconsForWin(int index)
        {
            // Indexes past the end of MinIconsForWin fall back to its first entry, so the array
            // needs at least one value.
            return index >= AnticipationConfig.MinIconsForWin.Length ? AnticipationConfig.MinIconsForWin[0] : AnticipationConfig.MinIconsForWin[index];
        }

        protected virtual IEnumerable<AbstractIntervalAction> StopAnticipatorForIndex(int index, int count)
        {
            var res = new List<AbstractIntervalAction>();

            // Only groups that saw some icons, but fewer than the minimum, have anticipators to
            // stop.
            if (count > 0 && count < GetMinIconsForWin(index))
            {
                var iconIndex = index;
                // Selects reels whose view shows this icon and that belong to the group; Intersect
                // also drops duplicates.
                foreach (var reel in ViewReels.Select((r, i) => new { Reels = r, Index = i }).
                    Where(r => r.Reels.Contains(AnticipationConfig.AnticipationIcons[index])).
                    Select(r => r.Index).Intersect(AnticipationConfig.AnticipationReels[iconIndex]))
                {
                    res.Add(new FuncAction(() =>
                        {
                            if (AnticipatorActivators == null)
                            {
                                return;
                            }
                            for (var i = 0; i < AnticipationConfig.AnticipationIcons.Length; i++)
                            {
                                if (Array.IndexOf(AnticipationConfig.AnticipationReels[i], reel) !=
                                    -1)
                                {
                                    // Every group that contains the reel gets its activator
                                    // stopped with its own group index and -1, while the last
                                    // argument is always the group that locked.
                                    AnticipatorActivators[i].Stop(reel, i, -1, iconIndex);
                                }
                            }
                        }));

                    res.Add(new StopSoundAction(Sounds.GetAnticipatorSound(reel, index)));
                }
            }

            return res;
        }

        protected bool DelayStarted(IList<int> successAttempts, int reel)
        {
            for (var i = 0; i < AnticipationConfig.AnticipationIcons.Length; i++)
            {
                // True when some group containing this reel already has one fewer success than its
                // minimum, which switches the delay to the anticipating duration.
                if (successAttempts[i] >= GetMinIconsForWin(i) - 1 &&
                    AnticipationConfig.AnticipationReels[i].Contains(reel))
                {
                    return true;
                }
            }

            return false;
        }

        protected virtual int[] CalculateSuccessAttempts(int reel)
        {
            var successAttempts = new int[AnticipationConfig.AnticipationIcons.Length];

            // An out-of-range reel makes this loop run zero times and yields all zeros. Otherwise
            // every earlier reel is checked, whether or not it belongs to the group, but only
            // groups that contain the current reel are counted.
            for (var r = 0; r < reel && reel < Engine.ReelConfig.ReelCount; r++)
            {
                for (var i = 0; i < AnticipationConfig.AnticipationIcons.Length; i++)
                {
                    if (AnticipationConfig.AnticipationReels[i].Contains(reel) &&
                        ViewReels[r].Contains(AnticipationConfig.AnticipationIcons[i]))
                    {
                        successAttempts[i]++;
                    }
                }
            }

            return successAttempts;
        }
    }
}
