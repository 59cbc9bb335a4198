/*
 * Hooks up the scatter win path. The reel stop that leads to a scatter uses a regular slot stop,
 * and reaching the scatter state from a stop or from a bonus plays the same scatter line
 * animation.
 */
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using System.Linq;
using Evtero.Actions;
using Plugin.Common.Slot.Actions.Lines;
using Plugin.Common.Slot.Actions.Stop;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;

namespace Plugin.Common.Slot.Actions.Components
{
	internal class ScatterAnimationComponent : AnimationComponentBase
	{
		public override void Initialize()
		{
			base.Initialize();
			GameStateMachine.MakeRequestToStopScatter<SpinResponse>().SetLazyAnimation(CheckAnticipationsBehavior);
			GameStateMachine.StopToScatter<SpinResponse>().SetLazyAnimation(BuildScatterLineAnimation);
			GameStateMachine.BonusToScatter<SpinResponse>().SetLazyAnimation(BuildScatterLineAnimation);
		}

		protected virtual AbstractIntervalAction BuildScatterLineAnimation(SpinResponse response)
		{
			// Built with the regular spin config, the regular win and start spin sounds, the
			// repeated mode string and every scatter icon index from the slot params.
			return new ScatterLineAction(
				MachineEnvironment.ReelEngine,
				response.ViewReels,
				response.WinLines,
				MachineEnvironment.LineModel,
				MachineEnvironment.LineRenderObject,
				GetRegularSpinConfig(),
				"repeated",
				GetRegularSoundModel().GetWinSound(),
				GetRegularSoundModel().GetStartSpinSound(),
				MachineEnvironment.SlotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList());
		}

		protected virtual AbstractIntervalAction CheckAnticipationsBehavior(SpinResponse response)
		{
			// Uses the same regular stop as a plain spin, so anticipation on a scatter spin
			// follows the shared anticipation config.
			return new SlotStopAction(MachineEnvironment.ReelEngine, response.ViewReels, GetRegularSpinConfig(), MachineEnvironment.GameConfig.AnticipationConfig, GetRegularSoundModel(), MachineEnvironment.AnticipatorActivator);
		}
	}
}
