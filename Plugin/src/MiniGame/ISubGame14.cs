/*
 * Declares a mini game with Create, Start and Destroy as its lifecycle methods. Create takes the
 * game, a content manager, a bonus response, start parameters and a root scene. Events report a
 * selected item index, whether controls are enabled, and a finished animation. Results are shown
 * from a response together with a local selection.
 */
using ValvoRix.Infrastructure.Sound;
using Evtero.Scene;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.MiniGame
{
    internal interface ISubGame14
    {
        #region Events

        event System.Action<int> ItemSelected;
        event System.Action<bool> ControlsEnabled;
        event System.Action AnimationFinished;

        #endregion

        #region Methods

        void Create(SlotsGame game, Evtero.Content.IContentManager cm, BonusLevelResponse response, StartParams startParams, SceneObject rootScene);

        void Start();

        void Destroy();

        #endregion

        #region Properties

        SceneObject Scene { get; }

        #endregion

        string GetContentPath();

        void ShowResult(BonusLevelResponse response, int localSelection);

        SceneObject GetWinningPopup();

        VideoSceneObject GetStartVideo();

        double GetWinningPopupDelay();
    }
}
