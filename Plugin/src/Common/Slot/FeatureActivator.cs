/*
 * Drives a feature scene object's state machine from reel animation calls by posting named events
 * to it. Start posts either a per-reel cycle event or the name convention's start state, and Stop
 * always posts the convention's stop state. AnimationDuration reads the length of the start
 * state's enter action, looked up under the same start-state name that Start posts.
 */
using Evtero;
using Evtero.Events;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot
{
	public class FeatureActivator : IReelAnimationActivator
	{
		private SceneObject _feature;
		private IReelAnimationNameConvention _nameConvention;
		public static int CycleAnimation = int.MaxValue;

		public FeatureActivator(SceneObject feature, IReelAnimationNameConvention nameConvention)
		{
			_feature = feature;
			_nameConvention = nameConvention;
		}

		public FeatureActivator(SceneObject feature)
			:this(feature, new FeatureNameConvention())
		{}

		public ReelEngine Engine { get; set; }

		public void Deinitialize()
		{
		}

		/// <summary>
		/// For the cycle value on reel 2 the event is "cycle2"; any other number is mapped by the
		/// name convention.
		/// </summary>
		public void Start(int reelNum, int iconPosition, int iconIndex, int animationNum)
		{
			var currentEvent = animationNum == CycleAnimation ?
				FastString.Make(string.Format("cycle{0}", reelNum)) :
				_nameConvention.GetStartStateName(animationNum);

			_feature.StateMachine.PostEvent(new ParamEvent<FastString>(currentEvent));
		}

		public void Stop(int reelNum, int iconPosition, int iconIndex, int animationNum)
		{
			// All four arguments are ignored: every reel and icon posts the same stop event.
			_feature.StateMachine.PostEvent(new ParamEvent<FastString>(_nameConvention.GetStopStateName()));
		}

		public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
		{
			var startState = _feature.StateMachine.FindStateById<Evtero.States.State>(_nameConvention.GetStartStateName(animationNumber));
			// A start state with no enter action counts as lasting zero.
			if (startState.EnterAction == null) return 0;
			return startState.EnterAction.Duration;
		}
	}
}
