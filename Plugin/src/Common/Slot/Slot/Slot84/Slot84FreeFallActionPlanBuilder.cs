/*
 * A free-fall action plan builder that can play a random voice line after the bang animation. When
 * the total win is at least the total bet and a voice object exists, it returns a timed empty
 * action. When that action starts, it posts "default" and then a "vo_N" event to the voice's state
 * machine.
 */
using System;
using BrivaRix.Common.Utils;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero;
using Plugin.Common.Slot.Slot.Slot57;

namespace Plugin.Common.Slot.Slot.Slot84
{

    internal class Slot84FreeFallActionPlanBuilder : FreeFallActionPlanBuilder
    {
        private readonly SceneObject _randomVoice;
        private readonly int _maxRandomVoiceIndex;
        /// <summary>
        /// One generator per builder, shared by every voice pick this builder makes.
        /// </summary>
        private readonly Random _random = new Random();

        public Slot84FreeFallActionPlanBuilder(FreeFallReelsEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, IReelsIconsObject animRenderer, FastString animationName, FastString bangAnimName, float fallDelay, float reelsDelay, System.Collections.Generic.IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, System.Collections.Generic.List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, bool isNWays, SceneObject randomVoice, int maxRandomVoiceIndex) : base(engine, lineModel, lineRenderer, animRenderer, animationName, bangAnimName, fallDelay, reelsDelay, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator, isNWays)
        {
            _maxRandomVoiceIndex = maxRandomVoiceIndex;
            _randomVoice = randomVoice;
        }

        protected override AbstractIntervalAction BuildAfterBangAnimation(long totalWin, long totalBet)
        {
            // A win below the bet, or no voice object, adds nothing after the bang: an empty
            // action is returned at once.
            if (totalWin < totalBet || _randomVoice == null) return new EmptyAction();
            // The 10f duration alone sets how long the step lasts; the voice events are posted and
            // not awaited.
            var action = new TimedAction(new EmptyAction(), 10f);
            action.Beginning += () =>
            {
                _randomVoice.PostStateMachineEventAsync("default");
                // The upper bound of Random.Next is exclusive. With _maxRandomVoiceIndex 4, the
                // event is one of vo_0 to vo_3.
                _randomVoice.PostStateMachineEventAsync("vo_" + _random.Next(0, _maxRandomVoiceIndex));
            };
            return action;
        }
    }
}
