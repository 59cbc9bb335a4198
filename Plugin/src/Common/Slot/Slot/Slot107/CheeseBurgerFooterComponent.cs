/*
 * Creates the CheeseBurgerFooter and hands it to the total-win animation component. After base
 * initialization it looks up the two free-spins text objects in the slot scene and passes them to
 * the footer. CreateFooter has to have run before Initialize, because Initialize uses the footer
 * that CreateFooter stores.
 */
using Evtero.Scene;
using Plugin.Common.Slot.Footer;

namespace Plugin.Common.Slot.Slot.Slot107
{
    internal class CheeseBurgerFooterComponent : FooterWithTotalWinComponent
    {
        private CheeseBurgerFooter _cheeseBurgerFooter;

        public CheeseBurgerFooterComponent(TotalWinAnimationComponent totalWinAnimationComponent) : base(totalWinAnimationComponent)
        {
        }

        protected override SpinStopFooter CreateFooter(LoadContext context, SceneObject standardFooterScene)
        {
            _cheeseBurgerFooter = new CheeseBurgerFooter(standardFooterScene, context.ResponseWrapper.AutoSpinEnabled, IsMaxBetMode, context.EventAggregator);
            // Shares the same footer instance with the total-win animation, so both work on one
            // object.
            _totalWinAnimationComponent.Footer = _cheeseBurgerFooter;

            return _cheeseBurgerFooter;
        }

        public override void Initialize()
        {
            base.Initialize();

            TextSceneObject currentFreeSpinsTxt = MachineEnvironment.SlotScene.BFSearch<TextSceneObject>("fs_number");
            TextSceneObject totalFreeSpinsTxt = MachineEnvironment.SlotScene.BFSearch<TextSceneObject>("fs_win");

            _cheeseBurgerFooter.SetFreeSpinsText(currentFreeSpinsTxt, totalFreeSpinsTxt);
        }
    }
}
