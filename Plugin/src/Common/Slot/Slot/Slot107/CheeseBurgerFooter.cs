/*
 * Free-spins footer that hides the border indicator on creation. It writes free-spin numbers into
 * two text objects; these are supplied by SetFreeSpinsText, which has to be called before
 * SetFreeSpinsCounter.
 */
using Plugin.Common.Slot.Footer;
using Evtero.Scene;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot107
{
    internal class CheeseBurgerFooter : FooterWithTotalWinWithoutLines
    {
        private TextSceneObject _currentFreeSpinsTxt;
        private TextSceneObject _totalFreeSpinsTxt;

        public CheeseBurgerFooter(Evtero.Scene.SceneObject footerSceneObject, bool autoSpinEnabled, bool maxBetEnabled, IEventAggregator eventAggregator) : base(footerSceneObject, autoSpinEnabled, maxBetEnabled, eventAggregator)
        {
            _borderIndicator.SetVisibility(false);
        }

        public void SetFreeSpinsText(TextSceneObject currentFreeSpinsTxt, TextSceneObject totalFreeSpinsTxt)
        {
            _currentFreeSpinsTxt = currentFreeSpinsTxt;
            _totalFreeSpinsTxt = totalFreeSpinsTxt;
        }

        public override void SetFreeSpinsCounter(int counter, long totalFreeSpins, int increasingFreeSpinMultiplier = 1)
        {
            _totalFreeSpinsTxt.Text = totalFreeSpins.ToString();
            // Counts up from 1. With a total of 10, a counter of 10 shows 1 and a counter of 1
            // shows 10.
            _currentFreeSpinsTxt.Text = (totalFreeSpins - counter + 1).ToString();
        }
    }
}
