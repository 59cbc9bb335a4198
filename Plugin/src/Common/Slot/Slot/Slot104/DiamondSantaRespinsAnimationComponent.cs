/*
 * Sets up the respin animations. On Initialize it gets the respins state machine, builds the
 * factory with its wild and animation activators, creates the context and the builder, and
 * registers the builder with the machine. It also restores stuck wilds once, when InitGame is
 * first entered, if the spin result shows respins in progress.
 */
using Evtero;
using Evtero.Actions;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.RespinsSlot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot104
{
    internal class DiamondSantaRespinsAnimationComponent : RespinsAnimationComponent
    {
        private readonly DiamondSantaSlotParameters _parameters;
        private DiamondSantaAnimationFactory _factory;
        private RespinsStateMachine<SpinResponse> _machine;
        private RespinsAnimationContext _context;

        public DiamondSantaRespinsAnimationComponent( DiamondSantaSlotParameters parameters )
        {
            _parameters = parameters;
        }

        public override void Initialize()
        {
            _machine = LoadContext.GameEnvironment.GetGameStateMachine<RespinsStateMachine<SpinResponse>>();
            // The handler reads _factory and _context, which are assigned below, so InitGame must
            // not be entered before Initialize returns.
            _machine.InitGame.Entered += InitGameOnEntered;

            _factory = new DiamondSantaAnimationFactory(
                LoadContext.GameEnvironment.GetActionPlanBuilder<BaseActionPlanBuilder>(),
                _parameters,
                new DiamondSantaRespinsWildActivator( LoadContext.GameEnvironment.ReelEngine ),
                new DiamondSantaRespinsAnimationActivator( LoadContext.GameScene ),
                MachineEnvironment.EventAggregator);

            _context = new RespinsAnimationContext(LoadContext);

            var _animationBuilder = new DiamondSantaRespinsAnimationBuilder(_factory, _context);
            SetAnimation(_machine, _animationBuilder);
        }

        private void InitGameOnEntered()
        {
            // Unsubscribing first makes the restore run only on the first entry into InitGame.
            _machine.InitGame.Entered -= InitGameOnEntered;

            // Both a positive respin count and a restore list are needed. The list is then set to
            // null, so the builder's recovery step finds nothing and the wilds are not stuck
            // twice.
            if (_context.SpinResult.reSpinCount > 0 && _context.SpinResult.restoredIconsIndexes != null)
            {
                _factory.RespinRecovery(_context.SpinResult.restoredIconsIndexes);
                _context.SpinResult.restoredIconsIndexes = null;
            }
        }
    }
}
