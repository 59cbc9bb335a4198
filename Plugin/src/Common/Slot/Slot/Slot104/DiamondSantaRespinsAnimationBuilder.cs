/*
 * Connects each respin state transition to an action built by DiamondSantaAnimationFactory.
 * Configs, sound models and the reel engine come from the shared RespinsAnimationContext, and
 * reels and wins come from the current SpinResponse. Every step uses the free-spin config; all but
 * the begin step use the free-spin sound model, and the begin step passes the regular one. The
 * first stop and the stops between respins play the same win animation, while the final stop
 * applies the wilds before the last win animation.
 */
using Evtero.Actions;
using Plugin.Common.Slot.RespinsSlot;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot104
{
    internal class DiamondSantaRespinsAnimationBuilder : IRespinsAnimationBuilder
    {
        private readonly DiamondSantaAnimationFactory _factory;
        private readonly RespinsAnimationContext _context;

        public DiamondSantaRespinsAnimationBuilder( DiamondSantaAnimationFactory factory, RespinsAnimationContext context )
        {
            _factory = factory;
            _context = context;
        }

        public AbstractIntervalAction RespinsRecoveryAnimation( SpinResponse current )
        {
            // restoredIconsIndexes is read when this method is called.
            // DiamondSantaRespinsAnimationComponent sets it to null after restoring at game start,
            // and after that the action returned here restores nothing.
            return _factory.CreateRespinRecoveryAnimation( current.ViewReels, _context.SpinResult.restoredIconsIndexes );
        }

        public AbstractIntervalAction RespinsToMakeRequestAnimation( SpinResponse current )
        {
            return _factory.CreateStartRespinPlan( _context.ReelsGame.GameConfig.FreeSpinConfig,
                                                   _context.GameEnvironment.FreeSpinSoundModel,
                                                   _context.ReelsGame.GameConfig.AnticipationConfig );
        }

        public AbstractIntervalAction MakeRequestToStopBeginRespinsAnimation( SpinResponse current )
        {
            // ParallelAction runs both at once; the begin action built by the factory is empty.
            return new ParallelAction(
                _factory.CreateBeginRespinAnimation( _context.ReelsGame.GameConfig.FreeSpinConfig, _context.GameEnvironment.RegularSpinSoundModel ),
                _factory.CreateStopRespinPlan( current.ViewReels, 
                                               _context.GameEnvironment.ReelEngine, 
                                               _context.ReelsGame.GameConfig.AnticipationConfig, 
                                               _context.ReelsGame.GameConfig.FreeSpinConfig,
                                               _context.GameEnvironment.FreeSpinSoundModel ) );
        }

        public AbstractIntervalAction StopToBeginRespinsAnimation( SpinResponse current )
        {
            // Same win animation as between respins: new expanding wilds grow, then the wins are
            // shown if there are any.
            return _factory.CreateRespinWinAnimation( current.WinLines, current.ViewReels, 
                                                      _context.ReelsGame.GameConfig.FreeSpinConfig, 
                                                      _context.GameEnvironment.FreeSpinSoundModel );
        }

        public AbstractIntervalAction MakeRequestToStopRespinsAnimation( SpinResponse current )
        {
            return _factory.CreateStopRespinPlan( current.ViewReels,
                                                  _context.GameEnvironment.ReelEngine, 
                                                  _context.ReelsGame.GameConfig.AnticipationConfig, 
                                                  _context.ReelsGame.GameConfig.FreeSpinConfig, 
                                                  _context.GameEnvironment.FreeSpinSoundModel );
        }

        public AbstractIntervalAction StopToRespinsAnimation( SpinResponse current )
        {
            return _factory.CreateRespinWinAnimation(current.WinLines, current.ViewReels, 
                                                      _context.ReelsGame.GameConfig.FreeSpinConfig, 
                                                      _context.GameEnvironment.FreeSpinSoundModel);
        }

        public AbstractIntervalAction StopToEndRespinsAnimation( SpinResponse current )
        {
            // ApplyWilds runs before the last win animation, and the next spin counts as free when
            // the response lists any free spins.
            return new SequenceAction(
                _factory.CreateEndOfRespinAnimation( current.ViewReels ),
                _factory.CreateLastWinAnimation( current.WinLines, current.ViewReels,
                                                 current.FreeSpins.Count > 0,
                                                 _context.ReelsGame.GameConfig.FreeSpinConfig,
                                                 _context.GameEnvironment.FreeSpinSoundModel ) );
        }
    }
}
