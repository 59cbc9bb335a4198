/*
 * Plays the surprise-wild animation for a spin once the response holds wild positions and at least
 * one win line, announcing a popup first and then handing the built sequence to a runner
 * activator. Load creates the builder and activator, and Initialize wires the builder to the reels
 * game and fetches the state machine; Run depends on both, since CurrentResponse reads the state
 * machine's stop state.
 */
using BrivaRix.Common;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Graphics;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.ReelsSceneObjects;
using static Plugin.Common.Slot.Events.SlotEvents;
using Plugin.Common.Slot.Components;

namespace Plugin.Common.Slot.Slot.Slot105
{
	internal class TexasOilSurpriseWildsAmimationComponent : SlotComponent, IRunnerComponent
	{
		private readonly object _locker = new object();

		private BaseReelsGame _reelsGame;
		private GameStateMachine<SpinResponse> _gameStateMachine;
		private TexasOilSurpriseWildsAmimationBuilder _animationBuilder;
		private RunnerActionActivator _actionActivator;

		/// <summary>
		/// Read anew on each access, so Run sees whatever response the stop state holds at that
		/// moment.
		/// </summary>
		private SpinResponse CurrentResponse
		{
			get { return _gameStateMachine.Stop.CurrentResponse; }
		}

		public override void Load(LoadContext context)
		{
			_reelsGame = context.ReelsGame;
			_animationBuilder = new TexasOilSurpriseWildsAmimationBuilder(context);
			_actionActivator = new RunnerActionActivator(context.Scene, context.CancellationTokenSource.Token);
		}

		public override void Initialize()
		{
			_animationBuilder.Initialize(_reelsGame);
			_gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
		}

		public void Run(Awaiter<bool> awaiter)
		{
			// Nothing runs without wild positions or without a winning line.
			if (CurrentResponse == null || CurrentResponse.WildPositions == null || CurrentResponse.WildPositions.Count == 0 || CurrentResponse.WinLines.Count == 0)
			{
				return;
			}
			// This message goes out even when an animation is already running and the start below
			// is skipped.
			MachineEnvironment.EventAggregator.SendMessageAsync<PopupIsOpened>();
			// The lock and the started check stop the animation from being launched twice while
			// one is still running.
			lock (_locker)
			{
				if (!_actionActivator.IsAnimationStarted)
					_actionActivator.Start(_animationBuilder.BuildAnimation(CurrentResponse), awaiter);
			}
		}


	}
}
