/*
 * Creates the Slot86 scatter scene and adds any spin result's win to the scatter total before the
 * base selection handling.
 */
using ReelsEngine.Components;
using Plugin.Common.Slot.Footer;
using Plugin.VideoSlot;
using Evtero.Scene;

namespace Plugin.Common.Slot.Slot.Slot86
{
	class Slot86ScatterPayComponent : ScatterPayComponent
	{
		public Slot86ScatterPayComponent(ScatterType scatterType, FooterComponent footerComponent) : base(scatterType, footerComponent)
		{
		}

		protected override AbstractScatterGame CreateScatterGame(ScatterType scatterType)
		{
			_scatterPayScene = new Slot86ScatterPay(_env, _footer, _game, _scatterType);
			return _scatterPayScene;
		}

        protected override void OnSelectionScatter(int selection)
        {
			// Проверяем результат нативного спина.
            if(_responseWrapper.SpinResult != null)
            {
                // The win is added before base.OnSelectionScatter, so the total already includes
                // it when the base runs. Nothing is added when there is no spin result.
                _coinsScatterWin += _responseWrapper.SpinResult.winAmount;
            }

            base.OnSelectionScatter(selection);
        }
    }
}
