using Plugin.Common.Slot.Footer;

namespace Plugin.Common.Slot.Slot.Slot111
{
    /// <summary>
    /// Switches the background and the footer between ordinary and free spins as spin requests
    /// are made.
    /// </summary>
    internal class Slot111FreeSpinsComponent : AdditionalFreeSpinsBgComponent
    {
        private readonly FooterComponent _footerComponent;

        public Slot111FreeSpinsComponent(FooterComponent footerComponent)
        {
            _footerComponent = footerComponent;
        }

        protected override void ShowFreeSpinsBg()
        {
            base.ShowFreeSpinsBg();
            _footerComponent.Footer.SetFreeSpinMode(true);
        }

        protected override void HideFreeSpinsBg()
        {
            base.HideFreeSpinsBg();
            _footerComponent.Footer.SetFreeSpinMode(false);
        }
    }
}
