/*
 * Shakes the side and bottom slot frame objects in parallel with the stopping request, but only
 * for spins whose result carries wild icon info. Both objects are found once in Initialize and
 * captured by the lazy action, which checks the current spin result each time it is evaluated.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot55
{
	internal class ShakeSlotComponent : EnvironmentComponent
	{
		private BaseReelsGame _reelsGame;
		private SceneObject _scene;
		private ResponseWrapper _responseWrapper;


		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			
		}

		public override void Load(LoadContext context)
		{
			base.Load(context);
			_responseWrapper = context.ResponseWrapper;
			_reelsGame = context.ReelsGame;
			_scene = context.Scene;
		}

		public override void Initialize()
		{
			base.Initialize();
			// These lookups run once. The same objects then receive the "shake" event on every
			// qualifying spin.
			var shakeObject = _scene.FindById<SceneObject>("slot_side_shake");
			var shakeBotObject = _scene.FindById<SceneObject>("slot_bot_shake");
			var parallelAction = _reelsGame.GameLogic.MakeRequestToStoppingNextProcess;
			var lazyAction = new LazyAction(() =>
			{
				// This is evaluated lazily per stopping request. Spins without wild info get an
				// empty action and no shake.
				if (_responseWrapper.SpinResult.wildIconInfo == null)
					return new EmptyAction();

				return new FuncAction(() =>
				{
					shakeObject.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("shake")));
					shakeBotObject.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("shake")));
				}, true);
			});
			_reelsGame.GameLogic.AddParallelAction(parallelAction, lazyAction);
		}
	}
}
