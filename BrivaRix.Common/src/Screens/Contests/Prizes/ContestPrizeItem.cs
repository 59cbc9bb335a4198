/*
 * Shows one prize row: a place number and a shortened prize amount, with a coin placed just left
 * of the amount. OnInitialized collects the row's text objects and expects the place text first
 * and the prize text second.
 */
namespace BrivaRix.Common.Screens.Contests.Prizes
{
    using System.Collections.Generic;
    using System.Globalization;

    using BrivaRix.Common.Utils;

    using Evtero;
    using Evtero.Content;
    using Evtero.Scene;

    using Slots.Common.Utils;

    internal class ContestPrizeItem : ScrollSceneItem
    {
        private List<TextSceneObject> _texts;

        private SceneObject _coin;

        private Vector2D _coinPosition;

        public ContestPrizeItem(IContentManager contentManager)
            : base(contentManager, "scenePrizes.object")
        {
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            _texts = new List<TextSceneObject>(2);
            _sceneObject.FindByType(_texts);
            _texts[1].TextLineRenderer.Clip = false;
            _coin = _sceneObject.FindById<SceneObject>("Coin");
            // The starting position is kept so each SetData offsets from it rather than from the
            // previous placement.
            _coinPosition = _coin.Model.Position;
        }

        public void SetData(int place, double prize)
        {
            _texts[0].Text = place.ToString(CultureInfo.InvariantCulture);
	        var priceText = _texts[1];
	        priceText.Text = prize.ToShortenedString();
	        var priceTextSize = priceText.TextLineRenderer.TextBounds;
			// Shifts the coin left by the text width plus half the coin's width; with a start x of
			// 100, a text width of 40 and a coin width of 20, the coin lands at x 50 with y
			// unchanged.
			_coin.Model.Position = _coinPosition - new Vector2D(priceTextSize.Width + _coin.Model.Size.Width / 2, 0);
        }
    }
}
