/*
 * Reacts to the reels game's EndFreeSpins event. It requests a start-game response and, if that
 * response still has respins pending, writes the response's view reels straight into the reel
 * entities. It then arms the environment's action plan builder so the next spin plays as a respin.
 * Load stores the services from the load context, and ProcessEnvironment stores the environment.
 * Initialize subscribes the handler, which reads the values stored by both, so all three must have
 * run before the event fires.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Evtero.Entities;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using ReelsEngine.EventArgs.FreeSpins;
using Slots.Common.Plugin.Model;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot75
{
    internal class RestoreRespinsStartGameRequestorComponent : EnvironmentComponent
    {
        #region Public methods

        /// <summary>
        /// Only stores references taken from the context; the services are used later, from the
        /// event handler.
        /// </summary>
        public override void Load(global::Plugin.Common.Slot.Slot.LoadContext context)
        {
            base.Load(context);

            _reelsGame = context.ReelsGame;
            _requestFacade = context.RequestFacade;
            _gameService = context.GameService;
            _gameSession = context.GameSession;
            _gameInfo = context.GameInfo;
            _cancellationTokenSource = context.CancellationTokenSource;
        }

        /// <summary>
        /// Relies on Load having set _reelsGame; subscribing earlier would dereference null.
        /// </summary>
        public override void Initialize()
        {
            _reelsGame.EndFreeSpins += OnEndFreeSpins;
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// An async void handler, so the event raiser does not wait for the request to finish. The
        /// engine update and the respin arming happen after the await, once the response arrives.
        /// </summary>
        private async void OnEndFreeSpins(End end)
        {
            var result = await DoStartGameRequestAsync();
            // A reSpinCount of zero or less leaves the reels and the builder untouched.
            if (result.lastSpinResult.reSpinCount > 0)
            {
                var viewReels = result.lastSpinResult.viewReels.Select(p => p).Reverse().ToList();
                // Bonus reels come from restoredIconsIndexes modulo the reel count, with
                // duplicates dropped. With 5 reels, indexes 3, 8 and 11 give reels 3, 3 and 1, so
                // the list is [3, 1]. The next line casts the environment's builder to
                // WildQueensActionPlanBuilder, which throws InvalidCastException if another
                // builder type was installed.
                ForceUpdateEngine(_reelsGame.ReelEngine, viewReels, result.lastSpinResult.restoredIconsIndexes.Select(i => i % _reelsGame.ReelEngine.ReelConfig.ReelCount).Distinct().ToList());
                ((WildQueensActionPlanBuilder)_environment.AbstractActionPlanBuilder).ForceRespinOnNext(result.lastSpinResult.restoredIconsIndexes);
            }
        }

        /// <summary>
        /// Overwrites the drawable id of every reel entity whose reel and line fall inside the
        /// viewReels grid, indexed as viewReels[line][reel].
        /// </summary>
        private static void ForceUpdateEngine(ReelEngine engine, global::System.Collections.Generic.IReadOnlyList<System.Collections.Generic.List<int>> viewReels, global::System.Collections.Generic.ICollection<int> bonusReels)
        {
            var reelIndex = engine.EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
            var lineIndex = engine.EntitiesEngine.GetComponentIndex(ComponentNames.LineIndex);

            var drawIndex = engine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);

            var filter = engine.EntitiesEngine.GetFilterByIndex(reelIndex);
            var entities = engine.EntitiesEngine.GetEntities(filter).Array;

            // The grid width is taken from the first row only, so viewReels must be non-empty, and
            // shorter rows would be read out of range.
            var maxReel = viewReels[0].Count;
            var maxLine = viewReels.Count;

            for (int i = 0; i < entities.Length; i++)
            {
                Entity entity = entities[i];
                
                int reel = entity.Get<int>(reelIndex);
                int line = entity.Get<int>(lineIndex);

                // Entities outside the grid, including negative indexes for off-screen positions,
                // keep their current drawable.
                if (reel < 0 || line < 0 || reel >= maxReel || line >= maxLine)
                    continue;

                int viewReel = viewReels[line][reel];
                if (viewReel == 0)//bonus
                {
                    // A zero cell stays zero only on a bonus reel. On any other reel it is
                    // replaced by a random id from 9 to 12 inclusive, drawn fresh for each cell.
                    entity.Set(drawIndex, bonusReels.Contains(reel) ? viewReel : WildQueensHelper.CorrectionFunc());
                }
                else
                {
                    entity.Set(drawIndex, viewReel);
                }
            }
        }

        #endregion Private methods

        #region Other private methods

        /// <summary>
        /// Keeps the environment so the handler can reach its AbstractActionPlanBuilder at event
        /// time.
        /// </summary>
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _environment = environment;
        }

        #endregion Other private methods

        #region Private fields

        private ReelsEngine.BaseGame.BaseReelsGame _reelsGame;
        private IRequestFacade _requestFacade;
        private Slots.Common.Plugin.GameService _gameService;
        private Slots.Common.GameSession _gameSession;
        private GameInfo _gameInfo;
        private System.Threading.CancellationTokenSource _cancellationTokenSource;
        private ReelsEngine.BaseGame.GameEnvironment _environment;

        #endregion Private fields

        #region start game request methods

        private async Task<StartGameResponse> DoStartGameRequestAsync()
        {
            // The start-game call is passed as a lambda to the request facade, together with the
            // shared cancellation token.
            var result = await _requestFacade.CallAndRepeatWhileFails(() => _gameService.StartGameAsync(_gameInfo.gameTypeId, _gameInfo.gameSubTypeId), _cancellationTokenSource.Token);

            // Refreshes the session's user level and status from the response before the caller
            // inspects it.
            _gameSession.UpdateData(result.userLevel, result.userStatus);
            return result;
        }

        #endregion start game request methods
    }
}
