/*
 * Scatter game component that creates a ScatterPay from the environment, game and footer, and
 * shows the first possible win on it. It disposes that ScatterPay when the scatter notification
 * ends. Load must run before CreateScatterGame, since the environment and game passed in come from
 * Load.
 */
using Evtero;
using Evtero.SceneV2;
using Evtero.Scene;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Scatter;
using Plugin.VideoSlot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Content;

namespace Plugin.Common.Slot.Slot
{
    internal class ScatterPayComponent : BaseScatterGameComponent
    {
        protected SceneBuilder _sceneBuildrer;
        protected GameEnvironment _env;
        protected ScatterPay _scatterPayScene;
        protected FooterComponent _footer;
        protected Game _game;
        protected ScatterType _scatterType;

        public ScatterPayComponent(ScatterType scatterType, FooterComponent footerComponent) : base(scatterType)
        {
            _scatterType = scatterType;
            _footer = footerComponent;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _env = context.GameEnvironment;
            _game = context.Game;
            _contentManager = context.ContentManager;
            _gameScene = context.Scene;
            _sceneBuildrer = context.SceneBuilder;
        }

        public override void Unload(LoadContext context)
        {
            _env = null;
            // Unload also drops the footer given to the constructor, and Load does not restore it.
            _sceneBuilder = null;
            _footer = null;
            _game = null;
            base.Unload(context);
        }

        protected override AbstractScatterGame CreateScatterGame(ScatterType scatterType)
        {
            // The instance is kept so that OnShowResults and OnEndScatterNotification can reach
            // it.
            _scatterPayScene = new ScatterPay(_env, _footer, _game, _scatterType);
            return _scatterPayScene;
        }

        protected override void OnShowResults(ScatterResponse responseScatter, int selection)
        {
            if (_scatterPayScene != null)
            {
                // Only the first entry of PossibleWins is shown, whatever the selection; the list
                // must not be empty.
                _scatterPayScene.OnWinShow(responseScatter.PossibleWins[0]);
            }
        }

        protected override void OnEndScatterNotification(long totalWin, Awaiter awaiter)
        {
            // After disposal the field is cleared, so later result calls do nothing until a new
            // scatter game is created.
            if(_scatterPayScene != null)
                _scatterPayScene.Dispose();
            _scatterPayScene = null;
        }
    }
}
