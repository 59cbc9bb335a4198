/*
 * Overrides the scatter hook of the multi-engine base. The scatter line action gets the view reels
 * and the win lines from the response, together with the indexes of the slot's scatter icons. It
 * is wrapped in a series so that the animation engine switches off only after the scatter lines
 * finish.
 */
using System.Linq;
using Evtero.Actions;
using Plugin.Common.Slot.Actions.Lines;
using Plugin.Common.Slot.MultiEngine.Actions;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot107.Animations
{
    /// <summary>
    /// Scatter line animation, followed by turning the animation engine off.
    /// </summary>
    internal class CheeseBurgerScatterAnimationComponent : MultiEngineScatterAnimationComponent
    {
        /// <summary>
        /// The injected component whose disable step closes the series.
        /// </summary>
        private readonly CheeseBurgerAnimReelEngineComponent _animReelEngineComponent;

        public CheeseBurgerScatterAnimationComponent(CheeseBurgerAnimReelEngineComponent animReelEngineComponent)
        {
            _animReelEngineComponent = animReelEngineComponent;
        }

        protected override AbstractIntervalAction BuildScatterLineAnimation(SpinResponse response)
        {
            // Both the win sound and the start-spin sound come from the regular sound model. The
            // scatter icon list is built again on every call.
            return new SeriesAction(new ScatterLineAction(MachineEnvironment.ReelEngine,
                response.ViewReels,
                response.WinLines,
                MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject,
                GetRegularSpinConfig(),
                "repeated",
                GetRegularSoundModel().GetWinSound(),
                GetRegularSoundModel().GetStartSpinSound(), MachineEnvironment.SlotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList()),
                _animReelEngineComponent.DisableAnimEngine
            );
        }
    }
}
