/*
 * Scene-code part of JackpotInfoPopup, holding fields for its two buttons, a constructor from a
 * plain IContentManager and the scene name, and id lookups that fill those fields before base
 * initialization.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using BrivaRix.Common.Screens.Popups;

namespace BrivaRix.Common.Screens.Jackpot
{
    public partial class JackpotInfoPopup : Popup<Unit>
    {
        #region SceneComponents
        protected Button _closeBtn;
        protected Button _letPlayBtn;
        #endregion SceneComponents

        #region Constructor
        public JackpotInfoPopup(IContentManager contentManager) : base(contentManager, SCENE_NAME)
		{
		}

        #region SceneLogicCode
        protected override void InitializeComponents()
        {
			_closeBtn = _sceneObject.FindById<Button>("CloseBtn");
			// The let-play button found here gets its click handler in OnInitialized.
			_letPlayBtn = _sceneObject.FindById<Button>("LetPlayBtn");
            base.InitializeComponents();
        }
        #endregion SceneLogicCode
        #endregion
    }
}
