/*
 * Runner step that reveals secret symbols. Run puts the footer into its busy-stop state and finds
 * the spin result icons whose id is at or above the secret entry threshold. It writes their
 * revealed ids into the Stop state's view reels, then starts the builder's animation through a
 * runner activator given the awaiter. Load must run first, because it loads the builder and
 * creates the state machine and activator.
 */
using Evtero;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Components;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using System.Linq;

namespace Plugin.Common.Slot.Slot.Slot102
{
    internal class SecretSymbolAnimationComponent : SlotComponent, IRunnerComponent
    {
        private readonly SecretSymbolAnimationBuilder _animationBuilder;
        private readonly ISecretSymbolSlotParameters _secretParameters;
        private readonly FooterComponent _footerComponent;
        private LoadContext _loadContext;
        private GameStateMachine<SpinResponse> _gameStateMachine;
        private RunnerActionActivator _actionActivator;

        protected Slots.Common.Plugin.Model.SpinResult SpinResult { get { return _loadContext.ResponseWrapper.SpinResult ?? _loadContext.ResponseWrapper.GameResponse.lastSpinResult; } }

        public SecretSymbolAnimationComponent(SecretSymbolAnimationBuilder animationBuilder, ISecretSymbolSlotParameters secretParameters, FooterComponent footerComponent)
        {
            _animationBuilder = animationBuilder;
            _secretParameters = secretParameters;
            _footerComponent = footerComponent;
        }

        public override void Load(LoadContext context)
        {
            _loadContext = context;
            _gameStateMachine = _gameStateMachine = _loadContext.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _actionActivator = new RunnerActionActivator(_loadContext.Scene, _loadContext.CancellationTokenSource.Token);
            _animationBuilder.Load(context);
        }

        public void Run(Awaiter<bool> awaiter)
        {
            _footerComponent.Footer.ToBusyStop();
            var icons = Components.ProgressPanel.ProgressPanelHelper.FindIcons(SpinResult, x => x >= _secretParameters.SecretIconsEntry);
            // With no secret icons the method returns before touching the view reels or building
            // an animation.
            if (icons == null || icons.Count <= 0)
                return;

            var viewReels = _gameStateMachine.Stop.CurrentResponse.ViewReels;
            foreach (var icon in icons)
            {
                // The view reels are rewritten in place, so later code that reads the Stop state's
                // response sees revealed ids instead of secret ones.
                viewReels[icon.Reel][icon.Line] = _secretParameters.SecretToIcon(viewReels[icon.Reel][icon.Line]);
            }

            // Built after the rewrite; the builder takes each substitute from the icon's own
            // DrawableIndex, not from the reels.
            var animation = _animationBuilder.BuildAnimation(icons);
            _actionActivator.Start(animation, awaiter);
        }
    }
}
