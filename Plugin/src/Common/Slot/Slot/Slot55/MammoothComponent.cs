/*
 * Shows a scene animation alongside the stopping request whenever the spin result carries wild
 * icon info. Load builds the scene and picks the first timed "show" and "anim" state enter
 * actions; the latter is exposed as HideAction. Initialize attaches the scene, wraps the show
 * action with accelerate and decelerate messages, and registers a lazy parallel action. Unload
 * detaches the scene and Dispose releases it.
 */
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;
using Plugin.Common.Minigame;
using static Plugin.Common.Slot.Events.ReelsEvents;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot55
{
	internal class MammoothComponent : EnvironmentComponent
	{
		private readonly string _sceneName;

		private SceneObject _gameScene;
		private SceneObject _scene;

		private AbstractIntervalAction _actionToShow;

		private BaseReelsGame _reelsGame;
		private AbstractIntervalAction _hideAction;
		private ResponseWrapper _responseWrapper;

		public AbstractIntervalAction HideAction
		{
			get { return _hideAction; }
		}


		public override void ProcessEnvironment(MachineEnvironment environment)
		{
		}

		public MammoothComponent(string sceneName)
		{
			_sceneName = sceneName;
		}

		public override void Load(LoadContext context)
		{
			base.Load(context);
			_responseWrapper = context.ResponseWrapper;

			_gameScene = context.GameScene;
			_reelsGame = context.ReelsGame;

			_scene = SceneHelper.LoadScene(context.ContentManager, context.Game, _sceneName, "root");

			// Of each state list, only the first state whose enter action has a positive duration
			// is used. Zero-length states are skipped.
			var states = _scene.StateMachine.FindAllStatesById<State>("show");
			var hideStates = _scene.StateMachine.FindAllStatesById<State>("anim");
			// HideAction stays null when no "anim" state has a timed enter action.
			var hide = hideStates.FirstOrDefault(t => t.EnterAction.Duration > 0);
			if(hide != null)
				_hideAction = hide.EnterAction;

			var action = states.FirstOrDefault(t=> t.EnterAction.Duration > 0);
			if (action != null)
				_actionToShow = action.EnterAction;
			
			
		}

		public override void Initialize()
		{
			base.Initialize();

			_scene.DrawOrder = 10;

			_gameScene.AddChild(_scene);

			// Initialize requires Load to have found a timed "show" state. Otherwise _actionToShow
			// is null here.
			_actionToShow.Beginning += () => MachineEnvironment.EventAggregator.SendMessageAsync<Accelerate>();
			_actionToShow.Done += () => MachineEnvironment.EventAggregator.SendMessageAsync<Decelerate>();
			// The lazy action is evaluated when the stopping request runs. The check uses that
			// spin's result.
			_reelsGame.GameLogic.AddParallelAction(_reelsGame.GameLogic.MakeRequestToStoppingNextProcess, new LazyAction(() =>
			{
				// Without wild info this contributes an empty action, so nothing is shown and no
				// accelerate or decelerate messages fire.
				if (_responseWrapper.SpinResult.wildIconInfo == null)
					return new EmptyAction();

				return new FuncAction(()=> _scene.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("show"))), true);
			}));
		}

		public override void Unload(LoadContext context)
		{
			if (_gameScene != null)
			{
				// Unload only detaches. The scene object itself is disposed later in Dispose.
				_gameScene.RemoveChild(_scene, ComponentRemoveMode.RemoveIfUnused);
				_gameScene = null;
			}
			base.Unload(context);
		}

		public override void Dispose()
		{
			if (_scene != null)
			{
				_scene.Dispose();
				_scene = null;
			}
			base.Dispose();
		}
	}
}
