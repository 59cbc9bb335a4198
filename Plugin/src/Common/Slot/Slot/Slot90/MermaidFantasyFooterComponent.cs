/*
 * Footer component that creates a MermaidFantasyFooter and keeps a reference to it, and captures
 * the slot and game scenes on Load. When asked to fix the indicator position, it ignores the given
 * offset and lets the footer centre the border using the game's contest panel width.
 */
using Evtero.Scene;
using Plugin.Common.Slot.Footer;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot90
{
    class MermaidFantasyFooterComponent : FooterWithGameStateMachine
    {
        private MermaidFantasyFooter _mermaidFantasyFooter;
        private SceneObject _slotScene;
        private SceneObject _gameScene;
        /// <summary>
        /// Keeps the created footer, because FixIndicatorPosition calls OffSetFsBorder on this
        /// subclass directly.
        /// </summary>
        protected override SpinStopFooter CreateFooter(LoadContext context, SceneObject standardFooterScene)
        {
            _mermaidFantasyFooter = new MermaidFantasyFooter(standardFooterScene, context.ResponseWrapper.AutoSpinEnabled, IsMaxBetMode,
                context.EventAggregator);
            return _mermaidFantasyFooter;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _slotScene = context.Scene;
            _gameScene = context.GameScene;
        }

        public override void FixIndicatorPosition(Evtero.Vector2D offset)
        {
            // The game scene must be a GraphicsSlotGame<BaseReelsGame>; otherwise the as cast
            // gives null and reading ContestPanelWidth throws.
            var contestPanelWidth = (_gameScene as GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame>).ContestPanelWidth;
            _mermaidFantasyFooter.OffSetFsBorder(_gameScene,_slotScene,contestPanelWidth);
        }
    }
}
