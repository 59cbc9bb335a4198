/*
 * Shows the free-spins result and closes with a Boolean: the share checkbox's Down state, or false
 * when the scene has no checkbox. InitializeComponents finds the checkbox, back button and page,
 * using the whole scene when no page object exists. It also collects every text object under the
 * page for the total-win and spin-count ids. Init must then be called to fill those texts, choose
 * the "win" or "lose" page state and hook the back button. OnShow raises Show, which starts with
 * an empty handler, so invoking it needs no null check.
 */
using System;
using System.Collections.Generic;
using BrivaRix.Common.Utils;
using Slots.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero.States;
using Plugin.Common.NameConventions;
using Plugin.Common;

namespace BrivaRix.Common.Screens.Popups
{
    public class EndFreeSpinsPopup : InnerPopup<Boolean>
    {
        /// <summary>
        /// scene defaults to the free-spins scene path; another scene can be passed if it uses the
        /// same ids.
        /// </summary>
        public EndFreeSpinsPopup(IContentManager popupContentManager, Boolean shareEnabled, string scene = "slot/popups/freespins/scene.object")
            : base(popupContentManager, scene)
        {
            _shareEnabled = shareEnabled;
        }

        private Boolean _shareEnabled;
        private CheckBox _shareCheckbox;
        private Button _backBtn;
        private SceneObject _page;
        private IEnumerable<TextSceneObject> _totalWinText;
        private IEnumerable<TextSceneObject> _spinsLoseText;
        private IEnumerable<TextSceneObject> _spinsWinText;

        public override void OnShow()
        {
            Show.Invoke();
        }

        public event Action Show = () => { };

        public void Init(double winAmount, int totalFreeSpins)
        {
            if (_shareCheckbox != null)
            {
                _shareCheckbox.Down = _shareEnabled;
            }

            // The state is chosen by sign: winAmount above zero looks up "win", anything else
            // "lose". With no page state machine, or no such state, state stays null and no event
            // is posted below.
            var state = (_page != null && _page.StateMachine != null)
                ? _page.StateMachine.FindStateById<State>((FastString)(winAmount > 0 ? "win" : "lose"))
                : null;

            // Deactivate share checkbox on zero win
            if (winAmount == 0 && _shareCheckbox != null)
                _shareCheckbox.Down = false;

            SetText(_spinsLoseText, totalFreeSpins.ToString());
            SetText(_spinsWinText, totalFreeSpins.ToString());
            // On a win the total-win texts show the formatted amount; on no win they show the spin
            // count, so winAmount 0 with 10 spins writes "10" to all three groups.
            SetText(_totalWinText, winAmount > 0 ? winAmount.ToCommaSeparatedString() : totalFreeSpins.ToString());

            // The checkbox is read when the touch ends, so the close result reflects the player's
            // last choice.
            _backBtn.TouchUp += (o, touch, upTouch) => DoClose(_shareCheckbox != null ? _shareCheckbox.Down : false);
            if(_page != null && state != null)
                _page.StateMachine.PostEvent(new ParamEvent<FastString>(state.Id));
        }

        /// <summary>
        /// A null collection is skipped, and every text object sharing an id gets the same value,
        /// so a scene may repeat an id.
        /// </summary>
        private static void SetText(IEnumerable<TextSceneObject> textsFields, string value)
        {
            if (textsFields == null)
                return;

            foreach (var textField in textsFields)
            {
                textField.Text = value;
            }
        }

        protected override void InitializeComponents()
        {
            _shareCheckbox = _sceneObject.FindById<CheckBox>(FastString.Make(NameConvention.EndFreeSpinsPopup.ShareCheckBox));
            _backBtn = _sceneObject.FindById<Button>(FastString.Make(NameConvention.EndFreeSpinsPopup.BackToGameButton));
            // The fallback to the scene root keeps _page non-null, so the FindAllById calls below
            // always have a root to search.
            _page = _sceneObject.FindById<SceneObject>(FastString.Make(NameConvention.EndFreeSpinsPopup.PageObject)) ?? _sceneObject;
            _totalWinText = _page.FindAllById<TextSceneObject>(FastString.Make(NameConvention.EndFreeSpinsPopup.TotalWinText));
            _spinsLoseText = _page.FindAllById<TextSceneObject>(FastString.Make(NameConvention.EndFreeSpinsPopup.SpinsLoseText));
            _spinsWinText = _page.FindAllById<TextSceneObject>(FastString.Make(NameConvention.EndFreeSpinsPopup.SpinsWinText));
        }
    }
}
