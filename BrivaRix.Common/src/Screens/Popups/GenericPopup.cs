/*
 * A reusable message popup set up through chained With* calls that each return the same instance:
 * a title, up to three text lines, and one or two buttons. The button layout is chosen by posting
 * "one" or "two" to the _state object's state machine. Closing through the close button returns
 * false and sets HasNoChoises, and OnShow clears that flag each time the popup is shown.
 */
using Evtero;
using Evtero.Content;
using System;
using BrivaRix.Common.Utils;
using Evtero.SceneV2.Widgets;
using Evtero.Scene;

namespace BrivaRix.Common.Screens.Popups
{
    public class GenericPopup : Popup<Boolean>
    {
        public GenericPopup(IContentManager sharedContentManager)
            : base(sharedContentManager, "Generic_messages_universal.object")
        {}

        private static class State
        {
            public static readonly FastString OneButton = FastString.Make("one");
            public static readonly FastString TwoButtons = FastString.Make("two");
        }

        /// <summary>
        /// _buttonResults holds true, true, false in the same index order as these ids. With the
        /// offsets in WithButtons, slot 0 serves the one-button layout and slots 1 and 2 the
        /// two-button layout.
        /// </summary>
        readonly FastString[] _buttonIds = { FastString.Make("OkBtn"), FastString.Make("Ok0Btn"), FastString.Make("Ok1Btn") };

        readonly bool[] _buttonResults = { true, true, false };

        SceneObject _state;

        TextSceneObject[] _buttonsNames;
        TextSceneObject _title;

        TextSceneObject[] _lines;

        readonly FastString[] _linesIds = { FastString.Make("line0"), FastString.Make("line1"), FastString.Make("line2") };

        public override void OnShow()
        {
            base.OnShow();
            HasNoChoises = false;
        }

        public GenericPopup WithTitle(string title)
        {
            _title.Text = title;

            return this;
        }

        public GenericPopup WithText(params string[] lines)
        {
            // The loop runs over the scene's line fields, not the arguments. Lines with no
            // argument are set to empty, and arguments beyond _lines.Length are ignored.
            for (int iterator = 0; iterator < _lines.Length; ++iterator)
            {
                _lines[iterator].Text = iterator < lines.Length ? lines[iterator] : string.Empty;
            }

            return this;
        }

        public GenericPopup WithButtons(params string[] buttons)
        {
            // One name uses slot 0. Two names switch to the "two" state and start at slot 1,
            // filling slots 1 and 2.
            var state = State.OneButton;
            var offset = 0;
            if (buttons.Length > 1)
            {
                state = State.TwoButtons;
                offset = 1;
            }
            // The state machine is started before the state event is posted.
            _state.StateMachine.Start();
            _state.PostStateMachineEvent(state);

            for (int iterator = 0; iterator < buttons.Length; ++iterator)
            {
                _buttonsNames[offset + iterator].Text = buttons[iterator];
            }

            return this;
        }

        public GenericPopup WithoutCloseButton()
        {
            // The close button is both disabled and hidden.
            _closePopupButton.Active = _closePopupButton.Visible = false;

            return this;
        }

        public Boolean HasNoChoises { get; private set; }

        /// <summary>
        /// HasNoChoises lets a caller tell a dismissal apart from a button that also returned
        /// false.
        /// </summary>
        protected override void OnClosePopupCliked()
        {
            HasNoChoises = true;
            DoClose(false);
        }
    }
}
