/*
 * Drives the regular-spin win presentation for a machine with several reel engines. The engine at
 * CheeseBurgerConstants.AnimEngineIndex never spins and is only switched on to show line wins.
 * Initialize builds the list of spinning engines from the multi-engine environment before the base
 * class initializes, and the base reads that list through RotationReelEngines. Each line animation
 * is a series of steps. For regular spins the anim engine is enabled, the line action runs, and
 * the engine is disabled; for auto spins only the disabling step follows the line action.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Evtero.Actions;
using Plugin.Common.Slot.Actions.Lines;
using Plugin.Common.Slot.MultiEngine;
using Plugin.Common.Slot.MultiEngine.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot107.Animations
{
    internal class CheeseBurgerRegularSpinAnimationComponent : MultiEngineRegularSpinAnimationComponent
    {
        private readonly CheeseBurgerAnimReelEngineComponent _animReelEngineComponent;

        /// <summary>
        /// Filled before base.Initialize runs, so the base sees the list if it reads
        /// RotationReelEngines during its own initialization.
        /// </summary>
        private ReadOnlyCollection<ReelEngine> _rotationEngines;

        public CheeseBurgerRegularSpinAnimationComponent(CheeseBurgerAnimReelEngineComponent animReelEngineComponent)
        {
            _animReelEngineComponent = animReelEngineComponent;
        }

        public override void Initialize()
        {
            ReadOnlyCollection<ReelEngine> reelEngines = ((MultiEngineMachineEnvironment)MachineEnvironment).MultiReelEngines.ReelEngines;
            // Drops the engine by its position, so with four engines the spinning list holds
            // engines 0, 1 and 2 in their original order.
            _rotationEngines = new ReadOnlyCollection<ReelEngine>(reelEngines.Where((t, i) => i != CheeseBurgerConstants.AnimEngineIndex).ToList());

            base.Initialize();
        }

        protected override ReadOnlyCollection<ReelEngine> RotationReelEngines => _rotationEngines;

        protected override AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            // The line action runs on MachineEnvironment.ReelEngine, which
            // CheeseBurgerReelEngineComponent sets to the anim engine, so wins are drawn on that
            // engine while it is enabled.
            return new SeriesAction(_animReelEngineComponent.EnableAnimEngine, new RegularSpinLineAction(MachineEnvironment.ReelEngine,
                response.ViewReels, //view
                response.WinLines,
                MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, GetRegularSpinConfig(),
                "repeated", _wildsIconsIndexes, _bonusIconsIndexes, soundModelFactory.GetWinSound()), _animReelEngineComponent.DisableAnimEngine);
        }

        protected override AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            // There is no enable step here, unlike the regular-spin animation; after the auto-spin
            // line action the anim engine is only disabled.
            return new SeriesAction(new AutoSpinLineAction(MachineEnvironment.ReelEngine,
                response.WinLines,
                MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject,
                MachineEnvironment.GameConfig.FreeSpinConfig, soundModelFactory.GetWinSound()), _animReelEngineComponent.DisableAnimEngine);
        }
    }
}
