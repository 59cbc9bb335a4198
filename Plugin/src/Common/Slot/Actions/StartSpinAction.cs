/*
 * Builds, when the action first begins, a sequence of four steps: stop reel anticipation, clear
 * the drawn win lines, start a looped sound, then spin the reels. BaseAction runs this sequence as
 * its inner action, and the action counts as done when the sequence is done. The constructor only
 * stores its dependencies. They are read when Build runs.
 */
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.Actions.Anticipators;
using Plugin.Common.Slot.Actions.Lines;
using Plugin.Common.Slot.Actions.Sounds;
using Plugin.Common.Slot.Actions.Spin;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Actions
{
    internal class StartSpinAction : BaseAction
    {
        /// <summary>
        /// The fields are protected, so a subclass that overrides Build can reuse them.
        /// </summary>
        protected readonly ReelEngine _engine;
        /// <summary>
        /// StopAnticipationAction receives this list together with the engine and the anticipation
        /// config.
        /// </summary>
        protected readonly IList<IReelAnimationActivator> _anticipatorActivator;
        protected readonly IAnticipationConfig _config;
        protected readonly IReelsLinesObject _lineRenderer;
        protected readonly BaseSoundSceneObject _sound;
        protected readonly ISpinConfig _spinConfig;

        /// <summary>
        /// Arguments are stored without checks and reach the inner actions only when Build runs.
        /// </summary>
        public StartSpinAction(ReelEngine engine,
                               IList<IReelAnimationActivator> anticipatorActivator,
                               IAnticipationConfig config,
                               IReelsLinesObject lineRenderer,
                               BaseSoundSceneObject sound,
                               ISpinConfig spinConfig)
        {
            _engine = engine;
            _anticipatorActivator = anticipatorActivator;
            _config = config;
            _lineRenderer = lineRenderer;
            _sound = sound;
            _spinConfig = spinConfig;
        }

        protected override AbstractIntervalAction Build()
        {
            // Order matters. Anticipation stops and lines clear before the looped sound starts and
            // the reels spin.
            return new SequenceAction(new StopAnticipationAction(_engine, _anticipatorActivator, _config),
                                      new ClearLinesAction(_lineRenderer),
                                      new PlaySoundLoopedAction(_sound),
                                      new SpinAction(_engine, _spinConfig));
        }
    }
}
