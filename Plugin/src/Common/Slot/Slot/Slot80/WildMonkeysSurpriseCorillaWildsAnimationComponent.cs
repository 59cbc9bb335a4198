/*
 * Starts the surprise-gorilla animation when a winning spin shows at least one surprise icon,
 * outside regular free spins. Load creates the animation, and Initialize initializes it and
 * fetches the state machine that CurrentResponse reads from. Run then decides whether to play.
 * This component neither subscribes to state events nor updates the footer, unlike the
 * silly-monkey component.
 */
using System.Linq;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.ReelEngineExtentions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysSurpriseCorillaWildsAnimationComponent : SlotComponent, IRunnerComponent
    {
        private BaseReelsGame _reelsGame;
        private GameStateMachine<SpinResponse> _gameStateMachine;

        private WildMonkeysSurpriseCorillaWildsAnimation _animation;
        private readonly FooterComponent _footerComponent;

        private SpinResponse CurrentResponse
        {
            get { return _gameStateMachine.Stop.CurrentResponse; }
        }
        
        public WildMonkeysSurpriseCorillaWildsAnimationComponent(FooterComponent footerComponent)
        {
            _footerComponent = footerComponent;
        }

        public override void Load(LoadContext context)
        {
            _reelsGame = context.ReelsGame;
            _animation = new WildMonkeysSurpriseCorillaWildsAnimation(context);
        }

        public override void Initialize()
        {
            _animation.Initialize(_reelsGame);
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
        }

        public async void Run(Awaiter<bool> awaiter)
        {
            // The negated clause is false on free spins that are not gifted and on the first
            // gifted spin. So the animation plays in the base game or on later gifted free spins,
            // and only when there is at least one win line.
            if (!(_footerComponent.Footer.IsFreeSpins &&
                (!CurrentResponse.FreeSpins.IsGift ||
                 CurrentResponse.FreeSpins.IsGift && CurrentResponse.FreeSpins.IsBegin)) && CurrentResponse.WinLines.Count > 0 &&
                ContainsSurpriseWild(CurrentResponse))
            {
                // The awaiter is referenced only while the animation runs.
                awaiter.AddRef();
                await _animation.StartAnimation(CurrentResponse);
                awaiter.Release();
            }
        }

        /// <summary>
        /// Scans every visible icon and returns true at the first surprise id; it returns false
        /// when the reels are empty.
        /// </summary>
        private bool ContainsSurpriseWild(SpinResponse response)
        {
            for (int i = 0; i < response.ViewReels.Count; i++)
            {
                for (int j = 0; j < response.ViewReels[i].Count; j++)
                {
                    if (WildMonkeysConstants.SURPRISE_ICONS_INDEXES.Contains(response.ViewReels[i][j]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override void Dispose()
        {
            if (_animation!=null)
            {
                _animation.Dispose();
            }
            base.Dispose();
        }
    }
}
