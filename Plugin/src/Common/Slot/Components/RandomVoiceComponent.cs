/*
 * Builds an action that plays a random voice-over line on the random_voice scene object after a
 * spin whose win beats three times the total line bet.
 */
namespace Plugin.Common.Slot.Components
{
	using System;
	using BrivaRix.Common.Utils;
	using Evtero;
	using Evtero.Actions;
	using Evtero.Entities;
	using Evtero.Events;
	using Evtero.Scene;
	using ReelsEngine;
	using Slots.Common;
	using Slots.Common.Plugin.Model;

	internal class RandomVoiceComponent : SlotComponent
	{
		private ResponseWrapper _responseWrapper;
		private SceneObject _randomVoice;
		private readonly int _maxRandomVoices;
		private Random _random = new Random();

		private const int WIN_MULTIPLIER = 3;

		public RandomVoiceComponent(int count)
		{
			_maxRandomVoices = count;
		}

		public override void Load(Slot.LoadContext context)
		{
			base.Load(context);
			_responseWrapper = context.ResponseWrapper;
		}

		public override void OnGameSceneLoaded(SceneObject scene)
		{
			base.OnGameSceneLoaded(scene);
			_randomVoice = scene.FindById<SceneObject>("random_voice");
		}

		protected virtual bool CheckRandomVoiceConditions(SpinResult spinResult)
		{
			if(spinResult == null)
				return false;

			// The threshold is lines times bet value times three: 20 lines at bet 1 need a win
			// above 60, so exactly 60 does not trigger.
			return (spinResult.winAmount >  spinResult.linesCount * spinResult.bet.value * WIN_MULTIPLIER);
		}

		public void PlayRandomVoice()
		{
		}

		public AbstractIntervalAction GetRandomVoiceAction()
		{
			// The check runs when the action is built, not when it runs; failing it yields an
			// empty action.
			if(_responseWrapper == null || !CheckRandomVoiceConditions(_responseWrapper.SpinResult))
				return new EmptyAction();

			return new FuncAction(()=>
			{
				if (_randomVoice != null)
				{
					// Default is posted before the voice state; vo_N then has N from 0 up to one
					// less than the count given to the constructor.
					_randomVoice.PostStateMachineEvent("default");
					_randomVoice.PostStateMachineEvent("vo_" + _random.Next(0, _maxRandomVoices));
				}
			});
		}
	}
}
