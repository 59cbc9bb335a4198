/*
 * Connects the regular spin cycle of the state machine, from idle through request and stop back to
 * idle, to reel and line animations. Start and stop use the regular spin config and sound model
 * from the base class. After a regular spin, the line animation depends on whether autospins are
 * active. The wild and bonus icon indexes gathered once in Initialize feed the regular line
 * animation.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Plugin.Common.Slot.Actions.Lines;
using Plugin.Common.Slot.Actions.Spin;
using ReelsEngine;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Actions.Components
{
	internal class RegularSpinAnimationComponent : AnimationComponentBase
	{
		protected List<int> _wildsIconsIndexes;
		protected List<int> _bonusIconsIndexes;

		public override void Initialize()
		{
			base.Initialize();
			GameStateMachine.IdleToMakeRequest.SetLazyAnimation(CreateStartSpinAction);
			GameStateMachine.MakeRequestToStopRegularSpin<SpinResponse>().SetLazyAnimation(CreateSlotStopAction);
			GameStateMachine.RegularSpinToIdle<SpinResponse>().SetLazyAnimation(r => GetLineAniamtion(r, GetRegularSoundModel()));

			// The two lambdas below share this variable. Each entry to MakeRequest replaces it
			// with a fresh wait-for-stop action, and an immediate stop returns that same action,
			// so it waits on the spin in progress.
			AbstractIntervalAction waitForStopAction = null;
			GameStateMachine.MakeRequest.EnterAction = new FuncAction(() => waitForStopAction = ReelsEngine.BaseGame.ActionPlans.Spin.WaitForSlotStop(MachineEnvironment.ReelEngine));
			// The lambda reads the variable when it is invoked, not when it is registered. If it
			// runs before MakeRequest has ever been entered, it returns null.
			GameStateMachine.ImmediatelyStopToStop<SpinResponse>().SetLazyAnimation(() => waitForStopAction);

			// These lists are filled after the transitions are registered. Line animations that
			// use them must not be built before Initialize finishes.
			_wildsIconsIndexes = MachineEnvironment.SlotParams.WildIcons.Select(icon => icon.IconIndex).ToList();
			_bonusIconsIndexes = MachineEnvironment.SlotParams.BonusIcons.Select(icon => icon.IconIndex).ToList();
		}

		protected virtual AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
		{
			return new RegularSpinLineAction(MachineEnvironment.ReelEngine,
			                                 response.ViewReels,
			                                 response.WinLines,
			                                 MachineEnvironment.LineModel,
			                                 MachineEnvironment.LineRenderObject,
			                                 GetRegularSpinConfig(),
			                                 "repeated",
			                                 _wildsIconsIndexes,
			                                 _bonusIconsIndexes,
			                                 soundModelFactory.GetWinSound());
		}

		protected virtual AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
		{
			// Autospin lines take the free spin config instead of the regular one. They get no
			// view reels and no wild or bonus indexes.
			return new AutoSpinLineAction(MachineEnvironment.ReelEngine,
			                              response.WinLines,
			                              MachineEnvironment.LineModel,
			                              MachineEnvironment.LineRenderObject,
			                              MachineEnvironment.GameConfig.FreeSpinConfig,
			                              soundModelFactory.GetWinSound());
		}

		protected virtual AbstractIntervalAction CreateStartSpinAction()
		{
			return new StartSpinAction(MachineEnvironment.ReelEngine, MachineEnvironment.AnticipatorActivator, MachineEnvironment.GameConfig.AnticipationConfig, MachineEnvironment.LineRenderObject, GetRegularSoundModel().GetStartSpinSound(), GetRegularSpinConfig());
		}

		protected virtual AbstractIntervalAction CreateSlotStopAction(SpinResponse r)
		{
			return new Stop.SlotStopAction(MachineEnvironment.ReelEngine, r.ViewReels, GetRegularSpinConfig(), MachineEnvironment.GameConfig.AnticipationConfig, GetRegularSoundModel(), MachineEnvironment.AnticipatorActivator);
		}

		private AbstractIntervalAction GetLineAniamtion(SpinResponse response, IReelSoundModel soundModelFactory)
		{
			// _slotState is read each time the animation is built, so turning autospins on or off
			// changes the next return to idle.
			if (!_slotState.IsAutospins)
				return CreateLineAnimation(response, soundModelFactory);

			return CreateAutoSpinsLineAnimation(response, soundModelFactory);
		}
	}
}
