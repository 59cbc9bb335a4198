/*
 * Runs the grill-master feature after a spin as a runner component. Load builds the animation with
 * the footer, and Initialize binds it and looks up the game state machine. Run reads the feature
 * data from the current spin response and, when there is any, plays the animation steps in order
 * while holding the awaiter. When free spins end, the master is sent away through FinishFromIdle.
 */
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Events;
using Plugin.Common.Slot.Footer;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot85
{
    internal class KingOfGrillManAnimationComponent : SlotComponent, IRunnerComponent
    {
        private readonly FooterComponent _footerComponent;

        private KingOfGrillFooter _footer;

        private KingOfGrillManAnimation _animation;

        private ReelsEngine.BaseGame.BaseReelsGame _reelsGame;

        private ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse> _gameStateMachine;

        private GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame> _gameScene;

        /// <summary>
        /// Read from the Stop state on each access, so every use in Run sees that state's current
        /// response.
        /// </summary>
        private SpinResponse CurrentResponse
        {
            get
            {
                return _gameStateMachine.Stop.CurrentResponse;
            }
        }

        public KingOfGrillManAnimationComponent(FooterComponent footerComponent)
        {
            _footerComponent = footerComponent;
        }

        public override void Load(LoadContext context)
        {
            _footer = (KingOfGrillFooter)_footerComponent.Footer;
            _animation = new KingOfGrillManAnimation(context, _footer);
            _gameScene = (context.GameScene as GraphicsSlotGame<BaseReelsGame>);
            _reelsGame = context.ReelsGame;
        }

        public override void Initialize()
        {
            _animation.Initialize(_reelsGame);
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
            _footer.OffSetFsBorder();
        }

        public override void Subscribe()
        {
            _reelsGame.EndFreeSpins += ReelsGameOnEndFreeSpins;
        }

        /// <summary>
        /// The null check covers unsubscribing when Load never ran.
        /// </summary>
        public override void Unsubscribe()
        {
            if (_reelsGame != null)
            {
                _reelsGame.EndFreeSpins -= ReelsGameOnEndFreeSpins;
            }
        }

        private void ReelsGameOnEndFreeSpins(ReelsEngine.EventArgs.FreeSpins.End end)
        {
            _animation.FinishFromIdle();
        }

        public async void Run(Awaiter<bool> awaiter)
        {
            // isFreeSpins is true only when free spins remain and their count differs from
            // giftFreeSpins; with 5 and 5 it is false, so FinishAnimation hides the master. The
            // background sound plays only outside free spins and auto spins.
            bool isFreeSpins = CurrentResponse.FreeSpins.Count > 0 && CurrentResponse.FreeSpins.Count != CurrentResponse.giftFreeSpins;
            bool playBgSound = CurrentResponse.FreeSpins.Count <= 0 && !_gameScene.SlotStateListener.IsAutoSpins;
            KingOfGrillManDto dto = KingOfGrillManDto.Read(CurrentResponse, _gameScene.SlotStateListener);
            // Without feature data the method returns without touching the awaiter or the footer.
            if (dto != null)
            {
                _footerComponent.Footer.ToBusySpin();
                // AddRef holds the awaiter for the whole sequence, and Release runs only after the
                // win message is sent, so the game waits for the animation.
                awaiter.AddRef();
                await _animation.StartAnimation(dto, playBgSound);
                await _animation.GrillAnimation(dto);
                // Boom, X2 and X3 passes run only when the response has positions for them, always
                // in this order.
                if (dto.BoomPositions.Count > 0)
                {
                    await _animation.BoomAnimation(dto);
                }
                if (dto.X2Positions.Count > 0)
                {
                    await _animation.X2Animation(dto);
                }
                if (dto.X3Positions.Count > 0)
                {
                    await _animation.X3Animation(dto);
                }
                await _animation.FinishAnimation(dto, !isFreeSpins);
                base.MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(CurrentResponse.WinAmount, CurrentResponse.FreeSpinsAmount), null);
                awaiter.Release();
                
            }
        }
    }
}
