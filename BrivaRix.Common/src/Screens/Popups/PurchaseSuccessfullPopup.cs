/*
 * Shows a purchase confirmation popup that picks a state-machine event from the purchase type and
 * whether coins and status points are positive, and posts it to the PopUpMod object to choose a
 * layout. Init fills in the coin and status texts and wires the OK button to close with Unit.
 * InitializeComponents looks up every widget, and it must run before Init or any PopUpMod_ method,
 * because they all use those fields. The PopUpMod_ methods post the same event names directly as
 * ParamEvent values.
 */
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Slots.Common.Utils;
using Evtero.SceneV2.Widgets;
using System.Collections.Generic;
using BrivaRix.Common.Utils;

namespace BrivaRix.Common.Screens.Popups
{
    [SceneResource("Popups/sceneTRS_PurchaseSuccessful.object", ScreenConstructor.SharedCM)]
    public class PurchaseSuccessfullPopup : Popup<Unit>
    {
#region Generated Code
        protected SceneObject _popUpMod;
        protected TextSceneObject _titleText0;
        protected Button _okBtn;
        protected Button _closeBtn;
        protected TextSceneObject _line1;
        protected TextSceneObject _coinsText;
        protected TextSceneObject _statusPointsText;
        protected TextSceneObject _btnName;
        protected IReadOnlyCollection<TextSceneObject> _popUpModline0;
#endregion

        /// <summary>
        /// Picks the event name from the type and the amounts. With DosUndo, only statusPoints is
        /// checked. With the other two types, coins &lt;= 0 wins over statusPoints. For example,
        /// Coins with coins 0 and status 7 gives "only_status", and DosBuyBack with coins 250 and
        /// status 0 gives "dos_coins".
        /// </summary>
        public void Init(double coins, int statusPoints, PurchasePopupType purchasePopupType = PurchasePopupType.Coins)
        {
            string evt = null;
            switch (purchasePopupType)
            {
                case PurchasePopupType.DosUndo:
                    if (statusPoints > 0)
                    {
                        evt = "dos_coins_undo_and_status";
                    }
                    else
                    {
                        evt = "dos_undo";
                    }
                    break;
                case PurchasePopupType.DosBuyBack:
                    if (coins <= 0)
                    {
                        evt = "only_status";
                    } else if (statusPoints > 0)
                    {
                        evt = "dos_coins_and_status";
                    }
                    else
                    {
                        evt = "dos_coins";
                    }
                    break;
                case PurchasePopupType.Coins:
                    if (coins <= 0)
                    {
                        evt = "only_status";
                    } else if (statusPoints > 0)
                    {
                        evt = "coins_and_status";
                    }
                    else
                    {
                        evt = "only_coins";
                    }
                    break;
            }

            // The event is posted before the texts are set, and both amounts are written whichever
            // layout the event selects.
            _popUpMod.PostStateMachineEvent(evt);
            _coinsText.Text = coins.ToCommaSeparatedString();
            _statusPointsText.Text = statusPoints.ToCommaSeparatedString();
            // The lambda passes Unit.Nothing, because this popup returns no data and closing only
            // signals that the user acknowledged it.
            _okBtn.Clicked += () => DoClose(Unit.Nothing);
            _soundManager.Subscribe(_okBtn);
        }

        public PurchaseSuccessfullPopup(IContentManager contentManager) : base(contentManager, "sceneTRS_PurchaseSuccessful.object")
        {
        }

        //ParamEvents
        public void PopUpMod_DosCoinsAndStatus()
        {
            // Each of these methods wraps one fixed event name in ParamEvent<FastString> and posts
            // it to PopUpMod's state machine. This switches the layout without going through
            // Init's selection logic.
            _popUpMod.StateMachine.PostEvent(new ParamEvent<FastString>("dos_coins_and_status"));
        }

        public void PopUpMod_OnlyCoins()
        {
            _popUpMod.StateMachine.PostEvent(new ParamEvent<FastString>("only_coins"));
        }

        public void PopUpMod_CoinsAndStatus()
        {
            _popUpMod.StateMachine.PostEvent(new ParamEvent<FastString>("coins_and_status"));
        }

        public void PopUpMod_DosCoins()
        {
            _popUpMod.StateMachine.PostEvent(new ParamEvent<FastString>("dos_coins"));
        }

        public void PopUpMod_OnlyStatus()
        {
            _popUpMod.StateMachine.PostEvent(new ParamEvent<FastString>("only_status"));
        }

        public void PopUpMod_DosUndo()
        {
            _popUpMod.StateMachine.PostEvent(new ParamEvent<FastString>("dos_undo"));
        }

        public void PopUpMod_DosCoinsUndoAndStatus()
        {
            _popUpMod.StateMachine.PostEvent(new ParamEvent<FastString>("dos_coins_undo_and_status"));
        }

#region Generated Code
        protected override void InitializeComponents()
        {
            // PopUpMod is looked up first, because line1, CoinsText, StatusPointsText and the
            // line0 collection are searched beneath it.
            _popUpMod = _sceneObject.FindById<SceneObject>("PopUpMod");
            _titleText0 = _sceneObject.FindById<TextSceneObject>("TitleText0");
            _okBtn = _sceneObject.FindById<Button>("OkBtn");
            _closeBtn = _sceneObject.FindById<Button>("CloseBtn");
            _line1 = _popUpMod.FindById<TextSceneObject>("line1");
            _coinsText = _popUpMod.FindById<TextSceneObject>("CoinsText");
            _statusPointsText = _popUpMod.FindById<TextSceneObject>("StatusPointsText");
            // BtnName is found under the OK button, so _okBtn must already be assigned.
            _btnName = _okBtn.FindById<TextSceneObject>("BtnName");
            // FindAllById returns every match named line0, not just the first.
            _popUpModline0 = _popUpMod.FindAllById<TextSceneObject>("line0");
            base.InitializeComponents();
        }
#endregion
    }
}
