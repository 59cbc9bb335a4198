/*
 * Stops one reel on its target icons and can drive anticipation for it. Build queues the reel's
 * stop delay and the stop itself. When anticipation is shown, it waits for that reel's stop event,
 * then adds, for each anticipation icon present on the reel, a call that starts the matching
 * activators and plays the anticipator sound. When acceleration is requested, it adds the
 * acceleration sound and a velocity change to AnticipatedSpinSpeed over AcceleratedDuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Plugin.Common.Slot.Actions.Sounds;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;

namespace Plugin.Common.Slot.Actions.Stop
{
    internal class SingleReelStopAction : BaseAction
    {
        private readonly ReelEngine _engine;
        private readonly int _reelId;
        /// <summary>
        /// Icon ids the reel stops on; an icon's position in this sequence is the row passed to the
        /// activators, and the sequence is enumerated more than once.
        /// </summary>
        private readonly IEnumerable<int> _iconsOnReel;
        private readonly int _stopDelay;
        private readonly bool _showAnticipation;
        private readonly IAnticipationConfig _config;
        private readonly bool _accelerateReel;
        private readonly IReelSoundModel _sounds;
        /// <summary>
        /// May be null, in which case no activator is started; otherwise it needs an entry for
        /// every anticipation icon.
        /// </summary>
        private readonly IList<IReelAnimationActivator> _anticipatorActivators;

        internal SingleReelStopAction(ReelEngine engine, int reelId, IEnumerable<int> iconsOnReel,
            int stopDelay, bool showAnticipation, IAnticipationConfig config,
            bool accelerateReel, IReelSoundModel sounds, IList<IReelAnimationActivator> anticipatorActivators)
        {
            _engine = engine;
            _reelId = reelId;
            _iconsOnReel = iconsOnReel;
            _stopDelay = stopDelay;
            _showAnticipation = showAnticipation;
            _config = config;
            _accelerateReel = accelerateReel;
            _sounds = sounds;
            _anticipatorActivators = anticipatorActivators;
        }

        protected override AbstractIntervalAction Build()
        {
            var actions = new List<AbstractIntervalAction>();
            actions.Add(new DelayAction(_stopDelay));
            actions.Add(new ReelStopAction(_engine, _reelId, _iconsOnReel));

            if (_showAnticipation)
            {
                // Anticipators are triggered only after this reel has reported its stop.
                actions.Add(new WaitForReelStop(_engine, _reelId));

                for (var i = 0; i < _config.AnticipationIcons.Length; i++)
                {
                    actions.AddRange(ShowAnticipator(i));
                }
            }

            if (_accelerateReel)
            {
                var speed = new Evtero.Vector2D(0, _config.AnticipatedSpinSpeed);
                actions.Add(new PlaySoundAction(_sounds.GetReelAccelerationSound()));
                actions.Add(new ChangeVelocityFromReelAction(_engine, _reelId,
                    speed, _config.AcceleratedDuration));
            }

            return new SeriesAction(actions);
        }

        protected IEnumerable<AbstractIntervalAction> ShowAnticipator(int index)
        {
            var res = new List<AbstractIntervalAction>();
            var anticipatedIconId = _config.AnticipationIcons[index];

            // An icon absent from this reel yields no actions, so neither its activator nor its
            // sound runs.
            if (!_iconsOnReel.Contains(anticipatedIconId))
            {
                return res;
            }

            // This yields the row of the first matching icon on the reel.
            var iconPosition = _iconsOnReel.ToList().IndexOf(anticipatedIconId);
            res.Add(new FuncAction(() =>
                {
                    if (_anticipatorActivators == null)
                    {
                        return;
                    }
                    // Every group whose reel list contains this reel gets its activator started,
                    // not only group index, and each receives the same icon id and index. For
                    // example, if reel 2 is listed in groups 0 and 1 and shows group 0's icon,
                    // both activators start with index 0.
                    for (var i = 0; i < _config.AnticipationIcons.Length; i++)
                    {
                        if (Array.IndexOf(_config.AnticipationReels[i], _reelId) != -1)
                        {
                            _anticipatorActivators[i].Start(_reelId, iconPosition, anticipatedIconId, index);
                        }
                    }
                }));

            res.Add(new PlaySoundAction(_sounds.GetAnticipatorSound(_reelId, index)));
            return res;
        }
    }
}
