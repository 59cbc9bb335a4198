/*
 * Overrides two hooks of the multi-engine free-spins base: the free-spin line animation and the
 * scatter animation. Each is wrapped in a series that ends with the animation-engine disable step.
 * The engine stays on for the whole line or scatter action and turns off only after it ends.
 */
using System.Linq;
using Evtero.Actions;
using Plugin.Common.Slot.Actions.Lines;
using Plugin.Common.Slot.MultiEngine.Actions;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot107.Animations
{
    /// <summary>
    /// Free-spin and scatter line animations end by turning the animation engine off.
    /// </summary>
    internal class CheeseBurgerFreeSpinsAnimationComponent : MultiEngineFreeSpinsAnimationComponent
    {
        /// <summary>
        /// Supplies the disable step that ends both series.
        /// </summary>
        private readonly CheeseBurgerAnimReelEngineComponent _animReelEngineComponent;

        public CheeseBurgerFreeSpinsAnimationComponent(CheeseBurgerAnimReelEngineComponent animReelEngineComponent)
        {
            _animReelEngineComponent = animReelEngineComponent;
        }

        /// <summary>
        /// The spin config comes from the caller, so its timing can differ from the regular config
        /// that the scatter path uses.
        /// </summary>
        protected override AbstractIntervalAction BuildFreeSpinLineAction(SpinResponse response, ISpinConfig spinConfig)
        {
            // The win sound comes from the free-spin sound model. Unlike the scatter action below,
            // this action receives no view reels and no icon filter.
            return new SeriesAction(new FreeSpinLineAction(MachineEnvironment.ReelEngine,
                    response.WinLines,
                    MachineEnvironment.LineModel,
                    MachineEnvironment.LineRenderObject,
                    spinConfig,
                    MachineEnvironment.FreeSpinSoundModel.GetWinSound()),
                _animReelEngineComponent.DisableAnimEngine
            );
        }

        protected override AbstractIntervalAction CreateScatterAnimation(SpinResponse response)
        {
            // Sounds and config come from the regular model, not the free-spin one. The scatter
            // icon indexes are read from the slot params each time this method is called.
            return new SeriesAction(new ScatterLineAction(MachineEnvironment.ReelEngine,
                response.ViewReels,
                response.WinLines,
                MachineEnvironment.LineModel,
                MachineEnvironment.LineRenderObject,
                GetRegularSpinConfig(),
                "repeated", GetRegularSoundModel().GetWinSound(),
                GetRegularSoundModel().GetStartSpinSound(),
                MachineEnvironment.SlotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList()),
                _animReelEngineComponent.DisableAnimEngine
            );
        }
    }
}
