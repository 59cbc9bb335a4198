/*
 * Registers two factories on game-state-machine transitions, each turning a spin response into an
 * animation action. The request-to-stop-bonus transition gets a reel stop, and the stop-to-bonus
 * transition gets the bonus win-line presentation. Both factories use the spin config and sound
 * model that the base helpers choose from the autospin flag at the moment the factory runs.
 */
using System.Linq;
using Evtero.Actions;
using Plugin.Common.Slot.Actions.Lines;
using Plugin.Common.Slot.Actions.Stop;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Actions.Components
{
    /// <summary>
    ///     Defines slot Bonus-view specific behaviour
    /// </summary>
    internal class BonusAnimationComponent : AnimationComponentBase
    {
        public override void Initialize()
        {
            base.Initialize();

            // base.Initialize must come first, since both factories call helpers that read the
            // slot state cached there.
            GameStateMachine.MakeRequestToStopBonus.SetLazyAnimation(CreateSlotStopAction);
            GameStateMachine.StopToBonus.SetLazyAnimation(CreateBonusAnimation);
        }

        protected virtual AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            return new SlotStopAction(
                MachineEnvironment.ReelEngine,
                response.ViewReels,
                GetRegularSpinConfig(),
                MachineEnvironment.GameConfig.AnticipationConfig,
                GetRegularSoundModel(),
                MachineEnvironment.AnticipatorActivator);
        }

        /// <summary>
        /// Bonus icons are passed as their icon indexes, so they can be compared with the drawable
        /// indexes read from the view reels.
        /// </summary>
        protected virtual AbstractIntervalAction CreateBonusAnimation(SpinResponse response)
        {
            return new BonusLineAction(
                MachineEnvironment.ReelEngine,
                response.ViewReels,
                response.WinLines,
                MachineEnvironment.LineModel,
                MachineEnvironment.LineRenderObject,
                GetRegularSpinConfig(),
                "repeated",
                GetRegularSoundModel().GetWinSound(),
                MachineEnvironment.SlotParams.BonusIcons.Select(icon => icon.IconIndex).ToList());
        }
    }
}
