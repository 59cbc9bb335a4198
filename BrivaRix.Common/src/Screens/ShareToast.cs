/*
 * Shows a share notification with two text lines over a background. The text is set and then a
 * state event is posted to its scene.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using BrivaRix.Common.Utils;
using BrivaRix.Common.Screens.Popups;

namespace BrivaRix.Common.Screens
{
    [SceneResource("Panels/Top/sceneShareNotification.object", ScreenConstructor.SharedCM)]
    public class ShareToast : Screen
    {
        public static class State
        {
            internal static readonly FastString Show = FastString.Make("show");
            internal static readonly FastString End = FastString.Make("end");
            internal static readonly FastString Hide = FastString.Make("hide");
        }

        protected TextSceneObject _line1;
        protected TextSceneObject _line0;
        protected NinePatchSceneObject _bg;


        /// <summary>
        /// Null lines are written as empty text. The state event is posted only after both texts
        /// are set.
        /// </summary>
        public void SetTexts(string line0, string line1, FastString state)
        {
            _line0.Text = line0 ?? string.Empty;
            _line1.Text = line1 ?? string.Empty;            
            _sceneObject.PostStateMachineEvent(state);
        }

        /// <summary>
        /// Uses the given content manager as shared, so disposing the toast leaves that manager
        /// open.
        /// </summary>
        public ShareToast(IContentManager contentManager)
            : base(contentManager, "sceneShareNotification.object")
        {
        }

        /// <summary>
        /// Runs during Screen.Load, before the wrapper is initialized. SetTexts writes to the
        /// objects with Ids "line0" and "line1".
        /// </summary>
        protected override void InitializeComponents()
        {
            _line1 = _sceneObject.FindById<TextSceneObject>(FastString.Make("line1"));
            _line0 = _sceneObject.FindById<TextSceneObject>(FastString.Make("line0"));
            _bg = _sceneObject.FindById<NinePatchSceneObject>(FastString.Make("Bg"));
            base.InitializeComponents();
        }
    }
}
