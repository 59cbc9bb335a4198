/*
 * A base popup that plays a show animation and closes itself when the animation reaches its
 * "static" state.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.States;
using Plugin;

namespace BrivaRix.Common.Screens.Popups
{
    public abstract class AnimPopup : Popup<Unit>
    {
        protected string _stateAnim = "show";

        protected AnimPopup(string path, string sceneName, IHierarchicContentManager commonContentManager = null) : base(path, sceneName, commonContentManager) { }

        public void Init()
        {
            // Posting "empty" first resets the state machine, so the show state is entered again
            // even if it was already active.
            _sceneObject.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("empty")));

            var stateShow = _sceneObject.StateMachine.FindStateById<State>(FastString.Make(_stateAnim));
            var stateHide = _sceneObject.StateMachine.FindStateById<State>(FastString.Make("static"));

            // The handler runs only once. When the "static" state's enter action finishes,
            // OnClosePopupCliked is called, which closes the popup without user input.
            global::Plugin.Utils.SubscribeFireOnceEvent(a => stateHide.EnterAction.Done += a, a => stateHide.EnterAction.Done -= a, OnClosePopupCliked);
        
            _sceneObject.StateMachine.PostEvent(new ParamEvent<FastString>(stateShow.Id));
        }

    }
}
