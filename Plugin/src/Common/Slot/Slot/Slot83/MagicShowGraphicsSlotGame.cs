/*
 * Extends scene loading with a recovery respin and two popup scenes. After the base scene loads,
 * the stored spin response decides whether cloning must run; if so, a respin request is made and
 * awaited, and its response is handed to MagicShowUtils. The start-slot popup is then built when
 * the utils ask for it, and the applause popup is always built one draw order above it.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Content;
using Evtero.SceneV2.Resource;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Factory.Components;
using ReelsEngine.BaseGame;
using Evtero.Scene;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot83
{
    class MagicShowGraphicsSlotGame : GraphicsSlotGame<BaseReelsGame>
    {
        const string START_SLOT_ANIMATION_PATH = "slot/popups/start-slot/scene.object";
        const string APPLAUSE_PATH = "slot/popups/crowd/scene.object";
        const int SCENE_DRAW_ORDER = 1000;

        public MagicShowGraphicsSlotGame(GameInfo gameInfo, Game game, BaseReelsGame reelsGame, Slots.Common.Plugin.GameService gameService, Slots.Common.GameSession gameSession, IRequestFacade requestFacade, IHierarchicContentManager commonContentManager, CommonComponentsBuilder componentBuilder, Slots.Common.IEventAggregator eventAggregator, params SlotComponent[] components)
            : base(gameInfo, game, reelsGame, gameService, gameSession, requestFacade, commonContentManager, componentBuilder, eventAggregator, components)
        {
        }

        protected override async Task LoadScene(CancellationToken cancellationToken)
        {
            await base.LoadScene(cancellationToken);

            var response = _gameResp.SpinResponse;
            var isNeedRequestRespin = MagicShowUtils.IsNeedRunCloning(response);
            var utils = MagicShowUtils.Create();

            if (isNeedRequestRespin)
            {
                var requestor = new MagicShowRespinRequestor(_requestFacade, _gameService, _gameInfo, _respConverter, CancellationTokenSource);
                requestor.Initialize(GameFeatureManager);

                // Awaited before any popup is built, so a request that throws ends LoadScene
                // before the popups are added.
                var respinResponse = await requestor.DoRespinRequest();

                utils.SetRecoveryRespin(respinResponse);
            }
            
            if (utils.IsStartSlotAnimation(response))
            {
                BuildScene(START_SLOT_ANIMATION_PATH, "startSlot", SCENE_DRAW_ORDER);
            }

            // Draw order 1001, one above the start-slot popup's 1000.
            BuildScene(APPLAUSE_PATH, "applause", SCENE_DRAW_ORDER + 1);
        }
        
        /// <summary>
        /// Static scenes a need to build up to SceneAssets not to build in runtime!
        /// </summary>

        private void BuildScene(string path, string id, int drawOrder)
        {
            // Loads the scene resource at path, builds it under the root scene object name from
            // the resource convention, tags it with id and draw order, and adds it as a child.
            var sceneResource = _contentManager.Load<SceneResource>(path);
            var sceneObject = _sceneBuilder.BuildSceneObject<SceneObject>(_graphicsSlotParams.ResourceConvention.RootSceneObjectName, sceneResource);
            sceneObject.Id = id;
            sceneObject.DrawOrder = drawOrder;
            AddChild(sceneObject);
        }
    }
}
