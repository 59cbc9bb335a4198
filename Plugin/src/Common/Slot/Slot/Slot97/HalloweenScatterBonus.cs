/*
 * Runs the scatter pick bonus. It stops the anticipators and shows the pick screen for the found
 * icons. It waits for the player's pick, sends that index as the scatter request, and shows every
 * item's outcome. The chosen entry is returned as the bonus result. Load has to run before
 * Initialize and Run, because it stores the scene, cancellation token and environment they use.
 * The token is checked after each awaited step only, so a cancellation is noticed at the next step
 * boundary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Scene;
using Plugin.Common.Slot.Components.ProgressPanel;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenScatterBonus : SlotBonus
    {
        private readonly HalloweenScatterScene _scatterScene;
        private SceneObject _gameScene;
        private CancellationToken _cancellationToken;
        private ReelsEngine.BaseGame.GameEnvironment _gameEnvironment;
        public HalloweenScatterBonus(HalloweenScatterScene scatterScene, IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
            _scatterScene = scatterScene;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _gameScene = context.GameScene;
            _cancellationToken = context.CancellationTokenSource.Token;
            _gameEnvironment = context.GameEnvironment;
        }

        public override void Initialize()
        {
            _scatterScene.Initialise(_gameScene);
        }

        public async override Task<SlotBonusResult> Run(SpinResult spinResult)
        {
            ProgressPanelHelper.StopAnticipators(_gameEnvironment);
            // Only icons matching the single value 1 are collected, and their positions drive the
            // items' start states.
            var icons = ProgressPanelHelper.FindIcons(spinResult, new List<int> { 1 });
            await _scatterScene.ShowStart(icons);
            _cancellationToken.ThrowIfCancellationRequested();
            int index = await _scatterScene.WaitForResult();
            _cancellationToken.ThrowIfCancellationRequested();
            // The picked index is sent as the request, and the same index then selects this pick's
            // entry from the response.
            var scatterResult = await MinigameRequestor.SendScatterRequestAsync(index);
            _cancellationToken.ThrowIfCancellationRequested();
            var result = new SlotBonusResult
                {
                    ProgressivePrize = scatterResult.ProgressivePrize,
                    ScatterInfo = scatterResult.ScatterInfos[index]
                };

            // The ids are kept in ScatterInfos order, so ShowResult pairs the i-th id with the
            // i-th item.
            List<int> ids = scatterResult.ScatterInfos.Select(info => info.Id).ToList();
            await _scatterScene.ShowResult(index, ids);
            _cancellationToken.ThrowIfCancellationRequested();
            return result;
        }
    }
}
