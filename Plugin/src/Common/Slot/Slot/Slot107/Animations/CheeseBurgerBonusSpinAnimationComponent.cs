/*
 * Builds the bonus-spin animation by overriding the multi-engine base's bonus hook. The bonus line
 * action gets the indexes of the slot's bonus icons, and the per-engine anticipation stops run in
 * parallel so that no engine waits on another. The component that switches the animation engine
 * off is handed in through the constructor.
 */
using System.Linq;
using Evtero.Actions;
using Plugin.Common.Slot.Actions.Anticipators;
using Plugin.Common.Slot.Actions.Lines;
using Plugin.Common.Slot.MultiEngine;
using Plugin.Common.Slot.MultiEngine.Actions;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot107.Animations
{
    /// <summary>
    /// Bonus line animation, then stopping anticipation on every engine, then turning the animation
    /// engine off.
    /// </summary>
    internal class CheeseBurgerBonusSpinAnimationComponent : MultiEngineBonusSpinAnimationComponent
    {
        /// <summary>
        /// Supplies the disable step that closes the series.
        /// </summary>
        private readonly CheeseBurgerAnimReelEngineComponent _animReelEngineComponent;

        public CheeseBurgerBonusSpinAnimationComponent(CheeseBurgerAnimReelEngineComponent animReelEngineComponent)
        {
            _animReelEngineComponent = animReelEngineComponent;
        }

        protected override AbstractIntervalAction CreateBonusAnimation(SpinResponse response)
        {
            // The same index i selects the engine, its anticipator activator and its game config,
            // so these three base-class collections must line up engine by engine. The disable
            // step runs only once every anticipation stop has finished.
            return new SeriesAction(new BonusLineAction(MachineEnvironment.ReelEngine,
                response.ViewReels,
                response.WinLines,
                MachineEnvironment.LineModel,
                MachineEnvironment.LineRenderObject,
                GetRegularSpinConfig(),
                "repeated",
                GetRegularSoundModel().GetWinSound(),
                MachineEnvironment.SlotParams.BonusIcons.Select(icon => icon.IconIndex).ToList()),
                MultiEngineUtils.CreateAllEnginesParallelAction(_reelEngines, i => new StopAnticipationAction(_reelEngines[i], _anticipatorActivators[i], _gameConfigs[i].AnticipationConfig)),
                _animReelEngineComponent.DisableAnimEngine);
        }
    }
}
