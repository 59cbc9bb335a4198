using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Footer;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot111
{
    /// <summary>
    /// After the spin stops on a random multiplier with a win, shows the multiplied win in the
    /// footer (Slot111SlotGame holds back the usual win message then) and hands the response to
    /// the random multiplier promotion.
    /// </summary>
    internal class Slot111RandomMultiplierComponent : SlotComponent, IRunnerComponent
    {
        private readonly FooterComponent _footerComponent;
        private BaseReelsGame _reelsGame;
        private GameStateMachine<SpinResponse> _gameStateMachine;

        public Slot111RandomMultiplierComponent(FooterComponent footerComponent)
        {
            _footerComponent = footerComponent;
        }

        private SpinResponse CurrentResponse
        {
            get { return _gameStateMachine.Stop.CurrentResponse; }
        }

        public override void Load(LoadContext context)
        {
            _reelsGame = context.ReelsGame;
        }

        public override void Initialize()
        {
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
        }

        public void Run(Awaiter<bool> awaiter)
        {
            if (CurrentResponse.RandomEventMultiplier <= 0 || CurrentResponse.WinAmount <= 0)
            {
                return;
            }

            _footerComponent.Footer.SetWin(CurrentResponse.WinAmount);
            CommunicationComponentsManager.SendMessage("RandomMultiplierPromoComponent", new PromoSlotComponentMessage(CurrentResponse));
        }
    }
}
