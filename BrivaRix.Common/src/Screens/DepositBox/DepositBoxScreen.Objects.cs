/*
 * Binds the popup's named scene children to fields, which the other part of the class fills with
 * text and hooks clicks on. Lookups run from the scene object to root, to its buttons and
 * containers, then to the text inside each, so each lookup relies on the one for its parent; the
 * base call runs last.
 */
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

namespace BrivaRix.Common.Screens.DepositBox
{
    partial class DepositBoxScreen
    {
		protected SceneObject _root;
		protected Button _closeBtn;
		protected SceneObject _statusPoints;
		protected Button _unlockBtn;
		protected SceneObject _coinsAmount;
		protected TextSceneObject _statusPointsTxt;
		protected TextSceneObject _unlockTxt;
		protected TextSceneObject _coinsAmountTxt;

		protected override void InitializeComponents()
		{
			_root = _sceneObject.FindById<SceneObject>(("root"));
			_closeBtn = _root.FindById<Button>(("CloseBtn"));
			_statusPoints = _root.FindById<SceneObject>(("StatusPoints"));
			_unlockBtn = _root.FindById<Button>(("UnlockBtn"));
			_coinsAmount = _root.FindById<SceneObject>(("CoinsAmount"));
			_statusPointsTxt = _statusPoints.FindById<TextSceneObject>(("StatusPointsTxt"));
			_unlockTxt = _unlockBtn.FindById<TextSceneObject>(("UnlockTxt"));
			_coinsAmountTxt = _coinsAmount.FindById<TextSceneObject>(("CoinsAmountTxt"));

			base.InitializeComponents();
		}
    }
}
