/*
 * Wires the free spin, gift spin and scatter-to-free-spin transitions of the game state machine to
 * animation builders. Initialize registers factory methods that take spin responses, not finished
 * actions. Free spin stops use the free spin config and sound model only while a free spin run is
 * continuing; otherwise they use the regular ones from the base class. Line animations differ only
 * in the spin config handed to BuildFreeSpinLineAction. Every builder is virtual, so a subclass
 * can replace one animation without rewiring the transitions.
 */
using System.Linq;
using Evtero.Actions;
using Plugin.Common.Slot.Actions.Lines;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Actions.Components
{
	internal class FreeSpinAnimationComponent : AnimationComponentBase
	{
		public override void Initialize()
		{
			base.Initialize();
			// Stopping reels during a free spin picks its config by comparing the current and
			// previous responses, as MakeRequestToStopFreeSpinsAnimation shows.
			GameStateMachine.MakeRequestToStopFreeSpin<SpinResponse>().SetLazyAnimation(MakeRequestToStopFreeSpinsAnimation);
			GameStateMachine.MakeRequestToStopBeginFreeSpin<SpinResponse>().SetLazyAnimation(CreateMakeRequestToStopBeginFreeSpinAnimation);
			// Gift spin stops use the gift spin config but the free spin sound model.
			GameStateMachine.MakeRequestToStopBeginGift<SpinResponse>().SetLazyAnimation(r => CreateSlotStopAction(r, MachineEnvironment.GameConfig.GiftSpinConfig, MachineEnvironment.FreeSpinSoundModel));
			GameStateMachine.MakeRequestToStopGift<SpinResponse>().SetLazyAnimation(r => CreateSlotStopAction(r, MachineEnvironment.GameConfig.GiftSpinConfig, MachineEnvironment.FreeSpinSoundModel));
			GameStateMachine.MakeRequestToStopGift<SpinResponse>().SetLazyAnimation(r => CreateSlotStopAction(r, MachineEnvironment.GameConfig.GiftSpinConfig, MachineEnvironment.FreeSpinSoundModel));
			// Starting a free spin and starting a gift spin differ only in the spin config. Both
			// use the free spin start sound.
			GameStateMachine.FreeSpinToMakeRequest.SetLazyAnimation(() => CreateStartSpinAnimation(MachineEnvironment.GameConfig.FreeSpinConfig));
			GameStateMachine.GiftSpinToMakeRequest.SetLazyAnimation(() => CreateStartSpinAnimation(MachineEnvironment.GameConfig.GiftSpinConfig));
			// Free spin results, the last free spin and the first gift spin all show lines with
			// the free spin config. Later gift spins and the last gift spin use the gift spin
			// config.
			GameStateMachine.StopToFreeSpin<SpinResponse>().SetLazyAnimation(CreateFreeSpinAnimation);
			GameStateMachine.StopToEndFreeSpin<SpinResponse>().SetLazyAnimation(CreateFreeSpinAnimation);
			GameStateMachine.StopToBeginGiftSpin<SpinResponse>().SetLazyAnimation(CreateFreeSpinAnimation);
			GameStateMachine.StopToGiftSpin<SpinResponse>().SetLazyAnimation(CreateGiftFreeSpinAnimation);
			GameStateMachine.StopToEndGiftFreeSpin<SpinResponse>().SetLazyAnimation(CreateGiftFreeSpinAnimation);

			// Entering free spins plays the scatter animation rather than a plain line animation,
			// whether the entry comes from a stop or from a bonus.
			GameStateMachine.StopToBeginFreeSpin<SpinResponse>().SetLazyAnimation(CreateScatterAnimation);
			GameStateMachine.BonusToBeginFreeSpin<SpinResponse>().SetLazyAnimation(CreateScatterAnimation);
			// The popup call is wrapped in a lambda, so FreeSpinEndComponent.AddPopupAction runs
			// only when the wrapper invokes it, not during Initialize.
			GameStateMachine.EndOfFreeSpins.EnterAction = new NoWinLineTooltips.GCFriendlyLazyAction(() => FreeSpinEndComponent.AddPopupAction());
			// Entering BeginFreeSpins calls GameStateMachine.Resume straight away, with no
			// animation of its own.
			GameStateMachine.BeginFreeSpins.EnterAction = new FuncAction(GameStateMachine.Resume);
		}

		/// <summary>
		/// The stop that leads into free spins uses the regular config and sound model. The
		/// previous response is ignored.
		/// </summary>
		protected virtual Evtero.Actions.AbstractIntervalAction CreateMakeRequestToStopBeginFreeSpinAnimation(SpinResponse current, SpinResponse previous)
		{
			return CreateSlotStopAction(current, GetRegularSpinConfig(), GetRegularSoundModel());
		}

		protected virtual Evtero.Actions.AbstractIntervalAction CreateFreeSpinAnimation(SpinResponse response)
		{
			return BuildFreeSpinLineAction(response, MachineEnvironment.GameConfig.FreeSpinConfig);
		}

		protected virtual Evtero.Actions.AbstractIntervalAction CreateGiftFreeSpinAnimation(SpinResponse response)
		{
			return BuildFreeSpinLineAction(response, MachineEnvironment.GameConfig.GiftSpinConfig);
		}

		protected virtual Evtero.Actions.AbstractIntervalAction BuildFreeSpinLineAction(SpinResponse response, ReelsEngine.BaseGame.Config.ISpinConfig spinConfig)
		{
			return new FreeSpinLineAction(MachineEnvironment.ReelEngine, response.WinLines, MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, spinConfig, MachineEnvironment.FreeSpinSoundModel.GetWinSound());
		}

		/// <summary>
		/// This version uses the free spin config, unlike the scatter component's. It plays lines
		/// with the regular win and start spin sounds and all scatter icon indexes from the slot
		/// params.
		/// </summary>
		protected virtual Evtero.Actions.AbstractIntervalAction CreateScatterAnimation(SpinResponse response)
		{
			return new ScatterLineAction(
				MachineEnvironment.ReelEngine,
				response.ViewReels,
				response.WinLines,
				MachineEnvironment.LineModel,
				MachineEnvironment.LineRenderObject,
				MachineEnvironment.GameConfig.FreeSpinConfig,
				"repeated",
				GetRegularSoundModel().GetWinSound(),
				GetRegularSoundModel().GetStartSpinSound(),
				MachineEnvironment.SlotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList());
		}

		/// <summary>
		/// For example, a previous response with 3 free spins left gives the free spin config and
		/// sound, while a null previous gives the regular ones.
		/// </summary>
		protected virtual Evtero.Actions.AbstractIntervalAction MakeRequestToStopFreeSpinsAnimation(SpinResponse current, SpinResponse previous)
		{
			var isFreeSpinConfig = FreeSpinWasNotInterrupted(current, previous);
			var config = isFreeSpinConfig ? MachineEnvironment.GameConfig.FreeSpinConfig : GetRegularSpinConfig();
			var reelSoundModel = isFreeSpinConfig ? MachineEnvironment.FreeSpinSoundModel : GetRegularSoundModel();
			return CreateSlotStopAction(current, config, reelSoundModel);
		}

		protected virtual Evtero.Actions.AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ReelsEngine.BaseGame.Config.ISpinConfig spinConfig, ReelsEngine.IReelSoundModel soundModel)
		{
			// All stops share the engine, the anticipation config and the anticipator activator.
			// Only the spin config and sound model vary by caller.
			return new Stop.SlotStopAction(MachineEnvironment.ReelEngine, response.ViewReels, spinConfig, MachineEnvironment.GameConfig.AnticipationConfig, soundModel, MachineEnvironment.AnticipatorActivator);
		}

		protected virtual Evtero.Actions.AbstractIntervalAction CreateStartSpinAnimation(ReelsEngine.BaseGame.Config.ISpinConfig spinConfig)
		{
			return new StartSpinAction(MachineEnvironment.ReelEngine, MachineEnvironment.AnticipatorActivator, MachineEnvironment.GameConfig.AnticipationConfig, MachineEnvironment.LineRenderObject, MachineEnvironment.FreeSpinSoundModel.GetStartSpinSound(), spinConfig);
		}

		protected bool FreeSpinWasNotInterrupted(SpinResponse current, SpinResponse previous)
		{
			// True when previous exists and either it still had free spins, or it had none and
			// current begins a run. A previous Count of 0 with IsBegin false yields false.
			return previous != null && ((previous.FreeSpins.Count == 0 && current.FreeSpins.IsBegin) || previous.FreeSpins.Count > 0);
		}
	}
}
