/*
 * Builds three sticky-wild systems on the reel engine's entity engine, one each for acceleration
 * interpolation, braking calculation and velocity components. ProcessEnvironment creates and
 * registers them, and Unload unregisters them. A shared flag keeps registration and unregistration
 * paired, so neither runs twice in a row.
 */
using Evtero.Entities;
using ReelsEngine.Components;

namespace Plugin.Common.Slot.EnvironmentComponents
{
    class StickyIconComponent : EnvironmentComponent
    {
        private AbstractSystem _antiAccelerationSystem;
        private AbstractSystem _antiBreakingSystem;
        private AbstractSystem _antiMovementSystem;

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // The three systems share update order 101 and each works on one reel motion
            // component: acceleration, braking or velocity.
            UnRegisterWildStickySystems();
            _antiAccelerationSystem = new ReelEngineExtentions.StickyWildSystem(environment.ReelEngine.EntitiesEngine, ComponentNames.AccelerationInterpolate) { UpdateOrder = 101 };
            _antiBreakingSystem = new ReelEngineExtentions.StickyWildSystem(environment.ReelEngine.EntitiesEngine, ComponentNames.BrakingCalculationInfo) { UpdateOrder = 101 };
            _antiMovementSystem = new ReelEngineExtentions.StickyWildSystem(environment.ReelEngine.EntitiesEngine, ComponentNames.Velocity) { UpdateOrder = 101 };

            // Calling ProcessEnvironment again unregisters the old systems above and registers the
            // new ones.
            RegisterWildStickySystems();
        }

        /// <summary>
        /// If ProcessEnvironment never ran, the flag is still false and this does nothing.
        /// </summary>
        public override void Unload(Slot.LoadContext context)
        {
            UnRegisterWildStickySystems();
        }

        protected void RegisterWildStickySystems()
        {
            // A second call while registered returns at once, so each system is registered at most
            // once per cycle.
            if (_isRegistred)
            {
                return;
            }
            _isRegistred = true;
            _antiAccelerationSystem.Register();
            _antiBreakingSystem.Register();
            _antiMovementSystem.Register();
        }

        protected void UnRegisterWildStickySystems()
        {
            if (!_isRegistred)
            {
                return;
            }
            _isRegistred = false;
            _antiAccelerationSystem?.Unregister();
            _antiBreakingSystem?.Unregister();
            _antiMovementSystem?.Unregister();
        }

        /// <summary>
        /// Starts false, so the first ProcessEnvironment's unregister call returns before touching
        /// the still-null systems.
        /// </summary>
        private bool _isRegistred;
    }
}
